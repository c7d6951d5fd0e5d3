/*
 * Wraps a door that certain attacks can smash open and whose open state is saved and restored. A
 * successful attack marks the obstacle dead, records the attack id and hands the hit to the door
 * controller. Targeting and center position come from the door's box collider.
 */
using UnityEngine;
using System.Collections;
using ZensaLor;

public class ObstacleFixedDoor : ObstacleFixed, IAttackHitReceiver
{	
	const int STATE_KEY_IS_DOOR_OPEN = 1;
	
	public DoorController _doorController;
	int _lastAttackId = int.MinValue;
	
	protected override void Initialize ()
	{
		base.Initialize ();
		_doorController.SetParent(this);
	}

	public override Hashtable GetState ()
	{
		// Only a door that isn't closed produces state; a closed door yields null.
		if (_doorController.State != DoorController.DoorState.Closed)
		{
			return new Hashtable(1) {
				{ STATE_KEY_IS_DOOR_OPEN, true }
			};
		}
		
		return null;
	}

	public override void SetState (Hashtable state)
	{
		// A missing key reads as false, leaving the door as it is.
		bool isDoorOpen = state.GetValue(STATE_KEY_IS_DOOR_OPEN, false);
		
		if (isDoorOpen)
		{
			_doorController.OpenDoorsImmediate();
		}
	}
		
	protected override Collider GetTargetingCollider ()
	{
		return _doorController.BoxCollider;
	}
	
	public bool ReceiveAttack (AttackHit attackHit)
	{	
		// Refused if the door isn't closed, is already smashed, or the attack type can't smash it.
		if (_doorController.State != DoorController.DoorState.Closed || IsDead || IsDoorSmashableAttackType(attackHit.AttackType) == false)
			return false;
		
		IsDead = true;
		_lastAttackId = attackHit.AttackId;
		_doorController.AttackDoors(attackHit);
		return true;
	}
	
	bool IsDoorSmashableAttackType(AttackType attackType)
	{
		switch(attackType)
		{
		case AttackType.DragonDash:
		case AttackType.KnockedIntoEnemy:
		case AttackType.PowerupBomb:
			return true;
		default:
			return false;
		}
	}

	public bool CanBeAttackedWithAttackHit(AttackHit attackHit)
	{
		return !IsDead && CanBeAttackedWithAttackId(attackHit.AttackId);
	}

	/// <summary>
	/// Only the attack id that smashed the door is refused here.
	/// </summary>
	public bool CanBeAttackedWithAttackId (int attackId)
	{
		return _lastAttackId != attackId;
	}

	public float HitPoints {
		get {
			// One hit point: alive until smashed.
			return IsDead ? 0 : 1;
		}
	}

	public bool IsGrounded {
		get { return true; }
	}

	bool IAttackHitReceiver.IsDead {
		get { return IsDead; }
	}

	GameObject IAttackHitReceiver.gameObject {
		get { return gameObject; }
	}

	public Vector3 GetWorldCenterPosition ()
	{
		return _doorController.BoxCollider.GetWorldCenterPosition();
	}

	public bool HasBeenAttackedBy (AttackType attackType)
	{
		return false;
	}

	public bool HasBeenAttackedBy (IAttackHitSender sender)
	{
		return false;
	}
}
