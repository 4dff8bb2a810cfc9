/*
 * Lists the perks available at a location. Game.CurrentLocation is switched to LocationID while
 * the screen is built, so CurrentLocationInfo and the perk conditions are read for that location,
 * and it is restored at the end. Each button switches it again while it pushes the condition
 * screen. Perks whose AvailableCondition passes are shown: those in the location's Perks list get
 * their toggle off and a condition button, and the rest get it on with an unlock button.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class LocationUnlocksGUI : GameScreen
{
	[HideInInspector]
	public string LocationID = string.Empty;
	
	private string previousLocationID_ = string.Empty;

	private void Start()
	{

		// Saved before any switch, so every path can restore it.
		previousLocationID_ = Game.CurrentLocation;
		
		if(LocationID == string.Empty)
		{
			LocationID = Game.CurrentLocation;
			if(LocationID == string.Empty)
			{
				LocationID = "main1";
			}
		}

		Game.CurrentLocation = LocationID;

		uiManager_.Init(gameObject);

		uiManager_["Title"].SetText(Game.CurrentLocationInfo.Name + "'s Perks");

		List<string> perks = Game.CurrentLocationInfo.Perks;

		foreach(KeyValuePair<string, JSONNode> perkPair in Game.Perks)
		{
			JSONNode data = perkPair.Value;

			if(ScriptSystem.ParseCondition(perkPair.Value["AvailableCondition"]))
			{

				GameObject perk = uiManager_.CreateFromTemplate(uiManager_["PerksTable"], "Perk");
				perk.SetJSONDataSource(data.AsObject);

				if(perks.Contains(perkPair.Key))
				{
					perk.SetToggle(false);
					perk.FindChild("ConditionButton").OnClick(()=>{
						Game.CurrentLocation = LocationID;
						GameObject screen = ScreenManager.Current.PushScreen("gui/LocationUnlockCondition", null);
						screen.SetJSONDataSource (data.AsObject);

						// Without Progress data the progress row is hidden and the layout redone;
						// with it, this branch shows Completed.
						if(!data.Contains("Progress"))
						{
							screen.FindChild("Progress").SetActive(false);
							screen.UpdateUILayout();
						}
						else
						{
							screen.FindChild("ProgressText").SetText("Completed");
						}

						// Restored as soon as the condition screen has been filled.
						Game.CurrentLocation = previousLocationID_;
					});
				}
				else
				{
					perk.SetToggle(true);
					perk.FindChild("ConditionButton").SetActive(false);
					perk.FindChild("UnlockButton").OnClick(()=>{
						Game.CurrentLocation = LocationID;
						GameObject screen = ScreenManager.Current.PushScreen("gui/LocationUnlockCondition", null);
						screen.SetJSONDataSource (data.AsObject);
						if(!data.Contains("Progress"))
						{
							screen.FindChild("Progress").SetActive(false);
							screen.UpdateUILayout();
						}


						Game.CurrentLocation = previousLocationID_;
					});
				}
			}
		}

		uiManager_.UIRoot.UpdateUILayout();

		Game.CurrentLocation = previousLocationID_;
	}
}
