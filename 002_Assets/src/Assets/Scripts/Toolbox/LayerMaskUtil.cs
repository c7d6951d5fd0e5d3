/*
 * Builds and reads Unity layer masks, where bit n set means layer n is included; layers are
 * expected in 0 to 31, since C# masks an int shift count to five bits and a layer of 32 would land
 * on bit 0.
 */
using UnityEngine;

public static class LayerMaskUtil
{
    public static LayerMask NewWithLayers(params int[] layers)
    {
        int mask = 0;
        foreach (int layer in layers)
        {
            // For example, layers 0 and 3 give 1 | 8 = 9.
            mask |= 1 << layer;
        }
        return mask;
    }

    public static LayerMask NewWithoutLayers(params int[] layers)
    {
        // Every layer except the given ones; with no arguments all 32 bits are set (-1).
        return ~NewWithLayers(layers).value;
    }

    public static bool IncludesLayer(this LayerMask layerMask, int layer)
    {
        return (layerMask.value & (1 << layer)) != 0;
    }

    // The lowest layer in the mask, -1 if it holds none.
    public static int GetFirstLayer(LayerMask layerMask)
    {
        for (int layer = 0; layer < 32; layer++)
        {
            if ((layerMask.value & (1 << layer)) != 0)
            {
                return layer;
            }
        }
        return -1;
    }
}
