/*
 * Spawns a BattlefieldEffect at the target point, on the visual prefab or an empty object. It
 * takes its timing and effects from this effect's own JSON, with the source as caster. It is then
 * parented either to the target's character, so it follows them, or to the shared battlefield
 * root.
 */
using UnityEngine;
using SimpleJSON;

[ShowInspectorForAttribute(typeof(BattlefieldEffect))]
public class CreateBattlefieldEffect : CombatEffect 
{
	public bool AttachToTarget = false;
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
    public string Visual = string.Empty;

	public CreateBattlefieldEffect(JSONClass data) : base(data) {}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		GameObject go = null;
		if(Visual != string.Empty)
		{
			go = CreateExplosion("Explosions/" + Visual, targetPos, source);
		}
		else
		{
			go = new GameObject();
			go.transform.position = targetPos;
		}
		var battleFieldEffect = go.AddComponent<BattlefieldEffect>();
		battleFieldEffect.Caster = source;
		Utilities.PopulateFromJson(Data.AsObject, battleFieldEffect);
		if(AttachToTarget && target != null)
		{
			// Setting the parent keeps the world position, so the effect starts at the target
			// point and then moves with the target.
			go.transform.parent = target.GetCharacter();
		}
		else
		{
			go.transform.parent = BattlefieldEffect.BattlefieldEffectRoot;
		}
	}
}
