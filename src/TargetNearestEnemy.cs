/*
 * Picks the unit nearest to the target point that is not on the caster's side and lies within
 * MaxRange. It then fires every child effect at that unit's center, with that unit as the target.
 * With no caster, units of every side are candidates. When nothing is in range, no child effect
 * runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetNearestEnemy : CombatEffect
{
    public List<CombatEffect> CombatEffects = new List<CombatEffect>();

    [Range(0.0f, 10.0f)]
    public float MaxRange = 5.0f;

    public TargetNearestEnemy (SimpleJSON.JSONClass data) : base(data) {}

    public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
    {
        int combatSide = -99;
        if (source != null)
        {
            combatSide = source.CombatSide;
        }

        Unit closestEnemy = null;
        // Distances stay squared, so no square root is taken. With MaxRange 5 the cutoff is 25: a
        // unit 4 away (16) qualifies, and one exactly 5 away does not.
        float closestDistSqr = MaxRange * MaxRange;
        foreach (Transform child in Unit.UnitRoot)
        {
            Unit enemy = child.GetComponent<Unit>();

            // find nearest enemy
            if (combatSide == -99 || enemy.CombatSide != combatSide)
            {
                Vector3 diff = enemy.GetCenter() - targetPos;
                float distSqr = diff.sqrMagnitude;
                if (distSqr < closestDistSqr)
                {
                    closestDistSqr = distSqr;
                    closestEnemy = enemy;
                }
            }
        }

        if (closestEnemy != null)
        {
            foreach (CombatEffect child in CombatEffects)
            {
                child.Activate(sourcePos, closestEnemy.GetCenter(), sourceGameObject, source, closestEnemy);
            }
        }
    }

    public override void OnDrawGizmos(Vector3 pos)
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(pos, MaxRange);
    }
}
