/*
 * Shows one special-move label at a time, chosen from attack-hit events and from combo totals when
 * a combo ends. Each hit is checked against a fixed priority list: revenge kills, enemy-on-enemy
 * kills, long chains of triggered hits, door breaks, environmental deaths, chops after an
 * uppercut, and several kills from one dragon dash. A separate counter tracks gibbing hits from a
 * single attack. The label slides in from the right, a delayed call fades it out 3 s later, and
 * every notification that arrives while the label is enabled is dropped.
 */
using System;
using ZensaLor;
using UnityEngine;

public class SpecialMoveNotification : MonoBehaviour
{
	public UILabel _labelSpecialMove;
	private AbstractGoTween _tween;
	/// <summary>
	/// int.MinValue marks that no attack is being tracked.
	/// </summary>
	private int _lastDragonDashAttackId = int.MinValue;
	private int _lastDragonDashAttackIdHitCount = int.MinValue;
	private int _lastGibAttackId = int.MinValue;
	private int _lastGibAttackIdGibCount = int.MinValue;

	private bool IsBusy
	{
		get
		{
			// The label's enabled flag doubles as the busy state; it stays true from
			// ShowNotification until the fade-out completes.
			return this._labelSpecialMove.enabled;
		}
	}

	private void Awake()
	{
		AttackHit.OnAttackHit += new Action<AttackHit>(this.AttackHit_OnAttackHit);
		ZombitsuScoreManager.OnComboEnded += new Action<int, int>(this.ZombitsuScoreManager_OnComboEnded);
		this._labelSpecialMove.enabled = false;
	}

	private void OnDestroy()
	{
		AttackHit.OnAttackHit -= new Action<AttackHit>(this.AttackHit_OnAttackHit);
		ZombitsuScoreManager.OnComboEnded -= new Action<int, int>(this.ZombitsuScoreManager_OnComboEnded);
	}

	private void OnDisable()
	{
		// Disabling the label clears the busy state, and stopping the tween drops any slide or
		// fade in progress.
		this._labelSpecialMove.enabled = false;
		this.StopTween();
	}

	private void ShowNotification(string message)
	{
		if (this.IsBusy)
		{
			return;
		}
		this._labelSpecialMove.color = Color.white;
		this._labelSpecialMove.enabled = true;
		this._labelSpecialMove.alpha = 1f;
		this._labelSpecialMove.LocalizeText(message);
		// The label starts one screen width to the right and slides to x 0 in 0.3 s with a BackOut
		// overshoot, keeping its y.
		this._labelSpecialMove.transform.SetLocalPosition((float)Screen.width, float.PositiveInfinity, float.PositiveInfinity);
		this._tween = this._labelSpecialMove.transform.LocalPositionTo(0.3f, new Vector3(0f, this._labelSpecialMove.transform.localPosition.y, 0f), false, true, new GoEaseType?(GoEaseType.BackOut), null);
		this._tween.setOnCompleteHandler(delegate(AbstractGoTween tween)
		{
			this.StopTween();
		});
		// The fade starts 3 s after the show call, whether or not the slide has finished.
		ActionUtils.CallDelayed(this, 3f, delegate
		{
			this.HideMessage();
		});
	}

	private void HideMessage()
	{
		this._labelSpecialMove.transform.localEulerAngles = Vector3.zero;
		// A 0.3 s fade to transparent; only when it completes is the label disabled, which frees
		// the notifier.
		this._tween = this._labelSpecialMove.AlphaTo(0.3f, 0f, false, true, null, null);
		this._tween.setOnCompleteHandler(delegate(AbstractGoTween TweenFOV)
		{
			this._labelSpecialMove.enabled = false;
			this.StopTween();
		});
	}

	private void StopTween()
	{
		if (this._tween != null)
		{
			this._tween.destroy();
		}
		this._tween = null;
	}

