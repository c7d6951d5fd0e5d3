using UnityEngine;
using System;

/// <summary>
/// Provides helper methods for the IconType enum.
/// </summary>
public static class IconTypeExtensions
{
    /// <summary>
    /// Matches on the enum member's name, so renaming a member changes whether it gets a
    /// background.
    /// </summary>
    public static bool GetRequiresBackground(this IconType iconType)
    {
        string sType = iconType.ToString();
        return sType.IndexOf("Skill", StringComparison.InvariantCultureIgnoreCase) != -1 || sType.IndexOf("LevelArea", StringComparison.InvariantCultureIgnoreCase) != -1;
    }
}
