/*
 * Redirects a combat effect onto its caster. Every child effect fires at the caster's center with
 * the caster as both source and target, or at the original target point when there is no caster.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetSelf : CombatEffect
{
    public List<CombatEffect> CombatEffects = new List<CombatEffect>();

    public TargetSelf (SimpleJSON.JSONClass data) : base(data) {}

    public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
    {
        if (source != null)
        {
            targetPos = source.GetCenter();
        }

        foreach (CombatEffect child in CombatEffects)
        {
            child.Activate(sourcePos, targetPos, sourceGameObject, source, source);
        }
    }
}
