/*
 * Checks, reads and sets colors on a material through the shader property names _Color, _TintColor
 * and _EmisColor. SetColorAlpha reads the current color, changes only its alpha and writes it
 * back, so RGB is kept. The Has checks are separate, and the getters and setters do not call them.
 */
using UnityEngine;

public static class MaterialExtensions
{
    public static bool HasColor(this Material material)
    {
        return material.HasProperty("_Color");
    }

    public static bool HasTintColor(this Material material)
    {
        return material.HasProperty("_TintColor");
    }

    public static bool HasEmissionColor(this Material material)
    {
        return material.HasProperty("_EmisColor");
    }

    public static void SetTintColorAlpha(this Material material, float alpha)
    {
        material.SetColorAlpha("_TintColor", alpha);
    }

    public static void SetEmissionColorAlpha(this Material material, float alpha)
    {
        material.SetColorAlpha("_EmisColor", alpha);
    }

    public static Color GetTintColor(this Material material)
    {
        return material.GetColor("_TintColor");
    }

    public static Color GetEmissionColor(this Material material)
    {
        return material.GetColor("_EmisColor");
    }

    public static void SetColorAlpha(this Material material, string propertyName, float alpha)
    {
        Color colorWithAlpha = material.GetColor( propertyName );
        colorWithAlpha.a = alpha;
        material.SetColor(propertyName, colorWithAlpha);
    }
}
