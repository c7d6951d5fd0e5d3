/*
 * On-screen test panel for a legacy Animation component. Awake slows time to _timeScale, records
 * the default clip as the looping animation, and lists every clip name after an empty entry. OnGUI
 * draws play, cross-fade and optional layer buttons for each clip in name order. After a play or
 * cross-fade, QueueLoopingAnimation waits out that clip's length and then cross-fades into the
 * looping animation, repeating indefinitely.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class CharacterAnimationTestRig : MonoBehaviour
{
	public float _timeScale = 0.2f;
	public bool _showCrossFade = true;
	public bool _showSetLayer;
	
	private string _loopingAnimation = string.Empty;
	private List<string> _animationNames = new List<string>();

	public void Awake()
    {
        Time.timeScale = _timeScale;

        // The empty first entry lets the looping-animation button cycle to None, which disables
        // queuing.
        _animationNames.Add(string.Empty);

        // Get the default clip.
        _loopingAnimation = animation.clip.name;

        foreach (AnimationState state in animation)
        {
            _animationNames.Add(state.clip.name);
        }
    }
	
	public void OnGUI() 
	{
		int maxLayer = animation.GetClipCount()-1;

		// Get sorted list of all animation states.
		var animationStates = new List<AnimationState>(animation.GetClipCount());

		foreach (AnimationState state in animation)
			animationStates.Add(state);

		foreach (AnimationState state in animationStates.OrderBy(item => item.clip.name))
        {
			if (MakeButton("Play: " + state.clip.name))
			{
				animation.Play(state.clip.name);

				if (!string.IsNullOrEmpty(_loopingAnimation))
				{
					// Stopping all coroutines first keeps at most one looping queue alive.
					StopAllCoroutines();
					StartCoroutine(QueueLoopingAnimation(state.clip.length));
				}
			}
			
			if (_showCrossFade && MakeButton("Cross-Fade: " + state.clip.name))
			{
				animation.CrossFade(state.clip.name);

				if (!string.IsNullOrEmpty(_loopingAnimation))
				{
					StopAllCoroutines();
					StartCoroutine(QueueLoopingAnimation(state.clip.length));
				}
			}

			// Cycle through the layers.
			if (_showSetLayer && MakeButton("Set Layer: " + state.layer))
			{
				state.layer++;
				// Layers wrap to 0 after the clip count minus one. For example, with 3 clips the
				// maximum layer is 2, and clicking at layer 2 goes back to 0.
				if (state.layer > maxLayer)
					state.layer = 0;
			}
		}

		if (MakeButton("Stop ALL"))
		{
			// Clears the looping queue as well as the animations, so nothing restarts afterwards.
			StopAllCoroutines();
			animation.Stop();
		}

		if (MakeButton("Looping Animation: " + (string.IsNullOrEmpty(_loopingAnimation) ? "None" : _loopingAnimation)))
			_loopingAnimation = _animationNames.ToArray().GetNextItem(_loopingAnimation, true);
	}

	private IEnumerator QueueLoopingAnimation(float delay)
	{
		yield return new WaitForSeconds(delay);

		animation.CrossFade(_loopingAnimation);
		
		// Re-queues itself using the looping clip's own length, so the loop continues until the
		// coroutines are stopped.
		StartCoroutine(QueueLoopingAnimation(animation[_loopingAnimation].clip.length));
	}

	private bool MakeButton(string label)
	{
		return GUILayout.Button(string.Format("{0}", label));
	}
}
