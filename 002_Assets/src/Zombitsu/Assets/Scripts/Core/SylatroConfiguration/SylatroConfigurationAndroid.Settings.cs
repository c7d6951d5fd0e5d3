public static partial class SylatroConfigurationAndroid
{
    public static ISettingsStorageHandler GetSettingsStorageHandler()
    {
        // Each call builds a new handler, so two calls give two separate instances.
        return new CloudPrefsSettingsStorageHandler();
    }
}
