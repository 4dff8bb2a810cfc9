/*
 * Spawns an AreaTrigger at the target point, using the configured prefab or an empty object. It
 * parents the trigger under the shared battlefield root. It then fills the trigger's radius,
 * duration and effects from this effect's own JSON, with the source as caster.
 */
using UnityEngine;
using SimpleJSON;

[ShowInspectorForAttribute(typeof(AreaTrigger))]
public class CreateAreaTrigger : CombatEffect 
{
	[SelectFileAttribute("Resources/Explosions", "*.prefab")]
    public string Visual = string.Empty;

	public CreateAreaTrigger(JSONClass data) : base(data) {}

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		GameObject go = null;
		if(Visual != string.Empty)
		{
			// The prefab is loaded and instantiated directly, so no flip source is assigned.
			go = (GameObject) GameObject.Instantiate(Resources.Load("Explosions/" + Visual));
		}
		else
		{
			go = new GameObject();
		}
		go.transform.parent = BattlefieldEffect.BattlefieldEffectRoot;
		go.transform.position = targetPos;
		AreaTrigger trigger = go.AddComponent<AreaTrigger>();
		Utilities.PopulateFromJson(Data.AsObject, trigger);
		trigger.Caster = source;
	}
}
