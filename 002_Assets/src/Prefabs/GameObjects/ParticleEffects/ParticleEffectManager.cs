/*
 * A scene singleton maps effect names to prefabs and sound names. Play finds the first config with
 * a matching name and takes an instance from the object pool at the prefab's rotation. It then
 * plays the sound and can reparent the effect.
 */
using UnityEngine;
using System;

public class ParticleEffectManager : SingletonMonoBehaviour<ParticleEffectManager>
{
	[Serializable]
	public class ParticleEffectConfig
	{
		public string _name;
		public string _soundName;
		public ParticleEffect _prefab;
	}

	public ParticleEffectConfig[] _particleEffectConfigs;

	public static ParticleEffect Play(string name, Vector3 position, Transform parent = null)
	{
		// Callers use the static Play without a reference; with no manager in the scene it logs an
		// error and returns null.
		if (SingletonMonoBehaviour<ParticleEffectManager>.instance != null)
			return SingletonMonoBehaviour<ParticleEffectManager>.instance.PlayInternal(name, position, parent);

		Debug.LogError("No ParticleEffectManager exists in the scene!");
		return null;
	}

	private ParticleEffect PlayInternal(string name, Vector3 position, Transform parent)
	{
		var particleEffectConfig = GetParticleEffectConfig(name);

		if (particleEffectConfig != null)
		{
			// Instantiate the particle effect
			GameObject go = null;

			if (particleEffectConfig._prefab != null)
				go = ObjectPoolController.Instantiate(particleEffectConfig._prefab.gameObject, position, particleEffectConfig._prefab.transform.rotation);

			// Play the effect sound (if there is one)
			if (!string.IsNullOrEmpty(particleEffectConfig._soundName))
				AudioController.Play(particleEffectConfig._soundName);
			
			// A null object here means either no prefab or no free pooled instance, and the sound
			// has already played in both cases.
			if (go == null)
			{
				Log.Warning(this, "Unable to instantiate particle effect for key: {0}, are they all busy?", name);
				return null;
			}
			else
			{
				// Set the parent if provided
				var particleEffect = go.GetComponent<ParticleEffect>();
				
				// The parent is set only when the instance has a ParticleEffect; otherwise null is
				// returned even though the object was instantiated.
				if (parent != null && particleEffect != null)
					particleEffect.transform.parent = parent;

				return particleEffect;
			}
		}
		
		Log.Warning(this, "Particle effect '{0}' is undefined", name);
		return null;
	}

	private ParticleEffectConfig GetParticleEffectConfig(string name)
	{
		foreach (var particleEffectConfig in _particleEffectConfigs)
		{
			if (particleEffectConfig._name == name)
				return particleEffectConfig;
		}

		return null;
	}
}
