/*
 * Holds one private jump-input check that always returns false.
 */
using UnityEngine;

public class PlayerControllerOldCode
{
    #region Old Full API Code

    bool TryProcessInputJump()
    {
        return false;
    }

    #endregion
}
