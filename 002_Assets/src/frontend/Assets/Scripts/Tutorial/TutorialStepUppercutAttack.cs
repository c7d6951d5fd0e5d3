#region using

using UnityEngine;

#endregion

/// <summary>
/// Tutorial step uppercut attack.
/// </summary>
public class TutorialStepUppercutAttack : TutorialStep
{
    #region Exposed to inspector

    /// <summary>
    /// Zombie-head widget.
    /// </summary>
    public UIWidget _widgetZombieHead;

    /// <summary>
    /// Widget that will be highlighted on jump.
    /// </summary>
    public UIWidget _widgetJump;

    #endregion

    //--------------------------------------

    /// <summary>
    /// Whether this step has highlighted zombie-head.
    /// </summary>
    private bool _hasHighlightedZombieHead;
    /// <summary>
    /// Whether this step has highlighted jump.
    /// </summary>
    private bool _hasHighlightedJump;

    //--------------------------------------
    #region TutorialStep implementation

    /// <summary>
    /// Gets the type of the tutorial.
    /// </summary>
    /// <value>The type of the tutorial.</value>
    public override TutorialController.TutorialType TutorialType
    {
        get { return TutorialController.TutorialType.UppercutAttack; }
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        _hasHighlightedZombieHead = false;
        _hasHighlightedJump = false;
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

    /// <summary>
    /// Should not change zombie-head's color ever.
    /// </summary>
    /// <returns><c>true</c>, if change color of widget was caned, <c>false</c> otherwise.</returns>
    /// <param name="widget">Widget.</param>
    protected override bool CanChangeColorOfWidget(UIWidget widget)
    {
        return widget != _widgetZombieHead;
    }

    #endregion

    //--------------------------------------

    #region Event handlers

    /// <summary>
    /// Invoked when a player has done an uppercut attack.
    /// </summary>
    /// <param name="skillUsed">Skill type used</param>
    private void PlayerController_OnSkillUsed(ItemType skillUsed)
    {
        if (skillUsed == ItemType.SkillUppercutAttack)
        {
            _hasHighlightedZombieHead = true;
            HighlightWidgetsAndCompleteStep(_widgetZombieHead, _widgetJump);
        }
    }

    /// <summary>
    /// Occurs when player lands on and finishes the jump.
    /// </summary>
    /// <param name="dropHeight">Drop height.</param>
    private void PlayerController_OnGrounded(float dropHeight)
    {
        if (!_hasHighlightedZombieHead)
        {
            _hasHighlightedJump = false;
            UnhighlightWidget(_widgetJump);
        }
    }

    /// <summary>
    /// Occurs when player jumps for whatever reason.
    /// </summary>
    /// <param name="isDoubleJump">Whether it's a double jump.</param>
    private void PlayerController_OnJump(bool isDoubleJump)
    {
        if (!isDoubleJump && !_hasHighlightedJump)
        {
            _hasHighlightedJump = true;
            HighlightWidgets(null, _widgetJump);
        }
    }

    #endregion
}
