/**
 * A collection of useful methods not present in UnityEngine.Mathf
 */

using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class EvlanixMath
{
    public static float GetRandomRange( Vector2 range )
    {
        // Uses range.x as the lower bound and range.y as the upper; the float overload of
        // Random.Range can return either end.
        return Random.Range(range.x, range.y);
    }

    /// <summary>
    /// Draws again by recursion until the new value differs from oldValue by at least
    /// minDifference. If the range is narrower than twice minDifference, the first draw is returned
    /// as is. Example: with range (0,10), oldValue 5 and minDifference 3, a draw of 6 is rejected
    /// and a draw of 9 is returned.
    /// </summary>
    public static float GetRandomRange ( Vector2 range, float oldValue, float minDifference)
    {
        float intendedValue = Random.Range(range.x, range.y);
        // A negative minDifference is treated as its magnitude.
        minDifference = Mathf.Abs(minDifference);
        float difference = Mathf.Abs(oldValue - intendedValue);
        if ( difference >= minDifference
            || Mathf.Abs(range.x - range.y) < minDifference * 2.0f)
        {
            return intendedValue;
        }
        else
        {
            return GetRandomRange(range, oldValue, minDifference);
        }
    }

    /// <summary>
    /// Picks a point uniformly inside an axis-aligned box whose full extents are size, so a center
    /// of (0,0,0) with size (4,2,0) gives x in -2..2, y in -1..1 and z exactly 0.
    /// </summary>
    public static Vector3 GetRandomPosition( Vector3 center, Vector3 size)
    {
        float sizeX = size.x / 2.0f;
        float sizeY = size.y / 2.0f;
        float sizeZ = size.z / 2.0f;

        float x = center.x + UnityEngine.Random.Range( -sizeX, sizeX );
        float y = center.y + UnityEngine.Random.Range( -sizeY, sizeY );
        float z = center.z + UnityEngine.Random.Range( -sizeZ, sizeZ );

        return new Vector3( x, y, z );
    }

    /// <summary>
    /// Treats the transform as that box, with its world position as the center and localScale as
    /// the size, so rotation and parent scale do not affect the result.
    /// </summary>
    public static Vector3 GetRandomPosition (Transform transform)
    {
        float sizeX = transform.localScale.x / 2.0f;
        float sizeY = transform.localScale.y / 2.0f;
        float sizeZ = transform.localScale.z / 2.0f;
        
        float x = transform.position.x + UnityEngine.Random.Range( -sizeX, sizeX );
        float y = transform.position.y + UnityEngine.Random.Range( -sizeY, sizeY );
        float z = transform.position.z + UnityEngine.Random.Range( -sizeZ, sizeZ );
        
        return new Vector3( x, y, z );
    }

    /// <summary>
    /// Inclusive at both ends and accepts the bounds in either order, so (5, 10, 0) and (5, 0, 10)
    /// both return true.
    /// </summary>
    public static bool IsWithinRange( float value, float rangeMin, float rangeMax)
    {
        if(rangeMax < rangeMin)
        {
            return value >= rangeMax && value <= rangeMin;
        }
        else
        {
            return value >= rangeMin && value <= rangeMax;
        }
    }

    public static bool IsWithinRange(float value, Vector2 range)
    {
        return IsWithinRange(value, range.x, range.y);
    }

    public static bool IsWithinRange(int value, int rangeMin, int rangeMax)
    {
        if (rangeMax < rangeMin)
        {
            return value >= rangeMax && value <= rangeMin;
        }
        else
        {
            return value >= rangeMin && value <= rangeMax;
        }
    }

    public static bool IsWithinRange(int value, IntVector2 range)
    {
        return IsWithinRange(value, range.x, range.y);
    }

    /// <summary>
    /// Raises val to at least min, the same as Mathf.Max(min, val): Floor(0, -3) gives 0 and
    /// Floor(0, 7) gives 7.
    /// </summary>
    public static float Floor( float min, float val)
    {
        if(val < min)
        {
            return min;
        }
        else
        {
            return val;
        }
    }

	/// <summary>
	/// Integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1. An empty
	/// list returns default(T), which is null for reference types.
	/// </summary>
	public static T GetRandomObject<T>(IList<T> obj)
	{
		if( obj.Count > 0 )
		{
			return obj[Random.Range( 0, obj.Count )];
		}
		else
		{
			return default(T);
		}
	}

    public static T GetRandomObject<T>(T[] obj)
    {
        if (obj.Length > 0)
        {
            return obj[Random.Range(0, obj.Length)];
        }
        else
        {
            return default(T);
        }
    }

    /// <summary>
    /// Mathf.Sign returns 1 for zero, so zero counts as positive: (0, 5) is true and (0, -5) is
    /// false.
    /// </summary>
    public static bool HaveTheSameSign( float value1, float value2 )
    {
        return Mathf.Sign(value1) == Mathf.Sign(value2);
    }

	/// <summary>
	/// Returns the direction from a1 to a2 in radians, in the range -π..π; from (0,0) to (0,1)
	/// gives π/2.
	/// </summary>
	public static float GetAngle( Vector2 a1, Vector2 a2)
	{
		float yVelocity = a2.y - a1.y;
		float xVelocity = a2.x - a1.x;
		return Mathf.Atan2(yVelocity, xVelocity);
	}

	/// <summary>
	/// Each component is drawn on its own from 0..maxValue, so for a positive maxValue the vector
	/// stays in the positive octant.
	/// </summary>
	public static Vector3 GetRandomVector(float maxValue)
	{
		float x = Random.value * maxValue;
		float y = Random.value * maxValue;
		float z = Random.value * maxValue;
		return new Vector3(x, y, z);
	}
    
    /// <summary>
    /// Gives whole seconds since the Unix epoch; the int cast drops the fractional part.
    /// </summary>
    public static int GetUTCNowSeconds()
    {
		TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
		int secondsSinceEpoch = (int)t.TotalSeconds;
        return secondsSinceEpoch;
    }
    
    /// <summary>
    /// Inverse of DateTimeToUTCSeconds. The result has Kind Unspecified, because the epoch is built
    /// without a kind.
    /// </summary>
    public static DateTime UTCSecondsToDateTime(int utcSeconds)
    {
        return new DateTime(1970, 1, 1).AddSeconds(utcSeconds);
    }

    /// <summary>
    /// The input is not converted to UTC first, so only a UTC DateTime gives epoch seconds; a local
    /// time gives seconds shifted by the local offset.
    /// </summary>
    public static int DateTimeToUTCSeconds(DateTime dateTime)
    {
		TimeSpan t = dateTime - new DateTime(1970, 1, 1);
		int secondsSinceEpoch = (int)t.TotalSeconds;
		return secondsSinceEpoch;
    }

    public static Vector3 ClampAngle( Vector3 angles )
	{
        return new Vector3( ClampAngle(angles.x), ClampAngle(angles.y), ClampAngle(angles.z));
	}

    /// <summary>
    /// Shifts by 360 at most once, so -30 becomes 330 and 370 becomes 10; values already in 0..360
    /// pass through unchanged.
    /// </summary>
    public static float ClampAngle( float angle )
	{
		if( angle < 0.0f )
		{
			return 360.0f + angle;
		}
		else if( angle > 360.0f )
		{
			return angle - 360.0f;
		}
		return angle;
    }

    // ClampAngle will bunch the angles between 0.360f,
    // which is not useful if we actually need negative number.
    // Here we will return a number between -180f and 180f
    public static float GetStraightAngle( float angle )
    {
        // Works on the magnitude and restores the sign at the end: -270 has magnitude 270, which
        // becomes -90, and the sign flip gives 90. An input of 200 gives -160.
        float sign = angle < 0 ? -1 : 1;

        angle = Mathf.Abs(angle);

        if( angle > 180.0f )
        {
            angle -= 360.0f;
        }

        return angle * sign;
    }

    // Structured this way because unity's vector3.angle only gets the
    // positive side of angles, and we're not dealing with radians
    // http://forum.unity3d.com/threads/finding-the-signed-angle-between-vectors.117634/
    public static float AngleSigned( Vector3 v1, Vector3 v2, Vector3 n )
    {
        // Atan2 of the cross product's component along n against the dot product gives a signed
        // angle in -180..180 degrees. Forward to right about up gives 90, and right to forward
        // gives -90.
        return Mathf.Atan2( Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2) ) * Mathf.Rad2Deg;
    }
    
    /// <summary>
    /// Plain absolute difference with no wrapping: 30 to 90 gives 60, and AngleDistanceCCW then
    /// gives 300.
    /// </summary>
    public static float AngleDistanceCW( float angleFrom, float angleTo )
    {
        return Mathf.Abs( angleTo - angleFrom );
    }
    
    public static float AngleDistanceCCW( float angleFrom, float angleTo )
    {
        return 360.0f - AngleDistanceCW( angleFrom, angleTo );
    }

    /// <summary>
    /// Piecewise quadratic bump over x in -1..1, scaled so x1 = 1.5x. It peaks at 0.75 when x is 0
    /// and falls to 0 at ±1; any input outside that range returns 0.
    /// </summary>
    private static float Bell( float x )
    {
        float x1 = x / 1f * 1.5f;
        
        if ( x1 > -1.5f && x1 < -0.5f )
        {
            return .5f * Mathf.Pow( x1 + 1.5f, 2 );
        }
        if ( x1 > -.5f && x1 < .5f )
        {
            return .75f - Mathf.Pow( x1, 2 );
        }
        if ( x1 > .5f && x1 < 1.5f )
        {
            return .5f * Mathf.Pow( x1 - 1.5f, 2 );
        }
        
        return 0;
    }

    public static float GetBellWeightedRandomRange(float from, float to)
    {
        // Rejection sampling: x is uniform in -1..1 and is kept only when a uniform draw scaled to
        // the 0.75 peak falls under Bell(x), so values near the middle are accepted more often.
        float x = Random.value * 2 - 1;
        while ( Random.value * .75f >= Bell(x) )
        {
            x = Random.value * 2 - 1;
        }
        // Maps x from -1..1 to 0..1 and then onto from..to; with from 10 and to 20, an x of 0
        // gives 15.
        x = (x + 1) / 2;
        return (to - from) * x + from;
    }

    /// <summary>
    /// Mathf.RoundToInt rounds halves to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public static Vector3 RoundToInt( Vector3 value )
    {
        return new Vector3( (float)Mathf.RoundToInt( value.x ), (float)Mathf.RoundToInt( value.y ), (float)Mathf.RoundToInt( value.z ) );
    }

    public static Vector2 RoundToInt( Vector2 value )
    {
        return new Vector2( (float)Mathf.RoundToInt( value.x ), (float)Mathf.RoundToInt( value.y ) );
    }

    public static Vector3 RoundToNearest( Vector3 value, int factor )
    {
        return new Vector3(
            RoundToNearest( value.x, factor ),
            RoundToNearest( value.y, factor ),
            RoundToNearest( value.z, factor )
        );
    }

    public static float RoundToNearest( float value, int factor )
    {
        return RoundToNearest( value, factor, true );
    }
    /// <summary>
    /// Snaps to the nearest multiple of factor: 17 with factor 5 gives 3.4, rounded to 3, for a
    /// result of 15. When allowZero is false, a result of 0 is replaced by factor, so 2 gives 5
    /// instead of 0.
    /// </summary>
    public static float RoundToNearest( float value, int factor, bool allowZero )
    {
        float rounded = Mathf.Round( value / factor ) * factor;

        if( rounded == 0f && !allowZero )
        {
            rounded = 1 * factor;
        }

        return rounded;
    }

    /// <summary>
    /// Euclid's algorithm on floats: (1920, 1080) steps through remainders 840, 240, 120 and 0 and
    /// returns 120.
    /// </summary>
    public static float GreatestCommonDivisor( float a, float b )
    {
        return b == 0 ? a : GreatestCommonDivisor( b, a % b );
    }

    public static Vector2 GetAspectRatio(Vector2 dimensions)
    {
        return GetAspectRatio(dimensions.x, dimensions.y);
    }

    /// <summary>
    /// Divides both sides by their greatest common divisor, so 1920 by 1080 gives 16 by 9. The
    /// equality check also covers (0, 0), where the divisor would be 0.
    /// </summary>
    public static Vector2 GetAspectRatio(float x, float y)
    {
        if( x == y )
        {
            return new Vector2( 1, 1 );
        }

        float gcd = GreatestCommonDivisor(x, y);
        return new Vector2(x / gcd, y / gcd);
    }

    /// <summary>
    /// Gets the closest point on a line
    /// http://stackoverflow.com/questions/9995788/how-to-get-closest-point-on-line-segment-to-a-given-point
    /// </summary>
    /// <param name="a">The first point on the line</param>
    /// <param name="b">The second point on the line</param>
    /// <param name="p">The point to measure the closest point to</param>
    public static Vector2 GetClosestPointOnLine( Vector2 a, Vector2 b, Vector2 p )
    {
        Vector2 ap = new Vector2(p.x - a.x, p.y - a.y);
        Vector2 ab = new Vector2(b.x - a.x, b.y - a.y);
        
        float ab2 = Vector2.SqrMagnitude( ab );
        float ap_ab = Vector2.Dot(ap, ab);
        // t is the projection of ap onto ab, in units of ab's length, and is not clamped, so the
        // result lies on the infinite line through a and b. With a (0,0), b (2,0) and p (5,3), t
        // is 2.5 and the point is (5,0), beyond b.
        float t = ap_ab / ab2;
        
        return new Vector2(a.x + ab.x * t, a.y + ab.y * t);
    }
}
