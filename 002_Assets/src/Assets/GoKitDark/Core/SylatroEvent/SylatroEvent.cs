/*
 * Static delegate field other code can subscribe to before a manual application pause.
 */
using System;

public static class SylatroEvent
{
    #region application pause
    public static Action OnBeforeManualApplicationPause;
    #endregion
}
