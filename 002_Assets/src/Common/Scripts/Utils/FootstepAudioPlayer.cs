/*
 * Chooses a footstep sound from the physics material under the character and plays it on request
 * through AudioController; a null surface clears the choice, so PlayFootstep stays silent.
 */
using System;
using UnityEngine;

public class FootstepAudioPlayer : MonoBehaviour {

	[Serializable]
	public class SurfaceTypeSoundNameBinding {
		public PhysicMaterial _surfaceMaterial;
		public string _soundName;
	}

	public SurfaceTypeSoundNameBinding[]	_bindings;
	public string	_fallbackSoundName;

	private string _footstepSoundName;
	private string _currentSurfaceMaterialName;

	public void ClearSurfaceType() {
		SetSurfaceType(null);
	}

	public void SetSurfaceType(PhysicMaterial surfacePysicsMaterial) {
		if(surfacePysicsMaterial == null) {
			_footstepSoundName = null;
			_currentSurfaceMaterialName = null;
			Log.Debug(this, "SetSurfaceType(null)");
		}else{
			// Repeated calls with the same material name return early, so the binding search runs
			// only when the surface changes.
			if(surfacePysicsMaterial.name.Equals(_currentSurfaceMaterialName)) {
				// do not update each frame
				return;
			}else{
				Log.Debug(this, "SetSurfaceType({0})", surfacePysicsMaterial.name);

				_footstepSoundName = _fallbackSoundName;
				_currentSurfaceMaterialName = surfacePysicsMaterial.name;

				foreach(var binding in _bindings) {
					// Matches by name prefix and the first binding wins, so order matters;
					// unmatched materials keep the fallback sound.
					if(surfacePysicsMaterial.name.StartsWith(binding._surfaceMaterial.name)) {
						_footstepSoundName = binding._soundName;
						Log.Debug(this, "Changing surface sound type to {0}", _footstepSoundName);
						break;
					}
				}
			}
		}
	}

	public void PlayFootstep() {
		Log.Debug(this, "Playing footstep sound: {0}", _footstepSoundName);
		if(!string.IsNullOrEmpty(_footstepSoundName)) {
			AudioController.Play(_footstepSoundName);
		}
	}
}
