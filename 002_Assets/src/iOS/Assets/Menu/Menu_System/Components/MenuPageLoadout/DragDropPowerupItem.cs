/*
 * Lets the player drag powerup icons between source items and loadout slots on the powerup setup
 * page. OnPress starts and ends a drag, and OnDrag moves the icon and raycasts for other
 * drag-target colliders, sending hover enter and exit calls to the item underneath. On release the
 * item under the pointer takes the dragged powerup through OnDragDrop. A slot that is dragged onto
 * another item swaps powerups with it, and a slot dropped on empty space is cleared.
 * ChangePowerupType refreshes the icon, cost, padlock and alpha from purchase state, and slots
 * also refresh the parent page.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DragDropPowerupItem : MonoBehaviour { 

	public	MenuPageSetupPowerUps	_parentMenuPage;

	public	ItemType				_powerup;
	public	UISprite				_icon;
	public	UISprite				_padlock;
	public	UISprite				_background;
	public	UILabel					_labelNumber;
	public	Transform				_containerCost;
	public	UILabel					_labelCost;
	public	Vector2					_iconMaxDimensions;
	
	public	float					_localScaleDragScale		= 1.5f;

	/// <summary>
	/// True for loadout slots. Slots refresh the parent page on change, are cleared when dropped
	/// off their own collider, and take the target's old powerup when dropped onto another item.
	/// </summary>
	public	bool					_isDropTarget;
	
	/// <summary>
	/// Recomputed on each ChangePowerupType and set to zero when the item is empty, so tweens back
	/// to it make an empty item's icon vanish.
	/// </summary>
	private	Vector3					_iconLocalScaleDefault;
	private	Vector3					_backgroundLocalScaleDefault;
	private	Vector3					_iconLocalPositionDefault;
	private	Vector2					_dragPosition;
	private	int						_defaultDepth;
	private	bool					_isDragging;
	/// <summary>
	/// The item currently hovered during a drag, or null when nothing is hovered.
	/// </summary>
	private	DragDropPowerupItem		_dropTarget;
	
	private	bool					_powerupUnlocked;
	

	
	private Collider ColliderCached {
		get;
		set;
	}

	

	/// <summary>
	/// In edit mode only the parent page is resolved. The cached defaults are captured only in play
	/// mode.
	/// </summary>
	private void Awake () {
		
		if (_parentMenuPage == null) {
			_parentMenuPage = transform.GetComponentInParents<MenuPageSetupPowerUps>();
		}
		
		if (!Application.isPlaying) {
			return;
		}
		
		ColliderCached = collider;
		
		_backgroundLocalScaleDefault = (_background != null) ? _background.transform.localScale : Vector3.one;
		_iconLocalPositionDefault = _icon.transform.localPosition;
		_defaultDepth = _icon.depth;
		
	}
		
	
	
	private void OnEnable() {
				
		if (!Application.isPlaying) {
			return;
		}
		
		ChangePowerupType(_powerup);
		SetLabelVisibility(_powerup == ItemType.None && _isDropTarget);
		
	}
	
	
	
	private void ChangePowerupType(ItemType powerupType) {
		
		if (powerupType != ItemType.None) {
			
			// The icon's index is the purchased upgrade level minus one, kept at or above 0. For
			// example, level 3 gives icon 2 and level 0 gives icon 0.
			_icon.ChangeSprite(powerupType.GetIcon(Mathf.Max(0, SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(powerupType) - 1)), _iconMaxDimensions);
			_iconLocalScaleDefault = _icon.transform.localScale;
			
		} else {
			
			_icon.transform.localScale = _iconLocalScaleDefault = Vector3.zero;
			
		}
		
		_powerup = powerupType;
		_powerupUnlocked = SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(_powerup);
		
		if (_containerCost != null) {
			
			ItemTypePowerupExtraData extraData = powerupType.GetPowerupExtraData();
			
			if (extraData != null && extraData.PreloadCost > 0) {
				
				// The key is built from the uppercased currency name, for example
				// "LABEL_CURRENCY_UNCOLORED_COINS" for Coins.
				_labelCost.LocalizeText("LABEL_CURRENCY_UNCOLORED_" + extraData.PreloadCurrencyType.ToString().ToUpper(), false, false, extraData.PreloadCost);
				// The preload cost is shown only when the powerup is unlocked.
				_containerCost.gameObject.SetActive(_powerupUnlocked);
				
			} else {
				
				_containerCost.gameObject.SetActive(false);
				
			}
			
		}
		
		if (_padlock != null) {
			_padlock.gameObject.SetActive(!_powerupUnlocked);
		}
		
		_icon.alpha = _powerupUnlocked ? 1f : 0.5f;
		
		if (_isDropTarget) {
			_parentMenuPage.Refresh();
		}
		
	}
	
	
	
	private void OnPress(bool isDown) {
		
		// Pressing a locked powerup starts no drag. It only offers to open that powerup's store
		// entry.
		if (!_powerupUnlocked && isDown) {
				
			object iconPath = _powerup.GetIcon();
			
			MessageBox.Show(
				"MENU_GAME_SETUP_UNLOCK_POWERUP",
				SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("MENU_GAME_SETUP_POWERUP_LOCKED", false, _powerup.GetName()).text,
				MessageBoxButtonStyle.YesNo,
				result => {
			
					if (result) {
						_parentMenuPage.HideAndShowStoreItem(_powerup);
					}
					
				}, null, null, iconPath
			);
				
			return;
			
		}
		
		if (isDown) {
			
			// Grows the icon to 1.5 times its default scale by default and raises it to depth 20,
			// so it draws above the other items while dragged.
			_icon.transform.LocalScaleTo(0.3f, _iconLocalScaleDefault * _localScaleDragScale, false, true, GoEaseType.BackOut);
			_icon.depth = 20;
			_dragPosition = Vector2.zero;
			_isDragging = true;
			_dropTarget = null;
			SetLabelVisibility(true);
			
		} else {
			
			_icon.gameObject.DestroyAllTweens();

			if (_dropTarget == null) {

				RaycastHit hit = new RaycastHit();

				// A slot released anywhere except over its own drag-target collider is emptied.
				if (_isDropTarget && !(UICamera.Raycast(UICamera.currentTouch.pos, out hit) && hit.collider.CompareTag("ColliderDragTarget") && hit.collider == ColliderCached)) {
					
					// ChangePowerupType(None) sets the default scale to zero, and restoring the
					// current scale afterward lets the icon shrink away from its dragged size.
					Vector3 scaleCache = _icon.transform.localScale;
					ChangePowerupType(ItemType.None);
					_icon.transform.localScale = scaleCache;

					_icon.transform.LocalScaleTo(0.3f, _iconLocalScaleDefault, false, true, GoEaseType.ExpoOut).SetOnCompleteHandler(

						a => {
							_icon.depth = _defaultDepth;
						}

					);

				} else {

					// When released with no target, the icon tweens back to its default position
					// and scale, and its depth is reset once the tween finishes.
					_icon.transform.LocalScaleTo(0.3f, _iconLocalScaleDefault, false, true, GoEaseType.ExpoOut);

					_icon.transform.LocalPositionTo(0.3f, _iconLocalPositionDefault, false, true, GoEaseType.ExpoOut).SetOnCompleteHandler(
						
						a => {
							_icon.depth = _defaultDepth;
						}
						
					);

				}
				
			} else {
				
				// Reads the target's powerup before OnDragDrop overwrites it, so that a slot can
				// take the old value and complete the swap.
				ItemType powerupOld = _dropTarget._powerup;
				_dropTarget.OnDragDrop(this);
				
				if (_isDropTarget) {
					ChangePowerupType(powerupOld);
				}
				
				// Snaps the icon home at zero scale, then grows it back so it pops in at its
				// place.
				_icon.transform.localPosition = _iconLocalPositionDefault;
				_icon.transform.localScale = Vector3.zero;
				
				_icon.depth = _defaultDepth;
				_icon.transform.LocalScaleTo(0.3f, _iconLocalScaleDefault, false, true, GoEaseType.ExpoOut);
				
			}

			_dropTarget = null;
			_isDragging = false;
			
			// An empty item keeps its number label visible.
			if (_powerup != ItemType.None) {
				SetLabelVisibility(false);
			}

		}
		
	}
	
	
	
	private void OnDrag(Vector2 delta) {
		
		// Locked items never drag, which matches OnPress refusing to start a drag for them.
		if (!_powerupUnlocked) {
			return;
		}
		
		_dragPosition += delta;
		_icon.transform.localPosition += (Vector3)delta;
		
		RaycastHit hit = new RaycastHit();
		
		// Only colliders tagged "ColliderDragTarget" count as targets, and the item's own collider
		// is excluded.
		if (UICamera.Raycast(UICamera.currentTouch.pos, out hit) && hit.collider.CompareTag("ColliderDragTarget") && hit.collider != ColliderCached) {

			// If the same target is still under the pointer, no hover calls are repeated.
			if (_dropTarget != null && hit.collider == _dropTarget.ColliderCached) {
				return;
			}
			
			if (_dropTarget == null) {
				
				_dropTarget = hit.collider.GetComponent<DragDropPowerupItem>();
				_dropTarget.OnDragHoverEnter(this);
				
			} else {
				
				_dropTarget.OnDragHoverExit(this);
				_dropTarget = hit.collider.GetComponent<DragDropPowerupItem>();
				_dropTarget.OnDragHoverEnter(this);
				
			}
			
		} else if (_dropTarget != null) {
			
			// Leaving all targets sends an exit to the last hovered item and clears it.
			_dropTarget.OnDragHoverExit(this);
			_dropTarget = null;
			
		}

	}
	


	private void OnDragHoverEnter(DragDropPowerupItem sender) {
		
		_background.gameObject.DestroyAllTweens();
		// Enlarges the hovered item's background by _localScaleDragScale, and hides its number
		// label while it is empty.
		_background.transform.LocalScaleTo(0.3f, _backgroundLocalScaleDefault * _localScaleDragScale, false, true, GoEaseType.ExpoOut);
		
		if (_powerup == ItemType.None) {
			SetLabelVisibility(false);
		}
		
	}
	
	
	
	private void OnDragHoverExit(DragDropPowerupItem sender) {
		
		_background.gameObject.DestroyAllTweens();
		_background.transform.LocalScaleTo(0.3f, _backgroundLocalScaleDefault, false, true, GoEaseType.ExpoOut);
		
		if (_powerup == ItemType.None) {
			SetLabelVisibility(true);
		}
		
	}



	private void OnDragDrop(DragDropPowerupItem sender) {
		
		_background.transform.LocalScaleTo(0.3f, _backgroundLocalScaleDefault, false, true, GoEaseType.ExpoOut);

		ChangePowerupType(sender._powerup);
		_icon.transform.localScale = sender._icon.transform.localScale;
		// Moves the sender icon's world position into this item's local space, so the new icon
		// starts where the dragged icon was released and then tweens home.
		_icon.transform.localPosition = transform.InverseTransformPoint(sender._icon.transform.position);

		_icon.transform.LocalPositionTo(0.3f, _iconLocalPositionDefault, false, true, GoEaseType.ExpoOut);
		_icon.transform.LocalScaleTo(0.3f, _iconLocalScaleDefault, false, true, GoEaseType.ExpoOut);
		
		SetLabelVisibility(false);
		
	}
	
	
	
	private void SetLabelVisibility(bool visible) {
		
		if (_labelNumber == null) {
			return;
		}
		
		// Removes running label tweens first, so that a quick show and hide cannot leave two alpha
		// tweens fighting.
		_labelNumber.gameObject.DestroyAllTweens();
		((UIWidget)_labelNumber).AlphaTo(0.3f, visible ? 1f : 0f, false, true, GoEaseType.ExpoOut);
		
	}
		
}
