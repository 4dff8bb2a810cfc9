/*
 * Pushes or pulls each enemy of the source that stands within Radius of the target point, after
 * spawning the optional visual there. Each unit moves along the line from that point to its
 * centre, scaled by DirectionalForce. When AffectedByDistance is set, the push is also scaled by
 * the unit's distance.
 */
using UnityEngine;
using SimpleJSON;

public class ApplyForceToEnemies : CombatEffect 
{
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;
	[Range(0, 100)]
	public float Radius = 2f;
	[Range(-20f, 20f)]
	public float DirectionalForce = 1f;
	[Range(0, 10)]
	public float VerticalForce = 1f;
	public bool AffectedByDistance = true;

	public ApplyForceToEnemies(JSONClass data) : base(data) {}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		if(Visual.Length > 0)
			CreateExplosion("Explosions/" + Visual, targetPos, source);

		var enemies = Unit.FindEnemies(targetPos, Radius, source);
		foreach(var unit in enemies)
		{
			var validDir = unit.GetCenter() - targetPos;
			var mag = validDir.magnitude;
			// A unit exactly at the point keeps a zero direction, so it gets only the vertical
			// force.
			if(mag > 0)
				validDir /= mag;
			var multiplier = 1f;
			if(AffectedByDistance && Radius > 0)
			{
				// A pull is strongest near the point and a push strongest at the rim. With Radius
				// 4 and a unit 1 away, a pull gets multiplier 0.75 and a push 0.25.
				if(DirectionalForce < 0)
					multiplier = 1f - mag/Radius;
				else if(DirectionalForce > 0)
					multiplier = mag/Radius;
			}
			unit.KnockBack(validDir * multiplier * DirectionalForce, VerticalForce);
		}
	}

	public override void OnDrawGizmos (Vector3 pos)
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(pos, Radius);
	}
}
