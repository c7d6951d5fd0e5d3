/*
 * Maps player events to clips on a legacy Animation component and returns to the run clip
 * afterward. HandleEvent picks the clip and refuses every event while the knock-back or death clip
 * plays. Most clips go through a coroutine that cross-fades in and waits part of the clip's
 * length. It then switches to the mid-air loop if the player is airborne and waits for
 * PlayerController to report grounded before cross-fading to run. Each new coroutine stops the
 * previous one.
 */
using UnityEngine;
using System.Collections;

public class PlayerEventAnimator : MonoBehaviour
{
    public enum PlayerEvent
    {
        Run, Jump, JumpDouble, JumpWallLeft, JumpWallRight, Land, Attack, AttackCharge, AttackDropSlash, AttackUppercut, KnockedBack, Falling, Die, GetUp
    };

    public Animation _target;
    public AnimationClip _animationRun;
    public AnimationClip _animationJump;
    public AnimationClip _animationJumpDouble;
    public AnimationClip _animationMidAirLoop;
    public AnimationClip _animationRoll;
    public AnimationClip _animationAttackLeft;
    public AnimationClip _animationAttackRight;
    public AnimationClip _animationAttackCharge;
    public AnimationClip _animationAttackDropSlash;
    public AnimationClip _animationAttackUppercut;
    public AnimationClip _animationKnockedBack;
    public AnimationClip _animationDie;

    #region MonoBehaviour Functions

    void Awake()
    {
        // Stops any clip and coroutine so nothing is playing at start.
        StopAllEvents();
    }

    #endregion

    #region Animation Playing Functions

    public void StopAllEvents()
    {
        StopAllCoroutines();
        _target.Stop();
    }

    public void HandleEvent(PlayerEvent playerEvent)
    {
        // Knock-back and death lock out every event, including a second KnockedBack, until those
        // clips stop playing.
        if (_target.IsPlaying(_animationKnockedBack.name) ||
            _target.IsPlaying(_animationDie.name))
        {
            Log.Warning(this, "Tried to play {0} while being knocked back", playerEvent);
            return;
        }

        switch (playerEvent)
        {
            case PlayerEvent.Run:

                _target.CrossFade(_animationRun.name);
                break;

            case PlayerEvent.Jump:

                PlayAnimationThenIdle(_animationJump, 0.5f);
                break;

            case PlayerEvent.JumpDouble:

                PlayAnimationThenIdle(_animationJumpDouble, 0.5f);
                break;

            case PlayerEvent.Falling:

                PlayAnimationThenIdle(_animationMidAirLoop);
                break;

            case PlayerEvent.Land:

                // A landing during the drop slash leaves that clip and its pending return to run
                // alone.
                if (_target.IsPlaying(_animationAttackDropSlash.name)) break;

                // Falls at or above the controller's roll height roll before running; shorter
                // falls go straight to run.
                if (SingletonMonoBehaviour<PlayerController>.instance.FallDistance >= SingletonMonoBehaviour<PlayerController>.instance._rollDropHeightTrigger)
                    PlayAnimationThenIdle(_animationRoll);
                else
                    _target.CrossFade(_animationRun.name);

                break;
                
            case PlayerEvent.Attack:

                // Attacks alternate: an attack while the left swing plays uses the right swing,
                // and anything else uses the left.
                if (_target.IsPlaying(_animationAttackLeft.name))
                    PlayAnimationThenIdle(_animationAttackRight);
                else
                    PlayAnimationThenIdle(_animationAttackLeft);

                break;

            case PlayerEvent.AttackUppercut:

                // A repeated uppercut does not restart one that is already running.
                if (!_target.IsPlaying(_animationAttackUppercut.name))
                    PlayAnimationThenIdle(_animationAttackUppercut);
                break;

            case PlayerEvent.AttackDropSlash:
                
                PlayAnimationThenIdle(_animationAttackDropSlash);
                break;

            case PlayerEvent.AttackCharge:

                PlayAnimationThenIdle(_animationAttackCharge);
                break;

            case PlayerEvent.KnockedBack:

                PlayAnimationThenIdle(_animationKnockedBack);
                break;

            case PlayerEvent.Die:
                PlayAnimationThenIdle(_animationDie);
                break;
        }

    }

    void PlayAnimationThenIdle(AnimationClip animationClip)
    {
        PlayAnimationThenIdle(animationClip, 0.95f);
    }

    void PlayAnimationThenIdle(AnimationClip animationClip, float crossFadeToRunAtPercent)
    {
        // Cancels the previous clip's pending return to run so it cannot cut into this clip. It
        // also stops any other coroutine on this component.
        StopAllCoroutines();
        StartCoroutine(PlayAnimationThenIdleCR(animationClip, crossFadeToRunAtPercent));
    }

	IEnumerator PlayAnimationThenIdleCR(AnimationClip animationClip, float crossFadeToRunAtPercent)
    {
        _target.CrossFade(animationClip.name);

        // Death stays on its clip and never returns to run.
        if (animationClip == _animationDie)
        {
            // do nothing
        }
        else if (animationClip != _animationDie)
        {
            // dont wait for clips that loop
            if (animationClip != _animationMidAirLoop)
            {
                // For example, a 1.2 s jump clip at 0.5 waits 0.6 s, while the default 0.95 waits
                // almost to the end.
                yield return new WaitForSeconds(animationClip.length * crossFadeToRunAtPercent);
                
                if (!SingletonMonoBehaviour<PlayerController>.instance.IsGrounded && animationClip)
                    _target.CrossFade(_animationMidAirLoop.name);
            }

            // Polled once per frame; while the player stays airborne, the current clip or the
            // mid-air loop keeps playing.
            while (!SingletonMonoBehaviour<PlayerController>.instance.IsGrounded) 
                yield return new WaitForEndOfFrame();

            _target.CrossFade(_animationRun.name);
        }
    }
    #endregion
}
