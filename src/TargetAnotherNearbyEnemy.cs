/*
 * Redirects its child effects from the current target to the nearest other unit within MaxRange of
 * the target position, so the effects jump from one unit to the next.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class TargetAnotherNearbyEnemy : CombatEffect
{
    public List<CombatEffect> CombatEffects = new List<CombatEffect>();
    [Range(0.0f, 10.0f)]
    public float MaxRange = 5.0f;

    public TargetAnotherNearbyEnemy(JSONClass data) : base(data)
	{
	}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
        // -99 marks no side; in that case units of every side, except the current target, qualify.
        int side = -99;
        if (source != null)
        {
            side = source.CombatSide;
        }

        Unit closestTarget = null;
        // Compares squared distances and needs a value strictly below MaxRange squared; e.g.
        // MaxRange 5 accepts a unit 4 away, since 16 < 25.
        float closestDist = MaxRange * MaxRange;
        foreach (Transform t in Unit.UnitRoot)
        {
            Unit unit = t.GetComponent<Unit>();
            if (unit == target)
            {
                continue;
            }
            if (side != -99 && unit.CombatSide == side)
            {
                continue;
            }

            Vector3 dist = unit.GetCenter() - targetPos;
            float sqrDist = dist.sqrMagnitude;
            if (sqrDist < closestDist)
            {
                closestDist = sqrDist;
                closestTarget = unit;
            }
        }

        if (closestTarget != null)
        {
            foreach (CombatEffect c in CombatEffects)
            {
                // The jump starts from the old target position.
                c.Activate(targetPos, closestTarget.GetCenter(), sourceGameObject, source, closestTarget);
            }
        }
	}

    public override void OnDrawGizmos(Vector3 pos)
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(pos, MaxRange);
    }
}
