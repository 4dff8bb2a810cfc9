/*
 * Defines enemy AI actions, each built from a JSON object and bound to an Enemy by Init before
 * use. On each call, ProcessAction sets the scripting unit, may test the action's scripted
 * Condition, and then runs the subclass's HandleProcessAction, whose true/false result is returned
 * to the caller. Subclasses hold per-action state across calls (counters, flags, stolen loot) and
 * report completion through owner_.HandleFinishAction(this). Callbacks such as OnFinishAction,
 * HandleNotProcessed and OnKilled reset or release that state. AggroArea is a combat effect rather
 * than an action: it redirects nearby hostile units onto its source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

[System.Serializable]
public class AIAction
{
	/// <summary>
	/// Raw JSON this action was built from, kept alongside the fields copied out of it.
	/// </summary>
	[HideInInspector]
	public JSONClass Data;

	public string Condition = string.Empty;
	public string FinishActionScript = string.Empty;
	protected Enemy owner_;
	
	/// <summary>
	/// In C#, derived-class field initializers run before this base constructor, so JSON values
	/// copied here override defaults such as AIWait.TimeToWait = 2; a field assigned in a derived
	/// constructor body (AIUseEquipment.Equipment) is set after this call.
	/// </summary>
	public AIAction(JSONClass data)
	{
		Data = data;
		
		Utilities.PopulateFromJson(data, this);
	}

	/// <summary>
	/// Gate for the scripted Condition: when this returns false, ProcessAction skips the script
	/// test and still runs HandleProcessAction.
	/// </summary>
	public virtual bool CheckCondition()
	{
		return true;
	}

	/// <summary>
	/// Must run before ProcessAction, since every handler dereferences owner_.
	/// </summary>
	public virtual void Init(Enemy owner)
	{
		owner_ = owner;
	}
	
	/// <summary>
	/// Returns false only when the Condition script is evaluated and fails, or when the handler
	/// declines; the handler's own result is returned otherwise.
	/// </summary>
	public bool ProcessAction()
	{
		// Set before parsing so the Condition script is evaluated against this enemy.
		ScriptSystem.CurrentUnit = owner_;
		if (CheckCondition())
		{
			if (!ScriptSystem.ParseCondition(Condition))
			{
				return false;
			}
		}
		return HandleProcessAction();
	}
	
	public virtual bool HandleProcessAction()
	{
		return true;
	}

	public virtual void HandleNotProcessed()
	{
	
	}
	
	public virtual void OnKilled()
	{

	}
	
	/// <summary>
	/// Returns false unless a subclass consumes the hit; damage is by ref so an override may change
	/// it.
	/// </summary>
	public virtual bool OnTakeDamage(ref int damage, Vector3 damageorigin, Unit attacker)
	{
		return false;
	}

	public virtual void OnFinishAction()
	{
	
	}
	
	public virtual void FixedUpdate()
	{
	
	}
	
	public virtual void OnDrawGizmos()
	{
	
	}
}

public class AIFlee : AIAction
{
	/// <summary>
	/// Set on the first processed tick so that later ticks only update the flee; cleared when the
	/// action is not processed, so a later run calls BeginFlee again.
	/// </summary>
	private bool isFleeing_;
	
	public AIFlee(JSONClass data)
		: base(data)
	{
	
	}
	
	public override bool HandleProcessAction()
	{
		// Declines while immobile but keeps isFleeing_, so movement resumes with UpdateFleeing.
		if (!owner_.StatusEffects.CanMove)
		{
			return false;
		}


		if (!isFleeing_)
		{
			owner_.BeginFlee();
			isFleeing_ = true;
		}
		else
		{
			owner_.UpdateFleeing();
		}
		return true;
	}
	
	public override void HandleNotProcessed()
	{
		isFleeing_ = false;
	}
}

public class AIWait : AIAction
{
	[Range(0, 120)]
	public float TimeToWait = 2;
	
	[SelectFile("Resources/Explosions", "*.prefab")]
	public string WaitVisual = string.Empty;

	/// <summary>
	/// Remaining wait in ticks; zero means no wait is in progress yet.
	/// </summary>
	private int waitCounter_;
	private GameObject effect_;
	/// <summary>
	/// Cleared when the wait ends, so further calls decline until OnFinishAction re-arms it.
	/// </summary>
	private bool shouldWait_ = true;
	
	public AIWait(JSONClass data)
		: base(data)
	{
	
	}
	public override bool HandleProcessAction()
	{
		if (!shouldWait_)
		{
			return false;
		}

		if (waitCounter_ > 0)
		{
			waitCounter_--;
			// The call that reaches zero still returns true; from then on shouldWait_ is false and
			// calls return false.
			if (waitCounter_ == 0)
			{
				UnityEngine.Object.Destroy(effect_);
				shouldWait_ = false;
				owner_.HandleFinishAction(this);
			}
		}
		else
		{
			// Max(1, …) ensures at least one tick: with TimeToWait 0 the counter becomes 1, and
			// the next call decrements it to 0 and finishes.
			waitCounter_ = Mathf.Max(1, TDMath.TimeToTick(TimeToWait));
			if (WaitVisual.Length > 0)
			{
				effect_ = Utilities.CreateFromPrefab("Explosions/" + WaitVisual, owner_.Position);
			}
		}
		return true;
	}
			
	
	public override void OnFinishAction()
	{
		shouldWait_ = true;
		waitCounter_ = 0;
	}
}

[ShowInspectorFor(typeof(Equipment))]
public class AIUseEquipment : AIAction
{
	public Equipment Equipment;
	
	[Range(0, 120)]
	public float MaxWaitTime = 5;
	
	[Range(0, 100)]
	public float RangeToChase = 3;
	
	public AIUseEquipment(JSONClass data)
		: base(data)
	{
		Equipment = new Equipment(data);
	}

	public override void Init(Enemy owner)
	{
		base.Init(owner);
		Equipment.Init(owner);
	}
	
	public override bool CheckCondition()
	{
		// While the equipment is charging, the Condition script is skipped so an attack already in
		// progress is not cancelled by it.
		return !Equipment.IsCharging();
	}

	public override bool HandleProcessAction()
	{
		if (!owner_.StatusEffects.CanAttack)
		{
			return false;
		}

		// Both sides are in ticks: gives up if the equipment will not be ready within MaxWaitTime.
		if (Equipment.TimeToReadyAttack() > TDMath.TimeToTick(MaxWaitTime))
		{
			return false;
		}

		if (!Equipment.HasEffect())
		{
			return false;
		}

		Unit target = Equipment.TryToTarget();
		if (target != null)
		{
			owner_.HandleFinishAttack(target);
			// The action ends after a hit only when the equipment has no reload or has begun
			// reloading.
			if (Equipment.ReloadTime == 0 || Equipment.IsReloading())
			{
				owner_.HandleFinishAction(this);
			}
		}
		else if (!Equipment.IsCharging() && owner_.StatusEffects.CanMove)
		{
			// With no target in reach, the enemy moves toward a candidate chosen by activation
			// mode; 0.9 × MaxRange stops it slightly inside range, e.g. range 5 closes to 4.5.
			if (Equipment.ActivationMode == Equipment.ActivationModeEnum.AutomaticTargetWoundedAlly)
			{
				Unit nearestWounded = Unit.FindNearestWounded(owner_.transform.position, RangeToChase, owner_.CombatSide);
				if (nearestWounded != null)
				{
					owner_.MoveInRange(nearestWounded.transform.position, 0.9f * Equipment.MaxRange);
				}
				else
				{
					return false;
				}
			}
			else if (Equipment.ActivationMode == Equipment.ActivationModeEnum.AutomaticTargetAlly)
			{
				Unit nearestallied = Unit.FindNearest(owner_.transform.position, RangeToChase, owner_.CombatSide);
				if (nearestallied != null)
				{
					owner_.MoveInRange(nearestallied.transform.position, 0.9f * Equipment.MaxRange);
				}
				else
				{
					return false;
				}
			}
			else
			{
				// Prefers the current EnemyTarget and searches within RangeToChase only when there
				// is none.
				Unit enemyToChase = owner_.EnemyTarget;
				if (enemyToChase == null)
				{
					enemyToChase = Unit.FindNearestEnemy(owner_.transform.position, RangeToChase, owner_.CombatSide);
				}
				if (enemyToChase != null)
				{
					owner_.MoveInRange(enemyToChase.transform.position, 0.9f * Equipment.MaxRange, enemyToChase.GetAltitude());
				}
				else
				{
					return false;
				}
			}
		}
		return true;
	}
	
	public override void FixedUpdate()
	{
		Equipment.UpdateCooldown();
	}
	
	public override void OnDrawGizmos()
	{
		Equipment.OnDrawGizmos();
	}
	
	public override bool OnTakeDamage(ref int damage, Vector3 damageorigin, Unit attacker)
	{
		return Equipment.OnTakeDamage(ref damage, damageorigin, attacker);
	}
}

public class AIClingToWagon : AIAction
{
	[Range(0, 100)]
	public float ClingDuration;
	
	[Range(0, 1000)]
	public int ClingDamage;
	
	[Range(0, 100)]
	public float ClingDamageCooldown;
	
	/// <summary>
	/// Ticks left until the cling ends; it is only checked when ClingDuration &gt; 0, so a duration
	/// of 0 clings indefinitely.
	/// </summary>
	private int clingCounter_;
	/// <summary>
	/// Ticks until the next repeat attack; a cooldown of 0 leaves it 0, so only the first attack
	/// lands.
	/// </summary>
	private int attackCounter_;
	private bool isClinging_;
	
	public List<CombatEffect> OnClingEffects = new List<CombatEffect>();
	public List<CombatEffect> OnEndClingEffects = new List<CombatEffect>();
	

	public AIClingToWagon(JSONClass data)
		: base(data)
	{
	
	}
	
	public override bool HandleProcessAction()
	{
		if (!owner_.StatusEffects.CanMove)
		{
			// Resets the cling timer while the enemy cannot move.
			clingCounter_ = 0;
			return false;
		}
		
		if (isClinging_)
		{
			UpdateCling();
		}
		else
		{
			// Approaches to within 0.5 of the wagon; on arrival it attacks once immediately and
			// then attaches.
			if (owner_.MoveInRange(Wagon.Instance.transform.position, 0.5f))
			{
				ClingAttack();
				BeginCling();
			}
		}
		return true;
	}
	
	private void ClingAttack()
	{
		if (!owner_.StatusEffects.CanAttack)
		{
			return;
		}
		
		Wagon.Instance.TakeDamage(ClingDamage, owner_.Position, owner_);
		attackCounter_ = TDMath.TimeToTick(ClingDamageCooldown);
	}
	
	private void BeginCling()
	{
		isClinging_ = true;
		clingCounter_ = TDMath.TimeToTick(ClingDuration);
		// The offset captured here is reapplied every tick so the enemy moves with the wagon.
		owner_.EnemyOffsetToWagon = owner_.Position - Wagon.Instance.transform.position;
		foreach (var effect in OnClingEffects)
		{
			effect.Activate(owner_.Position, Wagon.Instance.transform.position, owner_.gameObject, owner_, Wagon.Instance);
		}
	}
	
	private void UpdateCling()
	{
		if (clingCounter_ > 0)
		{
			clingCounter_--;
		}
		owner_.Destination = Wagon.Instance.transform.position;
		owner_.Position = Wagon.Instance.transform.position + owner_.EnemyOffsetToWagon;
		if (attackCounter_ > 0)
		{
			attackCounter_--;
			if (attackCounter_ == 0)
			{
				ClingAttack();
			}
		}
		// On release the offset becomes a random 2D offset, the enemy is knocked away from the
		// wagon, and the end effects fire before the attack and the action are reported finished.
		if (ClingDuration > 0 && clingCounter_ == 0)
		{
			isClinging_ = false;
			owner_.EnemyOffsetToWagon = TDMath.Random2DOffset(1);
			owner_.KnockBack((owner_.transform.position - Wagon.Instance.transform.position).normalized, 1);
			foreach (var effect in OnEndClingEffects)
			{
				effect.Activate(owner_.Position, Wagon.Instance.transform.position, owner_.gameObject, owner_, Wagon.Instance);
			}
			owner_.HandleFinishAttack(Wagon.Instance);
			owner_.HandleFinishAction(this);
		}		
	}
	
	public override void HandleNotProcessed()
	{
		isClinging_ = false;
	}
}

public class AISteal : AIAction
{
	private IDAndGood stolenGood_;
	private int goldStolen_;
	
	public AISteal(JSONClass data)
		: base(data)
	{
	
	}
	
	public override bool HandleProcessAction()
	{
		// Steals once: while holding loot, the action declines so other actions can run.
		if (stolenGood_ != null || goldStolen_ > 0)
		{
			return false;
		}

		if (owner_.StatusEffects.CanMove && owner_.MoveInRange(Wagon.Instance.transform.position, 0.8f))
		{
			stolenGood_ = Player.DropRandomGood();
			if (stolenGood_ != null)
			{
				owner_.StatusShowing.Add(Game.Cargo[stolenGood_.ID]["Image"].GetString(stolenGood_.ID));
			}
			else
			{
				// Random.Range(int, int) excludes its upper bound, so 1–4 percent of gold, capped
				// at 1000; e.g. gold 250 with a roll of 3 gives 750 / 100 = 7 by integer division.
				goldStolen_ = Mathf.Min(1000, UnityEngine.Random.Range(1, 5) * Game.GameData.Gold / 100);
				Game.GameData.Gold -= goldStolen_;
				// A zero result is raised to 1 after the deduction, which marks the theft as done
				// and ensures a drop on death.
				if (goldStolen_ == 0)
				{
					goldStolen_ = 1;
				}
				owner_.StatusShowing.Add("Coin");
			}
			owner_.HandleFinishAttack(null);
			owner_.HandleFinishAction(this);
		}
		return true;
	}
	
	/// <summary>
	/// Drops whatever was stolen at the enemy's centre when it dies.
	/// </summary>
	public override void OnKilled()
	{
		if (stolenGood_ != null)
		{
			Treasure.SpawnTreasure(stolenGood_, owner_.GetCenter(), true);
		}
		if (goldStolen_ > 0)
		{
			Treasure.SpawnTreasure(goldStolen_, owner_.GetCenter());
		}
	}
}

public class AggroArea : CombatEffect
{
	[SelectFile("Resources/Explosions", "*.prefab")]
	public string Visual = string.Empty;
	
	[Range(0, 100)]
	public float Radius = 2;
	
	public AggroArea(JSONClass data) : base(data)
	{
	
	}
	
	/// <summary>
	/// Every enemy of the source within Radius of targetPos has its EnemyTarget switched to the
	/// source.
	/// </summary>
	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
		if (Visual.Length > 0)
		{
			CreateExplosion("Explosions/" + Visual, targetPos, source);
		}
		foreach (var unit in Unit.FindEnemies(targetPos, Radius, source))
		{
			unit.EnemyTarget = source;
		}
	}
	
	public override void OnDrawGizmos(Vector3 pos)
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(pos, Radius);
	}
}
