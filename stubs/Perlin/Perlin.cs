// Stand-in for the Unity-wiki Perlin class: 1D gradient noise over a shuffled lattice, about -0.5..0.5, zero at integers.
using System;

public class Perlin
{
    readonly int[] _permutation = new int[512];
    readonly float[] _gradients = new float[256];

    public Perlin()
    {
        for (int i = 0; i < 256; i++)
        {
            _permutation[i] = i;
            _gradients[i] = UnityEngine.Random.Range(-1f, 1f);
        }
        for (int i = 255; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            int swap = _permutation[i];
            _permutation[i] = _permutation[j];
            _permutation[j] = swap;
        }
        for (int i = 0; i < 256; i++) _permutation[256 + i] = _permutation[i];
    }

    /// <summary>
    /// Only one-dimensional noise is offered here, unlike the wiki class, which also takes two or
    /// three coordinates.
    /// </summary>
    public float Noise(float x)
    {
        int cell = (int)Math.Floor(x);
        float f = x - cell;
        int index = cell & 255;
        float n0 = _gradients[_permutation[index]] * f;
        float n1 = _gradients[_permutation[index + 1]] * (f - 1f);
        float fade = f * f * f * (f * (f * 6f - 15f) + 10f);
        return n0 + (n1 - n0) * fade;
    }
}
