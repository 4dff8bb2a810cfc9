/*
 * A one-shot proximity trap that is counted down in fixed ticks. On the first step that finds an
 * enemy of Caster within Radius, it fires all its effects at that enemy and removes itself. If no
 * enemy appears before the tick count runs out, it is removed unused.
 */
using UnityEngine;
using System.Collections.Generic;

public class AreaTrigger : MonoBehaviour
{
	int timeToLive_;
	public float Radius = 5f;
	public float Duration = 10f;
	public List<CombatEffect> OnTriggeredEffects = new List<CombatEffect>();
	[HideInInspector]
	public Unit Caster;

	void Start()
	{
		// Duration is read here rather than in Awake, because CreateAreaTrigger fills the fields
		// from JSON just after AddComponent, and Start runs later than that.
		timeToLive_ = TDMath.TimeToTick(Duration);
	}
	
	void FixedUpdate()
	{
		if(Game.IsPaused)
			return;
		
		if(timeToLive_ > 0)
		{
			timeToLive_--;
			var nearestUnit = Unit.FindNearestEnemy(transform.position, Radius, Caster);
			if(nearestUnit != null)
			{
				foreach(var combatEffect in OnTriggeredEffects)
				{
					// The trap's position is the source point and the enemy's centre is the
					// target, so a chained area effect centres on the enemy.
					combatEffect.Activate(transform.position, nearestUnit.GetCenter(), gameObject, Caster, 
						nearestUnit);
				}
				Destroy(gameObject);
			}
		}

		if(timeToLive_ <= 0) 
		{
			Destroy(gameObject);
		}
	}

	void OnDrawGizmos() 
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, Radius);
	}
}
