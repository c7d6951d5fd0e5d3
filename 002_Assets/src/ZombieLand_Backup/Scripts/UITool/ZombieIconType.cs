/*
 * Attaches a light and a dark tint colour to enum fields, given either as hex strings or as
 * Colors. The extension methods read them back for an IconType value through reflection on the
 * enum field of the same name. Fields without the attribute get white for both tints.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class ZombitsuIconColorTintAttribute : System.Attribute {
	/// <summary>
	/// Converts each hex string with FromHex and hands both colours to the Color constructor.
	/// </summary>
	public ZombitsuIconColorTintAttribute(string tintLight, string tintDark) : this(tintLight.FromHex(), tintDark.FromHex()) {
		
	}
	
	public ZombitsuIconColorTintAttribute(Color tintLight, Color tintDark) {
		this.TintLight = tintLight;
		this.TintDark = tintDark;
	}
	
	public Color TintLight { get; private set; }
	
	public Color TintDark { get; private set; }
}

public static class ZombitsuIconTypeExtensions {
	public static Color GetTintLight(this IconType val) {
		ZombitsuIconColorTintAttribute[] attributes = (ZombitsuIconColorTintAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(ZombitsuIconColorTintAttribute), false);
		return attributes.Length > 0 ? attributes[0].TintLight : Color.white;
	}
	
	public static Color GetTintDark(this IconType val) {
		ZombitsuIconColorTintAttribute[] attributes = (ZombitsuIconColorTintAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(ZombitsuIconColorTintAttribute), false);
		return attributes.Length > 0 ? attributes[0].TintDark : Color.white;
	}
}
