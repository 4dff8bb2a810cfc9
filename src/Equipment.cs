/*
 * Models one weapon or item as tick counters: Refire between shots, Reload after the magazine
 * empties, and an optional charge countdown. Each FixedUpdate ticks the cooldowns and then calls
 * TryToTarget, which picks a target for the automatic modes and calls Activate; the manual modes
 * reach Activate through OnTapToFire, OnHoldToFire and OnTargetSelf. Activate either starts a
 * charge or calls HandleActivate, which clamps the aim point into the MinRange to MaxRange band
 * and triggers each CombatEffect. PostActivate then spends ammo and restarts the cooldowns. Init
 * must set the owner before any targeting or firing.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class Equipment
{
    [HideInInspector]
    public string EquipmentName;
    [Range(0f, 100)]
    public int MagazineSize;
    [Range(0f, 120)]
    public float ReloadTime;
    [Range(0f, 120)]
    public float RefireTime;
    [Range(0f, 120)]
    public float ChargeTime;
    public bool UnloadedAtStart;
    [Range(0, 100f)]
    public float MinRange;
    [Range(-1, 100f)]
    public int MaxCharges = -1;
    [HideInInspector]
    public Good Good;

    public enum ActivationModeEnum
    {
        None,
        AutomaticTargetEnemy,
        AutomaticTargetAlly,
        AutomaticTargetWoundedAlly,
        AutomaticTargetSelf,
        TapToFire,
        HoldToFire,
        TapToTargetSelf
    }
    public ActivationModeEnum ActivationMode = ActivationModeEnum.AutomaticTargetEnemy;

    /// <summary>
    /// Refire and Reload hold remaining ticks, and Magazine holds shots left, refilled only when
    /// Reload reaches 0.
    /// </summary>
    int Refire;
    int Reload;
    int Magazine;

    /// <summary>
    /// Ticks left before a charged shot fires. While it is nonzero, the other cooldowns are frozen.
    /// </summary>
    int chargeCounter_ = 0;
    UnityEngine.Vector3 targetPosition_;        // for charging attacks where the activation could be some time after the targeting.
    Unit target_;
    GameObject chargeupVisual_;

    public List<CombatEffect> CombatEffects = new List<CombatEffect>();

    [Range(0f, 100)]
    public float MaxRange = 0.1f;

    private Vector3 lastWorldPosition_;
    private Unit owner_;

    [HideInInspector]
    public JSONClass Data;

    [SelectFile("Resources/Explosions", "*.prefab")]
    public string ChargeupVisual = string.Empty;

    /// <summary>
    /// Loads the item's JSON from Game.Cargo by name. With UnloadedAtStart, Magazine stays 0 and
    /// both timers start full, so the first shot waits for the reload to refill the magazine.
    /// </summary>
    public Equipment(string equipmentName)
    {
        EquipmentName = equipmentName;
        Data = Game.Cargo[EquipmentName].AsObject;
        Utilities.PopulateFromJson(Data, this);
        if (UnloadedAtStart)
        {
            Reload = TDMath.TimeToTick(ReloadTime);
            Refire = TDMath.TimeToTick(RefireTime);
        }
        else
        {
            Magazine = MagazineSize;
        }
    }

    /// <summary>
    /// Same setup, but from JSON passed in directly. EquipmentName is not assigned here.
    /// </summary>
    public Equipment(JSONClass data)
    {
        Data = data;
        Utilities.PopulateFromJson(Data, this);
        if (UnloadedAtStart)
        {
            Reload = TDMath.TimeToTick(ReloadTime);
            Refire = TDMath.TimeToTick(RefireTime);
        }
        else
        {
            Magazine = MagazineSize;
        }
    }

    public bool IsCharging()
    {
        return chargeCounter_ > 0;
    }

    /// <summary>
    /// Fraction of the current wait still left, counting down toward 0. For example, Reload 30 on a
    /// 60-tick reload gives 0.5. Between shots it reports Refire instead, and a zero RefireTime
    /// returns 0 rather than dividing by zero ticks.
    /// </summary>
    public float ReloadProgress
    {
        get
        {
            if (Reload > 0)
            {
                return (float)Reload / (float)TDMath.TimeToTick(ReloadTime);
            }
            else
            {           // Equipment has secondary progress
                if (RefireTime == 0)
                    return 0;

                return (float)Refire / (float)TDMath.TimeToTick(RefireTime);
            }
        }
    }

    public void Init(Unit owner)
    {
        owner_ = owner;
    }

    public bool HasEffect()
    {
        foreach (var effect in CombatEffects)
        {
            if (effect.HasEffect())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Refire counts down only once Reload is 0. The magazine refills on the tick Reload reaches 0,
    /// and Refire starts counting in that same call.
    /// </summary>
    public void UpdateCooldown()
    {
        if (chargeCounter_ > 0)
            return;       // while charging the gun cooldowns are ignored

        if (Reload > 0)
        {
            --Reload;
            if (Reload == 0)
            {
                Magazine = MagazineSize;
            }
        }

        if (Reload == 0)
        {
            if (Refire > 0)
            {
                --Refire;
            }
        }
    }

    /// <summary>
    /// A charge in progress takes priority. Each call counts it down, and on completion it fires at
    /// target_'s current centre if target_ is not null, otherwise at the remembered position. When
    /// idle and ready, the automatic modes search between MinRange and MaxRange, but only if the
    /// owner can attack.
    /// </summary>
    public Unit TryToTarget()
    {
        if (chargeCounter_ > 0)
        {
            --chargeCounter_;
            if (chargeCounter_ == 0)
            {           // once chargeup is completed, fire.
                if (target_ != null)
                {          // if the target is still alive, hit it. otherwise fire at wherever it was (probably dead)
                    targetPosition_ = target_.GetCenter();
                }
                HandleActivate(targetPosition_, target_);
                UnityEngine.Object.Destroy(chargeupVisual_);
                return target_;
            }
            return null;
        }

        if (Reload > 0 || Refire > 0)
            return null;        // can't do anything while reloading


        Unit target = null;
        UnityEngine.Vector3 targetPosition = UnityEngine.Vector3.zero;

        if ( ActivationMode == ActivationModeEnum.AutomaticTargetEnemy && owner_.StatusEffects.CanAttack) {
            target = Unit.FindNearestEnemy(owner_.GetCenter(), MinRange, MaxRange, owner_.CombatSide);
        } else if ( ActivationMode == ActivationModeEnum.AutomaticTargetAlly  && owner_.StatusEffects.CanAttack) {
            target = Unit.FindNearest(owner_.GetCenter(), MinRange, MaxRange, owner_.CombatSide);
        } else if ( ActivationMode == ActivationModeEnum.AutomaticTargetWoundedAlly  && owner_.StatusEffects.CanAttack) {
            target = Unit.FindNearestWounded(owner_.GetCenter(), MinRange, MaxRange, owner_.CombatSide);       // can target friendlies of either side.
        }else if ( ActivationMode == ActivationModeEnum.AutomaticTargetSelf && owner_.StatusEffects.CanAttack) {
            target = owner_;
        }

        if (target != null)
        {
            targetPosition = target.GetCenter();
            target = Activate(targetPosition, target);                    // return this target after chargeup
            if (owner_ == Wagon.Instance)
            {       // if the Wagon is firing at a target, allow other weapons to consider attacking next frame, to prevent all guns use the same frame for target searching
                foreach (var item in Player.EquippedItems)
                {
                    if (item != this && item.ActivationMode == ActivationModeEnum.AutomaticTargetEnemy &&
                        item.TimeToReadyAttack() == 0)
                    {
                        // Delays one other ready automatic weapon by 3 ticks, so its next target
                        // search falls on a different frame.
                        item.Refire = 3;
                        break;
                    }
                }
            }
            return target;
        }

        return null;
    }

    /// <summary>
    /// Returns true only when a shot landed on a target this tick. Starting a charge returns false
    /// until the charge fires.
    /// </summary>
    public bool FixedUpdate()
    {
        UpdateCooldown();
        Unit target = TryToTarget();
        return target != null;
    }

    public bool IsReloading()
    {
        return Reload > 0;
    }

    /// <summary>
    /// Total ticks until ready; 0 means the item can fire now.
    /// </summary>
    public int TimeToReadyAttack()
    {
        return Reload + Refire;
    }

    public bool CanAttack()
    {
        return owner_.StatusEffects.CanAttack && Reload == 0 && Refire == 0 && !IsCharging();
    }

    /// <summary>
    /// Starts the refire wait, spends one round, starts a reload when the magazine empties, and
    /// spends a charge of the linked Good if any remain. For example, MagazineSize 3 gives two
    /// refire waits and then a reload after the third shot.
    /// </summary>
    void PostActivate()
    {
        Refire = TDMath.TimeToTick(RefireTime);
        --Magazine;
        if (Magazine <= 0)
        {
            Reload = TDMath.TimeToTick(ReloadTime);
        }

        if (Good!=null && Good.NumberOfCharges > 0)
        {
            --Good.NumberOfCharges;
        }
    }

    /// <summary>
    /// With a ChargeTime, it stores the aim point and target, shows the optional charge-up visual
    /// parented to the owner, and returns null so callers do not count it as a hit. TryToTarget
    /// fires the shot later.
    /// </summary>
    Unit Activate(UnityEngine.Vector3 worldPosition,Unit target=null)
    {
        if (ChargeTime > 0)
        {
            if (ChargeupVisual.Length > 0)
            {
                chargeupVisual_ = Utilities.CreateFromPrefab("Explosions/" + ChargeupVisual, owner_.GetCenter());
                chargeupVisual_.transform.parent = owner_.transform;
            }
            chargeCounter_ = TDMath.TimeToTick(ChargeTime);
            targetPosition_ = worldPosition;
            target_ = target;
            return null;            // don't return target because you aren't directly dealing attack
        }

        HandleActivate(worldPosition,target);
        return target;
    }

    /// <summary>
    /// Blind owners aim at a random offset and lose their target. The aim point is then moved along
    /// its direction into the MinRange to MaxRange band: with MinRange 1 and MaxRange 5, a point 8
    /// away becomes 5 away and one 0.5 away becomes 1 away. A zero vector is replaced by a random
    /// one at MinRange so there is always a direction.
    /// </summary>
    void HandleActivate(UnityEngine.Vector3 worldPosition,Unit target=null)
    {
        UnityEngine.Vector3 ownerCenter=owner_.GetCenter();
        if (owner_.StatusEffects.IsBlind)
        {
            worldPosition += TDMath.Random2DOffset(6);    // random guns change 2 by 6 units far
            target = null;
        }

        UnityEngine.Vector3 attackVectorRaw = worldPosition - ownerCenter;
        if (attackVectorRaw == Vector3.zero)
        {
            attackVectorRaw = TDMath.Random2DOffsetAtRange(MinRange);
        }

        float distance = attackVectorRaw.magnitude;

        UnityEngine.Vector3 attackVector = attackVectorRaw;
        if (distance > 0)
        {
            attackVector = attackVectorRaw / distance;
        }
        distance = Mathf.Clamp(distance, MinRange, MaxRange);
        worldPosition = ownerCenter + attackVector * distance;

        foreach (var effect in CombatEffects)
        {
            effect.Activate(ownerCenter, worldPosition, owner_.gameObject, owner_, target);
        }

        PostActivate();
    }

    public void OnTapToFire(UnityEngine.Vector3 worldPosition)
    {
        if (ActivationMode == ActivationModeEnum.TapToFire && CanAttack())
        {
           
            // Taps within 0.01 of the owner's centre are ignored because they give no aim
            // direction.
            if ((worldPosition - owner_.GetCenter()).magnitude > 0.01f)
            {
                Activate(worldPosition);
            }
            
        }
    }

    public void OnHoldToFire(UnityEngine.Vector3 worldPosition)
    {
        if (ActivationMode == ActivationModeEnum.HoldToFire && CanAttack())
        {
            if ((worldPosition - owner_.GetCenter()).magnitude > 0.01f)
            {
                Activate(worldPosition);
            }
        }
    }

    public void OnTargetSelf()
    {
        if (ActivationMode == ActivationModeEnum.TapToTargetSelf && CanAttack())
        {
            Activate(owner_.GetCenter(), owner_);
        }
    }

    public void OnDrawGizmos()
    {
        if (owner_!=null)
        {
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            Gizmos.DrawWireSphere(owner_.GetCenter(), MaxRange);
            Gizmos.DrawWireSphere(owner_.GetCenter(), MinRange);

            foreach (var combat in CombatEffects)
            {
                combat.OnDrawGizmos(owner_.gameObject.GetBounds().center);
            }
        }
    }

    /// <summary>
    /// Only a fully ready item reacts. If any effect triggers, the reaction costs ammo and restarts
    /// the cooldowns through PostActivate. Effects may change damage by ref, yet the method always
    /// returns false.
    /// </summary>
    public bool OnTakeDamage(ref int damage, UnityEngine.Vector3 damageorigin, Unit attacker)
    {
        if (Reload == 0 && Refire == 0)               // can't activate revenge while in cooldown
        {
            bool activated = false;             // notify revenge only
            foreach (var effect in CombatEffects)
            {
                if (effect.OnTakeDamage(ref damage, damageorigin, attacker, owner_))
                {
                    activated = true;
                }
            }

            if (activated)
                PostActivate();
        }

        return false;           // don't change the damage
    }
}
