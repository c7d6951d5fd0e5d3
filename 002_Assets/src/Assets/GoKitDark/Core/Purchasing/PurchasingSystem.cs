/// <summary>
/// Store backends a handler can report: test bench, iOS StoreKit or Google Play.
/// </summary>
public enum PurchasingSystem
{
    TestBench,
    IOS_StoreKit,
    Android_GooglePlay,
}
