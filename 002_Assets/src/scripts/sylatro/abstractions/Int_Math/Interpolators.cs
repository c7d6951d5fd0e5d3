/*
 * Easing curves mapping input from 0 to 1 onto progress from 0 to 1: cosine accelerate-decelerate,
 * accelerate t^(2·factor) and decelerate 1-(1-t)^(2·factor), with factor 1 done by plain
 * multiplication. At t = 0.5 they give 0.5, 0.25 and 0.75.
 */
using UnityEngine;

[System.Obsolete("KILL ME!")]
public class Interpolators
{
  public Interpolators() { }

	public static float getAccelerateDecelerateInterpolation(float input) {
		// Shifted cosine: t = 0 gives cos(π)/2 + 0.5 = 0 and t = 1 gives 1.
		return (Mathf.Cos((input + 1) * Mathf.PI) / 2.0f) + 0.5f;
	}

	//
	// Decelerate Interpolator
	//
	public static float getDecelerateInterpolation(float input) {
		return getDecelerateInterpolation(input, 1f);
	}

	public static float getDecelerateInterpolation(float input, float factor) {
		if (factor == 1.0f) {
			return 1.0f - (1.0f - input) * (1.0f - input);
		} else {
			return 1.0f - Mathf.Pow((1.0f - input), 2f * factor);
		}
	}

	//
	// Accelerate Interpolator
	//
	public static float getAccelerateInterpolation(float input) {
		return getAccelerateInterpolation(input, 1f);
	}

	public static float getAccelerateInterpolation(float input, float factor) {
		if (factor == 1.0f) {
			return input * input;
		} else {
			return Mathf.Pow(input, factor * 2f);
		}
	}
}
