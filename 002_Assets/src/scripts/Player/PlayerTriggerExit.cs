using UnityEngine;

/// <summary>
/// Forwards trigger exits to the PlayerController singleton, which must exist whenever an exit
/// fires.
/// </summary>
public class PlayerTriggerExit : MonoBehaviour
{
    #region MonoBehaviour Functions

    void OnTriggerExit(Collider other)
    {
        //Store off exit collisions in PlayerController
        SingletonMonoBehaviour<PlayerController>.instance.OnTriggerExitExternal(other);
    }

    #endregion
}
