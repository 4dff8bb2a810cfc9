/*
 * Shows the player's current quests as a toggle list and, for the toggled quest, its details,
 * objectives, time limit, rewards and an abandon action. Start caches the atlas of the objectives
 * icon template, which then decides whether an objective string is drawn as a sprite or as text,
 * and builds the list. A quest whose ID matches SelectedID is toggled on at a later FixedUpdate.
 * PastEvents fills the same list with past daily events instead.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class JournalGUI : GUIManagerComponent
{
	private UIAtlas spriteCache_;
	private UIToggle selected_ = null;

	public string SelectedID = string.Empty;

	private void Start()
	{
		// Lookups in this atlas decide everywhere below whether a parsed string names a sprite.
		spriteCache_ = uiManager_.GetTemplate("objectivesIcon").GetComponent<UISprite>().atlas;
		PopulateQuests();
	}

	/// <summary>
	/// Uses the first objective string that names a sprite in the atlas as the list icon and stops
	/// at that match; with no match the icon is left unchanged.
	/// </summary>
	private void PopulateQuestIcon(GameObject questItem, JSONClass data)
	{
		if(data["Objectives"].Count > 0)
		{
				foreach( JSONNode objective in data["Objectives"].AsArray)
				{
					foreach(JSONNode text in objective.AsArray)
					{
						string description = ScriptSystem.ParseExpressionScript(text);
						// this is a sprite, so display it instead of a text
						if(spriteCache_.GetSprite(description) != null)
						{
							questItem.FindChild("QuestIcon").SetNGUISprite(description);
							return;
						}
					
					
					}
				}
		}
	}

	/// <summary>
	/// Each objective is an array of expression strings. A table is created for an objective only
	/// when one of its strings evaluates non-empty, so all-empty objectives add nothing. Sprite
	/// names become icons, strings starting with "&lt;p&gt;" lose those three characters and become
	/// paragraphs, and the rest become plain text.
	/// </summary>
	private void PopulateObjectives(JSONClass data, Quest quest)
	{
		bool hasContent = false;

		GameObject objectives = uiManager_["ObjectivesTable"];
		objectives.Clear();
		if(data["Objectives"].Count > 0)
		{
			foreach( JSONNode objective in data["Objectives"].AsArray)
			{
				
				GameObject table = null;
				foreach(JSONNode text in objective.AsArray)
				{
				
					string description = ScriptSystem.ParseExpressionScript(text);
					
					if(!string.IsNullOrEmpty(description))
					{
						//create a new table whenever we encounter something to add
						if(table == null)
						{
							table = uiManager_.CreateFromTemplate(objectives, "objectives");
						}
						
						// this is a sprite, so display it instead of a text
						if(spriteCache_.GetSprite(description) != null)
						{
							uiManager_.CreateFromTemplate(table, "objectivesIcon").SetNGUISprite(description);
						}
						else if(description.StartsWith("<p>"))
						{
							description = description.Remove(0, 3);
							uiManager_.CreateFromTemplate(table, "objectivesParagraph").SetText(description);
						}
						else
						{
							uiManager_.CreateFromTemplate(table, "objectivesText").SetText(description);
						}
						hasContent = true;
					}
				}
			}
		}
		
		uiManager_["ObjectivesTitle"].SetActive(hasContent);

		//Do quest time limit content here
		bool hasTimeLimit = false;
		int questLimit = ScriptSystem.ToInt(ScriptSystem.ParseExpressionScript(data["Duration"]));

		// A positive Duration in the data marks a timed quest. The count shown is the quest's
		// remaining Duration, with "day" used only for exactly 1.
		if(questLimit > 0)
		{
			hasTimeLimit = true;

			if(quest.Duration == 1)
			{
				uiManager_["timelimit"].SetText(quest.Duration + " day remaining");
			}
			else
			{
				uiManager_["timelimit"].SetText(quest.Duration + " days remaining");
			}

		}

		uiManager_["timelimitPanel"].SetActive(hasTimeLimit);

		
		//do reward stuff
		bool hasRewards = false;
	
		GameObject rewards = uiManager_["rewards"];
		rewards.Clear();
	
		if ( data.Contains("GoldReward") )
		{
			hasRewards = true;
			uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(ScriptSystem.ParseExpressionScript(data["GoldReward"]));
			uiManager_.CreateFromTemplate(rewards, "objectivesCoin");
	

		}
		// Rewards follow any gold, separated by ", ", each drawn as an optional "Nx" prefix and an
		// icon. For GoldReward 50 and Rewards {"Wood": 2} this gives "50", coin, ", ", "2x", then
		// the Wood icon.
		if(data["Rewards"].Count > 0)
		{			
			foreach (KeyValuePair<string, JSONNode> pair in data["Rewards"].AsObject)
			{
				
				if(hasRewards)
				{
					uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(", ");
				}
				
				string itemType = ScriptSystem.ParseExpressionScript(pair.Key);
				int quantity = ScriptSystem.ToInt(ScriptSystem.ParseExpressionScript(pair.Value));

				if (quantity > 1 )
				{
					uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(quantity + "x");					
				}
				
				uiManager_.CreateFromTemplate(rewards, "objectivesIcon").SetNGUISprite(itemType);
				
				hasRewards = true;

				

			}
		}

		uiManager_["rewardPanel"].SetActive(hasRewards);

	}


	
	private void ShowQuest(Quest quest)
	{
		JSONClass data = quest.Data;
		
		uiManager_["QuestBody"].SetJSONDataSource(data);
		PopulateObjectives(data, quest);
		uiManager_["Quest Body Scroll View"].UpdateUILayout();
		if(data.Contains("FailureResult"))
		{
			uiManager_["Action"].SetActive(true);
			// Cleared first, so showing quests repeatedly leaves a single abandon handler.
			uiManager_["Action"].ClearOnClick();
			
			uiManager_["Action"].OnClick(()=>{
				// After confirmation the failure text is shown, the quest is removed from the
				// current quests and the list is rebuilt.
				ScreenManager.Current.ShowOKCancelDialog("ConfirmAbandonAssignment", () => {
					ScreenManager.Current.ShowOKDialog("Assignment Abandoned", ScriptSystem.ParseExpressionScript(data["FailureResult"]), null);
						
					Game.GameData.CurrentQuests.Remove(quest);

					PopulateQuests();
				});
			});
		}
		else
		{
			uiManager_["Action"].SetActive(false);
		}
	}

	private void PopulateQuests()
	{
		GameObject questList = uiManager_["questList"];
		questList.Clear();
		bool hasQuests = false;
		
		foreach(Quest quest in Game.GameData.CurrentQuests)
		{
			GameObject questItem = uiManager_.CreateFromTemplate(questList, "questItem");
			JSONClass data = quest.Data.AsObject;

			// if we have quests, then show quest log
			if (!hasQuests)
			{
				hasQuests = true;
			}

			questItem.SetJSONDataSource(data);

			PopulateQuestIcon(questItem, data);
			
			// Toggles also fire when switched off, so details load only for the toggle that turned
			// on.
			questItem.OnToggle(()=>{
				if(questItem.GetComponent<UIToggle>().value)
				{
					ShowQuest(quest);
				}
			});

			// Only the last matching quest is kept; FixedUpdate applies it.
			if(quest.ID == SelectedID)
			{
				selected_ = questItem.GetComponent<UIToggle>();
			}
		}
		
		uiManager_["Quest Select Scroll View"].UpdateUILayout();
		
		uiManager_["QuestBody"].SetActive(hasQuests);
		uiManager_["JournalEmpty"].SetActive(!hasQuests);
	}
	
	private void FixedUpdate()
	{
		// Applies the pending selection once and clears it, so later ticks leave the toggle to the
		// player.
		if(selected_ != null)
		{
			selected_.Set(true);
			selected_ = null;
		}
	}
	
	/// <summary>
	/// Replaces the quest list with entries for past daily events, each titled with how long ago it
	/// happened.
	/// </summary>
	private void PastEvents()
	{
		GameObject pastQuests = uiManager_["questList"];
		pastQuests.Clear();
		foreach(DailyEvent dailyEvent in Game.GameData.PastDailyEvents)
		{
			GameObject quest = uiManager_.CreateFromTemplate(pastQuests, "questItem");
			
			// get number of days ago
			int daysPast = Game.GameData.CurrentDay - dailyEvent.Day;
			
			string past;
			
			// Current day 10 and event day 7 give "3 days ago"; differences of 0 and 1 read Today
			// and Yesterday.
			if(daysPast == 0)
			{
				past = "Today";
			}
			else if(daysPast == 1)
			{
				past = "Yesterday";
			}
			else
			{
				past = daysPast + " days ago";
			}
			
			quest.FindChild("TitleText").SetText(past + " - " + dailyEvent.Title);
			quest.FindChild("DescriptionText").SetText(dailyEvent.Description);
		}
		pastQuests.GetComponent<UITable>().Reposition();
	}
}
