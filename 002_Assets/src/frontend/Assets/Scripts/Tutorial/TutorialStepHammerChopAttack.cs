#region using

using UnityEngine;

#endregion

/// <summary>
/// Tutorial step hammer chop attack.
/// </summary>
public class TutorialStepHammerChopAttack : TutorialStep
{
    #region Exposed to inspector

    /// <summary>
    /// Steps to press jump to attack.
    /// Usually in form of a filler and a prompt widget.
    /// </summary>
    public UIWidget[] _widgetsJump;

    #endregion

    #region Memeber variables

    private int _buttonsPressed;
    private bool _hasAttacked;

    #endregion

    #region TutorialStep implementation

    /// <summary>
    /// Gets the type of the tutorial.
    /// </summary>
    /// <value>The type of the tutorial.</value>
    public override TutorialController.TutorialType TutorialType
    {
        get { return TutorialController.TutorialType.HammerChopAttack; }
    }

    protected override void Reset()
    {
        base.Reset();

        Log.Debug(this, "Reset()");

        _hasAttacked = false;
        _buttonsPressed = 0;
    }

    protected override void WireEventHandlers()
    {
        base.WireEventHandlers();

        PlayerController.OnSkillUsed += PlayerController_OnSkillUsed;
        PlayerController.OnJump += PlayerController_OnJump;
        PlayerController.OnGrounded += PlayerController_OnGrounded;
        TapInput.OnButtonDown += TapInput_OnButtonDown;
    }

    protected override void UnwireEventHandlers()
    {
        base.UnwireEventHandlers();

        PlayerController.OnSkillUsed -= PlayerController_OnSkillUsed;
        PlayerController.OnJump -= PlayerController_OnJump;
        PlayerController.OnGrounded -= PlayerController_OnGrounded;
        TapInput.OnButtonDown -= TapInput_OnButtonDown;
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Invoked when a player lands on the ground.
    /// This also occurs when player lands on ground after a ledge-jump.
    /// </summary>
    /// <param name="dropHeight">Height of the drop.</param>
    private void PlayerController_OnGrounded(float dropHeight)
    {
        if (_hasAttacked)
        {
            CompleteStep();
        }
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Invoked when a player has jumped.
    /// Reason for param isJumpingDouble is because this event is invoked when player lands on ground too.
    /// </summary>
    /// <param name="isJumpingDouble">Whether player jumped on air.</param>
    private void PlayerController_OnJump(bool isJumpingDouble)
    {
        if (!isJumpingDouble)
        {
            Reset();
        }

        HighlightNextWidget();
    }

    /// <summary>
    /// Called when in a combo-tap button is pressed.
    /// </summary>
    /// <param name="tapButtonType">Tap button type.</param>
    private void TapInput_OnButtonDown(TapInput.TapButtonType tapButtonType)
    {
        if (tapButtonType != TapInput.TapButtonType.Jump)
        {
            return;
        }

        if (PlayerController.instance.IsAttackingHammerChop)
        {
            StopAllCoroutines();
            HighlightNextWidget();
        }
    }

    #endregion

    //--------------------------------------

    /// <summary>
    /// Highlights the next widget.
    /// </summary>
    private void HighlightNextWidget()
    {
        if (_buttonsPressed < _widgetsJump.Length)
        {
            HighlightWidgets(null, _widgetsJump[_buttonsPressed++]);
        }
    }

    //--------------------------------------

    /// <summary>
    /// Invoked when a player has done a hammer-chop attack.
    /// </summary>
    /// <param name="skillUsed">Skill type used</param>
    private void PlayerController_OnSkillUsed(ItemType skillUsed)
    {
        if (!_hasAttacked && skillUsed == ItemType.SkillHammerChopAttack)
        {
            _hasAttacked = true;
        }
    }
}
