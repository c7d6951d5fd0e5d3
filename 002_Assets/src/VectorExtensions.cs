/*
 * Extension methods for Unity vectors, bounds and transforms: string formatting, replacing chosen
 * transform components while keeping the rest, component-wise arithmetic and clamping, and a
 * uniform clamp that keeps the X-to-Y ratio. The transform setters read the current value, replace
 * only the components given and write the result back.
 */
using UnityEngine;

public static class VectorExtensions
{
	/// <summary>
	/// Formats each component with float.ToString() rather than relying on the vector's own
	/// ToString.
	/// </summary>
	public static string ToLongString(this Vector4 value)
	{
		return string.Format("[{0}, {1}, {2}, {3}]", value.x.ToString(), value.y.ToString(), value.z.ToString(), value.w.ToString());
	}
	
	public static string ToLongString(this Vector3 value)
	{
		return string.Format("[{0}, {1}, {2}]", value.x.ToString(), value.y.ToString(), value.z.ToString());
	}

	public static string ToLongString(this Vector2 value)
	{
		return string.Format("[{0}, {1}]", value.x.ToString(), value.y.ToString());
	}

	public static string ToLongString(this Bounds value)
	{
		// Each vector inside uses the Vector3 overload above.
		return string.Format("[size: {0}, center: {1}, extents: {2}, min: {3}, max: {4}]", value.size.ToLongString(), value.center.ToLongString(), value.extents.ToLongString(), value.min.ToLongString(), value.max.ToLongString());
	}
	
	/// <summary>
	/// float.PositiveInfinity means keep the current angle, so an axis cannot be set to positive
	/// infinity; SetEulerAngles(y: 90) on (10, 0, 5) gives (10, 90, 5).
	/// </summary>
	public static void SetEulerAngles(this Transform transform, float x = float.PositiveInfinity, float y = float.PositiveInfinity, float z = float.PositiveInfinity)
	{
		Vector3 eulerAngles = transform.eulerAngles;
		eulerAngles = new Vector3(x == float.PositiveInfinity ? eulerAngles.x : x, y == float.PositiveInfinity ? eulerAngles.y : y, z == float.PositiveInfinity ? eulerAngles.z : z);
		transform.eulerAngles = eulerAngles;
	}

	public static void SetLocalEulerAngles(this Transform transform, float x = float.PositiveInfinity, float y = float.PositiveInfinity, float z = float.PositiveInfinity)
	{
		Vector3 eulerAngles = transform.localEulerAngles;
		eulerAngles = new Vector3(x == float.PositiveInfinity ? eulerAngles.x : x, y == float.PositiveInfinity ? eulerAngles.y : y, z == float.PositiveInfinity ? eulerAngles.z : z);
		transform.localEulerAngles = eulerAngles;
	}


	/// <summary>
	/// Same rule in world space; SetPosition(z: 0) on (1, 2, 3) gives (1, 2, 0).
	/// </summary>
	public static void SetPosition(this Transform transform, float x = float.PositiveInfinity, float y = float.PositiveInfinity, float z = float.PositiveInfinity)
	{
		Vector3 ePos = transform.position;
		ePos = new Vector3(x == float.PositiveInfinity ? ePos.x : x, y == float.PositiveInfinity ? ePos.y : y, z == float.PositiveInfinity ? ePos.z : z);
		transform.position = ePos;
	}

	public static void SetLocalPosition(this Transform transform, float x = float.PositiveInfinity, float y = float.PositiveInfinity, float z = float.PositiveInfinity)
	{
		Vector3 ePos = transform.localPosition;
		ePos = new Vector3(x == float.PositiveInfinity ? ePos.x : x, y == float.PositiveInfinity ? ePos.y : y, z == float.PositiveInfinity ? ePos.z : z);
		transform.localPosition = ePos;
	}

	/// <summary>
	/// Maps each null to positive infinity and forwards to the float overload, so null keeps that
	/// component.
	/// </summary>
	public static void SetLocalPosition(this Transform transform, float? positionX = null, float? positionY = null, float? positionZ = null)
	{
		transform.SetLocalPosition(positionX ?? float.PositiveInfinity, positionY ?? float.PositiveInfinity, positionZ ?? float.PositiveInfinity);
	}

	/// <summary>
	/// Same keep rule applied to local scale.
	/// </summary>
	public static void SetLocalScale(this Transform transform, float x = float.PositiveInfinity, float y = float.PositiveInfinity, float z = float.PositiveInfinity)
	{
		Vector3 eScale = transform.localScale;
		eScale = new Vector3(x == float.PositiveInfinity ? eScale.x : x, y == float.PositiveInfinity ? eScale.y : y, z == float.PositiveInfinity ? eScale.z : z);
		transform.localScale = eScale;
	}
	
