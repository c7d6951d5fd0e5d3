using System;
using HedgehogTeam.EasyTouch;
using UnityEngine;

/// <summary>
/// Read through reflection by GetComboSequence on ItemType fields. Only one is allowed per field.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class SkillComboSequenceAttribute : Attribute
{
    public readonly string ComboSequence;

    public SkillComboSequenceAttribute(string comboSequence)
    {
        // Rejects empty as well as null, so every attributed field has a non-empty sequence.
        if(string.IsNullOrEmpty(comboSequence))
        {
            throw new ArgumentNullException("Combo sequence cannot be null or empty");
        }

        ComboSequence = comboSequence;
    }
}

/// <summary>
/// Extension containing helper function to get combo string sequence for ItemType Enum value
/// </summary>
public static class SkillComboSequenceExtensions
{
    /// <summary>
    /// Gets the combo string sequence for the ItemType by checking the ComboSequence 
    /// attribute
    /// </summary>
    /// <param name="val">Instance of enum ItemType</param>
    public static string GetComboSequence(this ItemType val)
    {
        SkillComboSequenceAttribute[] attributes = (SkillComboSequenceAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(SkillComboSequenceAttribute), false);

        // Fields without the attribute return string.Empty. An attributed field can never produce
        // that value.
        return attributes.Length > 0 ? attributes[0].ComboSequence : string.Empty;
    }
}
