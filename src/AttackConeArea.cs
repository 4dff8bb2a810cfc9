/*
 * Damages enemies inside a wedge that opens from the source toward the target point, or inside a
 * plain circle when the wedge cannot be formed. The last target point is remembered so the editor
 * gizmo can draw the wedge edges.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class AttackConeArea : CombatEffect 
{
	[Range(0, 9999)]
	public int Damage = 0;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;
	[Range(0, 100)]
	public float Radius = 5;
	[Range(0,360)]
	public int EffectArc = 30;
	public List<CombatEffect> OnHitEnemyEffects = new List<CombatEffect>();
	Vector3 lastTargetPosition_;

	public AttackConeArea(JSONClass data) : base(data) {}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		lastTargetPosition_ = targetPos;
		var angle = 0f;
		var halfArc = EffectArc * 0.5f;
		var dir = targetPos - sourcePos;	
		// For a real wedge, the search circle moves to the source, and angle becomes the signed
		// angle between the aim direction and world up. Its sign is taken from the x side. The
		// visual is then rotated about Z by minus that angle.
		if(EffectArc < 360 && dir.sqrMagnitude > 0)
		{
			var side = dir.x > 0 ? 1 : -1;
			Vector3 up = new Vector3(0, 1, 0);
			angle = side * Vector3.Angle(dir, up);
			dir = dir.normalized;
			targetPos = sourcePos;
		}

		if(Visual.Length > 0)
		{
			// This call passes no source unit, unlike the other visuals in these effects.
			var explosion = CreateExplosion("Explosions/" + Visual, sourcePos);
			explosion.transform.eulerAngles = new Vector3(0, 0, -angle);
		}
		var enemies = Unit.FindEnemies(targetPos, Radius, source);
		foreach(var unit in enemies)
		{
			// The filter compares each unit's transform position, not its centre. With EffectArc
			// 30 the limit is 15 degrees on either side. At 360 the limit is 180, so only a unit
			// lying exactly opposite is excluded.
			if(Vector3.Angle(unit.transform.position - sourcePos, dir) < halfArc)
			{
				// The origin here is the source position once the wedge branch has run.
				unit.TakeDamage(Damage, targetPos, source, true);
				foreach(var combatEffect in OnHitEnemyEffects)
				{
					combatEffect.Activate(targetPos, unit.GetCenter(), sourceGameObject, source, unit);
				}
			}
		}
	}

	public override void OnDrawGizmos (Vector3 pos)
	{
		if(EffectArc < 360)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(pos, Radius);
			if(EffectArc < 360)
			{
				var dir = lastTargetPosition_ - pos;
				dir.Normalize();
				var halfArc = EffectArc * 0.5f;
				Gizmos.DrawLine(pos, pos + Quaternion.Euler(0, 0, halfArc) * dir * Radius);
				Gizmos.DrawLine(pos, pos + Quaternion.Euler(0, 0, -halfArc) * dir * Radius);
			}
		}
	}
}
