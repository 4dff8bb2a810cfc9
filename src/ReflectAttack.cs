/*
 * Reacts to damage taken by its holder. It scales the incoming damage, shows an optional visual at
 * the damage origin, and fires OnHitEffects from that origin at the attacker, with defender and
 * attacker swapped into the source and target roles.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ReflectAttack : CombatEffect
{
    [SelectFile("Resources/Explosions", "*.prefab")]
    public string Visual = string.Empty;
    public float DamageModifier = 1.0f;
    public List<CombatEffect> OnHitEffects = new List<CombatEffect>();

	public ReflectAttack(JSONClass data) : base(data)
	{
	}

    public override bool OnTakeDamage(ref int damage, Vector3 damageorigin, Unit attacker, Unit defender)
    {
        // Halves round to the nearest even integer; e.g. 5 damage at 0.5 becomes 2.
        damage = Mathf.RoundToInt(damage * DamageModifier);

        if (Visual.Length > 0)
        {
            CreateExplosion("Explosions/" + Visual, damageorigin, null);
        }

        Vector3 targetpos = damageorigin;
        if (attacker != null)
        {
            targetpos = attacker.GetCenter();
        }

        GameObject source = null;
        if (defender != null)
        {
            source = defender.gameObject;
        }

        foreach (CombatEffect c in OnHitEffects)
        {
            c.Activate(damageorigin, targetpos, source, defender, attacker);
        }

        return true;
    }
}
