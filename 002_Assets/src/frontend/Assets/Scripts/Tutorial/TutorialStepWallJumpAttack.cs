#region using

using UnityEngine;

#endregion

/// <summary>
/// Tutorial step wall jump attack.
/// </summary>
public class TutorialStepWallJumpAttack : TutorialStep
{
    #region Exposed to inspector

    /// <summary>
    /// Widget that will be highlighted when player jumps left.
    /// </summary>
    public UIWidget _widgetJumpLeft;

    /// <summary>
    /// Widget that will be highlighted when player jumps right.
    /// </summary>
    public UIWidget _widgetJumpRight;

    /// <summary>
    /// Widget that will be highlighted when phone screen is right.
    /// Bind this right.
    /// </summary>
    public UIWidget _widgetPhoneRight;

    /// <summary>
    /// Widget that will be highlighted when where in landscape.
    /// Bind this right.
    /// </summary>
    public UIWidget _widgetArrowRight;    

    #endregion

    //--------------------------------------

    /// <summary>
    /// Whether this step has highlighted jump-left.
    /// </summary>
    private bool _hasHighlightedJumpLeft;
    /// <summary>
    /// Whether this step has highlighted jump-right.
    /// </summary>
    private bool _hasHighlighteJumpRight;

    //--------------------------------------
    #region TutorialStep implementation

    /// <summary>
    /// Gets the type of the tutorial.
    /// </summary>
    /// <value>The type of the tutorial.</value>
    public override TutorialController.TutorialType TutorialType
    {
        get { return TutorialController.TutorialType.WallJumpAttack; }
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        _hasHighlightedJumpLeft = false;
        _hasHighlighteJumpRight = false;
    }

    /// <summary>
    /// Wires the event handlers.
    /// </summary>
    protected override void WireEventHandlers()
    {
        base.WireEventHandlers();

        PlayerController.OnSkillUsed += PlayerController_OnSkillUsed;
        PlayerController.OnJump += PlayerController_OnJump;
        PlayerController.OnGrounded += PlayerController_OnGrounded;
    }

    /// <summary>
    /// Unwires the event handlers.
    /// </summary>
    protected override void UnwireEventHandlers()
    {
        base.UnwireEventHandlers();

        PlayerController.OnSkillUsed -= PlayerController_OnSkillUsed;
        PlayerController.OnJump -= PlayerController_OnJump;
        PlayerController.OnGrounded -= PlayerController_OnGrounded;
    }

    #endregion

    //--------------------------------------

    #region Event handlers

    /// <summary>
    /// Occurs when player lands on and finishes the jump.
    /// </summary>
    /// <param name="dropHeight">Drop height.</param>
    private void PlayerController_OnGrounded(float dropHeight)
    {
        // Player had started jump but has not done a valid gesture yet
        if (_hasHighlightedJumpLeft && !_hasHighlighteJumpRight)
        {
            _hasHighlightedJumpLeft = false;
            UnhighlightWidget(_widgetJumpLeft);
            UnhighlightWidget(_widgetPhoneRight);
            UnhighlightWidget(_widgetArrowRight);
        }
    }

    /// <summary>
    /// Occurs when player jumps for whatever reason.
    /// </summary>
    /// <param name="isDoubleJump">Whether it's a double jump.</param>
    private void PlayerController_OnJump(bool isDoubleJump)
    {
        if (!isDoubleJump && !_hasHighlightedJumpLeft)
        {
            _hasHighlightedJumpLeft = true;
            HighlightWidgets(null, _widgetJumpLeft);
        }
    }

    /// <summary>
    /// Invoked when a player has done a jump-attack.
    /// </summary>
    /// <param name="skillUsed">Skill type used</param>
    private void PlayerController_OnSkillUsed(ItemType skillUsed)
    {
        if (skillUsed == ItemType.SkillWallJumpAttack)
        {
            _hasHighlighteJumpRight = true;
            HighlightWidgetsAndCompleteStep(_widgetJumpRight, _widgetPhoneRight, _widgetArrowRight);
        }
    }

    #endregion
}
