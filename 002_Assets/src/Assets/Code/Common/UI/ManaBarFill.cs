using UnityEngine;
using System.Linq;
using ZensaLor;

/// <summary>
/// Drives a mana gauge split at 0.5: the lower half floods the pie, and the upper half fills the
/// vertical slider.
/// </summary>
public class ManaBarFill : MonoBehaviour
{
	[System.Serializable]
	public class ColorRange
	{
		public float _minValue = 0.0f;
		public float _maxValue = 1.0f;
		public Color _color = Color.white;
		
		#region Functionality
		
		/// <summary>
		/// Both ends are inclusive, so a value on a shared boundary matches two ranges.
		/// </summary>
		public bool EncompassesValue( float value )
		{
			return ( value >= _minValue ) && ( value <= _maxValue );
		}
		
		#endregion  // Functionality
	}

	#region Fields

	public UISprite _background;
	public UISprite _foreground;
	public UISlider _barFillSlider;
	public UISprite _barFillForeground;
	public UIFilledSprite _pieFill;
	public UISprite _pieEnd;
	public Transform _pieEndRotationAxis;
	public float _pieFullPercent;
	public float _pieEndRotationFull;
	public float _pieEndRotationEmpty;
	public float _pieEndHidePercent;
	public ColorRange[] _colorRanges;

	#endregion // Fields


	#region Actions

	public static System.Action<float> OnManaBarFillDisplayChange;

	#endregion // Actions


	#region Properties

	public float ValueActual
	{
		get { return _valueActual; }
		set
		{
			_valueActual = value;
		}
	}

	/// <summary>
	/// Static mirror of the last display value set on any instance.
	/// </summary>
	public static float GetValueDisplay;
	public float ValueDisplay
	{
		get { return _valueDisplay; }
		set
		{
			// Tweens set this property by name through floatProp("ValueDisplay"), so renaming it
			// breaks them.
			if ( _valueDisplay != value ) {
				_valueDisplay = value;
				GetValueDisplay = value;
				UpdateDisplay( _valueDisplay );
			}
		}
	}

	private bool IsTweenRunning
	{
		get { return _valueDisplayTween != null; }
	}

	#endregion // Properties


	#region Update Logic

	private float _valueDisplay = 0.0f;
	private float _valueActual = 0.0f;
	private AbstractGoTween _valueDisplayTween = null;

	public void UpdateDisplay( float value, float duration, float delay = 0.0f, bool ForceUpdate = false, bool useLinear = false, float quicklyTweenToValue = 0f, float quickTweenDelay = 0f )
	{
		// Input is clamped to 0..1. ValueActual is stored even when the display is not updated.
		value = Mathf.Clamp01( value );
		ValueActual = value;
		if ( value == ValueDisplay && !ForceUpdate ) {
			return;
		}

		if ( duration <= 0.0f ) {
			StopTween();
			ValueDisplay = value;
		}
		else {
			StopTween();
			
			// Spend Animation
			GoEaseType easeType = useLinear ? GoEaseType.Linear : GoEaseType.ExpoOut;

			// Display refill speed as linear, no modifications
			if ( quicklyTweenToValue > 0f ) {
				// Quick phase: 0.2 s linear to quicklyTweenToValue, after which the rest of the
				// duration goes to the target. For example, duration 1 and quickTweenDelay 0.1
				// leave 0.7; if 0 or less remains, the target is set at once.
				_valueDisplayTween = Go.to( this, 0.2f,
				                           new GoTweenConfig()
				                           .floatProp( "ValueDisplay", quicklyTweenToValue, false )
				                           .setEaseType( GoEaseType.Linear )
				                           .onComplete( tween =>
				{
					UpdateDisplay( value, duration - 0.2f - quickTweenDelay, delay, ForceUpdate, useLinear );
				} )
				                           .setDelay( quickTweenDelay ) );
			}
			else {
				_valueDisplayTween = Go.to( this, duration,
				                           new GoTweenConfig()
				                           .floatProp( "ValueDisplay", value, false )
				                           .setEaseType( easeType )
				                           .onComplete( tween =>
				{
					StopTween();
				} )
				                           .setDelay( delay ) );
			}

		}
	}

	private void StopTween()
	{
		if ( _valueDisplayTween != null ) {
			_valueDisplayTween.destroy();
		}
		_valueDisplayTween = null;
	}

	private void UpdateDisplay( float value )
	{
		// Get color range color
		Color displayColor = GetColorRangeFillColor( value );

		_barFillForeground.color = displayColor;
		_pieFill.color = displayColor;
		_pieEnd.color = displayColor;

		bool isAboveVerticalFill = ( value - 0.5f ) > 0.0f;
		if ( isAboveVerticalFill ) {
			// Got for vertical, to minimize Mana trail when powering up, we'll start
			// the filling at the percentage chosen with the minVal.
			float minVal = 0.0375f;					// This is the minimum value the scalar will be
			float perc = ( value - 0.5f ) / 0.5f;	// This is the percent value we have - when we get to 100% will be 1.0f.
			// Maps values 0.5..1 onto the slider from about 0.075 up to 1. For example, 0.75 gives
			// (0.0375 + 0.4625 * 0.5) / 0.5 = 0.5375.
			float newBarVal = ( minVal + ( 0.5f - minVal ) * perc ) / 0.5f + 0.0f;
			_barFillSlider.sliderValue = newBarVal;	// dictates what percent of the vertical fill should be showing
		}
		else {
			_barFillSlider.sliderValue = 0;
		}

		// Flood the bar
		_pieFill.fillAmount = isAboveVerticalFill ? _pieFullPercent : value / 0.5f * _pieFullPercent;
		// Move the end to show in the right place
		_pieEnd.gameObject.SetActive( value >= _pieEndHidePercent );
		// Below half, the end turns from _pieEndRotationEmpty at 0 toward 0 at 0.5. Above half, it
		// sits at _pieEndRotationFull.
		float rotationAxis = isAboveVerticalFill ? _pieEndRotationFull : _pieEndRotationEmpty * ( 1.0f - value / 0.5f );
		_pieEndRotationAxis.transform.eulerAngles = new Vector3( 0.0f, 0.0f, rotationAxis );

		ActionUtils.TryCall( OnManaBarFillDisplayChange, value );
	}

	// Gets the color to fill the bar with based of the color range
	private Color GetColorRangeFillColor( float value )
	{
		// Find encompassing ranges
		ColorRange range1 = null;
		ColorRange range2 = null;
		// Only the first two matching ranges in array order are used, and range1 is taken as the
		// lower one.
		var encompassingRanges = System.Linq.Enumerable.Where( _colorRanges, item => item.EncompassesValue( value ) );
		foreach ( var range in encompassingRanges ) {
			// First range
			if ( range1 == null ) {
				range1 = range;
				continue;
			}
			// Second range
			if ( range2 == null ) {
				range2 = range;
				break;
			}
		}

		// Validate that we have 2 ranges
		if ( range1 == null ) {
			// Default ot white if nothing is found for some reason
			Log.Error( this, "Unable to find color range match for value {0}", value );
			return Color.white;
		}

		// Do not lerp against second range if we do not have a second range
		if ( range2 == null ) {
			return range1._color;
		}

		// Lerp between range colors
		float rangeLength = range1._maxValue - range2._minValue;
		float myValueFromRangeStart = value - range2._minValue;
		float percentFromRangeStart = myValueFromRangeStart / rangeLength;

		// Get color to represent percent from range start
		Color color = Color.Lerp( range1._color, range2._color, percentFromRangeStart );

		return color;
	}

	#endregion // Update Logic
}
