/*
 * Sweeps a circle around the source. Each activation ignores the given target and aims its child
 * effects at one point Range away, then advances the angle by Angle, so repeated activations of
 * the same instance rotate the aim.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class TargetLikeLawnSprayer : CombatEffect
{
    [Range(0.0f, 30.0f)]
    public float Range = 5.0f;
    public List<CombatEffect> CombatEffects = new List<CombatEffect>();

    [Range(0.0f, 359.0f)]
    public float Angle = 30.0f;

    private float currentAngle_ = 0.0f;

	public TargetLikeLawnSprayer(JSONClass data) : base(data)
	{
	}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
        float radians = currentAngle_ * Mathf.Deg2Rad;
        // Angle 0 points along +y and 90 points along +x; e.g. Range 5 at 90 gives an offset of
        // (5, 0).
        targetPos = sourcePos + (new Vector3(Mathf.Sin(radians), Mathf.Cos(radians), 0.0f) * Range);

        foreach (CombatEffect c in CombatEffects)
        {
            c.Activate(sourcePos, targetPos, sourceGameObject, source, null); // ignore target for lawn mower!
        }

        currentAngle_ += Angle;
	}

    public override void OnDrawGizmos(Vector3 pos)
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(pos, Range);
    }
}
