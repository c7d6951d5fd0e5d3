/*
 * A tutorial step in which each iteration is a jump followed by a double jump. The first jump
 * highlights the left widget, and the double jump highlights the right one and, once that
 * animation ends, completes the iteration. Landing resets both flags and the widget colors while
 * iterations remain, so the two jumps must happen in one flight. The static PlayerController
 * events are subscribed only while the base class has wired the handlers.
 */
using UnityEngine;

public class TutorialStepDoubleJump : TutorialStep {
    public UIWidget _widgetJumpLeft;
    public UIWidget _widgetJumpRight;

    private bool _hasHighlightedJumpLeft;
    private bool _hasHighlightedJumpRight;

    public override TutorialController.TutorialType TutorialType {
        get {
            return TutorialController.TutorialType.DoubleJump;
        }
    }

    protected override void Reset() {
        base.Reset();
        _hasHighlightedJumpLeft = false;
        _hasHighlightedJumpRight = false;
    }

    protected override void WireEventHandlers() {
        base.WireEventHandlers();
        PlayerController.OnJump += PlayerController_OnJump;
        PlayerController.OnGrounded += PlayerController_OnGrounded;
    }

    protected override void UnwireEventHandlers() {
        base.UnwireEventHandlers();
        PlayerController.OnJump -= PlayerController_OnJump;
        PlayerController.OnGrounded -= PlayerController_OnGrounded;
    }

    private void PlayerController_OnGrounded(float dropHeight) {
        if (IterationCurrent < _iterationsMax) {
            Reset();
       }
    }

    /// <summary>
    /// Example: jump, then double jump, highlights left, then right, and counts one iteration; a
    /// second normal jump in the same flight is ignored because its flag is already set.
    /// </summary>
    private void PlayerController_OnJump(bool isDoubleJump) {
        if (!isDoubleJump && !_hasHighlightedJumpLeft) {
            _hasHighlightedJumpLeft = true;
            HighlightWidgets(null, _widgetJumpLeft);
        }

        if (isDoubleJump && !_hasHighlightedJumpRight) {
            _hasHighlightedJumpRight = true;
            HighlightWidgetsAndCompleteStep(_widgetJumpRight);
        }
    }
}
