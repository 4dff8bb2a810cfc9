/*
 * Rolls against AttackEffectChance and, on success, asks the target's StatusEffects to apply the
 * named status effect. The visual is spawned only when that call reports the effect was applied,
 * and it can be parented to the target so it follows them.
 */
using UnityEngine;
using SimpleJSON;

public class ApplyStatusEffect : CombatEffect 
{
	public bool AttachVisualToTarget = false;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;	
	[SelectJSONAttribute("data/StatusEffects")]
	public string AttackEffect = string.Empty;
	[Range(0, 1)]
	public float AttackEffectChance = 1f;

	public ApplyStatusEffect(JSONClass data) : base(data) {}

	public override void Activate (Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		// A null target or an empty effect name does nothing. A chance of 0 never passes the roll.
		if(target != null && AttackEffect != string.Empty && Random.value < AttackEffectChance)
		{	
			bool applied = target.StatusEffects.ApplyEffect(target, AttackEffect);
			if(applied && Visual.Length > 0)
			{
				GameObject effect = CreateExplosion("Explosions/" + Visual, targetPos, source);
				if(AttachVisualToTarget)
				{
					effect.transform.parent = target.transform;
				}
			}
		}
	}
}
