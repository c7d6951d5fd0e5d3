/*
 * Converts between level block units and world units using a fixed block size of 6 wide, 5 high
 * and 6 deep, and rounds world positions to block multiples through EvlanixMath helpers.
 */
using UnityEngine;

public static class LevelBlockUtils
{
    #region Constants

    public const float LEVEL_BLOCK_WIDTH = 6f;
    public const float LEVEL_BLOCK_DEPTH = 6f;
    public const float LEVEL_BLOCK_HEIGHT = 5f;

    public static Vector3 LevelBlockSize
    {
        get
        {
            return new Vector3(LEVEL_BLOCK_WIDTH, LEVEL_BLOCK_HEIGHT, LEVEL_BLOCK_DEPTH);
        }
    }

    #endregion

    public static Vector3 BlockUnitsToWorldUnits(Vector3 blockUnits)
    {
        // Scales each axis by its own block size: (1, 2, 3) becomes (6, 10, 18).
        return new Vector3(blockUnits.x * LEVEL_BLOCK_WIDTH, blockUnits.y * LEVEL_BLOCK_HEIGHT, blockUnits.z * LEVEL_BLOCK_DEPTH);
    }

    public static Vector3 WorldUnitsToBlockUnits(Vector3 worldUnits)
    {
        Vector3 blockUnits = new Vector3(worldUnits.x / LEVEL_BLOCK_WIDTH, worldUnits.y / LEVEL_BLOCK_HEIGHT, worldUnits.z / LEVEL_BLOCK_DEPTH);

        // The divided value, such as (12, 10, 18) becoming (2, 2, 3), is passed to
        // EvlanixMath.RoundToInt.
        return EvlanixMath.RoundToInt(blockUnits);
    }

    public static Vector3 RoundToLevelBlocks(Vector3 value)
    {
        // Defaults allowZero to true.
        return RoundToLevelBlocks(value, true);
    }

    public static Vector3 RoundToLevelBlocks(Vector3 value, bool allowZero)
    {
        // The int casts lose nothing because all three block sizes are whole numbers.
        return new Vector3(
            EvlanixMath.RoundToNearest(value.x, (int)LEVEL_BLOCK_WIDTH, allowZero),
            EvlanixMath.RoundToNearest(value.y, (int)LEVEL_BLOCK_HEIGHT, allowZero),
            EvlanixMath.RoundToNearest(value.z, (int)LEVEL_BLOCK_DEPTH, allowZero));
    }
}
