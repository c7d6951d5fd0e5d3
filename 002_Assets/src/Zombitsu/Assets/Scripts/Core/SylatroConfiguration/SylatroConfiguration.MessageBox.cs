using System;

// Message boxes show on the NGUI MenuPageMessageBox (it falls back to the native alert until the menu scene is awake).
public static partial class SylatroConfiguration
{
    public static readonly Action<MessageBox> MessageBoxDisplayHandler = MenuPageMessageBox.SylatroConfiguration_MessageBoxDisplayHandler;
}
