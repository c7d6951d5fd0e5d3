/// <summary>
/// Outcome of showing a video: success, cancelled or failed.
/// </summary>
public enum ShowVideoResult
{
    Success,
    Cancelled,
    Failed,
}
