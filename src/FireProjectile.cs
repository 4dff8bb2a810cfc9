/*
 * Fires a projectile whose settings come from this effect's own JSON data. The launch point is the
 * child transform named by FireFrom when the source object has one; otherwise it is the given
 * source position.
 */
using SimpleJSON;
using UnityEngine;

[ShowInspectorFor(typeof(ProjectileScript))]
public class FireProjectile : CombatEffect
{
    [SelectFile("Resources/Projectiles", "*.prefab")]
    public string Projectile;

    public string FireFrom = "Target";

    public FireProjectile(JSONClass data) : base(data)
	{
	}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
        if (sourceGameObject != null)
        {
            Transform t = sourceGameObject.transform.FindInChildren(FireFrom);
            if (t != null)
            {
                sourcePos = t.position;
            }
        }
        ProjectileScript.Spawn(Projectile, Data, sourcePos, targetPos, source);
	}
}
