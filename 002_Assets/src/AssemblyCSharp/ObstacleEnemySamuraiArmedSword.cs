/*
 * Plays a splash effect when this object enters a trigger whose name contains WATER or LAVA,
 * ignoring case. On a collision, it plays the sound of the first binding whose material name
 * prefixes the struck collider's shared material name.
 */
using UnityEngine;
using System;

public class ObstacleEnemySamuraiArmedSword : MonoBehaviour
{
	public SurfaceTypeSoundNameBinding[] _bindings;
	
	private void OnTriggerEnter(Collider other)
	{
		// WATER is tested first, so a name containing both words gives only the water splash.
		if(other.name.IndexOf("WATER", StringComparison.InvariantCultureIgnoreCase) > -1){
			ParticleEffectManager.Play("WaterSplash", transform.position);
		}
		else if(other.name.IndexOf("LAVA", StringComparison.InvariantCultureIgnoreCase) > -1){
			ParticleEffectManager.Play("LavaSplash", transform.position);
		}
	}
	
	private void OnCollisionEnter(Collision collision)
	{	
		PlayPhysicsMaterialCollisionSound(collision.collider.sharedMaterial);
	}
	
	private void PlayPhysicsMaterialCollisionSound(PhysicMaterial surfacePysicsMaterial)
	{
		if(surfacePysicsMaterial == null){
			return;
		}
		
		foreach(SurfaceTypeSoundNameBinding binding in _bindings){
			// This is a prefix match, so a material named Stone2 also matches a binding for Stone.
			// The first match in array order wins.
			if(surfacePysicsMaterial.name.StartsWith(binding._surfaceMaterial.name)){
				AudioController.Play(binding._soundName);	
				break;
			}
		}
	}
	
	
	
	[System.Serializable]
	public class SurfaceTypeSoundNameBinding
	{
		public PhysicMaterial _surfaceMaterial;
		public string _soundName;
	}
}
