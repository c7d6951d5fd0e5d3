/*
 * Handles a reward by consuming it, and keeps a readiness flag that the base class reads before it
 * passes on the next reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RewardManager : RewardManagerBase, ISylatroManager
{
	void ISylatroManager.SetupPreInstantiation() { }
	bool ISylatroManager.CanBeInstantiated { get { return false; } }

	private bool _isReadyForNextReward = true;

	protected override bool IsReadyForNextReward { get { return _isReadyForNextReward; } }

	protected override List<ItemType> GetAllowedItemTypes()
	{
		return null;
	}

	protected override void ProcessRewardItem(RewardItem rewardItem, bool isDailyReward)
	{
		// The flag is cleared before consuming and set again inside ProcessRewardItemInternal.
		// Because the work is synchronous, it is normally true again by the time this returns.
		_isReadyForNextReward = false;
		ProcessRewardItemInternal(rewardItem, isDailyReward);
	}

	private IEnumerator ProcessRewardItemWhenSceneLoaded(string sceneName, RewardItem rewardItem, bool isDailyReward)
	{
		// Polls once per fixed update until the loaded scene's name matches, then processes the
		// reward.
		while (Application.loadedLevelName != sceneName)
		{
			yield return new WaitForFixedUpdate();
		}
		ProcessRewardItemInternal(rewardItem, isDailyReward);
	}

	private void ProcessRewardItemInternal(RewardItem rewardItem, bool isDailyReward)
	{
		rewardItem.Consume();
		_isReadyForNextReward = true;
	}
}
