using System;

// Store area: the Android product store; no own activity/input box UI, so the native Etcetera dialogs are used.
public static partial class SylatroConfigurationAndroid
{
    public static IProductStoreHandler GetProductStoreHandler()
    {
        return new ProductStoreHandlerAndroidGooglePlay();
    }
}

public static partial class SylatroConfiguration
{
    public static readonly Func<IActivityDialogHandler> ActivityDialogHandler = null;
    public static readonly Action<InputBox> InputBoxDisplayHandler = null;
}
