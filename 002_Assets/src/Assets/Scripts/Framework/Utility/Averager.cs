/// <summary>
/// Running mean of all added values, 0 before the first Add. For example, adding 2 and 4 gives 3.
/// Reset() then keeps 3 as one sample, so adding 6 gives 4.5.
/// </summary>
public class Averager
{
    private float _numberOfItems;
    private float _totalOfItems;
    
    public float Average { get; private set; }

    /// <summary>
    /// Adds a value to the running average
    /// </summary>
    public void Add(float value)
    {
        _numberOfItems++;
        _totalOfItems += value;
        Average = _totalOfItems / _numberOfItems;
    }

    /// <summary>
    /// Resets the averager so that the current average counts as a single value
    /// </summary>
    public void Reset()
    {
        Reset(Average);
    }

    /// <summary>
    /// Resets the averager back to the specified average
    /// </summary>
    public void Reset(float average)
    {
        _numberOfItems = 1;
        _totalOfItems = average;
        Average = average;
    }
}
