/*
 * Acts as a damage hook rather than an activated effect. It rescales incoming damage, spawns a
 * visual at the damage origin, and fires follow-up effects that use the defender as both source
 * and target.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class BlockAttack : CombatEffect 
{
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;
	public float DamageModifier = 1;
	public List<CombatEffect> OnHitEffects = new List<CombatEffect>();

	public BlockAttack(JSONClass data) : base(data) {}

	public override bool OnTakeDamage(ref int damage, Vector3 damageorigin, Unit attacker, Unit defender)
	{
		// Mathf.RoundToInt rounds halves to even: with a modifier of 0.5, damage 15 becomes 8 and
		// damage 5 becomes 2.
		damage = Mathf.RoundToInt(damage * DamageModifier);
		if(Visual.Length > 0)
			CreateExplosion("Explosions/" + Visual, damageorigin);
		GameObject source = null;
		if(defender != null)
		{
			source = defender.gameObject;
		}
		foreach(var combatEffect in OnHitEffects)
		{
			combatEffect.Activate(damageorigin, damageorigin, source, defender, defender);
		}
		// It returns true, where the base CombatEffect returns false.
		return true;
	}
}
