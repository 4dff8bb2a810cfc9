/*
 * Base type for every configurable combat effect. Its constructor copies JSON values onto the
 * public fields of the concrete subclass, and it keeps the raw JSON so that spawner effects can
 * reuse it on components. The virtual hooks default to doing nothing, and the explosion helper
 * tells flip-aware visuals which unit caused them.
 */
using UnityEngine;
using SimpleJSON;

[System.Serializable]
public class CombatEffect
{
	public const float TargettingRange = 0.5f;
	[HideInInspector]
	public JSONClass Data = null;

	public CombatEffect(JSONClass data)
	{
		Data = data;
		// Derived field initializers run before this base constructor, so the JSON values here
		// overwrite the declared defaults.
		Utilities.PopulateFromJson(data, this);
	}
	
	public virtual void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{}
	public virtual void OnDrawGizmos (Vector3 pos)
	{}

	public virtual bool HasEffect()
    {
        return true;
    }

	public virtual bool OnTakeDamage(ref int damage, Vector3 damageorigin, Unit attacker, Unit defender)
	{
		return false;
	}

	protected GameObject CreateExplosion(string visual, Vector3 pos, Unit source = null)
	{
		var explosion = Utilities.CreateExplosion(visual, pos);
		// A visual without FlipExplosionBasedOnUnit is returned unchanged.
		var flipComponent = explosion.GetComponent<FlipExplosionBasedOnUnit>();
		if(flipComponent != null)
			flipComponent.Source = source;
		return explosion;
	}
}
