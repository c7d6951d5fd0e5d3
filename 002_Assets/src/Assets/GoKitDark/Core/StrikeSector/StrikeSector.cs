/// <summary>
/// Eight compass sectors, clockwise from North at 0 to NorthWest at 7.
/// </summary>
public enum StrikeSector
{
    North,
    NorthEast,
    East,
    SouthEast,
    South,
    SouthWest,
    West,
    NorthWest
}
