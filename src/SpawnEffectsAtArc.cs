/*
 * Fans copies of its child effects out over a segment of a circle around the source. It places
 * SpawnCount points at SpawnRadius from the source, spaced Angle degrees apart and centred on the
 * direction to the target.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class SpawnEffectsAtArc : CombatEffect
{
    [Range(0.0f, 30.0f)]
    public float SpawnRadius = 5.0f;
    public List<CombatEffect> CombatEffects = new List<CombatEffect>();

    [Range(1, 100)]
    public int SpawnCount = 2;
    [Range(0.0f, 359.0f)]
    public float Angle = 30.0f;

	public SpawnEffectsAtArc(JSONClass data) : base(data)
	{
	}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
        // E.g. SpawnCount 3 and Angle 30 give -30, 0 and 30 degrees, while SpawnCount 1 gives only
        // the straight line.
        float totalangle = Angle * (SpawnCount - 1);
        float startangle = -totalangle / 2.0f;

        Vector3 gap = targetPos - sourcePos;

        // When there is no direction to the target, the source's y rotation picks left or right
        // along x.
        if (gap == Vector3.zero)
        {
            gap = new Vector3((sourceGameObject.transform.eulerAngles.y < 180.0f ? -1 : 1), 0.0f, 0.0f); // assumes pointing towards player, or anywhere else that isn't left/right...feels weird right now but better than nothing, until we get a source-sprite-facing-thing maybe.
        }

        // Only the direction is kept; the distance to the target is replaced by SpawnRadius.
        gap = gap.normalized * SpawnRadius;

        for (int i = 0; i < this.SpawnCount; i++)
        {
            float angleToCastFrom =  startangle + (i * Angle);

            Vector3 impactPosition = sourcePos + (Quaternion.AngleAxis(angleToCastFrom, Vector3.forward) * gap);

            foreach (CombatEffect c in CombatEffects)
            {
                c.Activate(sourcePos, impactPosition, sourceGameObject, source, target);
            }
        }
	}
}
