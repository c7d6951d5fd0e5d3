using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Platform-neutral game configuration (log levels, languages, settings key rules, item data handlers).
public static partial class SylatroConfiguration
{
    public static readonly LogLevel LOG_LEVEL_DEVELOPMENT = LogLevel.Debug;
    public static readonly LogLevel LOG_LEVEL_PRODUCTION = LogLevel.Warning;
    public static bool LOG_TIME = false;

    public static readonly SystemLanguage[] LOCALIZATIONMANAGER_SUPPORTED_LANGUAGES = { SystemLanguage.English };

    // Written by the game itself (SettingsManager.SetReadOnlySetting*), never by a server settings update.
    public static readonly IEnumerable<string> SETTINGSMANAGER_READONLY_SETTING_KEYS = new string[] { "INSTALLED_DATE", "INSTALLED_VERSION" };
    public static readonly IEnumerable<string> SETTINGSMANAGER_WRITEONCE_SETTING_KEYS = new string[0];
}
