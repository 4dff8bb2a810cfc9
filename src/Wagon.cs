/*
 * Moves a single caravan unit along a list of waypoints each fixed step, switching between a land
 * vehicle and a ship child whose speeds differ. Health lives in shared game data rather than on
 * the unit, so healing, damage and the health-based sprite choice all read and write
 * Game.GameData.Health, capped at Player.MaxHealth. Start must run before FixedUpdate and
 * SetTransport, since it finds the caravan sprites and creates the ship that CurrentVehicle points
 * to. Each step applies status-effect life changes, bobs the scale, advances along the path, then
 * tints and re-sorts the current vehicle's sprites.
 */
using UnityEngine;

using System.Collections.Generic;

public class Wagon : Unit {
  // constants
  public const float ShipSpeed = 0.15f;

  // Movement
  public List<Vector3> Waypoints;
  /// <summary>
  /// Starts true so the caravan stays still until SetPath gives it a route.
  /// </summary>
  bool AtDestination = true;
  /// <summary>
  /// Run once, when the last waypoint is reached.
  /// </summary>
  public List<EventDelegate> OnReachDestination = new List<EventDelegate>();
  public float Speed = 1.0f;      // caravan speed
  public float Direction = 1.0f;
  public int CurrentWaypointID;
  public float WaypointArrivalDistanceTolerance = 0.1f;
  Vector3 CurrentDestination;

  // Transport mode
  public GameObject CurrentVehicle;
  GameObject caravan_;
  GameObject ship_;

  // Bounce animation phase
  int Phase;
  int PhaseSpeed = 2;

  // static reference
  public static Wagon Instance;

  // caravan sprites.
  GameObject[] caravanSprites_ = new GameObject[3];


  public void SetTransport(int mode)   // 0 - land, 1 - sea
  {
    // Any mode other than 0 selects the ship.
    CurrentVehicle = (mode == 0) ? caravan_ : ship_;
    caravan_.SetActive(mode == 0);
    ship_.SetActive(mode != 0);
  }

  #region Setup

  void Awake() {
    BoundingRadius = 1.2f;
    CombatSide = 1;
    AddToUnitRoot(this, CombatSide);
  }

  void Start() {
    Instance = this;

    // Caravan and its sprites
    caravan_ = gameObject.FindChild("Caravan");
    caravanSprites_[0] = caravan_.FindChild("Body1");
    caravanSprites_[1] = caravan_.FindChild("Body2");
    caravanSprites_[2] = caravan_.FindChild("Body3");

    ship_ = Utilities.CreateFromPrefab("Wagons/Ship");
    ship_.transform.SetParent(transform, false);
    SetTransport(0);

    // Transport must be set first, because sorting reads CurrentVehicle.
    UpdateSpriteOrder();

    UpdateCaravanSprite();
  }

  // swap sprite according to current health.
  void UpdateCaravanSprite() {
    float hpPercent = (float)Game.GameData.Health / (float)Player.MaxHealth;

    int spriteIndex = 0;
    // Example: 30 of 100 health gives 0.3, so Body3 shows; 50 of 100 gives 0.5, so Body2; full
    // health shows Body1.
    if (hpPercent < 0.33f)
      spriteIndex = 2;
    else if (hpPercent < 0.67f)
      spriteIndex = 1;

    for (int i = 0; i < 3; ++i)
      caravanSprites_[i].SetActive(i == spriteIndex);
  }

  #endregion

  public override bool IsDamaged() {
    // Full health and zero health both count as undamaged.
    return (Game.GameData.Health > 0 && Game.GameData.Health < Player.MaxHealth);
  }

  public void SetPath(LinkedList<Vector3> path) {
    Waypoints = new List<Vector3>(path);
    CurrentWaypointID = 0;
    // The path must hold at least one point, because the first waypoint is read straight away.
    CurrentDestination = Waypoints[CurrentWaypointID];
    AtDestination = false;
  }

  public void SetPosition(Vector3 position) {
    transform.position = position;
  }

  #region Move Update

