/*
 * Keeps a crosshair over the projectile powerup's current target, in NGUI screen space. Source and
 * destination CrosshairTarget objects hold the point being shown and the next point. When a
 * destination is pending, a 0.15 s tween of LerpPosition blends between their screen positions,
 * then copies the destination into the source and clears it. With no enemy target, the player is
 * the target and the point lies 8 forward units ahead of the player. The crosshair takes the
 * active color and spins while the shown target is hostile, and deactivates itself when no
 * suitable powerup is in use.
 */
using System;
using ZensaLor;
using UnityEngine;

public class ProjectileTargetCrosshair : MonoBehaviour
{
	public Color _colorActive = Color.red;
	public Color _colorInactive = Color.grey;
	private UIWidget _widget;
	private AbstractGoTween _targetTween;
	private ProjectileTargetCrosshair.CrosshairTarget _targetSource;
	private ProjectileTargetCrosshair.CrosshairTarget _targetDestination;
	private IAttackHitReceiver _targetNext;

	public float LerpPosition { get; set; }

	private void Awake()
	{
		// Subscribed in Awake rather than OnEnable, so activation and target events still arrive
		// after Start or Update deactivates the object.
		PowerupProjectile.OnTargetUpdated += new Action<IAttackHitReceiver>(this.PowerupProjectile_OnTargetUpdated);
		PlayerController.OnPowerupActivated += new Action<ItemType>(this.PlayerController_OnPowerupActivated);
		this._widget = base.GetComponent<UIWidget>();
		this._targetSource = new ProjectileTargetCrosshair.CrosshairTarget();
		this._targetDestination = new ProjectileTargetCrosshair.CrosshairTarget();
	}

	private void Start()
	{
		// Starts inactive; PlayerController_OnPowerupActivated turns it on.
		base.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		PowerupProjectile.OnTargetUpdated -= new Action<IAttackHitReceiver>(this.PowerupProjectile_OnTargetUpdated);
		PlayerController.OnPowerupActivated -= new Action<ItemType>(this.PlayerController_OnPowerupActivated);
	}

	private void OnEnable()
	{
		// Each activation restarts from the player with no pending destination and no tween.
		this._targetSource.Target = SingletonMonoBehaviour<PlayerController>.instance;
		this._targetDestination.Reset();
		this.LerpPosition = 0f;
		this.StopTargetTween();
	}

	private void PlayerController_OnPowerupActivated(ItemType itemType)
	{
		// Active only for projectile powerups; any other powerup turns it off.
		base.gameObject.SetActive(PlayerController.PowerupManager.IsUsingProjectilePowerup);
	}

	private void PowerupProjectile_OnTargetUpdated(IAttackHitReceiver target)
	{
		ProjectileTargetCrosshair.CrosshairTarget targetDestination = this._targetDestination;
		IAttackHitReceiver target2;
		if (target != null)
		{
			IAttackHitReceiver attackHitReceiver = target;
			target2 = attackHitReceiver;
		}
		else
		{
			// A null target means aiming back at the player.
			target2 = SingletonMonoBehaviour<PlayerController>.instance;
		}
		targetDestination.Target = target2;
	}

	private void Update()
	{
		// Same condition as PowerupEndingIndicator.CanShowIndicator: no powerup, or knockback
		// invincibility, turns the crosshair off.
		if (!PlayerController.PowerupManager.IsUsingPowerup || PlayerController.PowerupManager.CurrentPowerup == ItemType.PowerupKnockbackInvincibility)
		{
			base.gameObject.SetActive(false);
			return;
		}
		bool flag = false;
		// A pending destination with no tween starts a blend; changing the destination mid-blend
		// redirects that blend instead of queuing a second one.
		if (this._targetDestination.HasTarget && this._targetTween == null)
		{
			this.SetCrosshairPosition(this._targetSource.GetScreenPosition());
			flag = this._targetSource.IsTargetHostile;
			this.LerpPosition = 0f;
			this._targetTween = Go.to(this, 0.15f, new GoTweenConfig().floatProp("LerpPosition", 1f, false).setEaseType(GoEaseType.ExpoOut).onComplete(delegate(AbstractGoTween tween)
			{
				// Once the destination becomes the source and is cleared, HasTarget reads false,
				// so no new blend starts until the next target update.
				this._targetSource.Copy(this._targetDestination);
				this._targetDestination.Reset();
				this.StopTargetTween();
			}));
		}
		else if (this._targetTween != null)
		{
			// During the blend the color follows the destination, not the source.
			flag = this._targetDestination.IsTargetHostile;
			this.SetCrosshairPosition(Vector3.Lerp(this._targetSource.GetScreenPosition(), this._targetDestination.GetScreenPosition(), this.LerpPosition));
		}
		else
		{
			flag = this._targetSource.IsTargetHostile;
			this.SetCrosshairPosition(this._targetSource.GetScreenPosition());
		}
		this._widget.color = ((!flag) ? this._colorInactive : this._colorActive);
		if (flag)
		{
			// Spins at 90 degrees per second of scaled time while hostile, so it slows with bullet
			// time; otherwise it snaps back to no rotation.
			base.transform.localEulerAngles += new Vector3(0f, 0f, 90f) * Time.deltaTime;
		}
		else
		{
			base.transform.localEulerAngles = Vector3.zero;
		}
	}

	private void SetCrosshairPosition(Vector2 screenPosition)
	{
		base.transform.SetLocalPosition(screenPosition.x, screenPosition.y, float.PositiveInfinity);
	}

	private void StopTargetTween()
	{
		if (this._targetTween != null)
		{
			this._targetTween.destroy();
		}
		this._targetTween = null;
	}

	private class CrosshairTarget
	{
		public IAttackHitReceiver Target { get; set; }

		public bool HasTarget
		{
			get
			{
				// A target with no Target still counts while its last world position is non-zero;
				// a last position of exactly the origin reads as no target.
				return this.Target != null || this.TargetLastWorldPosition != Vector3.zero;
			}
		}

		public bool IsTargetHostile
		{
			get
			{
				return this.Target != null && !(this.Target is PlayerController);
			}
		}

		public Vector3 TargetLastWorldPosition { get; set; }

		public void Copy(ProjectileTargetCrosshair.CrosshairTarget source)
		{
			this.Target = source.Target;
			this.TargetLastWorldPosition = source.TargetLastWorldPosition;
		}

		public void Reset()
		{
			this.Target = null;
			this.TargetLastWorldPosition = Vector3.zero;
		}

		public Vector2 GetScreenPosition()
		{
			// With no Target, the last cached position is reused, so the crosshair stays on the
			// last known spot.
			if (this.Target != null)
			{
				if (this.IsTargetHostile)
				{
					this.TargetLastWorldPosition = this.Target.GetWorldCenterPosition();
				}
				else
				{
					// Takes the point 8 units along the player's forward direction and adds the
					// offset from its pivot to its world center; for example, a center 1 unit
					// above the pivot gives a point 8 ahead and 1 up.
					this.TargetLastWorldPosition = this.Target.gameObject.transform.TransformPoint(Vector3.forward * 8f) + this.Target.GetWorldCenterPosition() - this.Target.gameObject.transform.position;
				}
			}
			return this.TargetLastWorldPosition.WorldToNGUIScreenPoint();
		}

		public override string ToString()
		{
			return string.Format("[CrosshairTarget: Target={0}, HasTarget={1}, IsTargetHostile={2}, TargetLastWorldPosition={3}]", new object[]
			{
				this.Target,
				this.HasTarget,
				this.IsTargetHostile,
				this.TargetLastWorldPosition
			});
		}
	}
}
