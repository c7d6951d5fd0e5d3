using UnityEngine;

// The mission results page ("Mission", shown by GameStatus after the player dies): the current mission's tasks, the ones
// completed in the run animate to complete, a task may be skipped for the mission's TaskSkipCost in gems; Next leads on to the friends'
// leaderboard ("GameOverLeaderboard"), whose Next goes to "GameOver".
// (No page of the repo served this; written from GameStatus, MissionManager and MissionTaskDisplay.)
public class MenuPageScrollMission : MenuPageScroll
{
	public MissionTaskDisplay _missionTaskDisplayPrefab;
	public Transform _missionContainer;
	public UILabel _titleLabel;

	private MissionTaskDisplay[] _missionTaskDisplays;

	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);
		var mission = MissionManager.instance.CurrentMission;
		_titleLabel.text = mission.Name;
		if (_missionTaskDisplays == null)
		{
			_missionTaskDisplays = new MissionTaskDisplay[mission.Tasks.Count];
			for (int i = 0; i < _missionTaskDisplays.Length; i++)
			{
				var display = (MissionTaskDisplay)Object.Instantiate(_missionTaskDisplayPrefab);
				display.transform.parent = _missionContainer;
				display.transform.localScale = _missionTaskDisplayPrefab.transform.localScale;
				display.transform.localPosition = new Vector3(0f, -i * _missionTaskDisplayPrefab.Height, 0f);
				display.gameObject.SetActive(true);
				display.ConfigureSkipButton(this, "ButtonSkip_Click");
				_missionTaskDisplays[i] = display;
			}
		}
		for (int i = 0; i < _missionTaskDisplays.Length; i++)
		{
			var task = mission.Tasks[i];
			_missionTaskDisplays[i].UpdateState(task, task.HasPlayerBeenRewarded);
			if (_missionTaskDisplays[i]._buttonSkip != null) { _missionTaskDisplays[i]._buttonSkip.Context = i; }
		}
	}

	protected override void OnAfterShow(MenuPageStackDirection direction)
	{
		base.OnAfterShow(direction);
		var mission = MissionManager.instance.CurrentMission;
		for (int i = 0; i < _missionTaskDisplays.Length; i++)
		{
			if (mission.Tasks[i].IsComplete && !mission.Tasks[i].HasPlayerBeenRewarded)
			{
				_missionTaskDisplays[i].GetUpdateStateToCompleteAnimation(mission.Tasks[i]).play();
			}
		}
	}

	private void ButtonSkip_Click(int taskIndex)
	{
		var mission = MissionManager.instance.CurrentMission;
		var task = mission.Tasks[taskIndex];
		if (task.IsComplete || !task.CanBeSkipped) { return; }
		if (PurchaseManager.instance.TryDecrementCurrencyOrOrPromptForCurrencyPack(CurrencyType.Gems, mission.TaskSkipCost))
		{
			task.TryComplete(true);
			_missionTaskDisplays[taskIndex].GetUpdateStateToCompleteAnimation(task).play();
		}
	}

	private void ButtonNext_Click()
	{
		MenuPageManager.ShowMenu("GameOverLeaderboard");
	}
}
