/*
 * Converts colors to and from hexadecimal strings with two uppercase digits per channel, and
 * replaces a color's alpha. ToHex goes through Color32, so each channel is first scaled to 0..255:
 * pure red gives FF0000, or FF0000FF when alpha is included.
 */
using UnityEngine;
using System;

public static class ColorExtensions
{
    public static string ToHex( this Color color, bool includeAlpha = false )
    {
        return ToHex( (Color32)color, includeAlpha );
    }

    public static string ToHex(this Color32 color, bool includeAlpha = false)
    {
        if (includeAlpha)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", color.r, color.g, color.b, color.a);
        }
        else
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b);
        }
    }

    /// <summary>
    /// Accepts an optional leading # followed by RRGGBB or RRGGBBAA. Alpha defaults to 255 when the
    /// string ends after blue, so #FF8000 parses to r 255, g 128, b 0, a 255. Any failure is caught
    /// and logged and returns white, including a null string, a too-short string or one with a
    /// single extra digit.
    /// </summary>
    public static Color FromHex(this string color)
    {
        try
        {
            int offset = color.StartsWith("#") ? 1 : 0;

            byte r = byte.Parse(color.Substring(0 + offset, 2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowHexSpecifier);
            byte g = byte.Parse(color.Substring(2 + offset, 2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowHexSpecifier);
            byte b = byte.Parse(color.Substring(4 + offset, 2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowHexSpecifier);
            byte a = color.Length > 6 + offset ?
                byte.Parse(color.Substring(6 + offset, 2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowHexSpecifier) :
                (byte)255;

            return new Color32(r, g, b, a);
        }
        catch
        {
            Debug.LogError(string.Format("{0} is not a valid hex color", color));
            return Color.white;
        }
    }

    /// <summary>
    /// Keeps the RGB of color and takes only the alpha of the second argument.
    /// </summary>
    public static Color CombineRGBAndAlphaColors(this Color color, Color alpha)
    {
        return new Color(color.r, color.g, color.b, alpha.a);
    }

    public static Color CombineRGBAndAlphaColors(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }
}
