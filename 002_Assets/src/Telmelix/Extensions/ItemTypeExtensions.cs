public static class WeaponHitPointMultiplierExtensions
{
	public static float GetWeaponHitPointMultiplier(this ItemType val)
	{
		// Enum members without the attribute get a multiplier of 1. Only the first attribute found
		// is read.
		WeaponHitPointMultiplierAttribute[] customAttributes = (WeaponHitPointMultiplierAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(WeaponHitPointMultiplierAttribute), false);
		return (customAttributes.Length <= 0) ? 1f : customAttributes[0].Multiplier;
	}
}
