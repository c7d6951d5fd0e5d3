using System.Collections;
using UnityEngine;

// A pooled effect on a (Shuriken) ParticleSystem that returns itself to the pool once its particles are gone.
public class ParticleEffectShuriken : ParticleEffect
{
	public bool _autoDestruct = true;

	protected override void Awake()
	{
		base.Awake();

		if (_autoDestruct)
			StartAutoDestructTimer();
	}

	protected virtual void StartAutoDestructTimer()
	{
		StartCoroutine(AutoDestruct());
	}

	IEnumerator AutoDestruct()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.5f);

			if (particleSystem == null || !particleSystem.IsAlive())
			{
				Destroy();
				break;
			}
		}
	}
}
