/*
 * Serves as a template that clones itself: ShowModal converts a point from any transform into the
 * hint panel's local space, and Show instantiates, parents and activates a copy there. Each copy
 * starts an endless ping-pong tween in Start, moving from where it was placed to that position
 * plus _to. HideAndDestroy swaps that tween for a 0.3 s shrink to zero, after which the object is
 * destroyed.
 */
using UnityEngine;

/// <summary>
/// Creates a small object that bounces up and down. Useful for showing hints to the player.
/// </summary>
public class HintArrow : MonoBehaviour
{
    public UIPanel _hintPanel;
    public float _duration = .5f;
    public GoEaseType _easeType = GoEaseType.SineOut;
    public Vector3 _to;

    public HintArrow ShowModal(Transform positioningParent, Vector3 localPositionInPositioningParent)
    {
        Vector3 positionInHintPanel = positioningParent.TransformPoint(localPositionInPositioningParent);
        Vector3 localpositionInHintPanel = _hintPanel.transform.InverseTransformPoint(positionInHintPanel);
        // Flattening z keeps the arrow on the panel's plane whatever depth the source point had.
        localpositionInHintPanel.z = 0f;
        return Show(_hintPanel.transform, localpositionInHintPanel);
    }

    public HintArrow Show(Transform parent, Vector3 localPosition)
    {
        HintArrow arrow = (HintArrow)Instantiate(this);
        arrow.transform.parent = parent;
        arrow.transform.localPosition = localPosition;
        arrow.transform.localScale = this.transform.localScale;
        arrow.gameObject.SetActive(true);

        return arrow;
    }
    /// <summary>
    /// Runs on the clone after Show has placed it, so the bounce is relative to the placed
    /// position. The time-scale-independent update type keeps it moving regardless of Unity's time
    /// scale.
    /// </summary>
    private void Start()
    {
        // setup the tween
        this._tween = Go.to(transform, this._duration, new GoTweenConfig().localPosition(transform.localPosition + this._to)
                                                                          .setIterations(-1, GoLoopType.PingPong)
                                                                          .setEaseType(this._easeType).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
    }

    private AbstractGoTween _tween;
    public void HideAndDestroy()
    {
        StopTween();
        _tween = Go.to(transform, 0.3f, new GoTweenConfig().scale(Vector3.zero)
                                                           .setEaseType(GoEaseType.BackOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                                                           .onComplete(tween => { Destroy(gameObject); }));
    }

    private void StopTween()
    {
        if(_tween != null)
        {
            _tween.destroy();
        }
        _tween = null;
    }

    /// <summary>
    /// Tweens are killed on disable and destroy so none keeps animating this transform afterwards.
    /// </summary>
    private void OnDisable()
    {
        StopTween();
    }

    private void OnDestroy()
    {
        StopTween();
    }
}
