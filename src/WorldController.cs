/*
 * Runs the world-map screen: it shows the known towns, roads and fog of war, lets the player pick
 * a destination, then drives the wagon hop by hop along trade routes while spawning enemies,
 * handling taps on treasure and spawn points, and scoring the trip. Awake prepares shared game
 * state and the map and fog objects that persist across scene loads. Start builds the UI, the
 * wagon, roads, town HUDs and the first fog clearing. JourneyTo starts a trip, and each wagon
 * arrival calls EndJourney, which either loads the next hop or shows the battle report.
 * FixedUpdate polls the static flags, animates camera and gold, spawns enemies and ends the game
 * on defeat.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// A GameScreen whose OnCover and OnUncover overrides pause the map while another screen is pushed
/// on top of it.
/// </summary>
public class WorldController : GameScreen {
	/// <summary>
	/// Camera heights are used as negative z positions; for example
	/// ZoomToWagon(-DefaultCameraHeight) puts the camera at z = -30 over the wagon.
	/// </summary>
	public const float DefaultCameraHeight = 30f;
	public const float BattleCameraHeight = 15f;
	public const float SeaCameraHeight = 25f;

	/// <summary>
	/// Static so the map and fog objects outlive scene reloads: Awake creates them once and marks
	/// them DontDestroyOnLoad, OnDestroy only hides them, and the next Awake shows them again.
	/// </summary>
	public static GameObject MapGraphics;
	public static GameObject FogOfWar;
	/// <summary>
	/// Polled in FixedUpdate: RequireRefreshUI rebuilds the town HUDs when not on a journey, NewDay
	/// shows the date banner once, and RequireUpdateRoads redraws roads and HUDs.
	/// </summary>
	public static bool RequireRefreshUI = false;
	public static bool NewDay = false;
	public static bool RequireUpdateRoads = false;

	/// <summary>
	/// Automatic spawn points that have already fired this journey; StartJourney clears the list,
	/// so each one fires at most once per trip.
	/// </summary>
	private List<EnemySpawnPoint> alreadySpawned_ = new List<EnemySpawnPoint>();
	/// <summary>
	/// The town the player is at or, during a trip, the destination, because JourneyTo sets it
	/// before the wagon leaves.
	/// </summary>
	private LocationWaypoint currentWaypoint_ = null;
	public static bool OnJourney = false;
	private GameObject enemySpawnPoints_;
	private GameObject roads_;

	/// <summary>
	/// Countdown in FixedUpdate calls between two scans of the spawn points; it restarts at
	/// Application.targetFrameRate.
	/// </summary>
	private int timerToSpawn_ = 0;
	/// <summary>
	/// End of the hop the wagon is currently on when that hop does not end at the destination; null
	/// means the current hop reaches the destination.
	/// </summary>
	private LocationWaypoint nextDayMarker_ = null;
	private bool isAtSea_ = false;

	/// <summary>
	/// Countdown that throttles UpdateFOW in the same way timerToSpawn_ throttles spawning.
	/// </summary>
	private int updateFOWCounter_ = 0;

	/// <summary>
	/// Multiplies the vehicle's Speed value when a journey starts.
	/// </summary>
	public static float WagonSpeedModifier = 1f;
	/// <summary>
	/// Spawn points that wait for a tap; an entry is removed once its condition fails right after a
	/// tap spawn.
	/// </summary>
	private List<EnemySpawnPoint> tapToSpawn_ = new List<EnemySpawnPoint>();
	/// <summary>
	/// Maps a tap-to-spawn point's object to its "Danger" HUD so the marker is created once and
	/// destroyed at journey end.
	/// </summary>
	private Dictionary<GameObject, GameObject> tapToSpawnUI_ = new Dictionary<GameObject, GameObject>();
	/// <summary>
	/// Equipment that receives tap and hold fire input; null while at sea or with no fireable
	/// equipment.
	/// </summary>
	private Equipment currentSelectedItem_ = null;

	/// <summary>
	/// Counts enemies that have actually appeared; it is incremented inside the spawn delegates, so
	/// queued spawns that never run are not counted toward the kill ratio.
	/// </summary>
	private int enemySpawned_ = 0;

	/// <summary>
	/// Values captured in StartJourney so EndJourney can report kills, health lost and gold gained
	/// for the trip.
	/// </summary>
	private int lastKillsCount_ = 0;
	private int startJourneyHealth_ = 0;
	private int startJourneyGold_ = 0;

	private UnitHUD wagonHUD_;
	private GameObject wagonHealthBar_ = null;
	private Wagon wagon_ = null;

	/// <summary>
	/// Index of the next rumor shown by the hint button; it wraps to 0 when it passes the end of
	/// the list.
	/// </summary>
	private int rumorIndex_ = 0;
	private GameObject hintDialog_ = null;
	/// <summary>
	/// Boss names spawned during the current trip, so each boss appears at most once per journey.
	/// </summary>
	private List<string> bossesSpawned_ = new List<string>();

	/// <summary>
	/// True while the companion escort has been spawned for the current stretch on land; reset when
	/// the wagon takes to sea or a new journey starts.
	/// </summary>
	private bool haveSpawnUnits_ = false;

	private GameObject minimap_ = null;
	/// <summary>
	/// Zoom state: isZoomOut_ marks the far map view, zoomInPos_ is where an automatic zoom-in
	/// aims, and isAutoZoomingIn_ keeps panning there until the camera arrives.
	/// </summary>
	private bool isZoomOut_ = false;
	private Vector3 zoomInPos_;
	private bool isAutoZoomingIn_ = false;
	/// <summary>
	/// Sight modifier from equipment that scales the battle camera height.
	/// </summary>
	private float battleCameraModifier_ = 1f;

	/// <summary>
	/// Combat button for each fireable or self-target equipment, used to show reload and charges
	/// and to remove items that run out.
	/// </summary>
	private Dictionary<Equipment, GameObject> equipmentButtons_ = new Dictionary<Equipment, GameObject>();

	/// <summary>
	/// Queue of pending enemy spawns; FixedUpdate runs one every third frame so a large group
	/// appears gradually.
	/// </summary>
	private List<SpawnEnemyDelegate> spawnEnemyDelegates_ = new List<SpawnEnemyDelegate>();

	/// <summary>
	/// Game.Init and Game.StartGame run before anything here reads Game data, and the unit cache is
	/// cleared so a reloaded scene starts fresh.
	/// </summary>
	void Awake() {
		OnJourney = false;
		Unit.ClearCache();
		Game.IsPaused = false;
		Game.Init();
		UnitHUD.StartingCameraZ = 20f;
		
		Game.StartGame();
		
		UICamera.fallThrough = this.gameObject;
		ScreenManager.Current.BaseScreen = this;
		minimap_ = GameObject.Find("Minimap");

		// The first load finds the scene's WorldMap and keeps it across loads; later loads reuse
		// the kept object and only reactivate it.
		if (WorldController.MapGraphics == null) {
			WorldController.MapGraphics = GameObject.Find("WorldMap");
			Object.DontDestroyOnLoad(WorldController.MapGraphics);
		}
		else {
			WorldController.MapGraphics.SetActive(true);
		}

		if (WorldController.FogOfWar == null) {
			// Fog is only created when graphics quality is above 0; otherwise FogOfWar stays null
			// and every ClearFOW call does nothing.
			if (Game.GraphicsQuality > 0) {
				WorldController.FogOfWar = Utilities.CreateFromPrefab("prefabs/FogOfWar");

				DontDestroyOnLoad(WorldController.FogOfWar);
			}
		}
		else {
			WorldController.FogOfWar.SetActive(true);
		}

		this.GetComponent<CameraScript>().Bounds = WorldController.MapGraphics;

		// Container for all road line renderers so UpdateRoads can remove them in one call.
		roads_ = new GameObject("Roads");
		// Picks the town whose ID equals Game.CurrentLocation as the wagon's starting point.
		foreach (Transform t in Game.TradeRoutes.transform) {
			LocationWaypoint wp = t.GetComponent<LocationWaypoint>();
			if (wp.IsTown) {
				if (wp.ID == Game.CurrentLocation) {
					currentWaypoint_ = wp;
				}
			}
		}

		NewDay = false;
	}

	// Use this for initialization
	void Start() {
		// The displayed gold starts equal to the real amount so the counter in FixedUpdate does
		// not animate on entering the map.
		Game.GoldDisplay = Game.GameData.Gold;
		PlayBGM(false);

		this.uiManager_.Init(ScreenManager.Current.LoadScreen("GUI/WorldUI"));
		uiManager_["Companion"].SetActive(Player.CurrentCompanion != null);
		if (Player.CurrentCompanion != null) {
			uiManager_["CompanionSprite"].SetNGUISprite(Player.CurrentCompanion.SpriteID);
		}
		uiManager_["CompanionStatus"].SetActive(false);
		// Tapping the companion portrait binds the companion's data to the status panel and slides
		// it in.
		uiManager_["Companion"].OnClick(() => {
			uiManager_["CompanionStatus"].SetJSONDataSource(Player.CurrentCompanion.Data);
			uiManager_["CompanionStatus"].GUIMoveIn();
		});

		enemySpawnPoints_ = GameObject.Find("EnemySpawnPoints");
		// Only spawn points flagged TapToSpawn are collected here; the others are found by
		// distance in FixedUpdate.
		foreach (EnemySpawnPoint esp in enemySpawnPoints_.GetComponentsInChildren<EnemySpawnPoint>()) {
			if (esp.TapToSpawn) {
				tapToSpawn_.Add(esp);
			}
		}

		// The wagon prefab comes from the vehicle's WagonSprite entry, with "caravan1" as the
		// default, and is placed at the current town.
		GameObject wagon = Utilities.CreateFromPrefab(
			"Wagons/" + Player.VehicleData["WagonSprite"].GetString("caravan1"),
			currentWaypoint_.transform.position
			);
		wagon_ = wagon.AddComponent<Wagon>();
		wagonHealthBar_ = uiManager_.CreateHUDFromTemplate(null, "PlayerHealthBar", wagon);
		wagonHealthBar_.AddComponent<UpdatePlayerHealthBar>();
		wagonHUD_ = wagonHealthBar_.GetComponent<UnitHUD>();

		Game.CurrentLocationInfo.GenerateGoodsInfo();

		// The wagon reports reaching the end of each path it is given, so EndJourney runs once per
		// hop, not once per trip.
		EventDelegate.Add(wagon.GetComponent<Wagon>().OnReachDestination, () => {
			EndJourney();
		});

		// UpdateEquipments and UpdateLocationHUDs use wagon_, so they must follow the wagon's
		// creation above.
		UpdateRoads();
		ZoomToWagon(-DefaultCameraHeight);
		UpdateEquipments();
		Game.ProcessEvents(Game.OnDepartEvents);
		UpdateLocationHUDs();

		// Clears fog around known towns: radius 20 around visited towns and along every route
		// between two visited towns, and radius 8 around towns known but not yet visited.
		List<KeyValuePair<LocationWaypoint, LocationWaypoint>> doneList = new List<KeyValuePair<LocationWaypoint, LocationWaypoint>>();
		foreach (LocationWaypoint knownLocation in Game.TradeRoutes.GetComponentsInChildren<LocationWaypoint>()) {
			if (knownLocation.IsTown && knownLocation.IsKnownToPlayer()) {
				if (knownLocation.GetLocationInfo().Visited > 0) {
					this.ClearFOW(knownLocation.transform.position, 20f);

					foreach (LocationWaypoint destination in knownLocation.GetConnectedTowns(false, null)) {
						// The reversed pair is recorded below, so when the outer loop later
						// reaches the destination town, the route back to this town is not cleared
						// twice.
						if (!doneList.Contains(new KeyValuePair<LocationWaypoint, LocationWaypoint>(knownLocation, destination))) {
							if (destination.GetLocationInfo().Visited > 0) {
								ConnectionInfo route = knownLocation.GetNextRouteTo(destination);
								// GetNextRouteTo returns one hop toward the destination; following
								// route.To repeats until it returns null, which covers every hop
								// of the route.
								while (route != null) {
									foreach (Vector3 point in route.Route) {
										this.ClearFOW(point, 20f);
									}
									route = route.To.GetNextRouteTo(destination);
								}

								doneList.Add(new KeyValuePair<LocationWaypoint, LocationWaypoint>(destination, knownLocation));
							}
						}
					}
				}
				else {
					this.ClearFOW(knownLocation.transform.position, 8f);
				}
			}
		}

		uiManager_["HintCount"].SetText(Game.GameData.RumorsHeard.Count.ToString());
		uiManager_["Hint"].OnClick(() => {
			// The hint dialog is created on first use and reused on later taps until
			// DestroyHintDialog removes it; tapping the dialog closes it.
			if (hintDialog_ == null) {
				hintDialog_ = uiManager_.CreateFromTemplate(null, "HintMessage");
				hintDialog_.OnClick(() => {
					DestroyHintDialog();
				});
			}

			if (Game.GameData.RumorsHeard.Count == 0) {
				hintDialog_.FindChild("Date").SetActive(false);
			} else {
				// Wraps the index, which also covers the list shrinking since the last tap.
				if (rumorIndex_ >= Game.GameData.RumorsHeard.Count) {
					rumorIndex_ = 0;
				}

				Rumor rumor = Game.GameData.RumorsHeard[rumorIndex_];
				hintDialog_.SetText(rumor.Speech);

				// Age of the rumor in days; for example CurrentDay 12 and rumor.Day 9 give "3 days
				// ago".
				int days = Game.GameData.CurrentDay - rumor.Day;
				if (days == 0) {
					hintDialog_.FindChild("Date").SetText("Today");
				} else if (days == 1) {
					hintDialog_.FindChild("Date").SetText("Yesterday");
				} else {
					hintDialog_.FindChild("Date").SetText(days + " days ago");
				}

				if (rumor.Image == string.Empty) {
					hintDialog_.FindChild("Image").SetNGUISprite("Speech");
				} else {
					hintDialog_.FindChild("Image").SetNGUISprite(rumor.Image);
				}

				// Advanced after display so the next tap shows the following rumor.
				rumorIndex_++;

				// The camera only pans to a rumor's location when it is known to the player.
				if (rumor.Location != string.Empty) {
					LocationWaypoint rumorLocation = Game.GetLocationWaypointByID(rumor.Location);
					if (rumorLocation != null) {
						if (rumorLocation.IsKnownToPlayer()) {
							CameraScript.StartCameraMove(
								CameraScript.PanTo(rumorLocation.gameObject),
								false
							);
						}
					}
				}
			}
		});

		SaveGame();

		System.GC.Collect();
		// The rate prompt appears while the script variable showRate is true and no "haveRated"
		// key exists; showRate is cleared first so the prompt does not repeat on later loads.
		// ES2.Exists checks only that the key exists, so the saved value false does not matter.
		if (ScriptSystem.ParseCondition("showRate == true") && !ES2.Exists("haveRated"))
        {
            ScriptSystem.ParseInstruction("showRate = false");
            ScreenManager.Current.ShowOKCancelDialog("RateUs", delegate
            {
                using (ES2Writer writer = ES2Writer.Create("haveRated"))
                {
                    AppraterScript.OpenRateURL();
                    writer.Save(false);
                }
            });
		}
	}

	private void SaveGame() {
		Game.Save();
	}

	/// <summary>
	/// The persistent map and fog are hidden rather than destroyed so the next Awake can reuse
	/// them.
	/// </summary>
	void OnDestroy() {
		if (WorldController.MapGraphics != null) {
			WorldController.MapGraphics.SetActive(false);
		}

		if (WorldController.FogOfWar != null) {
			WorldController.FogOfWar.SetActive(false);
		}
	}

	/// <summary>
	/// Stops input, updates and camera control while another screen covers this one.
	/// </summary>
	public override void OnCover() {
		Game.IsPaused = true;
		this.enabled = false;
		CameraScript.Instance.enabled = false;
	}

	public override void OnUncover() {
		Game.IsPaused = false;
		this.enabled = true;
		// During a trip the camera follows the wagon through ZoomToWagon, so free camera control
		// is only restored when not traveling; equipment is refreshed in case it changed on the
		// covering screen.
		if (!OnJourney) {
			CameraScript.Instance.enabled = true;
			UpdateEquipments();
		}

		uiManager_["Companion"].SetActive(Player.CurrentCompanion != null);
	}

	/// <summary>
	/// Collects the fog tiles within the radius first and detaches them afterwards, because
	/// changing parents while iterating the transform would disturb the loop. Detached tiles fade
	/// out for one second, are destroyed after that second, and are no longer found by later calls.
	/// </summary>
	private void ClearFOW(Vector3 position, float distance) {
		if (WorldController.FogOfWar != null) {
			List<Transform> cleared = new List<Transform>();
			float dur = 1f;
			foreach (Transform child in WorldController.FogOfWar.transform) {
				if (Vector3.Distance(child.position, position) < distance) {
					child.gameObject.FadeOut(1f);
					cleared.Add(child);
				}
			}

			foreach (Transform child in cleared) {
				child.parent = null;
				Destroy(child.gameObject, dur);
			}
		}
	}

	/// <summary>
	/// Clears radius 20 around every known waypoint, not only towns.
	/// </summary>
	private void UpdateTownFOW() {
		foreach (Transform trans in Game.TradeRoutes.transform) {
			LocationWaypoint wp = trans.GetComponent<LocationWaypoint>();
			if (wp.IsKnownToPlayer()) {
				ClearFOW(trans.position, 20f);
			}
		}
	}

	/// <summary>
	/// Clears fog around the wagon only once per cycle: with targetFrameRate 60 the counter is set
	/// to 60, counts down over 60 calls, and the next clear happens on the 61st call. The radius is
	/// 15 on a trip and 20 otherwise.
	/// </summary>
	private void UpdateFOW() {
		if (updateFOWCounter_ == 0) {
			float distance = OnJourney ? 15 : 20;

			updateFOWCounter_ = Application.targetFrameRate;

			ClearFOW(wagon_.transform.position, distance);
		}
		else {
			updateFOWCounter_--;
		}
	}

	/// <summary>
	/// The dialog slides out and is destroyed after one second, but the field is nulled at once so
	/// the next hint tap builds a new dialog.
	/// </summary>
	private void DestroyHintDialog() {
		if (this.hintDialog_ != null) {
			this.hintDialog_.GUIMoveOut();
			Destroy(hintDialog_, 1);
			this.hintDialog_ = null;
		}
	}

	/// <summary>
	/// HUD objects shown when the camera is nearer than fadeMaxViewHeight (zoomedIn_) or farther
	/// than it (zoomedOut_); FixedUpdate swaps their visibility.
	/// </summary>
	private List<GameObject> zoomedIn_ = new List<GameObject>();
	private List<GameObject> zoomedOut_ = new List<GameObject>();
	/// <summary>
	/// Rebuilds all town HUDs from scratch and clears RequireRefreshUI. The wagon and its health
	/// bar join zoomedIn_ so they hide in the far view.
	/// </summary>
	private void UpdateLocationHUDs() {
		RequireRefreshUI = false;
		ClearLocationHUDs();
		zoomedIn_.Clear();
		zoomedOut_.Clear();

		zoomedIn_.Add(wagon_.gameObject);
		zoomedIn_.Add(wagonHealthBar_);

		foreach (Transform marker in Game.TradeRoutes.transform) {
			LocationWaypoint waypoint = marker.GetComponent<LocationWaypoint>();

			// Each known town gets a root object under its waypoint, raised to y 5 for the current
			// town and y 1 for the others, holding its buttons and info panel.
			if (waypoint.IsTown && waypoint.IsKnownToPlayer()) {
				GameObject locationInfoRoot = new GameObject();
				locationInfoRoot.transform.SetParent(waypoint.transform, false);
				locationInfoRoot.transform.localPosition = new Vector3(0, 1, 0);

				if (waypoint == currentWaypoint_) {
					locationInfoRoot.transform.localPosition = new Vector3(0, 5, 0);

					GameObject button = uiManager_.CreateHUDFromTemplate(null, "EnterLocationButton", locationInfoRoot);
					button.GetComponent<UnitHUD>().Scale = 1.4f;
					button.OnClick(() => {
						ScreenManager.LoadLevel("Location");
					});

					zoomedIn_.Add(button);

					GameObject currentLocationPin = uiManager_.CreateHUDFromTemplate(null, "CurrentLocationPin", locationInfoRoot);
					zoomedOut_.Add(currentLocationPin);
				} else if (currentWaypoint_.CanTravelTo(waypoint)) {
					GameObject button = uiManager_.CreateHUDFromTemplate(null, "MoveToLocationButton", locationInfoRoot);
					button.GetComponent<UnitHUD>().Scale = 1.4f;
					int time = currentWaypoint_.GetTimeToReach(waypoint);
					button.FindChild("Time").SetText(
						time + (time < 2 ? " day" : " days")
					);

					button.OnClick(() => {
						// The target name and travel time go into script variables, which the
						// ConfirmTravel dialog can read; the game is saved before the trip starts.
						ScriptSystem.ScriptVariables["var_target_location"] = waypoint.GetLocationInfo().Name;
						ScriptSystem.ScriptVariables["var_target_location_time"] = time.ToString();
						ScreenManager.Current.ShowOKCancelDialog("ConfirmTravel", delegate {
							SaveGame();
							JourneyTo(waypoint);
						});
					});

					zoomedIn_.Add(button);
				}

				CreateLocationInfo(locationInfoRoot, waypoint);
			}
		}
	}

	/// <summary>
	/// Called before rebuilding HUDs and when a trip starts, so town buttons are not left on the
	/// waypoints during travel.
	/// </summary>
	private void ClearLocationHUDs() {
		foreach (Transform marker in Game.TradeRoutes.transform) {
			marker.gameObject.Clear();
		}
	}
	/// <summary>
	/// Refreshes the player's equipment list and binds each equipped item to the wagon's Unit.
	/// </summary>
	private void UpdateEquipments() {
		Player.UpdateEquipments(true);
		foreach (Equipment equipment in Player.EquippedItems) {
			equipment.Init(wagon_.GetComponent<Unit>());
		}
	}

	/// <summary>
	/// Draws one polyline with the given material, parented under roads_ so UpdateRoads can remove
	/// it.
	/// </summary>
	private void DrawRoad(string materialName, List<Vector3> route) {
		GameObject roadObj = Utilities.CreateFromPrefab("prefabs/Road");
		roadObj.transform.parent = roads_.transform;
		LineRenderer road = roadObj.GetComponent<LineRenderer>();
		road.material = (Material)Resources.Load(materialName);
		road.SetVertexCount(route.Count);
		int i = 0;
		foreach (Vector3 location in route) {
			road.SetPosition(i++, location);
		}
		road.sortingLayerName = "Roads";
	}

	/// <summary>
	/// Merges consecutive hops of the same kind, land or sea, into one line. A hop counts as sea
	/// when both its ends are ports. For example hops land, land, sea give one land line over the
	/// first two hops and one sea line. Land lines use "material/Road" plus the road level, such as
	/// "material/Road2".
	/// </summary>
	private void DrawRoad(LocationWaypoint start, LocationWaypoint end) {
		ConnectionInfo route = start.GetNextRouteTo(end);
		bool isSea = (start.IsPort && route.To.IsPort);
		int roadLevel = Player.GetRoadLevel(start.ID, end.ID);

		List<Vector3> fullRoute = new List<Vector3>();
		while (route != null) {
			// Drops the last point before appending the next hop, whose first point repeats it, so
			// the line has no doubled vertex.
			if (fullRoute.Count > 0) {
				fullRoute.RemoveAt(fullRoute.Count - 1);
			}
			fullRoute.AddRange(route.Route);
			start = route.To;
			route = route.To.GetNextRouteTo(end);
			if (route != null) {
				// Drawing is skipped while the next hop has the same kind; a change of kind or the
				// end of the route flushes the line, so flipping isSea afterwards matches the next
				// hop.
				if (isSea == (start.IsPort && route.To.IsPort)) {
					continue;
				}
			}

			this.DrawRoad((isSea ? "material/SeaRoad" : "material/Road" + roadLevel), fullRoute);
			fullRoute.Clear();

			isSea = !isSea;
		}
	}

	/// <summary>
	/// First unlocks every hop along each unlocked route, then redraws roads between pairs of known
	/// towns. Both directions go into doneList so each pair is drawn once.
	/// </summary>
	private void UpdateRoads() {
		RequireUpdateRoads = false;
		foreach (KeyValuePair<string, string> pair in Game.GameData.UnlockedRoutes) {
			LocationWaypoint start = Game.GetLocationWaypointByID(pair.Key);
			LocationWaypoint end = Game.GetLocationWaypointByID(pair.Value);
			ConnectionInfo route = start.GetNextRouteTo(end);
			while (route != null) {
				route.IsLocked = false;
				route = route.To.GetNextRouteTo(end);
			}
		}

		roads_.Clear();
		List<KeyValuePair<LocationWaypoint, LocationWaypoint>> doneList = new List<KeyValuePair<LocationWaypoint, LocationWaypoint>>();
		foreach (Transform marker in Game.TradeRoutes.transform) {
			LocationWaypoint town = marker.GetComponent<LocationWaypoint>();
			
			if (town.IsTown && town.IsKnownToPlayer()) {
				foreach (LocationWaypoint destination in town.GetConnectedTowns(false, null)) {
					if (!destination.IsKnownToPlayer()) {
						continue;
					}
					if (!doneList.Contains(new KeyValuePair<LocationWaypoint, LocationWaypoint>(town, destination))) {
						this.DrawRoad(town, destination);

						doneList.Add(new KeyValuePair<LocationWaypoint, LocationWaypoint>(town, destination));
						doneList.Add(new KeyValuePair<LocationWaypoint, LocationWaypoint>(destination, town)); // reverse direction
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds the near-view info panel and the far-view name label for one town and returns the
	/// panel. Goods are regenerated first when ShowAllGoodsInfo is set, then updated.
	/// </summary>
	private GameObject CreateLocationInfo(GameObject marker, LocationWaypoint wp) {
		LocationInfo info = wp.GetLocationInfo();
		if (ScriptSystem.ShowAllGoodsInfo) {
			info.GenerateGoodsInfo();
		}

		info.UpdateGoodsInfo();

		GameObject locationInfo = uiManager_.CreateHUDFromTemplate(null, "LocationInfo", marker, -marker.transform.localPosition + new Vector3(0, -2, 0));
		locationInfo.GetComponent<UnitHUD>().Scale = 1.4f;
		zoomedIn_.Add(locationInfo);

		GameObject zoomedOutLocationInfo = uiManager_.CreateHUDFromTemplate(null, "ZoomedOutLocationInfo", marker, -marker.transform.localPosition + new Vector3(0, -2, 0));
		zoomedOutLocationInfo.SetText(info.Name);
		zoomedOut_.Add(zoomedOutLocationInfo);

		{
			int nextEventDate = -1;
			// CurrentLocation is switched to this town so that LocationCondition scripts test it,
			// then restored. The first known occasion that has not passed and matches, in the
			// dictionary's enumeration order, sets the event button.
			string savedLocation = Game.GameData.CurrentLocation;
			Game.GameData.CurrentLocation = info.ID;
			foreach (var item in Game.CurrentSpecialOccasions) {
				if (item.Value >= Game.GameData.CurrentDay && Game.GameData.KnownSpecialOccasions.Contains(item.Key)) {
					JSONNode node = Game.SpecialOccasions[item.Key]["LocationCondition"];
					if (!node.IsNull() && ScriptSystem.ParseCondition(node)) {
						nextEventDate = item.Value;
						break;
					}
				}
			}
			Game.GameData.CurrentLocation = savedLocation;
			if (nextEventDate >= 0) {
				GameObject locationEventButton = locationInfo.FindChild("LocationEventButton");
				locationEventButton.SetText(
					Game.GetDayOfTheSeason(nextEventDate).ToString()
				);
				locationEventButton.OnClick(() => {
					ScreenManager.Current.PushScreen("gui/Calendar").GetComponent<Calendar>().FocusOnDate = nextEventDate;
				});
			} else {
				locationInfo.FindChild("LocationEventButton").SetActive(false);
			}
		}

		locationInfo.FindChild("TownName").SetText(info.Name);
		locationInfo.FindChild("LocationInfoButton").OnClick(() => {
			ScreenManager.Current.PushScreen("GUI/LocationDetails").GetComponentInChildren<LocationDetails>().LocationID = info.ID;
		});

		locationInfo.FindChild("LocationPerkButton").OnClick(() => {
			ScreenManager.Current.PushScreen("GUI/LocationUnlocks")
				.GetComponentInChildren<LocationUnlocksGUI>()
				.LocationID = info.ID;
		});

		if (info.GoodsProduced.Count > 0) {
			GameObject produceTable = locationInfo.FindChild("produceTable");
			GameObject equipmentTable = locationInfo.FindChild("equipmentTable");

			// Each table shows up to six goods and puts a "more" item in the seventh place; later
			// goods are skipped. For example with nine produced goods, goods 1–6 get icons, good 7
			// becomes "more", and goods 8–9 are dropped.
			int numGoods = 0;
			int numEquipments = 0;
			foreach (string goodKey in info.GoodsProduced) {
				GoodInfo goodInfo = info.GoodInfos[goodKey];
				
				JSONNode goodData = Game.Cargo[goodKey];

				if (goodInfo.IsEquipment) {
					numEquipments++;
					if (numEquipments > 7) {
						continue;
					} else if (numEquipments == 7) {
						uiManager_.CreateFromTemplate(equipmentTable, "moreGoodsItem");
						continue;
					}
				} else {
					numGoods++;
					if (numGoods > 7) {
						continue;
					} else if (numGoods == 7) {
						uiManager_.CreateFromTemplate(produceTable, "moreGoodsItem");
						continue;
					}
				}
				GameObject goodObj = uiManager_.CreateFromTemplate(goodInfo.IsEquipment ? equipmentTable : produceTable, "goodItem").SetNGUISprite(goodData["Image"].GetString(goodKey));

				if (!goodInfo.IsEquipment) {
					// A buy modifier at or below the cheap factor marks the good with the
					// "increase" sprite, and one at or above the expensive factor with "decrease".
					float priceModifier = goodInfo.CalculatedBuyModifier;
					if (priceModifier <= Game.GoodProducedCheapFactor) {
						goodObj.FindChild("modifier").SetNGUISprite("increase").SetActive(true);
					}
					else if (priceModifier >= Game.GoodProducedExpensiveFactor) {
						goodObj.FindChild("modifier").SetNGUISprite("decrease").SetActive(true);
					}
				}

				goodObj.AddComponent<ShowTooltip>().Title = goodData["Name"].GetString(goodKey);
			}

			produceTable.RepositionNGUITable();
			equipmentTable.RepositionNGUITable();
		}

		if (info.GoodsInDemand.Count > 0) {
			GameObject demandTable = locationInfo.FindChild("demandTable");

			// The town modifiers multiply, for example 1.2 × 1.1 = 1.32; at or above
			// TownInDemandOfGoodFactor a single "Everything" item replaces the goods list.
			float townPriceModifier = 1f;
			foreach (PriceModifier modifier in info.TownPriceModifier) {
				townPriceModifier *= modifier.Modifier;
			}

			if (townPriceModifier >= Game.TownInDemandOfGoodFactor) {
				GameObject goodObj = uiManager_.CreateFromTemplate(demandTable, "allGoodsItem");
				if (townPriceModifier >= Game.GoodInHighDemandFactor) {
					goodObj.FindChild("modifier").SetNGUISprite("increase").SetActive(true);
				}

				goodObj.AddComponent<ShowTooltip>().Title = "Everything";
			}
			else {
				// Like the produce table, up to six goods are listed, then "more" is added and the
				// loop stops.
				int numGoods = 0;
				foreach (string goodKey in info.GoodsInDemand) {
					numGoods++;
					if (numGoods == 7) {
						uiManager_.CreateFromTemplate(demandTable, "moreGoodsItem");
						break;
					}
					GameObject goodObj = uiManager_.CreateFromTemplate(demandTable, "goodItem").SetNGUISprite(goodKey);
					float priceModifier = info.GoodInfos[goodKey].CalculatedSellModifier;
					if (priceModifier >= Game.GoodInHighDemandFactor) {
						goodObj.FindChild("modifier").SetNGUISprite("increase").SetActive(true);
					}

					goodObj.AddComponent<ShowTooltip>().Title = goodKey;
				}
			}

			demandTable.RepositionNGUITable();
		}

		return locationInfo;
	}

	/// <summary>
	/// Builds Enemy.FleePath as the whole route, with repeated joint points removed, then starts
	/// the first hop. currentWaypoint_ and Game.CurrentLocation already point at the destination
	/// while the wagon travels.
	/// </summary>
	private void JourneyTo(LocationWaypoint selected) {
		ConnectionInfo route = currentWaypoint_.GetNextRouteTo(selected);
		Enemy.FleePath = new List<Vector3>();
		while (route != null) {
			if (Enemy.FleePath.Count > 0) {
				Enemy.FleePath.RemoveAt(Enemy.FleePath.Count - 1);
			}
			Enemy.FleePath.AddRange(route.Route);
			route = route.To.GetNextRouteTo(selected);
		}

		haveSpawnUnits_ = false;
		// refreshEquipment is true so combat buttons are built if the first hop is on land.
		nextDayMarker_ = MoveToNextRoute(currentWaypoint_, selected, true);
		currentWaypoint_ = selected;

		// Runs after nextDayMarker_ is set, so the music comes from the hop's end marker when
		// there is one.
		PlayBGM(false);
		Game.CurrentLocation = selected.ID;
		this.StartJourney();
	}

	/// <summary>
	/// Handles input each frame: any press closes the hint dialog and cancels the automatic
	/// zoom-in.
	/// </summary>
	void Update() {
		this.UpdateMouseInputs();

		if (IsMouseDown[0]) {
			DestroyHintDialog();
			this.isAutoZoomingIn_ = false;
		}

		if (OnJourney) {
			bool isPressExecuted = false;

			if (IsMouseUp[0]) {
				Treasure found = null;
				// On release, opens the nearest unopened treasure within half an inch of the press
				// point, measured as Screen.dpi × 0.5 pixels.
				float min = Screen.dpi * 0.5f;
				foreach (Treasure treasure in Treasure.TreasureRoot.GetComponentsInChildren<Treasure>()) {
					if (!treasure.IsOpened) {
						Vector3 pos = Camera.main.WorldToScreenPoint(treasure.transform.position);

						float distance = Vector2.Distance(MouseDownPosition[0], new Vector2(pos.x, pos.y));
						if (distance < min) {
							min = distance;
							found = treasure;
						}
					}
				}

				if (found != null) {
					isPressExecuted = true;
					found.Open();
				}

				if (!isPressExecuted) {
					List<EnemySpawnPoint> tappedSpawnPoints = new List<EnemySpawnPoint>();
					// Tap spawn points within 50 pixels whose condition holds are collected. A
					// point is added whenever it is closer than the best so far, so one tap can
					// trigger several points.
					float min2 = 50f;
					foreach (EnemySpawnPoint esp in tapToSpawn_) {
						Vector3 pos = Camera.main.WorldToScreenPoint(esp.transform.position);

						float distance = Vector2.Distance(MouseDownPosition[0], new Vector2(pos.x, pos.y));
						ScriptSystem.CurrentSpawnRandom = esp.SpawnRandom;
						if (distance < min2 && ScriptSystem.ParseCondition(esp.Condition)) {
							min2 = distance;
							tappedSpawnPoints.Add(esp);
						}
					}

					foreach (EnemySpawnPoint esp in tappedSpawnPoints) {
						// Screen-to-world uses depth -camera z, which gives a point on the z = 0
						// plane since the camera sits at negative z.
						Vector3 explode = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
						Utilities.CreateExplosion("Explosions/TapOnSpawn", explode);
						SpawnEnemies(esp);
						isPressExecuted = true;

						// The condition is checked again after spawning; once it fails, the point
						// is used up: it is removed, its completion script runs, and its treasure
						// and optional good drop at this object's position.
						ScriptSystem.CurrentSpawnRandom = esp.SpawnRandom;
						if (!ScriptSystem.ParseCondition(esp.Condition)) {
							tapToSpawn_.Remove(esp);
							ScriptSystem.RunScript(esp.TapCompleteScript);
							Treasure.SpawnTreasure(esp.TapCompleteTreasure, this.gameObject.transform.position);
							if (esp.TapCompleteGood != string.Empty) {
								Treasure.SpawnTreasure(esp.TapCompleteGood, this.gameObject.transform.position, true);
							}
						}
					}
				}
			}

			// Presses not used for treasure or spawn points go to the selected equipment: a
			// release fires it once, and holding fires it continuously at the pointer.
			if (!isPressExecuted) {
				if (currentSelectedItem_ != null) {
					if (IsMouseUp[0]) {
						Vector3 newPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
						currentSelectedItem_.OnTapToFire(newPos);
					} else if (IsMouseDepressed[0]) {
						Vector3 newPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
						currentSelectedItem_.OnHoldToFire(newPos);
					}
				}
			}
		} else {
			// Outside a trip, a click finds the closest of the current waypoint's first child and
			// all known towns within 50 pixels; in the far view, choosing a town starts an
			// automatic zoom-in onto it.
			if (IsMouseClicked[0]) {
				float min = 50f;
				LocationWaypoint found = null;
				Vector3 pos = Camera.main.WorldToScreenPoint(currentWaypoint_.transform.GetChild(0).position);
				float distance = Vector2.Distance(MouseDownPosition[0], new Vector2(pos.x, pos.y));
				if (distance < min) {
					min = distance;
					found = currentWaypoint_;
				}
				foreach (LocationWaypoint wp in FindObjectsOfType<LocationWaypoint>()) {
					if (wp.IsTown && wp.IsKnownToPlayer()) {
						pos = Camera.main.WorldToScreenPoint(wp.transform.position);

						distance = Vector2.Distance(MouseDownPosition[0], new Vector2(pos.x, pos.y));
						if (distance < min) {
							min = distance;
							found = wp;
						}
					}
				}

				if (found && this.isZoomOut_ && found.IsTown) {
					this.zoomInPos_ = found.transform.position;
					this.isZoomOut_ = false;
					this.isAutoZoomingIn_ = true;
				}
			}
		}
	}

	/// <summary>
	/// Gives the wagon the path of the next hop from start toward destination and returns that
	/// hop's end, or null when it is the destination. A hop counts as sea when both its ends are
	/// ports.
	/// </summary>
	private LocationWaypoint MoveToNextRoute(LocationWaypoint start, LocationWaypoint destination, bool refreshEquipment) {
		LinkedList<Vector3> nextPath = new LinkedList<Vector3>();
		ConnectionInfo route = start.GetNextRouteTo(destination);
		foreach (Vector3 point in route.Route) {
			nextPath.AddLast(point);
		}

		bool lastIsSea = this.isAtSea_;
		this.isAtSea_ = start.IsPort && route.To.IsPort;
		wagonHealthBar_.SetActive(!this.isAtSea_);
		// At sea the health bar and combat buttons are removed; coming back to land, or when
		// refreshEquipment is set, the buttons are rebuilt.
		if (this.isAtSea_) {
			this.ClearEquipmentsDuringCombat();
		} else if (lastIsSea || refreshEquipment) { // refresh when thr wager wasn't outfitted with sword yet i.e was a ship
			this.UpdateEquipmentsDuringCombat();
		}

		// Entering the sea kills every Enemy object, which includes the escort, since
		// SpawnCompanion also uses Enemy.Spawn. Landing again spawns the escort once.
		if (haveSpawnUnits_) {
			if (this.isAtSea_) {
				haveSpawnUnits_ = false;
				foreach (Enemy enemy in FindObjectsOfType<Enemy>()) {
					enemy.Die(false);
				}
			}
		} else {
			if (!this.isAtSea_) {
				SpawnCompanion();
				haveSpawnUnits_ = true;
			}
		}

		// Transport 1 is the sea vehicle and 0 the land one; the wagon's OnReachDestination then
		// leads back to EndJourney.
		wagon_.SetTransport(this.isAtSea_ ? 1 : 0);
		wagon_.SetPath(nextPath);

		if (route.To == destination) {
			return null;
		}

		return route.To;
	}

	/// <summary>
	/// Centers the camera over the wagon at the given z, which callers pass as a negative height.
	/// </summary>
	private void ZoomToWagon(float cameraHeight) {
		Vector3 pos = wagon_.transform.position;
		pos.z = cameraHeight;

		Camera.main.transform.position = pos;
	}

	/// <summary>
	/// Removes the combat buttons and the selection, so no equipment fires until the buttons are
	/// rebuilt.
	/// </summary>
	private void ClearEquipmentsDuringCombat() {
		uiManager_["Combat"].Clear();
		currentSelectedItem_ = null;
		equipmentButtons_.Clear();
	}

	/// <summary>
	/// Two passes put tap and hold weapons before self-target items in the combat table. The first
	/// eligible item becomes selected, and `current` gives each button its own item for the
	/// closures.
	/// </summary>
	private void UpdateEquipmentsDuringCombat() {
		this.ClearEquipmentsDuringCombat();
		foreach (Equipment equipment in Player.EquippedItems) {
			if (equipment.ActivationMode == Equipment.ActivationModeEnum.TapToFire ||
				equipment.ActivationMode == Equipment.ActivationModeEnum.HoldToFire) {
				if (currentSelectedItem_ == null) {
					currentSelectedItem_ = equipment;
				}

				Equipment current = equipment;
				GameObject button = uiManager_.CreateFromTemplate(uiManager_["Combat"], "AbilityButton");

				// A toggled-on button is drawn white and selects its item; toggled off it turns
				// gray.
				button.OnToggle(() => {
					if (button.GetComponent<UIToggle>().value) {
						button.FindChild("Sprite").SetNGUISpriteColor(Color.white);
						currentSelectedItem_ = current;
					} else {
						button.FindChild("Sprite").SetNGUISpriteColor(Color.gray);
					}
				});

				equipmentButtons_[equipment] = button;

				button.FindChild("Sprite").SetNGUISprite(Game.Weapons[equipment.EquipmentName]["Image"].GetString(equipment.EquipmentName));
				button.OnClick(() => {
					// Clicking the already selected weapon slides in the TapToFire panel if it is
					// hidden.
					if (currentSelectedItem_ == current && !uiManager_["TapToFire"].activeSelf) {
						uiManager_["TapToFire"].GUIMoveIn();
					}
				});
			}
		}

		foreach (Equipment equipment in Player.EquippedItems) {
			if (equipment.ActivationMode == Equipment.ActivationModeEnum.TapToTargetSelf) {
				if (currentSelectedItem_ == null) {
					currentSelectedItem_ = equipment;
				}

				Equipment current = equipment;
				GameObject button = uiManager_.CreateFromTemplate(uiManager_["Combat"], "TargetSelfAbilityButton");
				equipmentButtons_[equipment] = button;
				button.FindChild("Sprite").SetNGUISprite(Game.Weapons[equipment.EquipmentName]["Image"].GetString(equipment.EquipmentName));
				button.OnClick(() => {
					current.OnTargetSelf();
				});
			}
		}

		uiManager_["Combat"].RepositionNGUITable();

		this.UpdateEquipmentModifiers();
	}

	/// <summary>
	/// The sight modifier scales the battle camera height; for example 1.5 puts the camera at z =
	/// -22.5 instead of -15.
	/// </summary>
	private void UpdateEquipmentModifiers() {
		Wagon wagon = wagon_.GetComponent<Wagon>();
		wagon.CombatModifier = Player.GetEquipmentCombatModifier();
		this.battleCameraModifier_ = wagon.CombatModifier.SightModifier;
	}

	/// <summary>
	/// Boss fights use this object's player; otherwise the players on the next hop's end marker, or
	/// on the current waypoint when there is none.
	/// </summary>
	private void PlayBGM(bool isBoss = false) {
		if (isBoss) {
			this.GetComponent<BGMPlayer>().StartPlaying();
		} else if (nextDayMarker_ != null) {
			foreach (BGMPlayer comp in nextDayMarker_.GetComponents<BGMPlayer>()) {
				comp.StartPlaying();
			}
		} else {
			foreach (BGMPlayer comp in currentWaypoint_.GetComponents<BGMPlayer>()) {
				comp.StartPlaying();
			}
		}
	}

	/// <summary>
	/// Spawns the companion's "Escort" unit within 1 unit of the wagon, with last argument 1 where
	/// hostile spawns pass 0; companions without an escort spawn nothing.
	/// </summary>
	private void SpawnCompanion() {
		if (Player.CurrentCompanion != null) {
			string enemyName = Player.CurrentCompanion.Data["Escort"].GetString(string.Empty);
			if (enemyName.Length > 0) {
				Enemy.Spawn(enemyName, wagon_.transform.position + TDMath.Random2DOffsetAtRange(1), 1);
			}
		}
	}

	/// <summary>
	/// Each spawn point object gets one roll of TDMath.Random(100) + 1 shared by all its
	/// components, so their conditions see the same value through CurrentSpawnRandom.
	/// </summary>
	private void StartJourney() {
		foreach (Transform child in enemySpawnPoints_.transform) {
			int spawnRandom = TDMath.Random(100) + 1;
			foreach (EnemySpawnPoint esp in child.GetComponents<EnemySpawnPoint>()) {
				esp.SpawnRandom = spawnRandom;
			}
		}

		DestroyHintDialog();

		CameraScript.Instance.enabled = false;
		// Snapshots kills, health and gold for the report, and shrinks the wagon's children to 0.7
		// scale while traveling.
		lastKillsCount_ = Game.TotalEnemiesKilled;
		enemySpawned_ = 0;
		startJourneyHealth_ = Game.GameData.Health;
		startJourneyGold_ = Game.GameData.Gold;
		foreach (Transform child in wagon_.transform) {
			child.localScale = new Vector3(0.7f, 0.7f, 0.7f);
		}

		OnJourney = true;
		ClearLocationHUDs();
		uiManager_["NonCombat"].GUIMoveOut();
		uiManager_["Combat"].SetActive(true);
		// Speed is the vehicle's Speed times WagonSpeedModifier.
		wagon_.Speed = WagonSpeedModifier * Player.VehicleData["Speed"].AsFloat;
		alreadySpawned_.Clear();
		bossesSpawned_.Clear();
	}

	/// <summary>
	/// Runs after the battle report is closed: advances the day, then in the callback processes
	/// arrival events, reveals the unlocked neighbors of the reached town, redraws roads, HUDs and
	/// fog, and saves.
	/// </summary>
	private void ProcessArriveAtLocation() {
		Game.NewDay(true, true, true, delegate {
			Game.ProcessEvents(Game.OnArriveEvents);

			foreach (var key in currentWaypoint_.Connections) {
				// Do not show locked connections
				if (!key.IsLocked) {
					key.To.SetPlayerKnown();
				}
			}
			UpdateRoads();
			UpdateLocationHUDs();

			ZoomToWagon(-DefaultCameraHeight);
			UpdateTownFOW();

			System.GC.Collect();

			SaveGame();
		}
		);
	}

	/// <summary>
	/// Called at the end of each hop. With no pending marker the trip is over and the report is
	/// built; otherwise the next hop is loaded.
	/// </summary>
	private void EndJourney() {
		if (nextDayMarker_ == null) {
			PlayBGM(false);

			wagon_.StatusEffects.Clear();
			
			spawnEnemyDelegates_.Clear();
			OnJourney = false;
			foreach (Transform child in wagon_.transform) {
				child.localScale = Vector3.one;
			}

			int roadLevel = Player.GetRoadLevel(Game.GameData.LastLocation, Game.CurrentLocation);
			GUIManager ui = new GUIManager(ScreenManager.Current.ShowCustomOKDialog("gui/battlereport", ProcessArriveAtLocation));
			int enemiesKilled = Game.TotalEnemiesKilled - lastKillsCount_;
			int enemiesStars = 0;
			// Kill stars: a ratio above 0.9 gives 3, above 0.7 gives 2, above 0.5 gives 1. For
			// example 8 of 10 killed is 0.8, giving 2 stars; with no spawns the result is 0.
			if (enemySpawned_ > 0) {
				float killPercentage = ((float)enemiesKilled / (float)enemySpawned_);
				if (killPercentage > 0.9) {
					enemiesStars = 3;
				}
				else if (killPercentage > 0.7) {
					enemiesStars = 2;
				}
				else if (killPercentage > 0.5) {
					enemiesStars = 1;
				}
				else {
					enemiesStars = 0;
				}
			}
			// Health stars from the fraction of max health lost: with max 200 and 30 lost, 0.15
			// gives 2 stars; a gain makes the fraction negative and gives 3.
			float healthLost = (float)(startJourneyHealth_ - Game.GameData.Health) / (float)Player.MaxHealth;
			int healthStars = 0;
			if (healthLost <= 0.1f) {
				healthStars = 3;
			} else if (healthLost <= 0.2f) {
				healthStars = 2;
			} else if (healthLost <= 0.3f) {
				healthStars = 1;
			}

			ui["goldGained"].SetText((Game.GameData.Gold - startJourneyGold_).ToString());

			for (int i = 0; i < enemiesStars; ++i) {
				ui.CreateFromTemplate(ui["EnemiesKilled"], "star" + i);
			}

			for (int i = 0; i < healthStars; ++i) {
				ui.CreateFromTemplate(ui["HealthLost"], "star" + i);
			}

			// A perfect run marks the route completed; if that raises the road level, the report
			// shows the upgrade and the new road sprite.
			if (healthStars == 3 && enemiesStars == 3) {
				Game.GameData.CompletedRoutes.Add(new KeyValuePair<string, string>(Game.GameData.LastLocation, Game.CurrentLocation));
				int newRoadLevel = Player.GetRoadLevel(Game.GameData.LastLocation, Game.CurrentLocation);
				if (newRoadLevel > roadLevel) {
					ui["RoadUpgrade"].SetActive(true);
					roadLevel = newRoadLevel;
				}
			}

			ui["TownFrom"].SetText(Game.GetLocationInfo(Game.GameData.LastLocation).Name);
			ui["TownTo"].SetText(Game.GetLocationInfo(Game.CurrentLocation).Name);
			ui["Road"].SetNGUISprite("Road" + roadLevel);
			ui.UIRoot.RepositionAllNGUITables();

			ui["Wagon"].SetNGUISprite(Player.GetWagonSprite());

			// Clears treasures, enemies, battlefield effects and danger markers from the trip, and
			// switches the UI back to the map controls.
			CameraScript.Instance.enabled = true;
			Treasure.TreasureRoot.gameObject.Clear();

			foreach (Enemy enemy in FindObjectsOfType<Enemy>()) {
				enemy.Die(false);
			}

			foreach (BattlefieldEffect effect in FindObjectsOfType<BattlefieldEffect>()) {
				Destroy(effect.gameObject);
			}

			BattlefieldEffect.BattlefieldEffectRoot.gameObject.Clear();

			foreach (KeyValuePair<GameObject, GameObject> pair in tapToSpawnUI_) {
				Destroy(pair.Value);
			}

			tapToSpawnUI_.Clear();

			Game.CurrentLocationInfo.GenerateGoodsInfo();

			uiManager_["NonCombat"].GUIMoveIn();
			uiManager_["HintCount"].SetText(Game.GameData.RumorsHeard.Count.ToString());
			uiManager_["Combat"].SetActive(false);
		} else {
			// Passing a day marker advances the day without the full arrival processing.
			if (nextDayMarker_.IsDayMarker) {
				Game.NewDay(true, false, false);
			}

			nextDayMarker_ = this.MoveToNextRoute(nextDayMarker_, currentWaypoint_, false);

			if (nextDayMarker_ != null) {
				PlayBGM(false);
			}
		}
	}

	/// <summary>
	/// Sets CurrentSpawnRandom so the spawn scripts see this point's roll. Bosses spawn at once
	/// with their saved health; other enemies are queued in spawnEnemyDelegates_.
	/// </summary>
	private void SpawnEnemies(EnemySpawnPoint spawnPoint) {
		ScriptSystem.CurrentSpawnRandom = spawnPoint.SpawnRandom;
		foreach (EnemySpawnItem esi in spawnPoint.SpawnItems) {
			if (Game.GameData.Bosses.ContainsKey(esi.EnemyName)) {
				// A boss spawns only once per trip and only while its kill count is 0.
				if (!bossesSpawned_.Contains(esi.EnemyName)) {
					if (Game.GameData.EnemiesKilled[esi.EnemyName] == 0) {
						PlayBGM(true);
						enemySpawned_++;
						Enemy boss = Enemy.Spawn(esi.EnemyName, spawnPoint.transform.position + TDMath.Random2DOffset(spawnPoint.SpawnRange), 0);
						boss.Health = Game.GameData.Bosses[esi.EnemyName].CurrentHealth;

						bossesSpawned_.Add(esi.EnemyName);

						List<UnitSpawnModifier> spawnModifiers = null;
						if (Game.GameData.UnitSpawnModifiers.TryGetValue(esi.EnemyName, out spawnModifiers)) {
							foreach (UnitSpawnModifier spawnModifier in spawnModifiers) {
								if (spawnModifier.StatusEffect != string.Empty) {
									boss.StatusEffects.ApplyEffect(boss, spawnModifier.StatusEffect);
								}
							}
						}

						JSONNode enemyData = Game.Enemies[esi.EnemyName];

						if (enemyData.Contains("BossSightedText")) {
							GameObject bossText = uiManager_.CreateFromTemplate("BossSighted");
							bossText.FindChild("Sprite").SetNGUISprite(esi.EnemyName);
							bossText.FindChild("Label").SetText(enemyData["BossSightedText"].Value);
						}
					}
				}
			} else {
				int amount;
				// SpawnAmount is a script whose result must parse as an integer; otherwise nothing
				// spawns and an error is logged.
				if (!int.TryParse(ScriptSystem.ParseInstruction(esi.SpawnAmount), out amount)) {
					amount = 0;
					Debug.LogError("Error spawning enemy for: " + spawnPoint.Condition);
				}
				List<UnitSpawnModifier> spawnModifiers = null;
				if (Game.GameData.UnitSpawnModifiers.TryGetValue(esi.EnemyName, out spawnModifiers)) {
					float totalCount = 1f;
					foreach (UnitSpawnModifier spawnModifier in spawnModifiers) {
						totalCount *= spawnModifier.SpawnCountModifier;
					}

					// Spawn count modifiers multiply; for example 5 × 1.5 = 7.5, which
					// Mathf.RoundToInt turns into 8.
					amount = Mathf.RoundToInt((float)amount * totalCount);
				}
				for (int i = 0; i < amount; ++i) {
					// Per-iteration copies so each queued delegate keeps its own name and status.
					string enemyName = string.Copy(esi.EnemyName);
					string status = string.Copy(esi.OnSpawnStatus);
					spawnEnemyDelegates_.Add(delegate {
						enemySpawned_++;
						Enemy enemy = Enemy.Spawn(enemyName, spawnPoint.transform.position + TDMath.Random2DOffset(spawnPoint.SpawnRange), 0);
						if (status != string.Empty) {
							enemy.StatusEffects.ApplyEffect(enemy, status);
						}

						if (spawnModifiers != null) {
							foreach (UnitSpawnModifier spawnModifier in spawnModifiers) {
								if (spawnModifier.StatusEffect != string.Empty) {
									enemy.StatusEffects.ApplyEffect(enemy, spawnModifier.StatusEffect);
								}
							}
						}
					});
				}
			}
		}
		// The after-spawn script runs at once, while the queued enemies appear over the following
		// frames.
		ScriptSystem.RunScript(spawnPoint.AfterSpawnScript);
	}

	void FixedUpdate() {
		if (RequireRefreshUI && !OnJourney) {
			UpdateLocationHUDs();
		}

		if (NewDay) {
			NewDay = false;
			uiManager_.CreateFromTemplate("NewDayDate");
		}

		// Heights as camera z: beyond -50 the map art swaps for the minimap, beyond -80 the near
		// and far HUD sets swap, and -50 is also where the zoom logic switches.
		const float fadeMinViewHeight = -50f;
		const float fadeMaxViewHeight = -80f;
		const float maxCameraHeight = -50f;

		if (!OnJourney) {
			// Zooming in from the far view starts an automatic zoom-in; zooming out past -50
			// enters the far view with the wagon as the later zoom-in target.
			if (this.isZoomOut_) {
				if (CameraScript.Instance.CurrentZoomStatus == CameraScript.ZoomStatus.ZoomIn) {
					this.isZoomOut_ = false;
					isAutoZoomingIn_ = true;
				}
			} else {
				Vector3 pos = transform.position;
				if (pos.z < maxCameraHeight && CameraScript.Instance.CurrentZoomStatus == CameraScript.ZoomStatus.ZoomOut) {
					this.isZoomOut_ = true;
					this.zoomInPos_ = wagon_.transform.position;
				}
			}

			if (!CameraScript.CameraIsAutoPanning) {
				
				if (this.isZoomOut_) {
					Vector3 pos = transform.position;
					pos.z = -CameraScript.Instance.MaxHeight;
					CameraScript.Instance.Pan(pos, 0.04f);
				} else {
					// Pans toward the target at the default height until within 0.1 units, which
					// ends the automatic zoom-in.
					if (isAutoZoomingIn_ || transform.position.z < maxCameraHeight) {
						Vector3 pos = this.zoomInPos_;
						pos.z = -DefaultCameraHeight;

						CameraScript.Instance.Pan(pos, 0.04f);
						if (Vector3.Distance(pos, transform.position) < 0.1f) {
							isAutoZoomingIn_ = false;
						}
					}
				}
			}

			if (transform.position.z < fadeMinViewHeight) {
				MapGraphics.SetActive(false);
				minimap_.SetActive(true);
			} else {
				MapGraphics.SetActive(true);
				minimap_.SetActive(false);
			}

			if (transform.position.z < fadeMaxViewHeight) {
				foreach (GameObject go in zoomedIn_) {
					go.SetActive(false);
				}
				foreach (GameObject go in zoomedOut_) {
					go.SetActive(true);
				}
			} else {
				foreach (GameObject go in zoomedOut_) {
					go.SetActive(false);
				}
				foreach (GameObject go in zoomedIn_) {
					go.SetActive(true);
				}
			}
		}

		// The displayed gold moves 7% of the gap per call, rounded up so it always moves by at
		// least 1; for example 100 shown with 200 held gives 107.
		if (Game.GoldDisplay < Game.GameData.Gold) {
			Game.GoldDisplay += Mathf.CeilToInt(0.07f * (Game.GameData.Gold - Game.GoldDisplay));
		}

		if (Game.GoldDisplay > Game.GameData.Gold) {
			Game.GoldDisplay -= Mathf.CeilToInt(0.07f * (Game.GoldDisplay - Game.GameData.Gold));
		}

		UpdateFOW();

		if (wagon_.CurrentVehicle != null) {
			wagonHUD_.target = wagon_.CurrentVehicle.FindChild("HUD").transform;
		}

		if (RequireUpdateRoads) {
			UpdateRoads();
			UpdateLocationHUDs();
		}
		if (OnJourney) {
			// On defeat the first Defeated entry whose condition holds supplies the text and
			// effects. Players who last left "main1" or no location go to "main1"; others may
			// choose between "main1" and their last location. The return skips the rest of this
			// frame.
			if (Game.GameData.Health <= 0) {
				Utilities.CreateExplosion("Explosions/WagonDestroyed", wagon_.transform.position);
				string defeatedText = string.Empty;
				JSONNode defeatedData = null;
				foreach (JSONNode node in Utilities.LoadJsonArray("data/Defeated")) {
					if (ScriptSystem.ParseCondition(node["Condition"])) {
						defeatedData = node;
						defeatedText = ScriptSystem.ParseExpressionScript(node["Description"]);
						break;
					}
				}

				GameObject defeat = ScreenManager.Current.ShowCustomOKDialog("gui/Defeated", delegate {
					if (Game.GameData.LastLocation == "main1" || Game.GameData.LastLocation == string.Empty) {
						Game.CurrentLocation = "main1";
						ScriptSystem.RunScript(defeatedData["Effects"]);
						Game.ArriveAtLocation();
						ScreenManager.LoadLevel("World");
					} else {
						ScreenManager.Current.ShowOKCancelDialog("DefeatedSelectLocation", delegate {
							Game.CurrentLocation = "main1";
							ScriptSystem.RunScript(defeatedData["Effects"]);
							Game.ArriveAtLocation();
							ScreenManager.LoadLevel("World");
						}, delegate {
							Game.CurrentLocation = Game.GameData.LastLocation;
							ScriptSystem.RunScript(defeatedData["Effects"]);
							Game.ArriveAtLocation();
							ScreenManager.LoadLevel("World");
						});
					}
				});

				defeat.FindChild("Description").SetText(defeatedText);
				defeat.FindChild("Wagon").SetNGUISprite(Player.GetWagonSprite(0f));
				return;
			}
			// Pickup range is at least 0.5 and is squared to compare with sqrMagnitude; for
			// example a range of 2 picks up treasure within 4 squared units.
			float collectionModifier = Mathf.Max(this.wagon_.CombatModifier.TreasureCollectionRange, 0.5f);
			float collectionRange = collectionModifier * collectionModifier;
			Vector3 wagonPos = wagon_.transform.position;
			foreach (Transform child in Treasure.TreasureRoot.transform) {
				Vector3 offset = wagonPos - child.position;
				if (offset.sqrMagnitude <= collectionRange) {
					Treasure treasure = child.GetComponent<Treasure>();
					if (!treasure.IsOpened) {
						if (treasure.CanBeAutoPickup) {
							treasure.Open();
						}
					}
				}
			}

			if (spawnEnemyDelegates_.Count > 0) {
				// Runs one queued spawn every third frame.
				if (Time.frameCount % 3 == 0) {
					spawnEnemyDelegates_[0]();
					spawnEnemyDelegates_.RemoveAt(0);
				}
			}

			ZoomToWagon(-(isAtSea_ ? SeaCameraHeight : BattleCameraHeight * battleCameraModifier_));

			// Once per cycle, spawn points in range with a passing condition either get a Danger
			// marker, if they need a tap, or spawn at once and are marked as already spawned.
			if (timerToSpawn_ <= 0) {
				timerToSpawn_ = Application.targetFrameRate;
				foreach (Transform child in enemySpawnPoints_.transform) {
					foreach (EnemySpawnPoint esp in child.GetComponents<EnemySpawnPoint>()) {
						if (alreadySpawned_.Contains(esp)) {
							continue;
						}

						float range = (esp.Range * esp.Range);
						if ((wagon_.transform.position - child.position).sqrMagnitude < range) {
							ScriptSystem.CurrentSpawnRandom = esp.SpawnRandom;
							if (ScriptSystem.ParseCondition(esp.Condition)) {
								if (esp.TapToSpawn) {
									GameObject go = esp.gameObject;
									if (!tapToSpawnUI_.ContainsKey(go)) {
										tapToSpawnUI_.Add(go, uiManager_.CreateHUDFromTemplate(null, "Danger", go));
									}
								} else {
									SpawnEnemies(esp);
									alreadySpawned_.Add(esp);
								}
							}
						}
					}
				}
			} else {
				timerToSpawn_--;
			}

			
			foreach (Equipment equipment in Player.EquippedItems) {
				equipment.FixedUpdate();
			}

			// The break is needed because the dictionary is changed inside the loop; at most one
			// spent item is removed per frame. When the removed item was selected, the first
			// remaining button's item takes its place.
			foreach (KeyValuePair<Equipment, GameObject> pair in equipmentButtons_) {
				if (pair.Key.Good != null) {
					if (pair.Key.Good.NumberOfCharges == 0) {
						Game.GameData.Goods[pair.Key.EquipmentName].Remove(pair.Key.Good);
						equipmentButtons_.Remove(pair.Key);
						Destroy(pair.Value);
						if (currentSelectedItem_ == pair.Key) {
							if (equipmentButtons_.Count > 0) {
								currentSelectedItem_ = equipmentButtons_.Keys.First();
							} else {
								currentSelectedItem_ = null;
							}
						}

						uiManager_["Combat"].RepositionNGUITable();
						break;
					}
				}
			}
			// Updates each button's reload progress and shows charges only when the item uses a
			// good with charges left.
			foreach (KeyValuePair<Equipment, GameObject> pair in equipmentButtons_) {
				pair.Value.SetProgress(pair.Key.ReloadProgress);
				if (pair.Key.Good != null) {
					if (pair.Key.Good.NumberOfCharges > 0) {
						pair.Value.FindChild("Charges").SetText(pair.Key.Good.NumberOfCharges.ToString());
					} else {
						pair.Value.FindChild("Charges").SetText(string.Empty);
					}
				} else {
					pair.Value.FindChild("Charges").SetText(string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Lets equipped items draw their editor gizmos.
	/// </summary>
	void OnDrawGizmos() {
		foreach (Equipment equipment in Player.EquippedItems) {
			equipment.OnDrawGizmos();
		}
	}

	/// <summary>
	/// Signature of the queued spawn actions run from FixedUpdate.
	/// </summary>
	private delegate void SpawnEnemyDelegate();
}
