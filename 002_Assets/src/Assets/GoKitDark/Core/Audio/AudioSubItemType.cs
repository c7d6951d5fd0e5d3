/// <summary>
/// Two sub-item kinds, Clip 0 and Item 1; an unset value reads Clip.
/// </summary>
public enum AudioSubItemType
{
    Clip = 0,
    Item = 1,
}
