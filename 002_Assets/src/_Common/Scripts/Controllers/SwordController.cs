/*
 * Shows one sword configuration at a time, chosen by ItemType, and moves its sword between a
 * sheathed and an unsheathed parent transform. ChangeSword hides the previous configuration's
 * sword, scabbard and trail and shows the new one's. Sheathing and unsheathing then reparent the
 * current sword to the matching parent and local pose, playing a sound only when not silent and
 * when a scabbard exists. Trail emission and colours go to the current configuration's
 * MeleeWeaponTrail when it has one.
 */
using UnityEngine;
using System.Linq;
using ZensaLor;

[ExecuteInEditMode]
public class SwordController : MonoBehaviour {

	[System.Serializable]
	public class SwordConfiguration {
		public ItemType _weapon;
		public GameObject _sword;
		public GameObject _scabbard;
		public MeleeWeaponTrail _meleeWeaponTrail;
		public SwordPosition _swordPositionSheethed;
		public SwordPosition _swordPositionUnsheethed;
	}

	[System.Serializable]
	public class SwordPosition {
		public Vector3 _localPosition;
		public Vector3 _localEulerAngles;
	}

	public SwordConfiguration[] _swordConfigurations;
	public Transform _swordParentSheethed;
	public Transform _swordParentUnsheethed;

	private SwordConfiguration _swordConfigurationCurrent;
	/// <summary>
	/// Picks the first configuration whose _weapon matches. If none matches, it logs an error and
	/// keeps the current sword; choosing the current one again does nothing, so its pose is not
	/// reset.
	/// </summary>
	public void ChangeSword(ItemType sword) {
		SwordConfiguration selectedSwordConfiguration = _swordConfigurations.Where(c => c._weapon == sword).FirstOrDefault();
		if(selectedSwordConfiguration == null) {
			Log.Error(this, "No SwordConfiguration exists for sword {0}", sword);
			return;
		}
		if(_swordConfigurationCurrent == selectedSwordConfiguration) {
			return;
		}
		if(_swordConfigurationCurrent != null) {
			SetSwordActive(_swordConfigurationCurrent, false);
		}
		_swordConfigurationCurrent = selectedSwordConfiguration;
		SetSwordActive(_swordConfigurationCurrent, true);
	}
	public void SetTrailColors(Color[] colors) {
		if(_swordConfigurationCurrent != null && _swordConfigurationCurrent._meleeWeaponTrail != null) {
			_swordConfigurationCurrent._meleeWeaponTrail.Colors = colors;
		}
	}
	public void ClearTrailColors() {
		// Passes an empty array, the same value SetSwordActive assigns when resetting a trail.
		SetTrailColors(new Color[] { });
	}

	private void SetSwordActive(SwordConfiguration swordConfiguration, bool active) {
		// True whenever this call changes the sword's active state, in either direction.
		bool wasActive = active != swordConfiguration._sword.activeSelf;
		swordConfiguration._sword.SetActive(active);
		if(active) {
			// re-enable renderers (before something might have set enabled to false -> need to enable it again!)
			swordConfiguration._sword.GetComponentsInChildren<MeshRenderer>(true).ForEach(i => i.enabled = true);
		}
		if(swordConfiguration._scabbard != null) {
			swordConfiguration._scabbard.SetActive(active);
			if(active) {
				// re-enable renderers (before something might have set enabled to false -> need to enable it again!)
				swordConfiguration._scabbard.GetComponentsInChildren<MeshRenderer>(true).ForEach(i => i.enabled = true);
			}
		}
		if(swordConfiguration._meleeWeaponTrail != null) {
			swordConfiguration._meleeWeaponTrail.gameObject.SetActive(active);
			// reset melee weapon trail
			swordConfiguration._meleeWeaponTrail.Emit = false;
			swordConfiguration._meleeWeaponTrail.Colors = new Color[] { };
		}
		// The sword is moved to the unsheathed parent and pose only on a real state change, so
		// showing an already-active sword leaves its sheathed position alone.
		if(wasActive) {
			// when swapping between swords should NOT put the sword into sheeth automatically!!!
			ReparentSword(swordConfiguration._sword, _swordParentUnsheethed, swordConfiguration._swordPositionUnsheethed);
		}
	}

	private void ReparentSword(GameObject sword, Transform parent, SwordPosition swordPosition) {
		sword.transform.parent = parent;
		sword.transform.localPosition = swordPosition._localPosition;
		sword.transform.localEulerAngles = swordPosition._localEulerAngles;
	}

	/// <summary>
	/// Write-only; ignored when no sword is chosen or the current configuration has no trail.
	/// </summary>
	public bool ShowSwordTrail {
		set {
			if(_swordConfigurationCurrent != null && _swordConfigurationCurrent._meleeWeaponTrail != null) {
				_swordConfigurationCurrent._meleeWeaponTrail.Emit = value;
			}
		}
	}

	/// <summary>
	/// Reparents only if the sword is not already under the sheathed parent, so repeated calls make
	/// no sound; the trail is switched off every time.
	/// </summary>
	public void SheethAndHideSwordTrail(bool silent) {
		if(_swordConfigurationCurrent == null) {
			return;
		}
		if(_swordConfigurationCurrent._sword.transform.parent != _swordParentSheethed) {
			if(!silent && _swordConfigurationCurrent._scabbard != null) {
				AudioController.Play("HiroSwordSheeth");
			}
			ReparentSword(_swordConfigurationCurrent._sword, _swordParentSheethed, _swordConfigurationCurrent._swordPositionSheethed);
		}
		ShowSwordTrail = false;
	}

	public void Unsheeth(bool silent) {
		if(_swordConfigurationCurrent == null) {
			return;
		}
		if(_swordConfigurationCurrent._sword.transform.parent != _swordParentUnsheethed) {
			if(!silent && _swordConfigurationCurrent._scabbard != null) {
				AudioController.Play("HiroSwordUnsheeth");
			}
			ReparentSword(_swordConfigurationCurrent._sword, _swordParentUnsheethed, _swordConfigurationCurrent._swordPositionUnsheethed);
		}
	}

	/// <summary>
	/// Null until ChangeSword has selected a configuration.
	/// </summary>
	public GameObject CurrentSword {
		get {
			return _swordConfigurationCurrent != null ? _swordConfigurationCurrent._sword : null;
		}
	}
}
