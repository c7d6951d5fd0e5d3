/// <summary>
/// Sylatro's implementation of MultiLevelGameObjectManager, includes added calls to
/// ISylatroManager.SetupPreInstantiation() when instantiating a MonoBehaviour
/// derivative that implements ISylatroManager.
/// </summary>
using UnityEngine;

public class SylatroMultiLevelGameObjectManager : MultiLevelGameObjectManager
{
    /// <summary>
    /// Three outcomes. If the prefab has at least one ISylatroManager and none refuses, it is
    /// prepared and instantiated. If it has none, it is instantiated with a warning. If any manager
    /// refuses, nothing is created and null is returned.
    /// </summary>
    protected override GameObject InstantiateAndConfigure(GameObject prefab)
    {
        bool canBeInstantiated;

        if (TryCallSetupPreInstantiation(prefab, out canBeInstantiated))
        {
            var result = base.InstantiateAndConfigure(prefab);
            return result;
        }
        else
        {
            if (canBeInstantiated)
            {
                Log.Warning(this,
                    "Prefab {0} does not implement ISylatroManager and may not have been instantiated correctly, pre initialization could not be performed!",
                    prefab.name);
                return base.InstantiateAndConfigure(prefab);
            }
            else
            {
                if (!canBeInstantiated)
                {
                    Log.Debug(this,
                        "Not instantiating {0} as it is not configured to be instantiated in the current configuration",
                        prefab.name);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Walks every MonoBehaviour on the prefab. The first manager that refuses stops the walk with
    /// canBeInstantiated false, though managers earlier in component order have already run
    /// SetupPreInstantiation. Returns true only if at least one manager was found and none refused;
    /// with none found it returns false while canBeInstantiated stays true.
    /// </summary>
    private bool TryCallSetupPreInstantiation(GameObject target, out bool canBeInstantiated)
    {
        var retVal = false;
        canBeInstantiated = true;

        ISylatroManager sylatroManager = null;
        foreach (var component in target.GetComponents<MonoBehaviour>())
        {
            sylatroManager = component as ISylatroManager;

            if (sylatroManager != null)
            {
                if (sylatroManager.CanBeInstantiated)
                {
                    retVal = true;
                    canBeInstantiated = true;
                }
                else
                {
                    canBeInstantiated = false;
                    return false;
                }

                sylatroManager.SetupPreInstantiation();
            }
        }

        return retVal;
    }
}
