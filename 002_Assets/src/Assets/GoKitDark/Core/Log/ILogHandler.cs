/// <summary>
/// Sink for log messages at debug, warning and error severity.
/// </summary>
public interface ILogHandler
{
    void LogDebug(string message);
    void LogWarning(string message);
    void LogError(string message);
}
