/*
 * Deals Damage to every enemy of the source within Radius of the target point, after spawning the
 * optional visual and decal there. It then runs the chained on-hit effects once per enemy that was
 * hit.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class AttackArea : CombatEffect 
{
	[Range(0, 9999)]
	public int Damage = 0;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Decal = string.Empty;
	[Range(0, 100)]
	public float Radius = 2f;
	public bool AffectEnemyInAir = true;
	public List<CombatEffect> OnHitEnemyEffects = new List<CombatEffect>();

	public AttackArea(JSONClass data) : base(data) {}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		if(Visual.Length > 0)
			CreateExplosion("Explosions/" + Visual, targetPos, source);
		if(Decal.Length > 0)
			CreateExplosion("Explosions/" + Decal, targetPos, source);
		var enemies = Unit.FindEnemies(targetPos, Radius, source);
		foreach(var unit in enemies)
		{
			// The target point is passed as the damage origin. AffectEnemyInAir is forwarded so
			// that Unit decides how airborne units are treated.
			unit.TakeDamage(Damage, targetPos, source, AffectEnemyInAir);

			foreach(var combatEffect in OnHitEnemyEffects)
			{
				// Each chained effect receives the hit unit's centre as its target point, so a
				// nested area effect is centred on that unit.
				combatEffect.Activate(targetPos, unit.GetCenter(), sourceGameObject, source, unit);
			}
		}
	}

	public override void OnDrawGizmos (Vector3 pos)
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(pos, Radius);
	}
}