	/// <summary>
	/// Scales uniformly so the component with the larger ratio above 1 lands exactly on max. Value
	/// (200, 100) with max (100, 100) gives ratio (2, 1), factor 0.5, result (100, 50); (50, 300)
	/// gives (16.67, 100). On equal ratios the X branch wins; a value within max is returned
	/// unchanged.
	/// </summary>
	public static Vector2 ClampMaxRelative(this Vector2 value, Vector2 max)
	{
		Vector2 ratio = value.Divide(max);
		if (ratio.x > 1.0f && ratio.x >= ratio.y)
			return value * (max.x / value.x);
		
		if (ratio.y > 1.0f && ratio.y >= ratio.x)
			return value * (max.y / value.y);
		
		return value;
	}

	/// <summary>
	/// With useZAsY it projects onto the XZ plane: (1, 2, 3) becomes (1, 3).
	/// </summary>
	public static Vector2 ToVector2(this Vector3 value, bool useZAsY = false)
	{
		return new Vector2(value.x, useZAsY ? value.z : value.y);
	}

	/// <summary>
	/// Packs the components and the query values into arrays and delegates to ContainsAll.
	/// </summary>
	public static bool Contains(this Vector2 value, float value1, float value2)
	{
		return new float[] { value.x, value.y }.ContainsAll(new float[] { value1, value2 });
	}

	public static bool Contains(this Vector3 value, float value1, float value2, float value3)
	{
		return new float[] { value.x, value.y, value.z }.ContainsAll(new float[] { value1, value2, value3 });
	}

	public static bool Contains(this Vector4 value, float value1, float value2, float value3, float value4)
	{
		return new float[] { value.x, value.y, value.z, value.w }.ContainsAll(new float[] { value1, value2, value3, value4 });
	}

	public static Vector2 Abs(this Vector2 value)
	{
		return new Vector2(Mathf.Abs(value.x), Mathf.Abs(value.y));
	}

	public static Vector3 Abs(this Vector3 value)
	{
		return new Vector3(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z));
	}

	public static Vector4 Abs(this Vector4 value)
	{
		return new Vector4(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z), Mathf.Abs(value.w));
	}

	public static Vector4 Multiply(this Vector4 value, Vector4 multiplier)
	{
		return new Vector4(value.x * multiplier.x, value.y * multiplier.y, value.z * multiplier.z, value.w * multiplier.w);
	}

	/// <summary>
	/// Component-wise; a zero divisor component yields infinity or NaN by float rules rather than
	/// an exception.
	/// </summary>
	public static Vector4 Divide(this Vector4 value, Vector4 divider)
	{
		return new Vector4(value.x / divider.x, value.y / divider.y, value.z / divider.z, value.w / divider.w);
	}

	public static Vector3 Multiply(this Vector3 value, Vector3 multiplier)
	{
		return new Vector3(value.x * multiplier.x, value.y * multiplier.y, value.z * multiplier.z);
	}

	public static Vector3 Divide(this Vector3 value, Vector3 divider)
	{
		return new Vector3(value.x / divider.x, value.y / divider.y, value.z / divider.z);
	}

	public static Vector2 Multiply(this Vector2 value, Vector2 multiplier)
	{
		return new Vector2(value.x * multiplier.x, value.y * multiplier.y);
	}

	public static Vector2 Divide(this Vector2 value, Vector2 divider)
	{
		return new Vector2(value.x / divider.x, value.y / divider.y);
	}

	/// <summary>
	/// Treats x as start and y as end with a clamped scale: (10, 20) with 0.25 gives 12.5, and with
	/// 2 gives 20; when y is below x the result runs downward.
	/// </summary>
	public static float ScaledRange(this Vector2 value, float scale)
	{
		return value.x + (value.y - value.x) * Mathf.Clamp01(scale);
	}

	/// <summary>
	/// Clamps each component into 0..1 on its own.
	/// </summary>
	public static Vector2 Clamp01(this Vector2 value)
	{
		return new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
	}

	public static Vector3 Clamp01(this Vector3 value)
	{
		return new Vector3(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y), Mathf.Clamp01(value.z));
	}

	public static Vector4 Clamp01(this Vector4 value)
	{
		return new Vector4(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y), Mathf.Clamp01(value.z), Mathf.Clamp01(value.w));
	}
}
