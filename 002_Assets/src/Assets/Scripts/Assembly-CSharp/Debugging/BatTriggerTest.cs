/*
 * Ticking _trigger spawns a ManaParticles effect at the HUD's combo mana source and sends
 * _batCount particles toward the HUD's mana destination. The flag clears itself, so each tick
 * fires once.
 */
using UnityEngine;

[RequireComponent(typeof(MenuPageHUD))]
public class BatTriggerTest : MonoBehaviour
{
	public int _batCount = 3;
	public bool _trigger;

	private MenuPageHUD _menuPageHUD;

	private void Awake()
	{
		_menuPageHUD = GetComponent<MenuPageHUD>();
	}

	private void Update()
	{
		if (!_trigger)
			return;

		_trigger = false;

		ShowManaParticles(_batCount);
	}

	private void ShowManaParticles(int particleCount)
    {
        Transform manaSourceLocation = _menuPageHUD._manaParticleSourceCombo;
        var particles = ParticleEffectManager.Play("ManaParticles", _menuPageHUD._manaParticleSourceCombo.position);
        if (particles != null)
        {
            // Parenting the effect under the HUD and resetting its scale keeps it in the HUD's
            // space at unit size.
            particles.transform.parent = _menuPageHUD.transform;
            particles.transform.localScale = Vector3.one;
            particles.GetComponent<ParticleEffectMana>().Initialize(particleCount, manaSourceLocation, _menuPageHUD._manaParticleDestination);
        }
    }
}
