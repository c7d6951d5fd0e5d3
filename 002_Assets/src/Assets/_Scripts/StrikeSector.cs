/*
 * Maps each strike sector to a pair of angle bounds in degrees: eight 45-degree sectors around
 * North.
 */
using UnityEngine;

public static class StrikeSectorExtensions
{
    private static Vector2 ANGLE_RANGE_NORTH = new Vector2(-22.5f, 22.5f);
    private static Vector2 ANGLE_RANGE_NORTH_EAST = new Vector2(22.5f, 67.5f);
    private static Vector2 ANGLE_RANGE_EAST = new Vector2(67.5f, 112.5f);
    private static Vector2 ANGLE_RANGE_SOUTH_EAST = new Vector2(112.5f, 157.5f);
    /// <summary>
    /// South's bounds cross the ±180 wrap, running from 157.5 to -157.5.
    /// </summary>
    private static Vector2 ANGLE_RANGE_SOUTH = new Vector2(157.5f, -157.5f);
    /// <summary>
    /// The western sectors list the bound nearer zero first, so x is not always the smaller value.
    /// </summary>
    private static Vector2 ANGLE_RANGE_SOUTH_WEST = new Vector2(-112.5f, -157.5f);
    private static Vector2 ANGLE_RANGE_WEST = new Vector2(-67.5f, -112.5f);
    private static Vector2 ANGLE_RANGE_NORTH_WEST = new Vector2(-22.5f, -67.5f);

    public static Vector2 GetAngleRange(this StrikeSector val)
    {
        switch (val)
        {
            case StrikeSector.NorthEast:
                return ANGLE_RANGE_NORTH_EAST;
            case StrikeSector.East:
                return ANGLE_RANGE_EAST;
            case StrikeSector.SouthEast:
                return ANGLE_RANGE_SOUTH_EAST;
            case StrikeSector.South:
                return ANGLE_RANGE_SOUTH;
            case StrikeSector.SouthWest:
                return ANGLE_RANGE_SOUTH_WEST;
            case StrikeSector.West:
                return ANGLE_RANGE_WEST;
            case StrikeSector.NorthWest:
                return ANGLE_RANGE_NORTH_WEST;
            // North and any other unlisted value get the North range.
            default:
                return ANGLE_RANGE_NORTH;
        }
    }
}
