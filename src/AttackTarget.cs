/*
 * Damages one unit, the given target or else the nearest enemy close to the target point. It then
 * spawns the visual at the unit's centre, the decal at its ground point, and runs the chained
 * on-hit effects. When no unit is found, only the visual and decal appear, at the target point.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class AttackTarget : CombatEffect 
{
	[Range(0, 9999)]
	public int Damage = 0;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Decal = string.Empty;
	public bool AffectEnemyInAir = true;
	public List<CombatEffect> OnHitEnemyEffects = new List<CombatEffect>();

	public AttackTarget(JSONClass data) : base(data) {}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		if(target == null)
		{
			// Try to target the nearest unit
			var side = -99;
			if(source != null)
				side = source.CombatSide;
			target = Unit.FindNearestEnemy(targetPos, TargettingRange, side);
		}
		if(target != null)
		{
			target.TakeDamage(Damage, targetPos, source, AffectEnemyInAir);

			if(Visual.Length > 0)
				CreateExplosion("Explosions/" + Visual, target.GetCenter(), source);
			if(Decal.Length > 0)
				CreateExplosion("Explosions/" + Decal, target.GetGround(), source);
			foreach(var combatEffect in OnHitEnemyEffects)
			{
				combatEffect.Activate(targetPos, target.GetCenter(), sourceGameObject, source, target);
			}
		}
		else
		{
			if(Visual.Length > 0)
				CreateExplosion("Explosions/" + Visual, targetPos, source);
			if(Decal.Length > 0)
				CreateExplosion("Explosions/" + Decal, targetPos, source);
		}
	}
}