  void FixedUpdate() {
    if (Game.IsPaused) {
      return;
    }

    // On the ship the speed is a fixed 0.15 and Speed is ignored; the combat bonus is added in
    // either mode.
    float speed = (CurrentVehicle == ship_) ? ShipSpeed : Speed;

    float real_speed = speed + CombatModifier.SpeedBonus;

    // process status effect

    StatusEffects.Update();

    // life change
    if (StatusEffects.LifeChange != 0) {
      if (StatusEffects.LifeChange > 0)
        TakeHealing(StatusEffects.LifeChange);
      else
        ApplyDamage(-StatusEffects.LifeChange);
      // Cleared after being applied so the same amount is not applied again on the next step.
      StatusEffects.LifeChange = 0;
    }

    UpdateBounciness();

    // finished
    if (AtDestination) return;

    // Distance budget for this step, spent across as many waypoints as it reaches.
    float dist = real_speed * StatusEffects.SpeedModifier;

    // move
    Vector3 newpos = transform.position;

    while (dist > 0 && StatusEffects.CanMove) {
      Vector3 distToDest = CurrentDestination - newpos;
      float distToDest_Len = distToDest.magnitude;

      // A waypoint counts as reached when within tolerance or when this step's budget overshoots
      // it; the leftover budget carries on toward the next one. Example: a budget of 1.0 with 0.4
      // to go leaves 0.6 for the next leg.
      if (distToDest_Len < WaypointArrivalDistanceTolerance || dist > distToDest_Len) {
        // move to a new destination
        dist -= distToDest_Len;
        newpos = CurrentDestination;

        if (CurrentWaypointID < Waypoints.Count - 1) {
          // next waypoint
          ++CurrentWaypointID;
          CurrentDestination = Waypoints[CurrentWaypointID];

        } else {
          // arrived
          AtDestination = true;
          dist = 0;
          EventDelegate.Execute(OnReachDestination);
        }
      } else {
        // we move into the current leg
        if (distToDest.x > 0)
          Direction = -1;
        else
          Direction = 1;

        // Moves the remaining budget along the leg as a fraction of its length, then leaves the
        // loop.
        newpos += distToDest * (dist / distToDest_Len);
        // Turns 180 degrees on Y when moving toward larger x, so the sprite faces its travel
        // direction.
        if (newpos.x > transform.position.x)
          transform.eulerAngles = new Vector3(0, 180, 0);
        else
          transform.eulerAngles = new Vector3(0, 0, 0);
        break;
      }
    }

    transform.position = newpos;

    Color color = Color.white;

    string animationName = null;
    foreach (var effect in StatusEffects.CurrentEffects) {
      if (animationName == null && effect.Blueprint.AnimationName != null)
        animationName = effect.Blueprint.AnimationName;
      // Effect colors multiply, so several tints combine and white leaves the sprite unchanged.
      color = color * effect.Blueprint.SpriteColor;
    }

    UpdateSpriteColor(color);
    UpdateSpriteOrder();
  }

  void UpdateSpriteColor(Color color) {
    SpriteRenderer[] renderers = CurrentVehicle.GetComponents<SpriteRenderer>();
    foreach (var renderer in renderers)
      renderer.color = color;

    renderers = CurrentVehicle.GetComponentsInChildren<SpriteRenderer>();
    foreach (var renderer in renderers)
      renderer.color = color;
  }

  void UpdateSpriteOrder() {
    SpriteRenderer[] renderers = CurrentVehicle.GetComponents<SpriteRenderer>();
    foreach (var renderer in renderers)
      renderer.SortByPosition();

    renderers = CurrentVehicle.GetComponentsInChildren<SpriteRenderer>();
    foreach (var renderer in renderers)
      renderer.SortByPosition();
  }

  void UpdateBounciness() {
    // apply sway motion.
    Phase += PhaseSpeed;
    // Phase steps by 2 and wraps past 100, giving a cycle of about 50 fixed steps.
    if (Phase > 100)
      Phase -= 100;

    // The sine over about half a turn stays non-negative, so the caravan only stretches upward:
    // Phase 50 gives about 1.0, a Y scale near 1.1.
    float deltaY = Mathf.Sin((float)Phase / 100.0f * 3.14f) * 0.1f;

    transform.localScale = new Vector3(1.0f, 1.0f + deltaY, 1.0f);
  }

  #endregion

  #region Life

  public override void ProcessHealing(int healing) {
    Game.GameData.Health = Mathf.Clamp(Game.GameData.Health + healing, 0, Player.MaxHealth);
    UpdateCaravanSprite();
  }

  public override void ApplyDamage(int damage, bool isCritical = false) {
    Game.GameData.Health = Mathf.Clamp(Game.GameData.Health - damage, 0, Player.MaxHealth);

    // Testing option that restores full health instead of letting the caravan die.
    if (TestingHelper.InvulnerableWagon && Game.GameData.Health <= 0)
      Game.GameData.Health = Player.MaxHealth;

    if (Game.GameData.Health <= 0) {
      RemoveFromUnitRoot(this, CombatSide);
    }

    UpdateCaravanSprite();
  }

  public override void ProcessDamage(int damage, Vector3 damageorigin, Unit attacker, bool affectEnemyInAir) {
    // on take damage effect of equipment
    foreach (var equipment in Player.EquippedItems) {
      // Each equipped item may change the damage through the ref argument; the first that returns
      // true stops the rest.
      if (equipment.OnTakeDamage(ref damage, damageorigin, attacker))
        break;
    }

    ApplyDamage(damage);

    // may drop a good if caravan barely alive.

    float hpPercent = (float)Game.GameData.Health / (float)Player.MaxHealth;
    // A good is dropped at the caravan's position only below a quarter of max health and only when
    // the roll is under 20.
    if (hpPercent < 0.25f && TDMath.Random(100) < 20) {
      IDAndGood good = Player.DropRandomGood();
      if (good != null)
        Treasure.SpawnTreasure(good, transform.position);
    }
  }

  #endregion

  #region Misc

  void OnDrawGizmos() {
    Gizmos.color = Color.blue;
    // Draws the bounding radius set in Awake around the unit's center in the editor.
    Gizmos.DrawWireSphere(GetCenter(), BoundingRadius);
  }

  #endregion
}
