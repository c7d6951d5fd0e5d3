/// <summary>
/// Log severities with implicit values 0 to 3, where Disabled is the highest.
/// </summary>
public enum LogLevel
{
    Debug,
    Warning,
    Error,
    Disabled
}
