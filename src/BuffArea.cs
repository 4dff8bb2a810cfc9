/*
 * Heals every ally of the source within Radius of the target point, after spawning the optional
 * visual there. It then runs the chained effects on each ally healed. A non-empty Tag limits this
 * to allies that carry that tag.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class BuffArea : CombatEffect 
{
	[Range(0, 9999)]
	public int Healing = 0;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;
	[Range(0, 100)]
	public float Radius = 2f;
	public List<CombatEffect> OnHitAllyEffects = new List<CombatEffect>();
	public string Tag = string.Empty;

	public BuffArea(JSONClass data) : base(data) {}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		if(Visual.Length > 0)
			CreateExplosion("Explosions/" + Visual, targetPos, source);
		var allies = Unit.FindAllies(targetPos, Radius, source);
		foreach(var unit in allies)
		{
			// An empty Tag means no filtering. Allies that are skipped get neither healing nor the
			// chained effects.
			if(Tag != string.Empty && !unit.ContainTag(Tag))
				continue;
			unit.TakeHealing(Healing);
			foreach(var combatEffect in OnHitAllyEffects)
			{
				combatEffect.Activate(targetPos, unit.GetCenter(), sourceGameObject, source, unit);
			}
		}
	}

	public override void OnDrawGizmos (Vector3 pos)
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(pos, Radius);
	}
}
