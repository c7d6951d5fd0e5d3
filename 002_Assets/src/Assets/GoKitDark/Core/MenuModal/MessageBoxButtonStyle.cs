/// <summary>
/// Message box button layouts: a Yes/No or Ok/Cancel pair, or a single Yes or Ok.
/// </summary>
public enum MessageBoxButtonStyle
{
    YesNo,
    OkCancel,
    Yes,
    Ok,
}
