/*
 * Events come only from polling: SendEvents must be called repeatedly, and a tagged state that
 * starts and ends between two calls is never reported. Only animator layer 0 is read, both for the
 * tag and for the normalized time.
 */
using UnityEngine;

// Watches an Animator's current state tag and sends OnAnimatorStateEvent_<Tag> to the target: Begin when a tagged state starts,
// Update on each later SendEvents while it lasts, End when it ends.
public class AnimatorStateEventSender
{
    public enum AnimatorStateEvent { Begin, Update, End }

    private readonly Animator _animator;
    private readonly GameObject _target;
    private readonly string[] _stateTags;
    private string _currentTag;

    public AnimatorStateEventSender(Animator animator, GameObject target, string[] stateTags)
    {
        _animator = animator;
        _target = target;
        // A null tag list becomes empty, so SendEvents matches nothing and sends nothing instead
        // of throwing.
        _stateTags = stateTags ?? new string[0];
    }

    public float CurrentStateNormalizedTime
    {
        get { return _animator == null ? 0f : _animator.GetCurrentAnimatorStateInfo(0).normalizedTime; }
    }

    public void SendEvents()
    {
        if (_animator == null || _target == null) { return; }
        var stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
        string tag = null;
        // Takes the first listed tag the current state has; a state with none of them leaves tag
        // null.
        foreach (var stateTag in _stateTags)
        {
            if (stateInfo.IsTag(stateTag)) { tag = stateTag; break; }
        }
        // Same tag as on the last call, including both being null: the state is ongoing, so only
        // Update is sent.
        if (tag == _currentTag)
        {
            if (tag != null) { Send(tag, AnimatorStateEvent.Update); }
            return;
        }
        // On a change the stored tag is replaced first, then End goes out for the old tag before
        // Begin for the new; with tags {"Attack","Block"}, moving from an Attack state to a Block
        // state sends End for Attack, then Begin for Block.
        var previousTag = _currentTag;
        _currentTag = tag;
        if (previousTag != null) { Send(previousTag, AnimatorStateEvent.End); }
        if (tag != null) { Send(tag, AnimatorStateEvent.Begin); }
    }

    /// <summary>
    /// Forgets the current tag without sending End, so a tagged state seen on the next SendEvents
    /// gets Begin again.
    /// </summary>
    public void Reset()
    {
        _currentTag = null;
    }

    private void Send(string tag, AnimatorStateEvent animatorStateEvent)
    {
        // With DontRequireReceiver a target lacking a matching OnAnimatorStateEvent_ method is
        // skipped without an error.
        _target.SendMessage("OnAnimatorStateEvent_" + tag, animatorStateEvent, SendMessageOptions.DontRequireReceiver);
    }
}
