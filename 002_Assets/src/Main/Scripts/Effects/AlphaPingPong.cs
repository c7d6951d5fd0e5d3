/*
 * On Start, loops the renderer's material colour toward alpha _alphaRange.y using the configured
 * ease, iteration count and loop type. Only the alpha channel changes, because the RGB values are
 * copied from the material's current colour.
 */
using UnityEngine;

public class AlphaPingPong : MonoBehaviour
{
	public bool _autoStart;
	public float _loopDuration = 1f;
	public float _showHideDuration = 1f;
	public Vector2 _alphaRange = new Vector2(1f, 0.4f);
	public int _iterations = -1;
	public GoLoopType _loopType = GoLoopType.PingPong;
	public GoEaseType _easeType = GoEaseType.Linear;

	private AbstractGoTween _tween;

	private void Start()
	{
		var newColor = renderer.material.color;
		newColor.a = _alphaRange.y;

		_tween = Go.to(
			renderer.material,
			_loopDuration,
			new GoTweenConfig()
			.materialColor(newColor)
			.setEaseType(_easeType)
			.setIterations(_iterations, _loopType));
		
		Go.addTween(_tween);
	}
}
