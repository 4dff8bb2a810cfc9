/*
 * Drives one enemy or escort unit on each physics tick. FixedUpdate advances status effects.
 * UpdateAIControl then picks one mode: knockback drift, fleeing along the shared FleePath,
 * AIAction processing, or walking to a spot beside the wagon. UpdateSpriteImage integrates height
 * and writes Position to the transform. Ground position lives in Position, while height lives
 * apart in currentElevation_ and UpVelocity, and only the Character child is lifted by it. Spawn
 * sets ID before Initialise loads JSON data, runs InitScript and initialises the AIActions, and
 * damage flows from ProcessDamage to ApplyDamage to Die, which starts a fade that ends in Destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System.Linq;

public class Enemy : Unit
{
    /// <summary>
    /// Phase of the sprite fade: Spawning fades alpha in, Normal leaves it alone, Dying fades it
    /// out and then destroys the object. As the first member, Spawning is the enum default, so
    /// every new enemy starts by fading in.
    /// </summary>
    private enum SpawnStates
    {
        Spawning,
        Normal,
        Dying
    }

    [UnityEngine.HideInInspector]
    public string ID;
    [Range(0, 1000)]
    public int Armor;
    [Range(0, 120)]
    public float WaitAfterAttack;
    [Range(0, 1000)]
    public int DamageForKnockBack;
    [PopulateFromScript]
    public int GoldDrop;

    [Range(0f, 1f)]
    public float BounceVelocity = 0.035f;
    [Range(0f, 1f)]
    public float Gravity = 0.001f;
    [Range(0f, 2)]
    public float BaseSpeed;
    [Range(0f, 2)]
    public float MaxSpeed;
    /// <summary>
    /// Current per-tick step length. Move raises it by Acceleration up to MaxSpeed, and
    /// HandleFinishAttack and KnockBack reset it to BaseSpeed.
    /// </summary>
    float Speed;
    [Range(0f, 1f)]
    public float KnockBackHorizontalVelocity = 0.03f;
    [Range(0f, 1f)]
    public float KnockBackVerticalVelocity = 0.04f;
    [HideInInspector]
    public float DistanceKnockBack;

    [Range(0, 1f)]
    public float Acceleration;
    [Range(0, 1f)]
    public float AttackDropVelocity;             //the loss of velocity on attack so that Enemys stay close to their target
    [HideInInspector]
    public UnityEngine.Vector3 Position;
    [HideInInspector]
    public UnityEngine.Vector3 Destination;
    float currentElevation_;                     //vertical height where 0 = on the ground, under normal gravity.
    [Range(0, 5f)]
    public float PreferredElevation;
    /// <summary>
    /// Height target for this tick. FixedUpdate resets it to PreferredElevation each tick,
    /// MoveInRange may raise it, and UpdateSpriteImage reads it afterwards.
    /// </summary>
    float currentPreferredElevation_;
    [HideInInspector]
    public float UpVelocity;                  //shared to all that want to know how the Enemy is moving along Y

    /// <summary>
    /// Evaluated in list order each tick, and the first action whose ProcessAction returns true
    /// claims that tick.
    /// </summary>
    public List<AIAction> AIActions = new List<AIAction>();

    /// <summary>
    /// Horizontal drift added to Position each tick while isKnockBack_ is set. KnockBack zeroes its
    /// y, so lift comes only from UpVelocity.
    /// </summary>
    Vector3 knockback_;   //a special velocity effect tracker
    [HideInInspector]
    public int CoolDown;
    [HideInInspector]
    public int UnitState;         //0 normal, 1 damaged, 2 attacking, 3 dead

    JSONClass Data;                 // for convenience

    [HideInInspector]
    public int Health;
    [Range(1, 1000000)]
    public int MaxHealth;

    [Range(0, 5)]
    public float MinAvoidanceRange;
    [Range(0, 5)]
    public float MaxAvoidanceRange;
    float avoidanceRange_;

    public string InitScript = string.Empty;
    public string OnKilled = string.Empty;

    [HideInInspector]
    public List<string> StatusShowing = new List<string>();

    /// <summary>
    /// Waypoints shared by every enemy. Fleeing walks along them one index at a time, and the unit
    /// is removed once it steps past either end.
    /// </summary>
    public static List<UnityEngine.Vector3> FleePath;
    int CurrentFleeingWaypointID;
    GameObject statusGUI_;

    UnityEngine.Transform Character;

    bool isKnockBack_;

    SpriteRenderer ImageSprite;
    SpriteRenderer Shadow;
    private SpawnStates CurrentSpawnState;

    /// <summary>
    /// Spot relative to the wagon that an idle enemy walks to, so a group spreads around the wagon
    /// instead of stacking on one point.
    /// </summary>
    [HideInInspector]
    public Vector3 EnemyOffsetToWagon = TDMath.Random2DOffset(1.0f);

    Color defaultSpriteColor_ = Color.white;

    int random_;        //used for preventing all enemies to cycle their status texts at the same period via frameCount. adding a bit of random results into a more natural look.

    public override float GetAltitude()
    {
        return currentElevation_;
    }

    /// <summary>
    /// Must run after ID is set, since Data is looked up by ID. The fields are populated from JSON
    /// before InitScript runs, so the script sees those values, and AIActions are initialised last
    /// with the populated unit.
    /// </summary>
    public void Initialise()
    {
        Data = Game.Enemies[ID].AsObject;
        Utilities.PopulateFromJson(Data, this);
        // ScriptSystem acts on CurrentUnit, so it is pointed at this enemy before the script runs.
        ScriptSystem.CurrentUnit = this;
        ScriptSystem.RunScript(InitScript);

        foreach(var action in AIActions)
        {
            action.Init(this);
        }

        // Each enemy picks its own avoidance radius once, so a crowd does not settle into a
        // uniform spacing.
        avoidanceRange_ = UnityEngine.Random.Range(MinAvoidanceRange, MaxAvoidanceRange);

        random_ = TDMath.Random(Application.targetFrameRate);
    }

    /// <summary>
    /// Runs whenever the object is destroyed, including after the death fade or after leaving the
    /// flee path, so a boss keeps whatever Health held at that moment.
    /// </summary>
    void OnDestroy()
    {
        if (Game.GameData.Bosses.ContainsKey(ID))
        {           // if this is a finale boss, save its remaining HP.
            Game.GameData.Bosses[ID].CurrentHealth = Health;
        }
    }

    public override bool ContainTag(string tag)
    {
        return Data["Tags"].ContainsValue(tag);
    }


    /// <summary>
    /// Uses the Character child's bounds, which rise with elevation, and drops z so distance checks
    /// stay in the 2D plane. Without a Character it falls back to the ground Position.
    /// </summary>
    public override UnityEngine.Vector3 GetCenter()
    {
        if (Character != null)
        {
            UnityEngine.Vector3 center = Character.GetBounds().center;
            center.z = 0;
            return center;
        }
        return Position;
    }

    /* for math/damage distance calculations */
    public override UnityEngine.Transform GetCharacter()
    {
        if (Character != null)
            return Character;
        return transform;
    }

    /// <summary>
    /// Excludes dead units (Health 0 or below) and full ones. For example, with MaxHealth 100, only
    /// values from 1 to 99 count as damaged.
    /// </summary>
    public override bool IsDamaged()
    {
        return Health > 0 && Health < MaxHealth;
    }

    /// <summary>
    /// Points Destination at the target so facing stays toward it and drops back to BaseSpeed. It
    /// also subtracts AttackDropVelocity from UpVelocity, so the unit sinks instead of drifting off
    /// after striking.
    /// </summary>
    public void HandleFinishAttack(Unit target)
    {
        if (target != null)
        {
            Destination = target.transform.position;
        }
        Speed = BaseSpeed;
        UpVelocity -= AttackDropVelocity;
    }

    /// <summary>
    /// Runs the finished action's script with this unit current, then starts CoolDown in ticks.
    /// UpdateAIControl counts it down before any action may run again.
    /// </summary>
    public void HandleFinishAction(AIAction actionFinished)
    {
        ScriptSystem.CurrentUnit = this;
        ScriptSystem.RunScript(actionFinished.FinishActionScript);
        CoolDown = TDMath.TimeToTick(WaitAfterAttack);

        //for multi-action enemies: let each action know to stop.
        foreach(var action in AIActions)
        {
            action.OnFinishAction();
        }

    }

    /// <summary>
    /// Unity calls this after Spawn has already run Initialise, so it only caches the Character
    /// sprite, its untinted colour and the shadow, and seeds the movement state.
    /// </summary>
    void Start()
    {
        Character=transform.FindChild("Character");
  
        if (Character != null) 
        {				// backup default sprite color in case status effects tint units
			var sprite = Character.GetComponent<SpriteRenderer> ();
			if (sprite != null) 
				defaultSpriteColor_ = sprite.color;
		}
		ImageSprite = Character.GetComponent<SpriteRenderer>();
        Position = gameObject.transform.position;           // get current position

        currentElevation_ = 0;                //set unit height                       
        Destination = TDMath.Random2DOffset(1.0f);
       
        // Starts each enemy with a small random height and an equal upward velocity, so a spawned
        // group does not bounce in step.
        currentElevation_ =UpVelocity = UnityEngine.Random.Range(0, 0.03f);
        knockback_ = Vector3.zero;

        var shadow=transform.FindChild("Shadow");
        if (shadow != null)
            Shadow = shadow.GetComponent<SpriteRenderer>();
        Speed = BaseSpeed;
    }

    /// <summary>
    /// Order matters here. Status effects update before the AI, so Flee and LifeChange take effect
    /// this tick, and UpdateAIControl moves Position before UpdateSpriteImage writes it out.
    /// </summary>
    void FixedUpdate()
    {
        if (Game.IsPaused)
        {
            return;
        }

        currentPreferredElevation_ = PreferredElevation;
        UpdateSpriteSpawnAlpha();

        // A dying unit only keeps fading: no AI, status or damage updates run.
        if (CurrentSpawnState == SpawnStates.Dying)
        {
            return;
        }

        // Flee is sampled before the update so that BeginFlee runs only on the tick Flee turns on,
        // not on every tick it stays on.
        bool startFleeing = StatusEffects.Flee;
        StatusEffects.Update();         // update all the status effects..
        if (StatusEffects.Flee && startFleeing!=StatusEffects.Flee)
        {
            BeginFlee();
        }

        if (StatusEffects.LifeChange != 0)
        {                         //if therre is a life change update this fram.
            if (StatusEffects.LifeChange > 0)
            {
                TakeHealing(StatusEffects.LifeChange);
            }
            else
            {
                ApplyDamage(-StatusEffects.LifeChange, false);
            }
            // Cleared after it is applied, so one life change counts only once.
            StatusEffects.LifeChange = 0;
        }

        UpdateAIControl();
        UpdateSpriteImage();

        // Starts from StatusShowing and then adds each effect's animation name, skipping
        // duplicates.
        List<string> icons=new List<string>();
        foreach(var item in StatusShowing)
        {
            icons.Add(item);
        }

		var colormask = Color.white;

		// only show 1 status at a time
        foreach (var item in StatusEffects.CurrentEffects)
        {
            if (item.Blueprint.AnimationName != null && !icons.Contains(item.Blueprint.AnimationName))
                icons.Add(item.Blueprint.AnimationName);

			colormask *= item.Blueprint.SpriteColor;        // accumulate all status effect colors
        }

		// tint character with effect colors
		if (Character != null) 
		{
			var sprite = Character.GetComponent<SpriteRenderer> ();
			if (sprite != null) 
			{
				// Multiplies the stored untinted colour by the combined mask, so tints do not
				// compound from tick to tick.
				Color tint = defaultSpriteColor_ * colormask;
				tint.a = sprite.color.a;        // the alpha is the spawn fade's
				sprite.color = tint;
			}
		}


		// only show 1 status icon at a time
        if (icons.Count > 0)
        {
            {
                // With targetFrameRate 60 and three icons, offset frames 0 to 59 show icon 0,
                // frames 60 to 119 show icon 1, and so on. Each icon holds for targetFrameRate
                // frames, and random_ shifts where each enemy's cycle starts.
                int index = Time.frameCount + random_ ;
                int statusIndex =  (index / Application.targetFrameRate) % icons.Count;
                // The status HUD is created on the first icon and destroyed once no icons remain.
                if (statusGUI_ == null)
                        statusGUI_ = ScreenManager.Current.BaseScreen.UIManager.CreateHUDFromTemplate(null, "CombatStatus", gameObject,
                        		new Vector3(0.1f, gameObject.GetBounds().size.y + 0.8f, 0));
                		
                statusGUI_.FindChild<UnityEngine.Transform>("StatusImage").SetNGUISprite(icons[statusIndex]);
            }

		} else if (statusGUI_ != null)
			Destroy (statusGUI_);
    }

    void UpdateAIControl()
    {
        // Knockback overrides everything else. It moves Position by the drift, spins the Character
        // two degrees per tick in the direction matching the drift relative to facing, and skips
        // all AI until landing.
        if (isKnockBack_)
        {
            Position += knockback_;

            if (Destination.x > transform.position.x)
            {
                if (knockback_.x > 0)
                    Character.Rotate(new Vector3(0, 0, 2));
                else
                    Character.Rotate(new Vector3(0, 0, -2));
            }
            else
            {
                if (knockback_.x > 0)
                    Character.Rotate(new Vector3(0, 0, -2));
                else
                    Character.Rotate(new Vector3(0, 0, 2));
            }


            // Records the peak height of this knockback for the fall damage applied on landing.
            if (currentElevation_ > maxElevation_)
            {
                maxElevation_ = currentElevation_;
            }

            // UpdateSpriteImage clamps elevation to exactly 0 on touchdown, so this equality test
            // detects landing.
            if (currentElevation_ == 0)
            {
                knockback_ = Vector3.zero;
                isKnockBack_ = false;
                Character.localRotation = Quaternion.identity;          // remember to set character to normal at every knockback

                float safeElevation = 1.5f;
                if (maxElevation_ > safeElevation)
                {
                    // Fall damage grows with height above 1.5. For example, MaxHealth 200 and a
                    // peak of 2.5 give 200 × 1.0 × 0.1, which rounds to 20.
                    int extraDamage = Mathf.RoundToInt(MaxHealth * (maxElevation_ - safeElevation) * 0.1f);
                    if (extraDamage > 0)
                    {
                        // Passes true so the fall damage lands even if the unit still counts as
                        // airborne.
                        TakeDamage(extraDamage,transform.position, null, true);
                    }
                }
                maxElevation_ = 0;
            }

            return;
        }

        if (avoidanceRange_ > 0)
        {
            
            List<Unit> allies = Unit.FindAllies(Position, avoidanceRange_, this);
            foreach (var ally in allies)
            {
                if (ally == this) // skip self
                    continue;
                Vector3 neighborDif = Position - ally.transform.position;
                float magnitude = neighborDif.magnitude;
                if (magnitude <= 0)
                    continue;
                // The push grows with overlap. With avoidanceRange_ 2 and a neighbour 0.5 away,
                // the push is 1.5 along the away direction, scaled to 0.075 per tick. Coincident
                // units are skipped because they give no direction.
                Vector3 push = neighborDif / magnitude * (avoidanceRange_ - magnitude);
                Position += push * 0.05f;
            }
        }

        // Every action ticks its own state, even while fleeing or on cooldown.
        foreach(var action in AIActions)
        {
            action.FixedUpdate();
        }

        if (StatusEffects.Flee)
        {
            UpdateFleeing();
            return;
        }

        if (CoolDown > 0)           // not allow to process any action
        {
            --CoolDown;
            return;
        }

        bool processed=false;
        // Once one action claims the tick, each later action is told through HandleNotProcessed
        // instead of being asked to act.
        foreach(var action in AIActions)
        {
            if (processed)
            {
                action.HandleNotProcessed();
            }
            else
            {
                if (action.ProcessAction())
                {
                    processed = true;
                }                    
            }
        }

        if (!processed)
        {
            // No action claimed the tick, so the unit walks toward its own offset around the
            // wagon.
            Destination = Wagon.Instance.transform.position + EnemyOffsetToWagon;
            Vector3 dir = Destination - Position;
            float distToDest = dir.magnitude;
            if (CombatSide == Wagon.Instance.CombatSide)        // if it's on Wagon side
            {
            }

            if (distToDest > 0.0f)
            {
                // Passes a unit direction. Move clamps the last step so the unit stops on the
                // destination.
                Move(dir / distToDest, distToDest);
            }
        }

    }

    /// <summary>
    /// Accelerates Speed by Acceleration up to MaxSpeed, scales the step by SpeedModifier and
    /// clamps it to the remaining distance. For example, Speed 0.05, Acceleration 0.01 and MaxSpeed
    /// 0.055 give a step of 0.055 at modifier 1; with only 0.03 left, the step is 0.03 and Move
    /// returns true. Grounded units with no preferred height get BounceVelocity whenever they touch
    /// the ground, which makes a hopping gait.
    /// </summary>
    bool Move(UnityEngine.Vector3 direction, float distancetodestination)
    {
        bool arrivedAtDestination = false;
        if (Speed < MaxSpeed)
        {
            Speed += Acceleration;
            if (Speed > MaxSpeed)
            {
                Speed = MaxSpeed;
            }
        }

        float distance = Speed * StatusEffects.SpeedModifier;
        if (distance > distancetodestination)
        {
            distance = distancetodestination;
            arrivedAtDestination = true;        // notify it's the last step
        }

        Position += direction * distance;

        if (currentPreferredElevation_ > 0)
        {
        }
        else if (currentElevation_ == 0)     // unit isn't island, bounce when moving
        {
            UpVelocity += BounceVelocity;
        }

        return arrivedAtDestination;
    }


    /// <summary>
    /// Integrates height: elevation gains UpVelocity, then UpVelocity loses Gravity. The exception
    /// is a hovering unit below its target height, which climbs at no more than BounceVelocity.
    /// Below zero, both values clamp to 0.
    /// </summary>
    void UpdateSpriteImage()
    {
        currentElevation_ += UpVelocity;

        if (currentPreferredElevation_ > 0 && !isKnockBack_ && CurrentSpawnState!=SpawnStates.Dying)
        {			// if a unit is struck in the air, don't fly it back to base elevation.
            if (currentElevation_ < currentPreferredElevation_)
            {
                if (UpVelocity < BounceVelocity)
                {
                    UpVelocity += BounceVelocity;
                    UpVelocity = Mathf.Min(UpVelocity, BounceVelocity);
                }
            }
            else
            {
                UpVelocity -= Gravity;
            }
        }
        else
        {
            UpVelocity -= Gravity;
        }

        if (currentElevation_ < 0)
        {
            UpVelocity = 0;
            currentElevation_ = 0;
        }

        // The 0.01 dead zone keeps facing from flipping every tick when the destination is almost
        // straight above or below.
        if (Destination.x > transform.position.x + 0.01f)
        {
            transform.eulerAngles = new Vector3(0, 180, 0);
        }
        else if (Destination.x < transform.position.x - 0.01f)
        {
            transform.eulerAngles = new Vector3(0, 0, 0);
        }

        gameObject.transform.position = Position;
        // Only the Character child is raised, so the root and its shadow stay at the ground
        // Position.
        Character.position = new Vector3(Position.x, Position.y + currentElevation_, Position.z);

        // Sorts by ground Position so that height does not change draw order, and the shadow is
        // kept one order below the sprite.
        SpriteHelper.SortByPosition(ImageSprite, Position);
        if (Shadow)
            Shadow.sortingOrder = ImageSprite.sortingOrder-1;
    }

    /// <summary>
    /// Peak height of the current knockback, reset to 0 on landing.
    /// </summary>
    float maxElevation_;
    /// <summary>
    /// Alpha moves 0.05 per tick, so a full fade in or out takes about 20 ticks. RGB is set to
    /// white here, and FixedUpdate reapplies the status tint afterwards on living units.
    /// </summary>
    private void UpdateSpriteSpawnAlpha()
    {
        switch (CurrentSpawnState)
        {
            case SpawnStates.Spawning:
                ImageSprite.color = new Color(1f, 1f, 1f, ImageSprite.color.a + 0.05f);
                if (ImageSprite.color.a >= 1f)
                {
                    CurrentSpawnState = SpawnStates.Normal;
                }
                break;
            case SpawnStates.Dying:
                ImageSprite.color = new Color(1f, 1f, 1f, ImageSprite.color.a - 0.05f);
                if (ImageSprite.color.a <= 0f)
                {
                    Destroy(gameObject);
                }
                break;
        }
    }

    /// <summary>
    /// -1 steps toward lower waypoint indices and +1 toward higher ones.
    /// </summary>
    int fleeDir_=-1;
    /// <summary>
    /// Finds the waypoint nearest this unit and the waypoint nearest the wagon, then starts at the
    /// first. For example, nearest index 5 and wagon-nearest index 2 give fleeDir_ 1, so the route
    /// runs 5, 6, 7 and onward. Equal indices keep -1.
    /// </summary>
    public void BeginFlee()
    {
        int nearest_i = 0;
        float shortestSqrDist = 81000000;

        int nearestToGoalDist_i = 0;
        float nearsestToGoalDist= 81000000;

        var goalPos = Wagon.Instance.transform.position;

        int index = 0;
        foreach (var waypoint in FleePath)
        {
            var dist = (waypoint - Position).sqrMagnitude;
            if (dist < shortestSqrDist)
            {                    // if closer, pick path
                shortestSqrDist = dist;
                nearest_i = index;
            }

            dist = (waypoint - goalPos).sqrMagnitude;
            if (dist < nearsestToGoalDist)
            {                    // if closer, pick path
                nearsestToGoalDist = dist;
                nearestToGoalDist_i = index;
            }
            ++index;
        }

        fleeDir_=-1;
        if (nearestToGoalDist_i < nearest_i)        // if the goal is in the opposite end of the nearest to me point -> go backwards
        {
            fleeDir_=1;     // step the path backwards
        }
                    

        CurrentFleeingWaypointID = nearest_i;
        Destination = FleePath[CurrentFleeingWaypointID];
    }

    /// <summary>
    /// Within 3 units of the current waypoint, the unit advances to the next one. Stepping past
    /// either end removes the unit from its side and destroys it without calling Die, so no drops
    /// or kill count happen.
    /// </summary>
    public void UpdateFleeing()
    {
        if (!StatusEffects.CanMove)
        {
            return;
        }

        Vector3 dif = Destination - Position;

        float dist = dif.magnitude;
        if (dist < 3)
        {
            CurrentFleeingWaypointID+=fleeDir_;
            if (CurrentFleeingWaypointID >= 0 && CurrentFleeingWaypointID < FleePath.Count)
            {
                Destination = FleePath[CurrentFleeingWaypointID];
            }
            else
            {
                RemoveFromUnitRoot(this, CombatSide);
                Destroy(gameObject);
                return;
            }
        }
        else
        {
            Move(dif / dist, dist);
        }
    }

    /// <summary>
    /// Walks until within attackRange of targetpos, with a floor of 0.5 on the range. For example,
    /// a target 5 away with range 0.2 is treated as range 0.5, so the unit covers 4.5. It reports
    /// arrival once there or if already inside. Hovering units also set their height to at least
    /// the attack range.
    /// </summary>
    public bool MoveInRange(UnityEngine.Vector3 targetpos, float attackRange,float altitude=0.0f)
    {
        Destination = targetpos;
        bool arrived = false;
        Vector3 dif = targetpos - Position;
        float dist = dif.magnitude;
        attackRange = Mathf.Max(attackRange, 0.5f);
        float distToTarget = dist - attackRange;
        if (distToTarget > 0)
        {
            arrived = Move(dif / dist, distToTarget);
        }
        else
        {
            arrived = true;
        }

        if (PreferredElevation > 0)         // if it's flying cannon, set its flying height to attack range
        {
            altitude=Mathf.Max(altitude, attackRange);
			currentPreferredElevation_ = altitude;
        }

        return arrived;
    }

    public void BeginEscortingWagon(Vector3 positionoffset)
    {
        EnemyOffsetToWagon = positionoffset;
        CombatSide = 1;         // wagon side! now you are fighting for your own side
    }

    /// <summary>
    /// Editor context-menu action that writes the shared enemy data back to the JSON file.
    /// </summary>
    [ContextMenu("Save")]
    void SaveToFile()
    {
        Game.Enemies.SaveToTextFile("Resources/data/Enemies.json");
    }

    /// <summary>
    /// Instantiates the prefab under Characters, adds this component and registers it on its side.
    /// ID is then set before Initialise, which looks its data up by that ID. Escorts on side 1 get
    /// a random wagon offset, and the health bar hangs off the first child, with its template
    /// chosen by side.
    /// </summary>
    public static Enemy Spawn(string name, UnityEngine.Vector3 position, int combatSide = 0)
    {
        var enemyObject = Instantiate(Resources.Load("Characters/" + name), position, Quaternion.identity) as GameObject;

        Enemy enemy = enemyObject.AddComponent<Enemy>();
        AddToUnitRoot(enemy, combatSide);

        enemy.ID = name;
        enemy.Initialise();

        if (combatSide == 1)        // if this guy is on the wagon's side, spawn it close to the wagon in randomized location
        {
            enemy.BeginEscortingWagon(TDMath.Random2DOffset(1.5f, 2.0f));
        }

        var statusBar = enemyObject.transform.GetChild(0).gameObject;
        var healthBar=ScreenManager.Current.BaseScreen.UIManager.CreateHUDFromTemplate(null,(combatSide==0)?"EnemyHealthBar":"EscortHealthBar",statusBar,
            new Vector3(0, statusBar.GetBounds().size.y + 0.2f, 0));
        healthBar.AddComponent<UpdateEnemyHealthBar>();
        return enemy;
    }


    /// <summary>
    /// Caps at MaxHealth. For example, Health 90 plus 25 healing with MaxHealth 100 gives 100.
    /// </summary>
    public override void ProcessHealing(int healingamount)
    {
        Health += healingamount;
        if (Health > MaxHealth)
        {
            Health = MaxHealth;
        }
    }

    /// <summary>
    /// Sets Dying, so FixedUpdate only fades the sprite until it destroys itself. When
    /// considerKilled is true, actions are notified first. Units not on the wagon side then drop
    /// gold and each item whose condition parses true, bump the kill count and run OnKilled.
    /// Removal from the unit root happens in every case.
    /// </summary>
    public void Die(bool considerKilled)
    {
        CurrentSpawnState = SpawnStates.Dying; //tell the explosion to vanish

        if (considerKilled)
        {
            foreach(var action in AIActions)
            {       // let all AI actions know, the enemy was killed
                action.OnKilled();
            }
            if (CombatSide != 1)
            {
                Treasure.SpawnTreasure(GoldDrop, gameObject.transform.position);

                for (int i = 0; i < Data["Drops"].Count; ++i)
                {
                    if (ScriptSystem.ParseCondition(Data["Drops"][i]["Condition"]))
                    {
                        Treasure.SpawnTreasure(Data["Drops"][i]["Good"].Value, gameObject.transform.position, true);
                    }
                }

                ++Game.GameData.EnemiesKilled[ID];

                ScriptSystem.RunScript(OnKilled);
            }
        }

        RemoveFromUnitRoot(this, CombatSide);
    }

    /// <summary>
    /// Subtracts damage as given, with no armour or variance, and shows a floating number on the
    /// character. It calls Die(true) once Health reaches 0 or below.
    /// </summary>
    public override void ApplyDamage(int damage,bool isCritical=false)
    {
        Health -= damage;

        var damageText = ScreenManager.Current.BaseScreen.UIManager.CreateHUDFromTemplate(null, (isCritical) ? "damagecritical" : "damagelow", GetCharacter().gameObject);
        damageText.SetText(damage.ToString());

        if (Health <= 0)
        {
            Die(true);
        }
    }

    //==========================================================================
    public override void ProcessDamage(int damage, UnityEngine.Vector3 damageorigin, Unit attacker,bool affectEnemyInAir)
    {
        // Damage pipeline: the airborne check, then AIActions may rewrite damage by ref, with the
        // first one returning true ending that chain. Random variance follows, then a 7-in-100
        // chance to double, then armour with a floor of 1. For example, 50 gains
        // TDMath.Random(10); if it becomes 55 and is not critical, Armor 20 leaves 35, while Armor
        // 70 leaves 1. Knockback follows only if the unit survived and the final damage reaches
        // DamageForKnockBack.
        if (!affectEnemyInAir &&currentElevation_+UpVelocity > 0.5)
        {			// can't damage airborne units
            return;
        }

        foreach(var action in AIActions)
        {
            if (action.OnTakeDamage(ref damage, damageorigin, attacker))
                break;
        }

        damage += TDMath.Random(Mathf.Max(1, (int)(damage * 0.2f)));         // +- 20% variance
        bool isCritical = false;
        if (TDMath.Random(100) < 7)
        {
            damage *= 2;
            isCritical = true;
        }

        damage = Mathf.Max(damage - Armor, 1);

        ApplyDamage(damage, isCritical);

        if (Health>0&&damage >= DamageForKnockBack)  
        {
            KnockBack((transform.position - damageorigin).normalized);
        }
    }


    /// <summary>
    /// The drift is dir scaled by KnockBackHorizontalVelocity, and the vertical force adds to the
    /// current UpVelocity rather than replacing it. The drift lasts until UpdateAIControl sees the
    /// unit land.
    /// </summary>
    public override void KnockBack(Vector3 dir, float verticalForce=1)
	{
		isKnockBack_ = true;

        knockback_ = dir * KnockBackHorizontalVelocity;
        knockback_.y = 0;

        UpVelocity += verticalForce * KnockBackVerticalVelocity;

        Speed = BaseSpeed;
    }

    /// <summary>
    /// Draws the bounding radius and the centre in the editor, then each action's own gizmos.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(GetCenter(), BoundingRadius);
		Gizmos.color = Color.red;
		Gizmos.DrawSphere (GetCenter (), 0.2f);

		foreach(var action in AIActions)
		{
			action.OnDrawGizmos();
		}
    }
}
