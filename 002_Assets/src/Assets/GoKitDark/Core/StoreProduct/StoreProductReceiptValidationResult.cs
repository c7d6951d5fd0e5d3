/// <summary>
/// Receipt validation outcomes numbered 0 to 3, including a timeout.
/// </summary>
public enum StoreProductReceiptValidationResult
{
    Valid = 0,
    Invalid = 1,
    Error = 2,
    TimeOut = 3,
}
