/*
 * Attribute that gives an enum field a single float hit-point multiplier.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class WeaponHitPointMultiplierAttribute : Attribute
{
    public readonly float Multiplier;

    public WeaponHitPointMultiplierAttribute(float multiplier)
    {
        Multiplier = multiplier;
    }
}
