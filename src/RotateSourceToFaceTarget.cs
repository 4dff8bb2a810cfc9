/*
 * Turns the source object about z so that its x axis points from the source position to the target
 * position; e.g. a target straight above gives 90 degrees.
 */
using SimpleJSON;
using UnityEngine;

public class RotateSourceToFaceTarget : CombatEffect
{
	public RotateSourceToFaceTarget(JSONClass data) : base(data)
	{
	}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
        if (sourceGameObject != null)
        {
            Vector3 dir = targetPos - sourcePos;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            sourceGameObject.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
	}
}
