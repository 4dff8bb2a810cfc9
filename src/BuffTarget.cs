/*
 * Heals one unit, the given target or else the nearest unit close to the target point. It then
 * spawns the visual at that unit's position and runs the chained effects on it. When no unit is
 * found, nothing happens.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class BuffTarget : CombatEffect 
{
	[Range(0, 9999)]
	public int Healing = 0;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;
	public List<CombatEffect> OnHitAllyEffects = new List<CombatEffect>();

	public BuffTarget(JSONClass data) : base(data) {}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		if(target == null)
		{
			// Try to target the nearest unit
			var side = -99;
			if(source != null)
				side = source.CombatSide;
			// This uses FindNearest, not FindNearestEnemy. When there is no source, the side
			// passed is -99.
			target = Unit.FindNearest(targetPos, TargettingRange, side);
		}
		if(target != null)
		{
			target.TakeHealing(Healing);
			if(Visual.Length > 0)
				CreateExplosion("Explosions/" + Visual, target.transform.position, source);
			foreach(var combatEffect in OnHitAllyEffects)
			{
				combatEffect.Activate(targetPos, target.GetCenter(), sourceGameObject, source, target);
			}
		}
	}
}
