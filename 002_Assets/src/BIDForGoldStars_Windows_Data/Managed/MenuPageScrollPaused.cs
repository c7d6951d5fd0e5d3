/*
 * Drives the pause menu, a tabbed scrollable page with Missions and Help tabs plus home, restart
 * and resume buttons. When tabs are populated, the Missions tab gets three stacked task displays
 * and the Help tab gets a skills header followed by one help entry per skill item. Before every
 * showing, RefreshMission fills those task displays from the current mission. It shows them only
 * in endless mode and the arcade container only in arcade mode, labels the Missions tab with the
 * mission name and switches to that tab.
 */
using UnityEngine;
using System;

public class MenuPageScrollPaused : MenuPageScrollableTabbed
{
     public SkillHelpDisplay _skillHelpDisplayPrefab;

     public UIAlign[] _dividers;

     public UIAlign _missionContainer;

     public MissionTaskDisplay _missionTaskDisplayPrefab;

     public Transform _arcadeModeDisplayContainer;

     private MissionTaskDisplay[] _missionTaskDisplaysCurrent;

     protected override void OnBeforeShow(MenuPageStackDirection direction)
    {
        base.OnBeforeShow(direction);
        RefreshMission();
    }

     private void RefreshMission()
    {
        // Each failed check logs and returns, leaving the displays, the tab label and the current
        // tab as they were.
        if (MissionManager.instance == null)
        {
            Log.Error(this, "MissionManager instance not found.");
            return;
        }
        if (MissionManager.instance.CurrentMission == null)
        {
            Log.Error(this, "Current mission not found.");
            return;
        }
        if (MissionManager.instance.CurrentMission.Tasks.Count != 3)
        {
            Log.Error(this, "3 mission tasks for current mission do not exist.");
            return;
        }
        for (int i = 0; i < MissionManager.MISSION_TASK_MIN_MAX; i++)
        {
            // Indexes the array built by PopulateMissionsTab, so the Missions tab must already be
            // populated; task i goes to display i, and display 0 sits at the top of the stack.
            _missionTaskDisplaysCurrent[i].UpdateState(MissionManager.instance.CurrentMission.Tasks[i], true);
            _missionTaskDisplaysCurrent[i].gameObject.SetActive(MatchSetup.GameMode == ItemType.GameModeEndless);
        }
        _arcadeModeDisplayContainer.gameObject.SetActive(MatchSetup.GameMode == ItemType.GameModeArcade);
        var tab = GetTabConfiguration("Missions");
        tab._button._buttonLabel.text = MissionManager.instance.CurrentMission.Name;
        ResizeTabUnderlineToFitTab(tab);
        // The switch happens only when another tab is current, and it passes true so the scroll
        // contents are recalculated for the Missions tab.
        if (CurrentTab != tab)
        {
            ShowTabImmediate(tab, true);
        }
    }

     protected override void ShowTabImmediate(TabConfiguration tab, bool recalculateScrollContents)
    {
        base.ShowTabImmediate(tab, recalculateScrollContents);
        // Only the Missions tab retitles the page; other tabs leave the title untouched here.
        if (tab._name == "Missions")
        {
            _titleLabel.LocalizeText("MENU_PAUSED_TITLE");
        }
    }

     private void OnApplicationPause(bool didPause)
    {
        // The realignment runs only on resume, and it is deferred one frame through CallNextFrame
        // instead of running inside the pause callback.
        if (!didPause)
        {
            ZensaLor.ActionUtils.CallNextFrame(this, AlignChildren);
        }
    }

     private void ButtonHome_Click()
    {
        GameStatus.instance.ExitGame();
    }

     private void ButtonRestart_Click()
    {
        GameStatus.instance.RestartGame();
    }

     private void ButtonPlay_Click()
    {
        GameStatus.instance.UnpauseGame();
    }

     /// <summary>
     /// The back action resumes the game instead of leaving the page.
     /// </summary>
     protected override void ButtonBack_Click()
    {
        ButtonPlay_Click();
    }

     protected override void PopulateTab(TabConfiguration tab)
    {
        if (tab._name == "Help")
        {
            PopulateHelpTab(tab);
        }
        else if (tab._name == "Missions")
        {
            PopulateMissionsTab(tab);
        }
        else
        {
            base.PopulateTab(tab);
        }
    }

     private void PopulateMissionsTab(TabConfiguration tab)
    {
        // Displays are created bottom-up: index 2 at y 0, index 1 one prefab height up and index 0
        // two heights up. With Height 100 they sit at 0, 100 and 200, so task 0 is on top.
        _missionTaskDisplaysCurrent = new MissionTaskDisplay[3];
        Vector3 localPosition = Vector3.zero;
        _missionTaskDisplaysCurrent[2] = InstantiateMissionTaskDisplay(_missionContainer.transform, localPosition);
        localPosition.y += _missionTaskDisplayPrefab.Height;
        _missionTaskDisplaysCurrent[1] = InstantiateMissionTaskDisplay(_missionContainer.transform, localPosition);
        localPosition.y += _missionTaskDisplayPrefab.Height;
        _missionTaskDisplaysCurrent[0] = InstantiateMissionTaskDisplay(_missionContainer.transform, localPosition);
    }

     private MissionTaskDisplay InstantiateMissionTaskDisplay(Transform parentTransform, Vector3 localPosition)
    {
        var missionTaskDisplay = (MissionTaskDisplay) UnityEngine.Object.Instantiate(_missionTaskDisplayPrefab);
        missionTaskDisplay.transform.parent = parentTransform;
        missionTaskDisplay.transform.localScale = _missionTaskDisplayPrefab.transform.localScale;
        missionTaskDisplay.transform.localPosition = localPosition;
        missionTaskDisplay.RemoveSkipButton();
        return missionTaskDisplay;
    }

     private void PopulateHelpTab(TabConfiguration tab)
    {
        var header = InstantiateHeader(tab, "MENU_GENERIC_CATEGORY_SKILLS");
        tab.Elements.Add(header);
        // One help entry per skill item, appended after the header in enumeration order.
        foreach (ItemType itemType in UpgradableItem.Skill.Items)
        {
            var element = InstantiateSkillHelpDisplay(tab, itemType);
            tab.Elements.Add(element);
        }
    }

     private SkillHelpDisplay InstantiateSkillHelpDisplay(TabConfiguration tab, ItemType skill)
    {
        var skillDisplay = (SkillHelpDisplay) UnityEngine.Object.Instantiate(_skillHelpDisplayPrefab);
        skillDisplay.transform.parent = tab._content.transform;
        skillDisplay.transform.localScale = _skillHelpDisplayPrefab.transform.localScale;
        skillDisplay.Initialize(skill);
        skillDisplay.gameObject.SetActive(true);
        return skillDisplay;
    }

     public override void AlignChildren()
    {
        base.AlignChildren();
        foreach (UIAlign align in _dividers)
        {
            // Hides each active divider whose RelativeOffset.x is 2 or more; nothing here
            // reactivates it, so a hidden divider stays hidden on later alignments.
            if (align.gameObject.activeSelf && align.RelativeOffset.x >= 2f)
            {
                align.gameObject.SetActive(false);
            }
        }
    }
}
