/*
 * Opens the match setup dialog in edit mode as soon as this page shows. After each hide it reopens
 * the dialog one second later with the same callback, so the loop never ends.
 */
using UnityEngine;
using ZensaLor;

[ExecuteInEditMode]
public class MenuPageMainTester : MenuPage
{
    #region Exposed
    public MenuPageMainSetup _panelSetup;
    #endregion

    #region Base Implementations
    protected override void OnAfterShow(MenuPageStackDirection direction)
    {
        base.OnAfterShow(direction);

        System.Action<object> hideSetupCallback = OnMatchSetupHide;

        _panelSetup.Show(direction, null, hideSetupCallback);
    }
    #endregion

    private void OnMatchSetupHide(object context)
    {
        System.Action<object> callback = OnMatchSetupHide;

        System.Action action = () => _panelSetup.Show(MenuPageStackDirection.Forward, null, callback);

        // just re-open it after a second
        ActionUtils.CallDelayed(this, 1f, action);
    }
}
