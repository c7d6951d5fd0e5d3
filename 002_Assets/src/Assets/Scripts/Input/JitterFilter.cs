// Smooths a noisy input (the accelerometer) as the mean of its last samples.
public class JitterFilter
{
    private readonly float[] _samples;
    private int _next;
    private float _sum;

    public JitterFilter(int depth, float initialValue)
    {
        _samples = new float[depth < 1 ? 1 : depth];
        for (int i = 0; i < _samples.Length; i++) { _samples[i] = initialValue; }
        _sum = initialValue * _samples.Length;
    }

    public float GetFilteredValue(float sample)
    {
        _sum += sample - _samples[_next];
        _samples[_next] = sample;
        _next = (_next + 1) % _samples.Length;
        return _sum / _samples.Length;
    }
}
