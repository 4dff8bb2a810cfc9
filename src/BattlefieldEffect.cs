/*
 * A timed field effect driven by fixed ticks, which all pause while Game.IsPaused. It waits for
 * Delay, then fires OnIntervalEffects at its own position every EffectInterval until Duration
 * ends, or until its caster is gone when DependsOnCaster is set. It then tears itself down. Every
 * instance can share one lazily created root object as its parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattlefieldEffect : MonoBehaviour
{
	[Range(0.01f, 100)]
	public float EffectInterval = 0.1f;
	[Range(0, 120)]
	public float Delay = 0f;
	/// <summary>
	/// A negative value never ends by time, so such an effect lasts until its caster is lost, if
	/// DependsOnCaster is set.
	/// </summary>
	[Range(-1, 100)]
	public float Duration = 0f;
	public bool DependsOnCaster = false;
	public List<CombatEffect> OnIntervalEffects = new List<CombatEffect>();

	int delay_;
	int currentDuration_;
	int effectInterval_;
	int totalDuration_;
	bool isCompleted_ = false;
	[HideInInspector]
	public Unit Caster;
	static GameObject battlefieldEffectRoot_ = null;
	public static Transform BattlefieldEffectRoot
	{
		get
		{
			// Unity's null check also catches a destroyed root, so a new one is created in that
			// case.
			if(battlefieldEffectRoot_ == null)
			{
				battlefieldEffectRoot_ = new GameObject("BattlefieldEffectRoot");
			}
			return battlefieldEffectRoot_.transform;
		}
	}

	void Start()
	{
		totalDuration_ = TDMath.TimeToTick(Duration);
		effectInterval_ = TDMath.TimeToTick(EffectInterval);
		delay_ = TDMath.TimeToTick(Delay);
	}
	
	void FixedUpdate()
	{
		if(Game.IsPaused)
			return;

		if(!isCompleted_)
		{
			if(delay_ > 0)
			{
				delay_--;
				return;
			}
			
			// Effects fire on tick counts 0, n, 2n and so on. With effectInterval_ 5 and
			// totalDuration_ 20, they fire at 0, 5, 10, 15 and 20. The effect completes once the
			// count reaches 21.
			if(currentDuration_ % effectInterval_ == 0)
			{
				foreach(var effect in OnIntervalEffects)
				{
					// Both positions are this object's position, and the target is null, so each
					// effect finds its own units around here.
					effect.Activate(transform.position, transform.position, gameObject, Caster, null);
				}
			}
			currentDuration_++;
			// Caster == null uses Unity's check, which is also true once the caster object has
			// been destroyed.
			isCompleted_ = (DependsOnCaster && Caster == null) || (Duration >= 0 && currentDuration_ > totalDuration_);
        }

		if(isCompleted_)
		{
			// When a DestroyVisualEffect is present, this script only disables itself and leaves
			// the object in place.
			var destroyVisualEffect = GetComponent<DestroyVisualEffect>();
			if(destroyVisualEffect != null)
			{
				enabled = false;
				return;
			}
			var particles = GetComponent<ParticleSystem>();
            if(particles != null)
            { 
                // The first completed step stops emission. Later steps wait until no particle is
                // alive before destroying the object, so visible particles are not cut off.
                if(particles.isPlaying)
                {
                    particles.Stop();
                }
                else if(particles.isStopped && particles.IsAlive() == false)
                {              
                    Destroy(gameObject);
                    return;
                }
            }
            else
            {
                Destroy(gameObject);
                return;
            }
		}
	}

	void OnDrawGizmos() 
	{
		foreach(var effect in OnIntervalEffects)
		{
			effect.OnDrawGizmos(transform.position);
		}
	}
}
