#region using

using UnityEngine;

#endregion

/// <summary>
/// Tutorial step turn.
/// </summary>
public class TutorialStepTurn : TutorialStep
{
    #region Exposed to inspector

    /// <summary>
    /// Widget that will be highlighted when player turns left.
    /// </summary>
    public UIWidget _widgetTurnLeft;

    /// <summary>
    /// Widget that will be highlighted when player turns right.
    /// </summary>
    public UIWidget _widgetTurnRight;

    #endregion

    //--------------------------------------

    /// <summary>
    /// Whether this step has turned player-character left.
    /// </summary>
    private bool _hasTurnedLeft;
    /// <summary>
    /// Whether this step has turned player-character right.
    /// </summary>
    private bool _hasTurnedRight;

    /// <summary>
    /// Whether this step is going to hide after a moment delay.
    /// </summary>
    private bool _isHidingDelayed;

    //--------------------------------------
    #region TutorialStep implementation

    /// <summary>
    /// Gets the type of the tutorial.
    /// </summary>
    /// <value>The type of the tutorial.</value>
    public override TutorialController.TutorialType TutorialType
    {
        get { return TutorialController.TutorialType.Turn; }
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        _hasTurnedLeft = false;
        _hasTurnedRight = false;
    }

    #endregion

    #region Unity lifecycle

    /// <summary>
    /// Laters the update.
    /// </summary>
    public void LateUpdate()
    {
        if (IsFadingIn || IsFadingOut)
        {
            return;
        }
        
        var input = PlayerController.TiltInput.CurrentInput;

        if (!_hasTurnedLeft && input < -0.5f)
        {
            _hasTurnedLeft = true;
        }
        if (!_hasTurnedRight && input > 0.5f)
        {
            _hasTurnedRight = true;
        }

        if (!_isHidingDelayed && _hasTurnedLeft && _hasTurnedRight)
        {
            CompleteStep(IterationCurrent);
        }
    }

    #endregion
}
