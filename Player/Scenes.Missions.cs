// Missions part of scene 1: the MissionManager with its MissionMap (mission files from Resources/Missions), the TutorialController
// with its steps (inactive widgets under the UI camera, filled as the inspector does). StatisticsManager is built by BuildScores,
// as ZombitsuScoreManager reads it on Awake (here only if that builder did not).
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    static readonly string[] MissionFiles = { "Mission001", "Mission002", "Mission003" };

    static partial void BuildMissions()
    {
        if (Object.FindObjectOfType(typeof(StatisticsManager)) == null) new GameObject("StatisticsManager").AddComponent<StatisticsManager>();

        GameObject missions = new GameObject("MissionManager");
        MissionMap map = missions.AddComponent<MissionMap>();
        map._missions = Array.ConvertAll(MissionFiles, f => Resources.Load<TextAsset>("Missions/" + f));
        map._missionArcade = Resources.Load<TextAsset>("Missions/MissionArcade");
        missions.AddComponent<MissionManager>()._missionMap = map;

        // The mission rows measure their labels and change their icons' sprites: the row prefabs of the Paused and Mission pages
        // get a font and a blank atlas.
        UIAtlas atlas = Child(s_uiRoot, "MissionAtlas").AddComponent<UIAtlas>();
        UIFont font = Child(s_uiRoot, "MissionFont").AddComponent<UIFont>();
        MenuPageScrollPaused paused = PageNamed<MenuPageScrollPaused>("Paused");
        MenuPageScrollMission results = PageNamed<MenuPageScrollMission>("Mission");
        foreach (MissionTaskDisplay row in new[] { paused != null ? paused._missionTaskDisplayPrefab : null, results != null ? results._missionTaskDisplayPrefab : null })
            if (row != null)
            {
                foreach (UISprite sprite in row.GetComponentsInChildren<UISprite>(true)) if (sprite.atlas == null) sprite.atlas = atlas;
                foreach (UILabel label in row.GetComponentsInChildren<UILabel>(true)) if (label.font == null) label.font = font;
            }

        GameObject tutorials = Child(s_uiCamera, "Tutorials");
        TutorialStepMana mana = Step<TutorialStepMana>(tutorials, "TUTORIAL_MANA");
        mana._title2.text = "TUTORIAL_MANA_2";
        mana._iterationsMax = 1;
        new GameObject("TutorialController").AddComponent<TutorialController>()._tutorials = new TutorialStep[]
        {
            Step<TutorialStepTurn>(tutorials, "TUTORIAL_TURN"),
            SkillStep(tutorials, TutorialController.TutorialType.Jump, ItemType.SkillJump),
            SkillStep(tutorials, TutorialController.TutorialType.Attack, ItemType.SkillSwordSwingAttack),
            mana,
            Step<TutorialStepDoubleJump>(tutorials, "TUTORIAL_DOUBLE_JUMP"),
            Step<TutorialStepHammerChopAttack>(tutorials, "TUTORIAL_HAMMER_CHOP"),
            Step<TutorialStepDragonDashAttack>(tutorials, "TUTORIAL_DRAGON_DASH"),
            Step<TutorialStepUppercutAttack>(tutorials, "TUTORIAL_UPPERCUT"),
            Step<TutorialStepWallJumpAttack>(tutorials, "TUTORIAL_WALL_JUMP"),
            SkillStep(tutorials, TutorialController.TutorialType.Chop360Attack, ItemType.Skill360ChopAttack),
        };
    }

    // A step: an inactive widget group with its title (a localised key) and one widget for each widget list it highlights.
    static T Step<T>(GameObject parent, string title) where T : TutorialStep
    {
        GameObject go = Child(parent, typeof(T).Name);
        go.SetActive(false);
        T step = go.AddComponent<T>();
        Wire(step, 1);
        if (title != null) step._title.gameObject.AddComponent<UILocalizeAndScale>()._key = title;
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            if (field.FieldType == typeof(UIWidget[]) && field.Name != "_buttons")
                field.SetValue(step, new UIWidget[] { Child(go, field.Name.TrimStart('_')).AddComponent<UISprite>() });
        return step;
    }

    static TutorialStepGenericSkill SkillStep(GameObject parent, TutorialController.TutorialType type, ItemType skill)
    {
        TutorialStepGenericSkill step = Step<TutorialStepGenericSkill>(parent, null);
        step.name = "TutorialStep" + type;
        step._tutorialType = type;
        step._skill = skill;
        return step;
    }

}
