// http://blogs.msdn.com/b/ericlippert/archive/2006/06/06/619209.aspx
public static class PrimitiveExensions
{
    /// <summary>
    /// Saturates instead of wrapping: 5,000,000,000 becomes int.MaxValue, whereas a plain (int)
    /// cast would keep only the low 32 bits.
    /// </summary>
    public static int ClampToInt( this long value )
    {
        if( value < int.MinValue )
        {
            return int.MinValue;
        }
        else if( value > int.MaxValue )
        {
            return int.MaxValue;
        }

        return (int)value;
    }
}
