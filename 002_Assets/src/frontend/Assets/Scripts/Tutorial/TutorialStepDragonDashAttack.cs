#region using

using ZensaLor;
using UnityEngine;

#endregion

/// <summary>
/// Tutorial step dragon-dash attack.
/// </summary>
public class TutorialStepDragonDashAttack : TutorialStep
{
    #region Exposed to inspector

    /// <summary>
    /// Steps to press attack.
    /// Usually in form of a filler and a prompt widget.
    /// </summary>
    public UIWidget[] _widgetsAttack;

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
        get { return TutorialController.TutorialType.DragonDashAttack; }
    }

    protected override void Reset()
    {
        base.Reset();

        _hasAttacked = false;
        _buttonsPressed = 0;

        CoroutineManager.StopAllCoroutines(this);
    }

    protected override void WireEventHandlers()
    {
        base.WireEventHandlers();

        PlayerController.OnSkillUsed += PlayerController_OnSkillUsed;
        TapInput.OnButtonDown += TapInput_OnButtonDown;
    }

    protected override void UnwireEventHandlers()
    {
        base.UnwireEventHandlers();

        PlayerController.OnSkillUsed -= PlayerController_OnSkillUsed;
        TapInput.OnButtonDown -= TapInput_OnButtonDown;
    }

    #endregion

    //--------------------------------------

    /// <summary>
    /// Called when in a combo-tap button is pressed.
    /// </summary>
    /// <param name="tapButtonType">Tap button type.</param>
    private void TapInput_OnButtonDown(TapInput.TapButtonType tapButtonType)
    {
        if (tapButtonType != TapInput.TapButtonType.Attack)
        {
            return;
        }

        if (!_hasAttacked && PlayerController.instance.IsAttackingDragonDash == false)
        {
            CoroutineManager.StopAllCoroutines(this);
            ActionUtils.CallDelayed(this, TapInput.instance._comboTouchDelayMax*1.05f, TimeType.RealTime, ResetWidgetsIfComboFailed);
        }

        HighlightNextWidget();
    }

    /// <summary>
    /// Highlights the next widget.
    /// </summary>
    private void HighlightNextWidget()
    {
        if (_buttonsPressed < _widgetsAttack.Length)
        {
            HighlightWidgets(null, _widgetsAttack[_buttonsPressed++]);
        }
    }

    /// <summary>
    /// Resets the step-en if combo failed.
    /// </summary>
    private void ResetWidgetsIfComboFailed()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (!_hasAttacked)
        {
            Reset();
        }
    }

    /// <summary>
    /// Invoked when a player has done a dragon-dash attack.
    /// </summary>
    /// <param name="skillUsed">Skill type used</param>
    private void PlayerController_OnSkillUsed(ItemType skillUsed)
    {
        if (!_hasAttacked && skillUsed == ItemType.SkillDragonDashAttack)
        {
            _hasAttacked = true;

            CoroutineManager.StopAllCoroutines(this);
            ActionUtils.CallWhenTrue(this, () => PlayerController.instance.IsAttackingDragonDash == false, CompleteStep);
        }
    }

    //--------------------------------------
}
