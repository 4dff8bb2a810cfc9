/*
 * Moves a spawned projectile along a straight or arcing path in fixed-update steps, tests for
 * enemies around its trigger point, and applies damage and follow-up combat effects. Spawn
 * instantiates the prefab under a shared root and calls Initialise, which loads settings from JSON
 * and works out the per-step Increment. FixedUpdate then advances Position, calls UpdateHoming to
 * steer, and resolves hits through HitTarget or Detonate. Chained projectiles share one ignore
 * list, so the whole chain avoids units already struck. Detonate marks the projectile dead and
 * schedules its destruction after PersistDuration, and FixedUpdate may still move it a few more
 * steps.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ProjectileScript : MonoBehaviour
{
    /// <summary>
    /// Chooses when OnTriggerEffects fire: HitTarget on striking a unit, Expire when the range runs
    /// out with no unit struck, and HitTargetAndExpire in both cases.
    /// </summary>
    public enum TriggerModeEnum
    {
        HitTargetAndExpire,
        HitTarget,
        Expire
    }

    public List<CombatEffect> OnTriggerEffects = new List<CombatEffect>();

    public TriggerModeEnum TriggerMode;

    public int Damage = 1;
    public bool CanHitObjects = true;
    public bool CanPenetrate;

    public float FixedTravelRange = -1.0f;    // If positive, projectile will destroy itself after travel x disance
    public float Speed = 0.3f;                // Distance travelled each loop
    public float TriggerRadius = 0.1f;          // When hit the nearest target
    [Range(0.0f, 100.0f)]
    public float PersistDuration = 0.5f;        // How long the projectile should persist after trigger effecting
    public float ArcHeight;                   // The max (y axis) pos of the sprite when arcing

    public Unit Caster;

    [HideInInspector]
    public Vector3 StartingPosition;

    [HideInInspector]
    public Vector3 Position;

    [HideInInspector]
    public Vector3 Increment;

    /// <summary>
    /// PreviousPosition is only used to orient arcing sprites. DistanceTravelled grows by Speed
    /// each step and is compared with DistanceToCover to end the flight.
    /// </summary>
    private Vector3 PreviousPosition;
    private float DistanceTravelled;
    private float DistanceToCover;

    [Range(0.0f, 1.0f)]
    public float HomingSteeringPower;

    [Range(0, 5)]
    public int ChainCount;
    /// <summary>
    /// This projectile's depth in a chain. A hit spawns a further projectile only while this is
    /// below ChainCount, so ChainCount 2 allows at most two further generations.
    /// </summary>
    private int currentChain_;
    /// <summary>
    /// Handed by reference to each chained projectile, so every member of one chain adds to and
    /// reads the same list.
    /// </summary>
    private List<Unit> ignored_ = new List<Unit>();

    /// <summary>
    /// frameToRun_ limits how many more substeps a dead projectile may still move; numberOfSteps_
    /// is the number of substeps per FixedUpdate.
    /// </summary>
    private int frameToRun_ = 3;
    private int numberOfSteps_ = 1;

    /// <summary>
    /// 0 for a point sprite, 1 for a sprite turned to face its travel direction, 2 for a spinning
    /// sprite.
    /// </summary>
    private int SpriteStyle;
    private Transform ProjectileSprite;
    private Transform ProjectileShadow;

    private JSONNode Data;
    private bool isDead_ = false; // not dead...yet...

    /// <summary>
    /// Units overlapped on the last step, so a penetrating projectile damages a unit once per
    /// continuous contact.
    /// </summary>
    private List<Unit> previouslyHitUnits_ = new List<Unit>();

    private static GameObject projectileRoot_;

    /// <summary>
    /// Falls back to -99 when there is no caster; this value is passed on as the side in unit
    /// searches.
    /// </summary>
    public int CombatSide
    {
        get
        {
            if (Caster == null)
            {
                return -99;
            }
            return Caster.CombatSide;
        }
    }

    /// <summary>
    /// Created on first use, so every projectile is parented under one scene object.
    /// </summary>
    public static Transform ProjectileRoot
    {
        get
        {
            if (projectileRoot_ == null)
            {
                projectileRoot_ = new GameObject("ProjectileRoot");
            }
            return projectileRoot_.transform;
        }
    }

	/// <summary>
	/// Loads the prefab from Resources/Projectiles, parents it under ProjectileRoot and adds a
	/// fresh ProjectileScript configured from data. currentChain is set after Initialise, which
	/// does not read it.
	/// </summary>
	public static ProjectileScript Spawn(string name, JSONNode data, Vector3 position, Vector3 target, Unit caster, int currentChain=0)
	{
        GameObject projgo = (GameObject)GameObject.Instantiate(Resources.Load("Projectiles/" + name), position, Quaternion.identity);
        projgo.transform.parent = ProjectileRoot;

        ProjectileScript ps = projgo.AddComponent<ProjectileScript>();
        ps.Initialise(position, target, data, caster);
        ps.currentChain_ = currentChain;
        return ps;
	}
		
	public void Initialise(Vector3 start, Vector3 end, JSONNode data, Unit caster)
	{
        Data = data;
        Caster = caster;
        // JSON values overwrite the field defaults before anything below reads Speed,
        // FixedTravelRange or ArcHeight.
        Utilities.PopulateFromJson(data.AsObject, this);
        StartingPosition = Position = start;

        DistanceTravelled = 0.0f;

        Vector3 diff = end - start;
        DistanceToCover = diff.magnitude;

        // A flight shorter than five steps is split into five substeps per FixedUpdate at a fifth
        // of the speed, so it covers the same distance per FixedUpdate but is hit-tested five
        // times along it; e.g. distance 1 at Speed 0.3 is 3.3 ticks, which gives five substeps of
        // 0.06.
        float ticksNeededToTravel = DistanceToCover / Speed;
        if (ticksNeededToTravel < 5.0f)
        {
            numberOfSteps_ = 5;

            Speed = Speed / 5.0f;
        }
        // Increment has length Speed along the line to the target, with z flattened to zero.
        Increment = diff * (Speed / DistanceToCover);
        Increment.z = 0.0f;
        PreviousPosition = Position;

        // A fixed range replaces the distance to the target only after the direction is taken, so
        // the projectile may fly past or fall short of the aim point.
        if (FixedTravelRange > 0.0f)
        {
            DistanceToCover = FixedTravelRange;
        }

        // Child names pick the sprite style: PointSprite gets no rotation, OrientedSprite faces
        // the flight direction and is lifted 0.25 up, and SpinningSprite starts at a random angle.
        ProjectileSprite = gameObject.transform.FindChild("PointSprite");
        if (ProjectileSprite == null)
        {
            ProjectileSprite = gameObject.transform.FindChild("OrientedSprite");
            if (ProjectileSprite != null)
            {
                SpriteStyle = 1;
                ProjectileSprite.rotation = Quaternion.AngleAxis(Mathf.Atan2(Increment.y, Increment.x) * Mathf.Rad2Deg, Vector3.forward);
                ProjectileSprite.localPosition = Vector3.up * 0.25f;
            }
        }
        if (ProjectileSprite == null)
        {
            ProjectileSprite = gameObject.transform.FindChild("SpinningSprite");
            if (ProjectileSprite != null)
            {
                ProjectileSprite.Rotate(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                SpriteStyle = 2;
            }

        }
        // The shadow is looked up separately. An OrientedShadow is turned to the flight direction
        // but, unlike the sprite, is never lifted or arced.
        ProjectileShadow = gameObject.transform.FindChild("PointShadow");
        if (ProjectileShadow == null)
        {
            ProjectileShadow = gameObject.transform.FindChild("OrientedShadow");
            if (ProjectileShadow != null)
            {
                ProjectileShadow.rotation = Quaternion.AngleAxis(Mathf.Atan2(Increment.y, Increment.x) * Mathf.Rad2Deg, Vector3.forward);
            }
        }
	}

	private void FixedUpdate()
	{
        if (Game.IsPaused)
        {
            return;
        }

        // Each substep moves one Increment. A dead projectile advances only one substep per call
        // and stops once frameToRun_ runs out or the distance is covered.
        for (int i = 0; i < numberOfSteps_; i++)
        {
            if (isDead_)
            {
                if (frameToRun_ > 0 && DistanceTravelled < DistanceToCover)
                {
                    frameToRun_--;
                }
                else
                {
                    // Nothing to do
                    return;
                }
            }

            // Adds Speed per step, whatever length Increment has after homing.
            DistanceTravelled += Speed;
            Position += Increment;

            UpdateHoming();

            // The sprite's height follows a parabola over the flight: the value is 0 at 0 and 100
            // percent, ArcHeight at 50 percent, and 0.75 times ArcHeight at 25 percent.
            if (ArcHeight > 0.0f)
            {
                float percentage = DistanceTravelled / DistanceToCover;

                float value = (-(2 * percentage - 1) * (2 * percentage - 1) + 1) * ArcHeight;

                ProjectileSprite.localPosition = (Vector3.up * value);

                // The oriented sprite is angled from its last raised position to its new one, so
                // it tilts up on the way out and down on the way in.
                if (SpriteStyle == 1)
                {
                    Vector3 proxypos = Position;
                    proxypos.y = Position.y + value;
                    ProjectileSprite.rotation = Quaternion.AngleAxis(Mathf.Atan2(proxypos.y - PreviousPosition.y, proxypos.x - PreviousPosition.x) * Mathf.Rad2Deg, Vector3.forward);
                    PreviousPosition = proxypos;
                }
            }
            // Spinning sprites turn 15 degrees per substep, one way when travelling left and the
            // other way when travelling right.
            if (SpriteStyle == 2)
            {
                if (Increment.x < 0.0f)
                {
                    ProjectileSprite.Rotate(new Vector3(0, 0, 15.0f)); // must be a better way to do this
                }
                else
                {
                    ProjectileSprite.Rotate(new Vector3(0, 0, -15.0f)); // must be a better way to do this
                }
            }
            this.transform.position = Position; // Only actually move at the end
            // A dead projectile keeps moving only while it persists and never hits again.
            if (isDead_)
            {
                return;
            }

            // Hits are tested at the sprite's visible position, so an arcing projectile strikes at
            // its raised height rather than at its ground Position.
            Vector3 triggerpos = GetTriggerPosition();
            if (CanHitObjects)
            {
                List<Unit> enemies = Unit.FindEnemies(triggerpos, TriggerRadius, CombatSide);
                List<Unit> currentlyHit = new List<Unit>();

                foreach (Unit target in enemies)
                {
                    if (ignored_.Contains(target))
                    {
                        continue;
                    }

                    // Each newly struck unit joins the shared ignore list. If another enemy lies
                    // within 15 units, a new projectile is fired at it from the hit point, using
                    // the prefab named by the Projectile key in Data.
                    if (ChainCount > currentChain_)
                    {
                        ignored_.Add(target);

                        Unit next = Unit.FindNearestEnemy(triggerpos, 15.0f, CombatSide, ignored_.ToArray());
                        if (next != null)
                        {
                            ProjectileScript proj = Spawn(Data["Projectile"].Value, Data, triggerpos, next.GetCenter(), Caster, currentChain_+1);
                            proj.ignored_ = ignored_;
                        }
                    }

                    // Penetrating projectiles damage a unit only when it was not overlapped on the
                    // previous step, and then carry on. Other projectiles detonate on the first
                    // unignored unit and stop checking.
                    if (CanPenetrate)
                    {
                        currentlyHit.Add(target);
                        if (!previouslyHitUnits_.Contains(target))
                        {
                            HitTarget(triggerpos, target);
                        }
                    }
                    else
                    {
                        Detonate(triggerpos, target);
                        break;
                    }
                }
                // Units that left the trigger radius drop out here, so if they come back into
                // contact later they are hit again.
                previouslyHitUnits_ = currentlyHit;
            }

            // Reaching the travel distance without a hit triggers an expiry detonation at the
            // current trigger point.
            if (!isDead_ && DistanceTravelled >= DistanceToCover)
            {
                Detonate(triggerpos, null);
                return;
            }
        }
	}

    /// <summary>
    /// Damage is applied before the trigger effects, which receive the unit's centre as their
    /// target position.
    /// </summary>
    private void HitTarget(Vector3 triggerPos, Unit target)
    {
        target.TakeDamage(Damage, triggerPos, Caster, true);

        if (TriggerMode == TriggerModeEnum.HitTargetAndExpire || TriggerMode == TriggerModeEnum.HitTarget)
        {
            foreach (CombatEffect c in OnTriggerEffects)
            {
                c.Activate(triggerPos, target.GetCenter(), gameObject, Caster, target);
            }
        }
    }

    /// <summary>
    /// With a target this counts as a hit. Without one, only expiry-mode effects fire, aimed at the
    /// trigger point itself.
    /// </summary>
    private void Detonate(Vector3 triggerPos, Unit target)
    {
        if (target != null)
        {
            HitTarget(triggerPos, target);
        }
        else
        {
            if (TriggerMode == TriggerModeEnum.HitTargetAndExpire || TriggerMode == TriggerModeEnum.Expire)
            {
                foreach (CombatEffect c in OnTriggerEffects)
                {
                    c.Activate(triggerPos, triggerPos, gameObject, Caster, null);
                }
            }
        }

        isDead_ = true;
        // After an expiry no further movement is allowed. After a hit, frameToRun_ keeps its
        // starting value, so the projectile may drift up to three more substeps while it persists.
        if (target == null)
        {
            frameToRun_ = 0;
        }
       
        // The shadow is removed at once, while the projectile object lingers for PersistDuration
        // seconds.
        if (ProjectileShadow != null)
        {
            Destroy(ProjectileShadow.gameObject);
            ProjectileShadow = null;
        }
        Destroy(this.gameObject, PersistDuration);
    }

    /// <summary>
    /// Steers toward whichever enemy is nearest within 100 units, which need not be the original
    /// target.
    /// </summary>
    public void UpdateHoming()
    {
        if (HomingSteeringPower == 0.0f)
        {
            return;
        }

        Unit nearestEnemy = Unit.FindNearestEnemy(Position, 100.0f, this.CombatSide);

        if (nearestEnemy == null)
        {
            // null, can happen if target dies or doesn't exist
            return;
        }
        Vector3 dirToEnemy = nearestEnemy.GetCenter() - Position;
        float magnitude = dirToEnemy.magnitude;
        dirToEnemy = dirToEnemy / magnitude;

        // Within 1 plus TriggerRadius of the enemy the heading is left alone. Otherwise the
        // steering is added and the result is clamped to Speed; e.g. Speed 0.3, Increment (0.3, 0)
        // and power 0.1 straight up give (0.3, 0.1), length about 0.316, which is scaled back to
        // 0.3. Steering against the travel direction can leave Increment shorter than Speed.
        if (magnitude > 1.0f + TriggerRadius)
        {
            Increment += dirToEnemy * HomingSteeringPower;

            // Normalize if out of bounds
            if (Increment.sqrMagnitude > Speed * Speed)
            {
                Increment = Increment.normalized;
                Increment *= Speed;
            }
        }

        // Point and oriented sprites, and the shadow, are turned to the new heading; spinning
        // sprites keep their own rotation.
        if (SpriteStyle != 2)
        {
            if (ProjectileSprite != null)
            {
                ProjectileSprite.rotation = Quaternion.AngleAxis(Mathf.Atan2(Increment.y, Increment.x) * Mathf.Rad2Deg, Vector3.forward);
            }
            if (ProjectileShadow != null)
            {
                ProjectileShadow.rotation = Quaternion.AngleAxis(Mathf.Atan2(Increment.y, Increment.x) * Mathf.Rad2Deg, Vector3.forward);
            }
        }
    }

    /// <summary>
    /// Uses the bounds centre when the sprite child has a Sprite component, otherwise that child's
    /// transform position. It falls back to the logical Position when no recognised sprite child
    /// was found.
    /// </summary>
    private Vector3 GetTriggerPosition()
    {
        if (ProjectileSprite != null)
        {
            if (ProjectileSprite.GetComponent<Sprite>() != null)
            {
                return ProjectileSprite.GetBounds().center;
            }
            return ProjectileSprite.transform.position;
        }
        return Position;
    }

    /// <summary>
    /// Draws the trigger radius around the hit-test point in the editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 p = GetTriggerPosition();

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(p, TriggerRadius);
    }
}
