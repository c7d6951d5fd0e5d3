/*
 * Spawns a pooled points label under this transform for attack hits, listening from Awake until
 * OnDestroy. Hits on the player, and on enemies the player has not attacked, are skipped.
 */
using UnityEngine;

public class AttackHitPointsNotifierController : MonoBehaviour
{
	public AttackHitPointsNotifier _prefabAttackHitPointsNotifier;

    private void Awake()
    {
        AttackHit.OnAttackHit += AttackHit_OnAttackHit;
    }

    private void OnDestroy()
    {
        AttackHit.OnAttackHit -= AttackHit_OnAttackHit;
    }

    private void AttackHit_OnAttackHit(AttackHit attackHit)
    {
        if (attackHit.Receiver is ObstacleEnemy && ((ObstacleEnemy)attackHit.Receiver).HasBeenAttackedByPlayer == false)
        {
            return;
        }

        if (attackHit.Receiver is PlayerController)
        {
            return;
        }

        Notify(attackHit);
    }

    private void Notify(AttackHit attackHit)
	{
		var prefab = ObjectPoolController.Instantiate(_prefabAttackHitPointsNotifier.gameObject);

		// The pool can return null, and then no label is shown for this hit.
		if (prefab == null)
		{
		    return;
		}

		var attackHitPointsNotifier = prefab.GetComponent<AttackHitPointsNotifier>();

		attackHitPointsNotifier.transform.parent = transform;
		// The prefab's local scale and rotation are copied after reparenting, so the label matches
		// the prefab under this parent.
		attackHitPointsNotifier.transform.localScale = _prefabAttackHitPointsNotifier.transform.localScale;
		attackHitPointsNotifier.transform.localRotation = _prefabAttackHitPointsNotifier.transform.localRotation;
	    // Notify comes last so that its immediate positioning runs under the new parent.
	    attackHitPointsNotifier.Notify(attackHit);
	}
}
