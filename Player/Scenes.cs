// The scene builders: Unity's scene files are not in the project, so the start builds scenes 0 and 1 in code, as the game's code implies.
// Each area fills its own part in a file of its own (Scenes.<Area>.cs).
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene(0, "Loader", BuildLoader);
        Engine.RegisterScene(1, "Main", BuildMain);
    }

    static void BuildLoader()
    {
        BuildLoaderManagers();
    }

    static void BuildMain()
    {
        BuildMenus();
        BuildLevel();
        BuildPlayer();
        BuildGameplayManagers();
        BuildStore();
        BuildScores();
        BuildMissions();
    }

    static partial void BuildLoaderManagers();
    static partial void BuildMenus();
    static partial void BuildLevel();
    static partial void BuildPlayer();
    static partial void BuildGameplayManagers();
    static partial void BuildStore();
    static partial void BuildScores();
    static partial void BuildMissions();
}
