/// <summary>
/// Kinds of random text line, explicitly numbered 0 to 2.
/// </summary>
public enum RandomQuipType
{
    Quip = 0,
    Hint = 1,
    GamePause = 2,
}
