/// <summary>
/// Byte-sized type tags: String 0, Int32 1, Float 2, Unsupported 255.
/// </summary>
public enum SettingDataType : byte
{
    String,
    Int32,
    Float,
    Unsupported = 255,
}
