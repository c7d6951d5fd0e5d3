using System;
using UnityEngine;

/// <summary>
/// Attaching the score points that the enemy receives 
/// for being hit with particular attack
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class AttackTypeAttribute : Attribute
{ 
    public readonly float ScorePoints;
    public readonly bool IsInstantKillAttack;

    /// <summary>
    /// The single-argument form always marks the attack as not instant-kill.
    /// </summary>
    public AttackTypeAttribute(float scorePoints)
    {
        ScorePoints = scorePoints;
        IsInstantKillAttack = false;
    }

    public AttackTypeAttribute(float scorePoints, bool isInstantKillAttack)
    {
        ScorePoints = scorePoints;
        IsInstantKillAttack = isInstantKillAttack;
    }
}

/// <summary>
/// Extension containing helper function to get score points 
/// for attack Enum value
/// </summary>
public static class AttackTypeExtensions
{
    /// <summary>
    /// Gets the score points for the AttackType by checking the ScorePoints 
    /// attribute
    /// </summary>
    /// <param name="val">Instance of enum AttackType</param>
    public static float GetScorePoints(this AttackType val)
    {
        // The value must be a named AttackType member, because the field is looked up by the name
        // val.ToString() returns.
        AttackTypeAttribute[] attributes = (AttackTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(AttackTypeAttribute), false);

        // Attacks without the attribute score 0 points.
        return attributes.Length > 0 ? attributes[0].ScorePoints : 0;
    }

    public static bool GetIsInstantKillAttack(this AttackType val)
    {
        AttackTypeAttribute[] attributes = (AttackTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(AttackTypeAttribute), false);

        // Attacks without the attribute are never instant-kill.
        return attributes.Length > 0 ? attributes[0].IsInstantKillAttack : false;
    }
}

/// <summary>
/// Depricated defines how enemies behave or make decisions 
/// based on distance, angle, etc
/// </summary>
[Obsolete("Depricated")]
[Serializable]
public class EnemySkill
{
    public float _walkSpeed = 3f;
    public float _turnAnglePerSecond;
    public bool _canLunge;
    public bool _reverseLunge;
    public Vector2 _lungeFromDistanceRange;
    public float _lungeFromDistance;
    public float _lungeFieldOfView;
    public float _lungeMetersPerSecond;
    public float _lungeDelay;

    public bool _canDefend;
    public bool _canCounterAttack;
    private float _lungeFromDistanceCalculated;

    public float CalculateNewLungeFromDistance()
    {
        // Unity's float Random.Range includes both ends, so any value from x to y can be returned.
        // A new value is drawn on every call.
        return UnityEngine.Random.Range(_lungeFromDistanceRange.x, _lungeFromDistanceRange.y);
    }

    // Determine if the enemy would defend a certain type 
    // of attack
    public bool CanDefend(AttackType attackType)
    {
        // Hammer chop attacks, with or without the blast, can never be defended, even when
        // _canDefend is set.
        return _canDefend && !(attackType == AttackType.HammerChop || attackType == AttackType.HammerChopBlast);
    }

    // Determine if the enemy would counter a certain 
    // type of attack
    public bool CanCounterAttack(AttackType attackType)
    {
        // The same hammer chop exclusion applies to counter attacks.
        return _canCounterAttack && !(attackType == AttackType.HammerChop || attackType == AttackType.HammerChopBlast);
    }
}