	private void AttackHit_OnAttackHit(AttackHit attackHit)
	{
		if (this.IsBusy || !PerformanceManager.ShowSpecialMoveNotifications)
		{
			return;
		}
		// Hits on enemies the player never touched are ignored, as are hits on the player.
		if (attackHit.Receiver is ObstacleEnemy && !((ObstacleEnemy)attackHit.Receiver).HasBeenAttackedByPlayer)
		{
			return;
		}
		if (attackHit.Receiver is PlayerController)
		{
			return;
		}
		string text = null;
		// Gibbing hits are counted per attack id: three from attack 7 count 1, 2, 3 and show
		// CHOP_SUEY. The count then drops to int.MinValue, so attack 7 cannot reach 3 again. A
		// non-gibbing hit from another attack resets the count to 0.
		if (this._lastGibAttackId == attackHit.AttackId)
		{
			if (this.IsGibAttackHit(attackHit))
			{
				this._lastGibAttackIdGibCount++;
			}
		}
		else if (this.IsGibAttackHit(attackHit))
		{
			this._lastGibAttackId = attackHit.AttackId;
			this._lastGibAttackIdGibCount = 1;
		}
		else
		{
			this._lastGibAttackIdGibCount = 0;
		}
		if (this._lastGibAttackIdGibCount == 3)
		{
			this._lastGibAttackIdGibCount = int.MinValue;
			text = "NOTIFICATION_CHOP_SUEY";
		}
		// The checks below run in priority order, and the first one that matches replaces any
		// chop-suey text. REVENGE is a kill where the victim had earlier attacked the killer.
		if (attackHit.IsKillHit && attackHit.Sender is IAttackHitReceiver && attackHit.Receiver is IAttackHitSender && ((IAttackHitReceiver)attackHit.Sender).HasBeenAttackedBy((IAttackHitSender)attackHit.Receiver))
		{
			text = "NOTIFICATION_REVENGE";
		}
		else if (attackHit.IsKillHit && attackHit.Receiver is ObstacleEnemy && attackHit.Sender is ObstacleEnemy && this.IsEnemySpecialAttack(attackHit.AttackType))
		{
			text = "NOTIFICATION_COLLATERAL_DAMAGE";
		}
		else if (this.IsPingPongAttackHit(attackHit))
		{
			text = "NOTIFICATION_PING_PONG";
		}
		else if (attackHit.Receiver is ObstacleFixedDoor && attackHit.Sender is ObstacleEnemy)
		{
			text = "NOTIFICATION_DOOR_BREAKER";
		}
		else if (attackHit.AttackType == AttackType.KnockedOffLedge)
		{
			text = "NOTIFICATION_HANG_TIME";
		}
		else if (attackHit.AttackType == AttackType.KnockedIntoInstantKillTriggerLava)
		{
			text = "NOTIFICATION_ZOMBBQ";
		}
		else if (attackHit.AttackType == AttackType.KnockedIntoInstantKillTriggerWater)
		{
			text = "NOTIFICATION_FLOATIES";
		}
		else if (attackHit.AttackType == AttackType.KnockedIntoInstantKillTriggerSpikes)
		{
			text = "NOTIFICATION_SHISHKAZOMBIE";
		}
		else if (attackHit.AttackType == AttackType.HammerChop && attackHit.Receiver.HasBeenAttackedBy(AttackType.Uppercut))
		{
			EnemyType enemyType = ((ObstacleEnemy)attackHit.Receiver)._enemyType;
			// The drunk zombie variants get their own label.
			bool flag = enemyType == EnemyType.ZombieDrunk || enemyType == EnemyType.ZombieDrunkMolotov;
			text = ((!flag) ? "NOTIFICATION_SLAM_DUNK" : "NOTIFICATION_SLAM_DRUNK");
		}
		else if (attackHit.AttackType == AttackType.Chop360 && attackHit.Receiver.HasBeenAttackedBy(AttackType.Uppercut))
		{
			text = "NOTIFICATION_BRUCE_LEE";
		}
		else if (attackHit.IsKillHit)
		{
			int attackId;
			if (this.TryGetAttackIdFromTriggerOrLastAttackHit(attackHit, AttackType.DragonDash, out attackId))
			{
				// Dragon-dash kills are counted per dash id, including kills by hits the dash
				// triggered. The first kill sets the count to 0, so STRIKE fires on the fourth
				// kill from one dash, and then tracking resets.
				if (attackId == this._lastDragonDashAttackId)
				{
					this._lastDragonDashAttackIdHitCount++;
				}
				else
				{
					this._lastDragonDashAttackId = attackId;
					this._lastDragonDashAttackIdHitCount = 0;
				}
				if (this._lastDragonDashAttackIdHitCount == 3)
				{
					this._lastDragonDashAttackIdHitCount = 0;
					this._lastDragonDashAttackId = int.MinValue;
					text = "NOTIFICATION_STRIKE";
				}
			}
		}
		if (text != null)
		{
			this.ShowNotification(text);
		}
	}

	private bool IsGibAttackHit(AttackHit attackHit)
	{
		ObstacleEnemy obstacleEnemy = attackHit.Receiver as ObstacleEnemy;
		return obstacleEnemy != null && obstacleEnemy.LastAttackHitCausedGibs;
	}

	private void ZombitsuScoreManager_OnComboEnded(int comboHits, int comboKills)
	{
		if (this.IsBusy || !PerformanceManager.ShowSpecialMoveNotifications)
		{
			return;
		}
		string text = null;
		// Thresholds are checked from the top: 120 hits gives OBLITERATOR, 75 gives DEVASTATOR,
		// and under 60 gives nothing. Kill counts are not used.
		if (comboHits >= 100)
		{
			text = "NOTIFICATION_OBLITERATOR";
		}
		else if (comboHits >= 60)
		{
			text = "NOTIFICATION_DEVASTATOR";
		}
		if (text != null)
		{
			this.ShowNotification(text);
		}
	}

	private bool TryGetAttackIdFromTriggerOrLastAttackHit(AttackHit attackHit, AttackType attackType, out int attackId)
	{
		if (attackHit.AttackType == attackType)
		{
			attackId = attackHit.AttackId;
		}
		else
		{
			// Only the first trigger in the chain is compared, not the links in between.
			AttackHit firstTriggerAttackHit = attackHit.FirstTriggerAttackHit;
			if (firstTriggerAttackHit != null && firstTriggerAttackHit.AttackType == attackType)
			{
				attackId = firstTriggerAttackHit.AttackId;
			}
			else
			{
				attackId = int.MinValue;
			}
		}
		// Returns false only when no matching id was found, which is signalled by int.MinValue.
		return attackId != int.MinValue;
	}

	private bool IsEnemySpecialAttack(AttackType attackType)
	{
		switch (attackType)
		{
		case AttackType.EnemyJump:
		case AttackType.EnemyMolotov:
		case AttackType.EnemySwordSwing:
			return true;
		default:
			return false;
		}
	}

	private bool IsPingPongAttackHit(AttackHit attackHit)
	{
		if (attackHit.TriggerAttackHit == null)
		{
			return false;
		}
		// Walks at most 3 links up the trigger chain and returns true when the chain is at least 3
		// deep; for example, A triggers B, B triggers C, and C triggers this hit.
		int depth = 0;
		int pingPongDepth = 3;
		while (attackHit.TriggerAttackHit != null && depth < pingPongDepth)
		{
			depth++;
			attackHit = attackHit.TriggerAttackHit;
		}
		return depth >= pingPongDepth;
	}
}
