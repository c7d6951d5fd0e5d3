/// <summary>
/// Seven sub-item pick modes numbered 0 to 6; a zeroed field reads Disabled.
/// </summary>
public enum AudioPickSubItemMode
{
    Disabled = 0,
    Random = 1,
    RandomNotSameTwice = 2,
    Sequence = 3,
    SequenceWithRandomStart = 4,
    AllSimultaneously = 5,
    TwoSimultaneously = 6,
}
