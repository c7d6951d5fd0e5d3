/*
 * When auto-destruct is on, this polls a legacy ParticleEmitter every half second and returns the
 * effect to the pool half a second after its particle count reaches zero.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(ParticleEmitter))]
public class ParticleEffectLegacy : ParticleEffect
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

			if (particleEmitter.particleCount == 0)
			{
				yield return new WaitForSeconds(0.5f);

				Destroy();
				break;
			}
		}
	}
}
