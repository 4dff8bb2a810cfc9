/*
 * Runs the town screen. Awake starts the game and sets the celebration flag, and Start builds the
 * map, assigns data-defined NPCs to scene NPCs or spawns them, sets up the UI and calls
 * UpdateEvents. OnGUI turns a click near an NPC into a conversation that runs HandleNPCClicked,
 * then HandleNPCSpecialActions, then any pushed screen or dialog, then HandleNPCEndConversation,
 * which can loop back to HandleNPCClicked. currentNPC_ marks the NPC in conversation so the speech
 * refresh skips it. OnCover and OnUncover switch the screen, UI and NPC root off and on around a
 * covering screen.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class LocationController : GameScreen
{
	[HideInInspector]
	public GameObject TownMap;

	[HideInInspector]
	public string LocationID = string.Empty;
	
	/// <summary>
	/// Set when a conversation begins and cleared when it ends without continuing;
	/// UpdateAllNPCSpeech skips this NPC so its speech is not replaced mid-conversation.
	/// </summary>
	private TownNPC currentNPC_;
	private AudioSource click_;
	/// <summary>
	/// Starts true so the first UpdateEvents processes location events; the completion callback
	/// sets it back, so rounds never overlap.
	/// </summary>
	private bool finishProcessEvents_ = true;

    /// <summary>
    /// Occasions still waiting for a calendar popup; cleared in Start and drained one per
    /// UpdateEvents call.
    /// </summary>
    public static List<string> SpecialOccasionUnlocked = new List<string>();

	private void Awake()
	{
		Game.Init();
		Game.StartGame();

		if (LocationID != string.Empty)
			Game.CurrentLocation = LocationID;

		// Reset first so the flag is true only when an occasion scheduled for today also passes
		// its LocationCondition; the break stops at the first such occasion.
		ScriptSystem.RunScript("@is_celebrating = false");
		foreach (KeyValuePair<string, int> kvp in Game.CurrentSpecialOccasions)
		{
			if (kvp.Value == Game.GameData.CurrentDay)
			{
				if (ScriptSystem.ParseCondition(Game.SpecialOccasions[kvp.Key]["LocationCondition"]))
				{
					ScriptSystem.RunScript("@is_celebrating = true");
					break;
				}
			}
		}
	}

	public override void OnCover()
	{
		// Disabling the component stops FixedUpdate and OnGUI, so gold easing and NPC clicks pause
		// while covered.
		enabled = false;
		uiManager_.SetActive(false);
		TownNPC.NPCRoot.gameObject.SetActive(false);
	}

	public override void OnUncover()
	{
		enabled = true;
		uiManager_.SetActive(true);
		TownNPC.NPCRoot.gameObject.SetActive(true);

		// State may have changed on the covering screen, so speech and events are refreshed before
		// play resumes.
		UpdateAllNPCSpeech();
		UpdateEvents();
		
		foreach( BGMPlayer p in TownMap.GetComponents<BGMPlayer>())
			p.StartPlaying();
	}
	
	private void Start()
	{
		Game.IsPaused = false;
		click_ = GetComponent<AudioSource>();
		Game.GoldDisplay = Game.GameData.Gold;
		UnitHUD.StartingCameraZ = 10;
		UICamera.fallThrough = gameObject;
		// Cleared per town start so popups queued on an earlier visit are not shown.
		SpecialOccasionUnlocked.Clear();
		
		if (Game.CurrentLocation == string.Empty)
		{
			Debug.LogWarning("Game.CurrentLocation is empty, using main1");
			Game.CurrentLocation = "main1";
		}

		LocationInfo info = Game.CurrentLocationInfo;
		if (TownMap == null)
			TownMap = Utilities.CreateFromPrefab("locations/" + Game.GetLocationWaypointByID(Game.CurrentLocation).SceneFile, Vector3.zero);

		// Bound the camera to the area of the town.
		GetComponent<CameraScript>().Bounds = TownMap;

		GameObject waypointRoot = TownMap.FindChild("Waypoints");
		// Without a Waypoints child all NPC placement and matching below is skipped.
		if (waypointRoot != null)
		{
			Waypoint[] waypoints = waypointRoot.GetComponentsInChildren<Waypoint>();
			List<TownNPC> foundNPCs = new List<TownNPC>();

			// Check if they are supposed to be in this location.
			foreach (TownNPC npc in FindObjectsOfType<TownNPC>())
			{
				// -1 means the NPC appears in every location state; any other value must equal the
				// current state or the scene NPC is destroyed.
				if (npc.LocationStateToAppear != -1 && npc.LocationStateToAppear != info.LocationState)
				{
					Destroy(npc.gameObject);
					continue;
				}

				// Keep them around until we finish finding the prefab npcs.
				foundNPCs.Add(npc);
					
				// Re-parent the NPCs to the root.
				npc.transform.parent = TownNPC.NPCRoot;

				// Find a waypoint thats close to the npc.
				Waypoint closestWaypoint = null;
				// Any waypoint nearer than this wins; with no waypoints closestWaypoint stays
				// null.
				float closestDist = 500000;

				foreach (Waypoint waypoint in waypoints)
				{
					float dist = Vector3.Distance(waypoint.transform.position, npc.transform.position);
					if (dist < closestDist)
					{
						closestWaypoint = waypoint;
						closestDist = dist;
					}
				}

				// Possibly move the NPC to start at this location.
				Vector3 currentPos = npc.transform.position;
				npc.SetWaypoint(closestWaypoint);
				// Stationary NPCs (MaxSpeed 0) are put back where they were placed, so only moving
				// NPCs start from the nearest waypoint.
				if (npc.MaxSpeed == 0)
					npc.transform.position = currentPos;
			}

			// Mix up the order a bit.
			foundNPCs.Shuffle();

			// Find all hidden NPCs to appear in this town and place them into the desired location.
			List<KeyValuePair<string, JSONClass>> npcsToSpawn = new List<KeyValuePair<string, JSONClass>>();
			// Entries with an NPCType land here and are later matched by tag; the rest go to
			// npcsToSpawn and are matched by name. Occasions are sorted first, then quests, then
			// Game.NPC, so temporary NPCs claim scene NPCs first.
			List<KeyValuePair<string, JSONClass>> tempLocalNPCs = new List<KeyValuePair<string, JSONClass>>();
			foreach (KeyValuePair<string, int> kvp in Game.CurrentSpecialOccasions)
			{
				JSONNode npc = Game.SpecialOccasions[kvp.Key]["TemporaryNPC"];
				if (!npc.IsNull())
				{
					SortNPC(info.LocationState, npc.AsObject, tempLocalNPCs, npcsToSpawn);
				}
			}
			
			foreach (Quest quest in Game.GameData.CurrentQuests)
			{
				JSONNode npc = quest.Data["TemporaryNPC"];
				if (!npc.IsNull())
				{
					SortNPC(info.LocationState, npc.AsObject, tempLocalNPCs, npcsToSpawn);
				}
			}	
			SortNPC(info.LocationState, Game.NPC, tempLocalNPCs, npcsToSpawn);

			foreach (KeyValuePair<string, JSONClass> pair in npcsToSpawn)
			{
				// Find someone with our specific prefab if we have one
				bool isMatched = false;
				// Matching by GameObject name; removing the match (safe because of the immediate
				// break) keeps each scene NPC from serving two entries.
				foreach (TownNPC townNpc in foundNPCs)
				{
					if (townNpc.name == pair.Key)
					{
						isMatched = true;
						
						townNpc.Data = pair.Value;
						townNpc.UpdateSpeech(false);
						
						foundNPCs.Remove(townNpc);
						break;
					}
				}
				
				// Just spawn if we don't
				if (!isMatched)
				{
					// No scene NPC has this name, so a new one is spawned at a random waypoint.
					TownNPC.Spawn(pair.Key, waypoints[TDMath.Random(waypoints.Length)], pair.Value);
				}
			}

			// If there are NPCs left over and we were forced to use a type, we'll satisfy it
			foreach (KeyValuePair<string, JSONClass> pair in tempLocalNPCs)
			{
				foreach (TownNPC townNpc in foundNPCs)
				{
					// Type entries are matched by tag against the shuffled leftovers; an entry
					// with no free tagged NPC is dropped, not spawned.
					if (townNpc.tag == pair.Key)
					{
						townNpc.Data = pair.Value;
						townNpc.UpdateSpeech(false);
						foundNPCs.Remove(townNpc);
						break;
					}
				}
			}
			
			// Lastly, if there is any npcs left, and we don't always want it to show, we need to stop it.
			foreach (TownNPC townNpc in foundNPCs)
			{
				// Unclaimed NPCs remain visible with their scene setup unless flagged to hide.
				if (townNpc.HideWhenNotInUsed)
				{
					townNpc.gameObject.SetActive(false);
				}
			}
		}

		uiManager_.Init(ScreenManager.Current.LoadScreen("GUI/LocationUI"));

		uiManager_["Companion"].SetActive(Player.CurrentCompanion != null);
		if (Player.CurrentCompanion != null)
		{
			uiManager_["CompanionSprite"].SetNGUISprite(Player.CurrentCompanion.SpriteID);
		}
		
		uiManager_["CompanionStatus"].SetActive(false);
		// The handler reads Player.CurrentCompanion at click time, not at setup.
		uiManager_["Companion"].OnClick(() => {
			uiManager_["CompanionStatus"].SetJSONDataSource(Player.CurrentCompanion.Data);
			uiManager_["CompanionStatus"].GUIMoveIn();
		});

		// Add a HUD indicator to the house.
		GameObject house = GameObject.Find("PlayerHouse");
		if (house != null)
		{
			// The offset from the house pivot to its bounds center places the marker over the
			// middle of the house.
			GameObject forSaleHUD = uiManager_.CreateHUDFromTemplate(null, "ForSale", house, house.GetBounds().center - house.transform.position);
			forSaleHUD.OnClick(() => {
				if (Game.GameData.HouseLevel == 0)
				{
					ScreenManager.Current.ShowOKDialog("NoMoneyToBuyHouse");
				}
				else
				{
					ScreenManager.LastLevel = "Location";
					ScreenManager.Current.PushScreen("gui/HeroHouse");
				}
			});
		}

		UpdateEvents();
	}

	/// <summary>
	/// Each entry passing its state filter and Condition is routed by NPCType: with a type it goes
	/// to generalNPCs keyed by type, otherwise to specificNPCs keyed by its Prefab expression,
	/// defaulting to the entry key. Example: key "baker" with no Prefab and no NPCType yields
	/// ("baker", data) in specificNPCs.
	/// </summary>
	private void SortNPC(int locationState, JSONClass data, List<KeyValuePair<string, JSONClass>> generalNPCs, List<KeyValuePair<string, JSONClass>> specificNPCs)
	{
		foreach (KeyValuePair<string, JSONNode> pair in data)
		{
			// skip invalid location states.
			int npcState = pair.Value["LocationStateToAppear"].GetInt(0);
			if (npcState != -1 && npcState != locationState)
				continue;

			// check region.
			ScriptSystem.CurrentNPC = pair.Key;
			if (ScriptSystem.ParseCondition(pair.Value["Condition"]))
			{
				string npcType = pair.Value["NPCType"].GetString(string.Empty);
				if (npcType != string.Empty)
				{
					generalNPCs.Add(new KeyValuePair<string, JSONClass>(npcType, pair.Value.AsObject));
				}
				else
				{
					specificNPCs.Add(new KeyValuePair<string, JSONClass>(ScriptSystem.ParseExpressionScript(pair.Value["Prefab"].GetString(pair.Key)), pair.Value.AsObject));
				}
			}
		}
	}

	/// <summary>
	/// Does at most one popup per call: the first newly met perk returns early, otherwise one
	/// queued occasion popup returns early. Only when neither applies are menus, events and the
	/// companion icon refreshed, so several unlocks are worked through across successive calls such
	/// as those from OnUncover.
	/// </summary>
	public void UpdateEvents()
	{
		// Unlock any location perks
		List<string> currentPerks = Game.CurrentLocationInfo.Perks;
		foreach (KeyValuePair<string, JSONNode> pair in Game.Perks)
		{
			if (!currentPerks.Contains(pair.Key) && 
				ScriptSystem.ParseCondition(pair.Value["AvailableCondition"]) && 
				ScriptSystem.ParseCondition(pair.Value["Condition"]))
			{
				// Reset the perk modifier cache.
				Game.CurrentLocationInfo.IsPerkModifierCurrent = false;
				currentPerks.Add(pair.Key);

				ScriptSystem.RunScript(pair.Value["Effects"]);
				GameObject go = ScreenManager.Current.PushScreen("GUI/LocationNewUnlock");
				go.SetJSONDataSource(pair.Value.AsObject);
				return;
			}
		}
		
		// The immediate return makes this take only the first item, which is why removing inside
		// the foreach does not break enumeration.
		foreach(string occasion in SpecialOccasionUnlocked)
		{
			Game.ShowCalendarPopup( occasion );
			SpecialOccasionUnlocked.Remove(occasion);
			return;
		}
		
		// Update menu options
		JSONNode menuOptions = Game.CurrentLocationInfo.Data["MenuConditions"];
		if (!menuOptions.IsNull())
		{
			foreach (KeyValuePair<string, JSONNode> pair in menuOptions.AsObject)
			{
				// MenuConditions maps UI element names to conditions; names unknown to uiManager_
				// are ignored, and tables are repositioned because toggling changes their layout.
				GameObject go = uiManager_[pair.Key];
				if (go != null)
					go.SetActive(ScriptSystem.ParseCondition(pair.Value));
			}

			uiManager_.UIRoot.RepositionAllNGUITables();
		}

		// Event processing
		if (finishProcessEvents_)
		{
			finishProcessEvents_ = false;
			// Until the callback runs, later calls skip event processing entirely.
			Game.ProcessEvents(Game.LocationEvents, () =>
			{
				finishProcessEvents_ = true;
			});
		}

		// Update companion icon
		if (Player.CurrentCompanion != null)
		{
			uiManager_["Companion"].SetActive(true);
			uiManager_["CompanionSprite"].SetNGUISprite(Player.CurrentCompanion.SpriteID);
		}
		else
			uiManager_["Companion"].SetActive(false);
	}
	
	/// <summary>
	/// The side comes from the NPC's viewport x and the Image suffix from a non-empty image: an NPC
	/// at x 0.7 with an image gets "RightDialogImage". The bubble destroys itself on click; callers
	/// add further click handlers to continue the conversation.
	/// </summary>
	private GameObject CreateNPCDialog(TownNPC npc, string message, string image)
	{
		ScriptSystem.CurrentNPC = npc.ID;
		Vector3 pos = GetComponent<Camera>().WorldToViewportPoint(npc.transform.position);
		string template = "LeftDialog";
		if (pos.x > 0.5f)
			template = "RightDialog";
			
		if (image != null && image != string.Empty)
			template += "Image";
			
		GameObject dialog = uiManager_.CreateHUDFromTemplate(null, template, npc.gameObject, new Vector3(0, 1, 0));

		if (image != null && image != string.Empty)
			dialog.FindChild("Image").SetNGUISprite(image);

		dialog.FindChild("Label").SetText(message);
		dialog.OnClick(() => {
			Destroy(dialog);
		});

		return dialog;
	}

	/// <summary>
	/// GetComponentsInChildren skips inactive objects by default, so a hidden root is briefly
	/// activated and then hidden again.
	/// </summary>
	private void UpdateAllNPCSpeech()
	{
		// Need to find out if we are visible, we can update their speech anyway.
		bool shouldHide = false;
		if (!TownNPC.NPCRoot.gameObject.activeSelf)
		{
			TownNPC.NPCRoot.gameObject.SetActive(true);
			shouldHide = true;
		}
		
		foreach(TownNPC npc in TownNPC.NPCRoot.GetComponentsInChildren<TownNPC>())
		{
			if (npc != currentNPC_)
				npc.UpdateSpeech(false);
		}
		
		if (shouldHide)
			TownNPC.NPCRoot.gameObject.SetActive(false);
	}

	private bool HandleNPCDisappear(TownNPC npc)
	{
		// A Disappear flag in the current speech destroys the NPC; the caller uses the result to
		// stop any continuation.
		if (npc.SpeechData != null && npc.SpeechData["Disappear"].GetBool(false))
		{
			Destroy(npc.gameObject);
			return true;
		}

		return false;
	}

	/// <summary>
	/// ContinueSpeech is either true or "OnOK"/"OnCancel", continuing only after that outcome; for
	/// example "OnOK" with isCancel false continues. A continuation also needs a new, non-null
	/// speech, otherwise the conversation ends and currentNPC_ is cleared.
	/// </summary>
	private void HandleNPCEndConversation(TownNPC npc, bool isCancel = false)
	{
		JSONNode nextSpeech = npc.SpeechData["ContinueSpeech"];
		bool nextSpeechRequested = nextSpeech.GetBool(false);
		if (!nextSpeechRequested)
		{
			if (isCancel && nextSpeech.Value == "OnCancel")
				nextSpeechRequested = true;
			else if (!isCancel && nextSpeech.Value == "OnOK")
				nextSpeechRequested = true;
		}

		npc.CurrentState = TownNPC.States.Moving;
		bool hasDisappeared = HandleNPCDisappear(npc);
		// Captured before refreshing so a changed speech can be detected by reference.
		JSONNode oldSpeech = npc.SpeechData;
		UpdateAllNPCSpeech();
		UpdateEvents();
		// This NPC was skipped by UpdateAllNPCSpeech as currentNPC_, so its speech is refreshed
		// separately here.
		npc.UpdateSpeech(true);

		if (!hasDisappeared && nextSpeechRequested && npc.SpeechData != null && npc.SpeechData != oldSpeech)
		{
			// Make sure speech have changed.
			// Keep the current npc, and begin a new conversation
			HandleNPCClicked(npc);
		}
		else
		{
			currentNPC_ = null;
			ScreenManager.Current.UpdateConditionals();
		}
	}

	private void HandleNPCCancelAction(TownNPC npc)
	{
		string cancelSpeech = ScriptSystem.ParseExpressionScript(npc.SpeechData["CancelSpeech"]);
		// An empty CancelSpeech ends the conversation at once; otherwise the bubble must be
		// clicked first.
		if (cancelSpeech == string.Empty)
		{
			HandleNPCEndConversation(npc, true);
			return;
		}
		
		CreateNPCDialog(npc, cancelSpeech, null).OnClick(() => {
			HandleNPCEndConversation(npc, true);
		});
	}
	
	/// <summary>
	/// Speech keys are checked in fixed priority, StartQuest, EndQuest, GoodsGiven, DialogMessage,
	/// goods transfer, JoinPlayer, and the first match wins; with none the conversation ends. OK
	/// paths show a non-empty OKSpeech bubble before ending and cancel paths go through
	/// HandleNPCCancelAction.
	/// </summary>
	private void HandleNPCSpecialActions(TownNPC npc)
	{
		currentNPC_ = npc;
		npc.CurrentState = TownNPC.States.Stationary;
		QuestGUI questGUI = null;
		if (npc.SpeechData.Contains("StartQuest"))
		{
			questGUI = ScreenManager.Current.PushScreen("gui/questui", Game.Quests[npc.SpeechData["StartQuest"]].AsObject).GetComponent<QuestGUI>();
		}
		else if (npc.SpeechData.Contains("EndQuest"))
		{
			questGUI = ScreenManager.Current.PushScreen("gui/questui", Game.Quests[npc.SpeechData["EndQuest"]].AsObject).GetComponent<QuestGUI>();
		}
		else if (npc.SpeechData["GoodsGiven"].Count > 0)
		{
			GameObject inv = ScreenManager.Current.PushScreen("gui/inventoryui");
			inv.FindChild("GoodsLabel").SetText("Goods Given");
			InventoryGUI invGUI = inv.GetComponent<InventoryGUI>();
			invGUI.AddGoods(npc.SpeechData["GoodsGiven"].AsArray, false);
			invGUI.OnConfirm = () => {
				string okSpeech = ScriptSystem.ParseExpressionScript(npc.SpeechData["OKSpeech"]);
				if (okSpeech == string.Empty)
				{
					HandleNPCEndConversation(npc, false);
				}
				else
				{
					CreateNPCDialog(npc, okSpeech, null).OnClick(() => {
						HandleNPCEndConversation(npc, false);
					});
				}
			};
			invGUI.OnCanceled = () => {
				HandleNPCCancelAction(npc);
			};
		}
		else if (npc.SpeechData.Contains("DialogMessage"))
		{
			ScreenManager.Current.ShowOKCancelDialog(string.Empty, ScriptSystem.ParseExpressionScript(npc.SpeechData["DialogMessage"]),
				// OK callback
				() => {
					string okSpeech = ScriptSystem.ParseExpressionScript(npc.SpeechData["OKSpeech"]);
					if (okSpeech == string.Empty)
					{
						HandleNPCEndConversation(npc, false);
					}
					else
					{
						CreateNPCDialog(npc, okSpeech, null).OnClick(() => {
							HandleNPCEndConversation(npc, false);
						});
					}
				},
				// Cancel callback
				() => {
					HandleNPCCancelAction(npc);
				});
		}
		else if (npc.SpeechData.Contains("OnTransferGoodsScript") || npc.SpeechData.Contains("RequiredGoodsCondition"))
		{
			GameObject inv = ScreenManager.Current.PushScreen("gui/inventoryui");
			inv.FindChild("GoodsLabel").SetText("Goods Selected");
			InventoryGUI invGUI = inv.GetComponent<InventoryGUI>();
			invGUI.RequiredGoodsCondition = npc.SpeechData["RequiredGoodsCondition"].GetString(string.Empty);
			invGUI.OnTransferGoodsScript = npc.SpeechData["OnTransferGoodsScript"].GetString(string.Empty);
			invGUI.ConfirmDiscardDialog = "ConfirmReturnGoods";
			invGUI.OnConfirm = () => {
				string okSpeech = ScriptSystem.ParseExpressionScript(npc.SpeechData["OKSpeech"]);
				if (okSpeech == string.Empty)
				{
					HandleNPCEndConversation(npc, false);
				}
				else
				{
					CreateNPCDialog(npc, okSpeech, null).OnClick(() => {
						HandleNPCEndConversation(npc, false);
					});
				}
			};
			invGUI.OnCanceled = () => {
				HandleNPCCancelAction(npc);
			};
			// Shown over the inventory screen to tell the player to pick goods for the NPC.
			ScreenManager.Current.ShowOKDialog("PassGoodsToNPC");
		}
		else if (npc.SpeechData["JoinPlayer"].GetBool(false) && Game.GameData.CompanionID != npc.ID)
		{
			Game.ShowNewCompanionScreen(npc.Data, 
				() => {
					HandleNPCEndConversation(npc, false);
				},
				() => {
					HandleNPCCancelAction(npc);
				});
		}
		else
		{
			HandleNPCEndConversation(npc, false);
		}

		if (questGUI != null)
		{
			questGUI.OnHandled = (message) => {
				// A message from the quest screen takes precedence; OKSpeech is only the fallback.
				if (string.IsNullOrEmpty(message))
					message = ScriptSystem.ParseExpressionScript(npc.SpeechData["OKSpeech"]);
			
				if (string.IsNullOrEmpty(message))
				{
					HandleNPCEndConversation(npc, false);
				}
				else
				{
					CreateNPCDialog(npc, message, null).OnClick(() => {
						HandleNPCEndConversation(npc, false);
					});
				}
			};
			
			questGUI.OnCanceled = (message) => {
				HandleNPCCancelAction(npc);
			};
		}
	}

	/// <summary>
	/// Rumors are recorded with the player before their bubble shows. An empty ordinary speech
	/// skips the bubble and goes straight to special actions; otherwise clicking the bubble leads
	/// there.
	/// </summary>
	private void HandleNPCClicked(TownNPC npc)
	{
		ScriptSystem.CurrentNPC = npc.ID;
		GameObject dialog = null;

		if (npc.SpeechData["IsRumor"].GetBool(false))
		{
			Rumor rumor = new Rumor(npc.SpeechData.AsObject);
			rumor.FinishHearing();
			Player.HeardRumor(rumor);
			dialog = CreateNPCDialog(npc, rumor.Speech, rumor.Image);
		}
		else
		{
			string speech = ScriptSystem.ParseExpressionScript(npc.SpeechData["Speech"]);
			if (string.IsNullOrEmpty(speech))
			{
				HandleNPCSpecialActions(npc);
				return;
			}
			
			dialog = CreateNPCDialog(npc, speech, ScriptSystem.ParseExpressionScript(npc.SpeechData["Image"]));
		}
		
		// Some speech need a dialog bubble.
		if (dialog != null)
		{
			currentNPC_ = npc;

			npc.CurrentState = TownNPC.States.Stationary;
			dialog.OnClick(() => {
				HandleNPCSpecialActions(npc);
			});
		}
	}

	private void FixedUpdate()
	{
		if (Game.GoldDisplay < Game.GameData.Gold)
			Game.GoldDisplay += Mathf.CeilToInt(0.07f * (Game.GameData.Gold - Game.GoldDisplay));

		if (Game.GoldDisplay > Game.GameData.Gold)
			Game.GoldDisplay -= Mathf.CeilToInt(0.07f * (Game.GoldDisplay - Game.GameData.Gold));
	}

	private void OnGUI()
	{
		Event e = Event.current;
		// Only a left-button release that NGUI did not catch counts as a click on the town.
		if (!UICamera.isOverUI && e.type == EventType.MouseUp && e.button == 0)
		{
			float closestDist = Screen.dpi * 0.5f; // 0.5 inch radius of NPC hit detection.
			
			TownNPC found = null;

			// loop through all currently visible NPCs and compute screen position
			foreach (Transform child in TownNPC.NPCRoot.transform)
			{
				TownNPC npc = child.GetComponent<TownNPC>();

				// NPCs without speech data cannot be clicked.
				if (npc.SpeechData != null)
				{
					Vector3 pos = Camera.main.WorldToScreenPoint(child.GetBounds().center);
					// WorldToScreenPoint measures y from the bottom, while Event.mousePosition
					// measures it from the top, so y is flipped to compare them.
					pos.y = Camera.main.pixelHeight - pos.y;

					float dist = Vector2.Distance(e.mousePosition, new Vector2(pos.x, pos.y));
					// Among NPCs within the half-inch radius, the nearest to the click wins.
					if (dist < closestDist)
					{
						closestDist = dist;
						found = npc;
					}
				}
			}
			

			// clicked an npc.
			if (found != null)
			{
				if (click_ != null) click_.Play();
				HandleNPCClicked(found);
			}
		}
	}
}
