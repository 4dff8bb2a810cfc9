/*
 * Scatters its child effects around the target. Each of SpawnCount rounds takes one offset from
 * TDMath.Random2DOffset for SpawnRadius and activates every child effect at that same point,
 * keeping the original source position and units.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class SpawnEffectsAtArea : CombatEffect
{
    [Range(0.0f, 30.0f)]
    public float SpawnRadius;
    public List<CombatEffect> CombatEffects = new List<CombatEffect>();

    [Range(1, 100)]
    public int SpawnCount = 1;

	public SpawnEffectsAtArea(JSONClass data) : base(data)
	{
	}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
        for (int i = 0; i < SpawnCount; i++)
        {
            Vector3 impactPosition = targetPos + TDMath.Random2DOffset(SpawnRadius);
            foreach (CombatEffect c in CombatEffects)
            {
                c.Activate(sourcePos, impactPosition, sourceGameObject, source, target);
            }
        }
	}
}
