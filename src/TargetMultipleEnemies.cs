/*
 * Picks up to MaxTargets units nearest the target point within MaxRange, skipping units on the
 * source's combat side, and runs every nested CombatEffect on each, nearest first. Activate
 * collects candidates from the children of Unit.UnitRoot with their squared distances, sorts them
 * ascending, and stops once the count reaches MaxTargets. With no source, units of every side
 * qualify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TargetMultipleEnemies : CombatEffect {
    public List<CombatEffect> CombatEffects = new List<CombatEffect>();

    [Range(0f, 10f)]
    public float MaxRange = 5f;
    public int MaxTargets = 2;

    public TargetMultipleEnemies(SimpleJSON.JSONClass data) : base(data) {
    }


    public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target) {
        // find all units within range of the target

        int enemySide = -99;
        if (source != null) {
            enemySide = source.CombatSide;
        }

        Dictionary<Unit, float> distances = new Dictionary<Unit, float>();
        // Squared distances avoid square roots; with MaxRange 5, sqrRange is 25, so the strict
        // comparison below drops a unit exactly 5 away.
        float sqrRange = MaxRange * MaxRange;
        foreach (Transform child in Unit.UnitRoot) {
            Unit unit = child.GetComponent<Unit>();
            if (enemySide != -99 && unit.CombatSide == enemySide) {
                continue;
            }
            Vector3 direction = unit.GetCenter() - targetPos;
            float sqrDistance = direction.sqrMagnitude;

            if (sqrDistance < sqrRange) {
                distances.Add(unit, sqrDistance);
            }
        }

        var nearestFirst = from entry in distances orderby entry.Value select entry;
        int count = 0;
        foreach (KeyValuePair<Unit, float> pair in nearestFirst) {
            // A MaxTargets of zero or less activates nothing.
            if (count < MaxTargets) {
                foreach (CombatEffect effect in CombatEffects) {
                    effect.Activate(sourcePos, pair.Key.GetCenter(), sourceGameObject, source, pair.Key);
                }
                count++;
            } else {
                break;
            }
        }
    }

    public override void OnDrawGizmos(Vector3 pos) {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(pos, MaxRange);
    }
}
