// Boot part of the scenes: scene 0 (MainLevelLoader, the early loader with LocalizationManager and SplashScreenManager,
// the inactive main manager loader) and the start-up objects of scene 1 (Startup, MenuPageMainKickStarter, the managers that
// answer CanBeInstantiated=false).
// Manager prefabs are named by class: a manager whose class is not in the build is left out with a line saying so.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    static readonly Assembly GameAssembly = typeof(SingletonMonoBehaviour<>).Assembly;

    // The prefabs of _sylatroPrefabLoader_Main, one a line: the components of each (first = prefab name).
    // RewardManager, NewsManager and PushNotificationManager answer CanBeInstantiated=false, so the loader skips them.
    static readonly string[][] MainManagerPrefabs =
    {
        new[] { "SettingsManager", "SessionTimer" },
        new[] { "SettingsUpdateManager" },
        new[] { "AnalyticsManager" },
        new[] { "PurchaseManager" },
        new[] { "AdvertisingManager" },
        new[] { "AchievementManager" },
        new[] { "ScoreManager" },
        new[] { "ParseManager" },
        new[] { "FacebookSylatroManager" },
        new[] { "RewardManager" },
        new[] { "NewsManager" },
        new[] { "PushNotificationManager" },
    };

    // Inspector values of the manager prefabs: TYPE.FIELD -> value.
    static readonly Dictionary<string, Func<object>> ManagerFields = new Dictionary<string, Func<object>>
    {
        { "PurchaseManager._itemTypeDataConfiguration", () => Resources.Load<TextAsset>("ItemTypeData") },
    };

    static partial void BuildLoaderManagers()
    {
        GameObject early = new GameObject("_sylatroPrefabLoader_Early");
        early.AddComponent<SylatroMultiLevelGameObjectManager>()._gameObjectPrefabs = new[] { LocalizationManagerPrefab(), SplashScreenManagerPrefab() };

        GameObject main = new GameObject("_sylatroPrefabLoader_Main");
        main.SetActive(false);
        List<GameObject> prefabs = new List<GameObject>();
        foreach (string[] components in MainManagerPrefabs)
        {
            GameObject prefab = ManagerPrefab(components);
            if (prefab != null && components[0] == "ParseManager") WireParseManager(prefab);
            if (prefab != null) prefabs.Add(prefab);
        }
        SylatroMultiLevelGameObjectManager mainLoader = main.AddComponent<SylatroMultiLevelGameObjectManager>();
        mainLoader._gameObjectPrefabs = prefabs.ToArray();

        new GameObject("MainLevelLoader").AddComponent<MainLevelLoader>()._sylatroPrefabLoader_Main = mainLoader;
    }

    static partial void BuildGameplayManagers()
    {
        new GameObject("Startup").AddComponent<Startup>();
        new GameObject("MenuPageMainKickStarter").AddComponent<MenuPageMainKickStarter>();
        // settings and rewards: scene objects, not loader prefabs (CanBeInstantiated=false; PushNotificationManager's static _isFirstStart
        // guards against the scene loading again, and they need the main level's lifetime for OnSettingsUpdated and resume)
        new GameObject("NewsManager").AddComponent<NewsManager>();
        new GameObject("PushNotificationManager").AddComponent<PushNotificationManager>();
        new GameObject("RewardManager").AddComponent<RewardManager>();
    }

    static GameObject LocalizationManagerPrefab()
    {
        GameObject prefab = Prefab.Create("LocalizationManager");
        prefab.AddComponent<Localization>().languages = new[] { Resources.Load<TextAsset>("English") };
        prefab.AddComponent<LocalizationManager>();
        return prefab;
    }

    static GameObject SplashScreenManagerPrefab()
    {
        GameObject prefab = Prefab.Create("SplashScreenManager");
        prefab.AddComponent<Camera>();
        prefab.AddComponent<SplashScreenManager>();
        return prefab;
    }

    // A prefab holding the named components, or null (with a line) when one of the classes is not in the build.
    static GameObject ManagerPrefab(string[] components)
    {
        Type[] types = new Type[components.Length];
        for (int i = 0; i < components.Length; i++)
        {
            types[i] = GameAssembly.GetType(components[i]);
            if (types[i] == null)
            {
                Console.WriteLine("Scenes: " + components[0] + " is not in the build, its prefab is left out");
                return null;
            }
        }
        GameObject prefab = Prefab.Create(components[0]);
        foreach (Type type in types)
        {
            Component component = prefab.GetComponent(type) ?? prefab.AddComponent(type);
            foreach (KeyValuePair<string, Func<object>> field in ManagerFields)
                if (field.Key.StartsWith(type.Name + "."))
                    type.GetField(field.Key.Substring(type.Name.Length + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .SetValue(component, field.Value());
        }
        return prefab;
    }
}
