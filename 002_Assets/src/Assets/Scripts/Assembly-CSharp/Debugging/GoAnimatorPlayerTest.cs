/*
 * Ticking _animate plays the named GoAnimator animation, reversed when _reverse is set. Defaults
 * are applied on Awake only in play mode, so edit-mode loading leaves them untouched.
 */
using UnityEngine;

[RequireComponent(typeof(GoAnimator))]
[ExecuteInEditMode]
public class GoAnimatorPlayerTest : MonoBehaviour
{
	public GoAnimator _goAnimator;
	public string _name;
	public bool _reverse;
	public bool _animate;
	
	private void Awake()
	{
		_goAnimator = GetComponent<GoAnimator>();

		if (Application.isPlaying)
			_goAnimator.SetDefaults();
	}
	
	private void Update()
	{
		if (!_animate)
			return;

		_animate = false;

		_goAnimator.TryPlayAnimation(_name, _reverse);
	}
}
