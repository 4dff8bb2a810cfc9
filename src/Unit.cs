/*
 * Base class for anything that fights: it holds side, modifiers and status effects, runs the
 * shared damage and healing rules, and keeps a static registry of units for range queries. Units
 * are parented under one lazily created UnitRoot object and also cached per combat side.
 * AddToUnitRoot and RemoveFromUnitRoot keep both in step, because FindNearest and
 * FindNearestWounded walk UnitRoot's children while the enemy and ally queries walk the per-side
 * cache. A side of -99 means no side was given. Derived classes supply the actual damage, healing,
 * knock-back and geometry.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class Unit : MonoBehaviour
{
    /// <summary>
    /// Units sharing a value are allies; the queries treat every other value as an enemy.
    /// </summary>
    [HideInInspector]
    public int CombatSide = 0;

    [HideInInspector]
    public CombatModifier CombatModifier = new CombatModifier();

    [HideInInspector]
    public StatusEffectManager StatusEffects = new StatusEffectManager();

    [HideInInspector]
    public Unit EnemyTarget = null;

    /// <summary>
    /// Subtracted from the center distance in every query, so larger units are reached sooner.
    /// </summary>
    [Range(0.0f, 100.0f)]
    public float BoundingRadius = 0.5f;

    private static GameObject unitRoot_;

    /// <summary>
    /// Maps a combat side to its registered units. It is filled only by AddToUnitRoot, so units
    /// never added there are invisible to the enemy and ally queries.
    /// </summary>
    private static Dictionary<int, List<Unit>> cachedUnits_ = new Dictionary<int, List<Unit>>();

    public virtual float GetAltitude()
    {
        return 0.0f;
    }

    public virtual bool IsDamaged()
    {
        return false;
    }

    public virtual bool ContainTag(string tag)
    {
        return false;
    }

    /// <summary>
    /// Takes the bounds center of the first child and flattens z to 0, so distances are measured in
    /// the 2D plane. The unit needs at least one child object.
    /// </summary>
    public virtual Vector3 GetCenter()
    {
        Vector3 center = transform.GetChild(0).GetBounds().center;
        center.z = 0.0f;
        return center;
    }

    public virtual Vector3 GetGround()
    {
        return transform.position;
    }

    public virtual Transform GetCharacter()
    {
        return transform;
    }

    public virtual void KnockBack(Vector3 dir, float verticalForce = 1)
    {
        // deliberately do nothing //
    }

    public virtual void ApplyDamage(int damage, bool isCritical = false)
    {
        // deliberately do nothing, derived classes to override //
    }

    /// <summary>
    /// Scales by the attacker's modifiers first, then subtracts defence, then hands off to
    /// ProcessDamage. Example: 10 base damage with attacker AttackModifier 0.2 and status modifier
    /// 1 gives round(1.2*1*10)=12, and defence 3 with DefenceModifier 1 leaves 9. Without an
    /// attacker, the raw value goes straight to defence.
    /// </summary>
    public void TakeDamage(int damage, Vector3 damageorigin, Unit attacker, bool affectEnemyInAir = true)
    {
        if (attacker != null)
        {
            // modify attack modifier (more than damage shield) //
            damage = Mathf.RoundToInt((1.0f + attacker.CombatModifier.AttackModifier) * attacker.StatusEffects.AttackModifier * damage);
        }

        // Checked after scaling, so a hit whose modifiers round it to 0 is dropped entirely and
        // never reaches the one-damage floor below.
        if (damage == 0)
        {
            return;
        }

        // defence calculations //
        int defence = Mathf.RoundToInt(CombatModifier.Defence * StatusEffects.DefenceModifier);
        // Any nonzero amount ends at 1 or more, so 2 damage against defence 5 still deals 1.
        damage = Mathf.Max(1, damage - defence);    // always do at least 1 damage

        // take damage //
        ProcessDamage(damage, damageorigin, attacker, affectEnemyInAir);
    }

    /// <summary>
    /// Receives the final amount after modifiers and defence. The base does nothing, so a unit type
    /// that does not override it takes no damage.
    /// </summary>
    public virtual void ProcessDamage(int damage, Vector3 damageorigin, Unit attacker, bool affectEnemyInAir)
    {
        // deliberate @override to handle damage
    }

    /// <summary>
    /// Unlike damage, healing skips all modifiers; only a zero amount is filtered out before
    /// ProcessHealing.
    /// </summary>
    public void TakeHealing(int healing)
    {
        if (healing == 0)
        {
            return;
        }

        // take healing //
        ProcessHealing(healing);
    }

    public virtual void ProcessHealing(int healing)
    {
        // deliberate @override to handle healing
    }

    /// <summary>
    /// Creates the side's list on first use, appends the unit (a unit added twice appears twice),
    /// and reparents it under UnitRoot. The side passed here, not the unit's CombatSide field,
    /// decides which list it lands in.
    /// </summary>
    public static void AddToUnitRoot(Unit unit, int combatSide)
    {
        List<Unit> listUnits = null;
        if (!cachedUnits_.TryGetValue(combatSide, out listUnits))
        {
            listUnits = new List<Unit>();
            cachedUnits_.Add(combatSide, listUnits);
        }
        listUnits.Add(unit);
        unit.transform.parent = UnitRoot;
    }

    /// <summary>
    /// Needs the same side that was used when adding; an unknown side throws from the dictionary
    /// indexer. The unit leaves UnitRoot by becoming a scene root.
    /// </summary>
    public static void RemoveFromUnitRoot(Unit unit, int combatSide)
    {
        cachedUnits_[combatSide].Remove(unit);
        unit.transform.parent = null;
    }

    /// <summary>
    /// Empties the per-side lists but does not unparent units from UnitRoot, so the FindNearest
    /// family can still see them.
    /// </summary>
    public static void ClearCache()
    {
        cachedUnits_.Clear();
    }

    /// <summary>
    /// Creates the root object on first access, and again once the old one has been destroyed,
    /// since Unity's null check is true for destroyed objects.
    /// </summary>
    public static Transform UnitRoot
    {
        get
        {
            if (unitRoot_ == null)
            {
                unitRoot_ = new GameObject("UnitRoot");
            }
            return unitRoot_.transform;
        }
    }

    /// <summary>
    /// Scans UnitRoot's children for the unit whose edge distance lies in [minRange, maxRange).
    /// Edge distance is the center distance minus BoundingRadius, clamped at 0. Example: a unit 6
    /// away with radius 1 scores 5, so it is chosen for minRange 2 and maxRange 8 but not for
    /// maxRange 5. Returns null when none fits.
    /// </summary>
    public static Unit FindNearest(Vector3 worldposition, float minRange, float maxRange, int combatside = -99)
    {
        Unit closestUnit = null;
        float closestDistance = maxRange;

        foreach (Transform child in UnitRoot)
        {
            Unit unit = child.GetComponent<Unit>();
            if (combatside != -99 && unit.CombatSide != combatside)
            {
                // ignore if target is not on the requested side //
                continue;
            }

            Vector3 diff = unit.GetCenter() - worldposition;
            float edgeDistance = diff.magnitude - unit.BoundingRadius;
            edgeDistance = Mathf.Max(0, edgeDistance);
            if (edgeDistance >= minRange && edgeDistance < closestDistance)
            {
                closestDistance = edgeDistance;
                closestUnit = unit;
            }
        }

        return closestUnit;
    }

	/// <summary>
	/// Same scan with no lower bound or clamp. A unit overlapping the point scores below zero, so
	/// it beats any unit merely touching it. Only scores strictly under radius qualify.
	/// </summary>
	public static Unit FindNearest(Vector3 worldposition, float radius, int combatside = -99)
	{
		Unit closestUnit = null;
		float closestDistance = radius;

		foreach (Transform child in UnitRoot)
		{
			Unit unit = child.GetComponent<Unit>();

            if (combatside != -99 && unit.CombatSide != combatside)
            {
                // ignore if target is not on the requested side //
                continue;
            }

			Vector3 diff = unit.GetCenter() - worldposition;
			float edgeDistance = diff.magnitude - unit.BoundingRadius;

			if (edgeDistance < closestDistance)
			{
				closestDistance = edgeDistance;
				closestUnit = unit;
			}
		}

		return closestUnit;
	}

    /// <summary>
    /// Like the ranged FindNearest, but skips units whose IsDamaged is false, which is every unit
    /// unless a subclass overrides it.
    /// </summary>
    public static Unit FindNearestWounded(Vector3 worldposition, float minRange, float maxRange, int combatside = -99)
    {
        Unit closestUnit = null;
        float closestDistance = maxRange;

        foreach (Transform child in UnitRoot)
        {
            Unit unit = child.GetComponent<Unit>();

            // ignore if unit is not damaged //
            if (!unit.IsDamaged())
            {
                continue;
            }

            if (combatside != -99 && unit.CombatSide != combatside)
            {
                // ignore if target is not on the requested side //
                continue;
            }

            Vector3 diff = unit.GetCenter() - worldposition;
            float edgeDistance = diff.magnitude - unit.BoundingRadius;
            edgeDistance = Mathf.Max(0, edgeDistance);
            if (edgeDistance >= minRange && edgeDistance < closestDistance)
            {
                closestDistance = edgeDistance;
                closestUnit = unit;
            }
        }

        return closestUnit;
    }

    /// <summary>
    /// Radius form of the wounded search, with unclamped and possibly negative scores.
    /// </summary>
    public static Unit FindNearestWounded(Vector3 worldposition, float radius, int combatside = -99)
    {
        Unit closestUnit = null;
        float closestDistance = radius;

        foreach (Transform child in UnitRoot)
        {
            Unit unit = child.GetComponent<Unit>();

            // ignore if unit is not damaged //
            if (!unit.IsDamaged())
            {
                continue;
            }

            if (combatside != -99 && unit.CombatSide != combatside)
            {
                // ignore if target is not on the requested side //
                continue;
            }

            Vector3 diff = unit.GetCenter() - worldposition;
            float edgeDistance = diff.magnitude - unit.BoundingRadius;

            if (edgeDistance < closestDistance)
            {
                closestDistance = edgeDistance;
                closestUnit = unit;
            }
        }

        return closestUnit;
    }

    /// <summary>
    /// A null source passes -99, so every registered side is searched unless some unit was
    /// registered under -99.
    /// </summary>
    public static Unit FindNearestEnemy(Vector3 worldposition, float radius, Unit source)
    {
        int combatside = -99;
        if (source != null)
        {
            combatside = source.CombatSide;
        }
        return FindNearestEnemy(worldposition, radius, combatside);
    }

    /// <summary>
    /// Searches the per-side cache rather than UnitRoot and skips the given side entirely. It uses
    /// the same clamped [minRange, maxRange) rule as FindNearest.
    /// </summary>
    public static Unit FindNearestEnemy(Vector3 worldposition, float minRange, float maxRange, int combatside)
    {
        Unit closestUnit = null;
        float closestDistance = maxRange;

        foreach (KeyValuePair<int, List<Unit>> side in cachedUnits_)
        {
            if (side.Key == combatside)
            {
                continue;
            }

            foreach (Unit unit in side.Value)
            {
                Vector3 diff = unit.GetCenter() - worldposition;
                float edgeDistance = diff.magnitude - unit.BoundingRadius;
                edgeDistance = Mathf.Max(0, edgeDistance);
                if (edgeDistance >= minRange && edgeDistance < closestDistance)
                {
                    closestDistance = edgeDistance;
                    closestUnit = unit;
                }
            }
        }

        return closestUnit;
    }

    public static Unit FindNearestEnemy(Vector3 worldposition, float radius, int combatside)
    {
        Unit closestUnit = null;
        float closestDistance = radius;

        foreach (KeyValuePair<int, List<Unit>> side in cachedUnits_)
        {
            if (side.Key == combatside)
            {
                continue;
            }

            foreach (Unit unit in side.Value)
            {
                Vector3 diff = unit.GetCenter() - worldposition;
                float edgeDistance = diff.magnitude - unit.BoundingRadius;

                if (edgeDistance < closestDistance)
                {
                    closestDistance = edgeDistance;
                    closestUnit = unit;
                }
            }
        }

        return closestUnit;
    }

    public static Unit FindNearestEnemy(Vector3 worldposition, float radius, Unit source, params Unit[] ignored)
    {
        int combatside = -99;
        if (source != null)
        {
            combatside = source.CombatSide;
        }
        return FindNearestEnemy(worldposition, radius, combatside, ignored);
    }

    /// <summary>
    /// Same as the radius search but leaves out the listed units; each candidate costs a linear
    /// Contains over the ignored array.
    /// </summary>
    public static Unit FindNearestEnemy(Vector3 worldposition, float radius, int combatside, params Unit[] ignored)
    {
        Unit closestUnit = null;
        float closestDistance = radius;

        foreach (KeyValuePair<int, List<Unit>> side in cachedUnits_)
        {
            if (side.Key == combatside)
            {
                continue;
            }

            foreach (Unit unit in side.Value)
            {
                if (ignored.Contains(unit))
                {
                    continue;
                }
                
                Vector3 diff = unit.GetCenter() - worldposition;
                float edgeDistance = diff.magnitude - unit.BoundingRadius;

                if (edgeDistance < closestDistance)
                {
                    closestDistance = edgeDistance;
                    closestUnit = unit;
                }
            }
        }

        return closestUnit;
    }

    public static List<Unit> FindEnemies(Vector3 worldposition, float radius, Unit source)
    {
        int combatside = -99;
        if (source != null)
        {
            combatside = source.CombatSide;
        }

        return FindEnemies(worldposition, radius, combatside);
    }

    /// <summary>
    /// Collects every unit off the given side whose unclamped edge distance is under radius, in
    /// cache order. It returns an empty list, not null, when none match.
    /// </summary>
    public static List<Unit> FindEnemies(Vector3 worldposition, float radius, int combatSide)
    {
        List<Unit> enemies = new List<Unit>();

        foreach (KeyValuePair<int, List<Unit>> side in cachedUnits_)
        {
            if (side.Key == combatSide)
            {
                continue;
            }

            foreach (Unit unit in side.Value)
            {
                Vector3 diff = unit.GetCenter() - worldposition;
                float edgeDistance = diff.magnitude - unit.BoundingRadius;
                if (edgeDistance < radius)
                {
                    enemies.Add(unit);
                }
            }
        }

        return enemies;
    }

    /// <summary>
    /// Mirror of FindEnemies that keeps only the source's own side, including the source itself
    /// when it is registered and in range. With no source, only units registered under -99 are
    /// found.
    /// </summary>
    public static List<Unit> FindAllies(Vector3 worldposition, float radius, Unit source)
    {
        List<Unit> allies = new List<Unit>();

        int combatSide = -99;
        if (source != null)
        {
            combatSide = source.CombatSide;
        }

        foreach (KeyValuePair<int, List<Unit>> side in cachedUnits_)
        {
            if (side.Key != combatSide)
            {
                continue;
            }
            
            foreach (Unit unit in side.Value)
            {
                Vector3 diff = unit.GetCenter() - worldposition;
                float edgeDistance = diff.magnitude - unit.BoundingRadius;
                if (edgeDistance < radius)
                {
                    allies.Add(unit);
                }
            }
        }

        return allies;
    }
}
