/*
 * Drives an Animator's jump parameters from tap input. Awake subscribes to TapInput.OnTapInput and
 * Start enables the TapInput singleton. Each Jump tap either starts a jump or, if a jump is
 * already running, flags a double jump. LateUpdate pins the object to its parent's origin.
 */
using System;
using ZensaLor;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class CharacterAnimationControllerTest : MonoBehaviour
{
    private Animator _animator;
    public Animator animator { get { return _animator; } }

    private void Awake()
    {
        _animator = GetComponent<Animator>();

        TapInput.OnTapInput += TapInput_OnTapInput;
    }

    private void Start()
    {
        SingletonMonoBehaviour<TapInput>.instance.enabled = true;
    }

    private void TapInput_OnTapInput(TapInput.TapInputType tapInputType)
    {
		switch (tapInputType)
		{
			case TapInput.TapInputType.Jump:
				Log.Debug(this, "Jump");
				// A tap while IsJumping is still true counts as a double jump and does not restart
				// the two-second timer.
				if (animator.GetBool("IsJumping"))
				{
					animator.SetBool("IsJumpingDouble", true);
				}
				else
				{
					animator.SetBool("IsJumping", true);
					animator.SetBool("IsGrounded",false);
					
					
					// Two seconds after the first tap, both jump flags clear, FallDistance is set
					// and IsGrounded returns to true. Random.Range with int arguments excludes the
					// upper bound, so FallDistance becomes 5.
					ActionUtils.CallDelayed(this, 2f, () => 
					                             {
					                                animator.SetBool("IsJumping", false);
					                                animator.SetBool("IsJumpingDouble", false);
					                                animator.SetFloat("FallDistance",UnityEngine.Random.Range(5,6));
						                             animator.SetBool("IsGrounded",true);
					                             });
				}
				break;
		}
    }

    private void LateUpdate()
    {
        // Local position and rotation are reset after all Updates each frame, which keeps the
        // object at its parent's origin.
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }
}
