/*
 * Shows a quest's details and runs the accept and complete flows. Start reads the quest JSON from
 * the object's data source, falling back to a fixed quest, and shows Accept for a quest not yet
 * taken or Complete for a current one. It then builds the objectives, time limit and rewards.
 * Accepting can first pass through a goods-given inventory screen or a new-companion screen, and
 * completing can pass through a goods-selection screen before CompleteQuestEnd. OnHandled receives
 * the completion text, or null after an accept; OnCanceled receives null.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class QuestGUI : GUIManagerComponent
{
	//
	// Fields
	//
	private UIAtlas spriteCache_;
	public bool IsQuestFailed;
	
	public QuestGUI.EventHandler OnHandled;
	public QuestGUI.EventHandler OnCanceled;
	
	public delegate void EventHandler(string message);
	
	//
	// Methods
	//
	private void Start()
	{
		// The icon template's atlas is kept so objective parts can be tested as sprite names.
		this.spriteCache_ = this.uiManager_.GetTemplate("objectivesIcon").GetComponent<UISprite>().atlas;
		JSONClass questData = base.gameObject.GetJSONDataSource();
		if (questData == null)
		{
			questData = Game.Quests["MotherLove1"].AsObject;
			base.gameObject.SetJSONDataSource(questData);
		}
		// When IsQuestFailed is set, no Accept, Complete or Cancel handler is bound; only the
		// objectives, time limit and rewards are built.
		if (IsQuestFailed)
		{
		}
		else
		{
			string questID = questData["_ID_"].Value;
			Quest currentQuest = Player.GetCurrentQuest(questID);
			if (currentQuest == null)
			{
				// InitScript runs once per quest ID, tracked across screens in InitializedQuests.
				if (!Game.GameData.InitializedQuests.Contains(questID))
				{
					ScriptSystem.RunScript(questData["InitScript"]);
					Game.GameData.InitializedQuests.Add(questID);
				}
				this.uiManager_["CompleteQuest"].SetActive(false);
				this.uiManager_["AcceptQuest"].SetActive(true);
				this.uiManager_["AcceptQuest"].OnClick(delegate
				{
					// Given goods take precedence over a companion; in both cases AcceptQuest runs
					// only from the follow-up screen's callback.
					if (questData["GoodsGiven"].Count > 0)
					{
						GameObject inventoryScreen = ScreenManager.Current.PushScreen("gui/inventoryui", null);
						inventoryScreen.FindChild("GoodsLabel").SetText("Goods Given");
						InventoryGUI inventoryGUI = inventoryScreen.GetComponent<InventoryGUI>();
						inventoryGUI.AddGoods(questData["GoodsGiven"].AsArray, true);
						inventoryGUI.OnConfirm = delegate
						{
							this.AcceptQuest(questData);
						};
					}
					else if (!questData["Companion"].IsNull())
					{
						Game.ShowNewCompanionScreen(Game.NPC[ScriptSystem.ParseExpressionScript(questData["Companion"])].AsObject, delegate
						{
							this.AcceptQuest(questData);
						}, null);
					}
					else
					{
						this.AcceptQuest(questData);
					}
				});
			}
			else
			{
				this.uiManager_["AcceptQuest"].SetActive(false);
				this.uiManager_["CompleteQuest"].SetActive(true);
				// Complete can be pressed only once the quest reports IsCompleted.
				this.uiManager_["CompleteQuest"].GetComponent<UIButton>().isEnabled = currentQuest.IsCompleted();
				this.uiManager_["CompleteQuest"].OnClick(delegate
				{
					CompleteQuestStart(currentQuest);
				});
			}
			this.uiManager_["Cancel"].OnClick(delegate
			{
				ScreenManager.Current.PopScreen();
				// This screen is popped before OnCanceled is notified.
				if (this.OnCanceled != null)
				{
					this.OnCanceled(null);
				}
			});
		}
		bool hasObjectives = false;
		GameObject objectivesTable = this.uiManager_["ObjectivesTable"];
		objectivesTable.Clear();
		if (questData["Objectives"].Count > 0)
		{
			// Each objective line is an array of parts. The row is created only at the first
			// non-empty part, so a line whose parts all evaluate empty adds no row. A part becomes
			// an icon when the atlas has a sprite by that name, a paragraph when it starts with
			// "<p>" (prefix removed), and plain text otherwise.
			foreach (SimpleJSON.JSONNode objectiveLine in questData["Objectives"].AsArray)
			{
				GameObject objectiveRow = null;
				foreach (SimpleJSON.JSONNode objectivePart in objectiveLine.AsArray)
				{
					string partText = ScriptSystem.ParseExpressionScript(objectivePart);
					if (!string.IsNullOrEmpty(partText))
					{
						if (objectiveRow == null)
						{
							objectiveRow = this.uiManager_.CreateFromTemplate(objectivesTable, "objectives");
						}
						if (this.spriteCache_.GetSprite(partText) != null)
						{
							this.uiManager_.CreateFromTemplate(objectiveRow, "objectivesIcon").SetNGUISprite(partText, false);
						}
						else if (partText.StartsWith("<p>"))
						{
							partText = partText.Remove(0, 3);
							this.uiManager_.CreateFromTemplate(objectiveRow, "objectivesParagraph").SetText(partText);
						}
						else
						{
							this.uiManager_.CreateFromTemplate(objectiveRow, "objectivesText").SetText(partText);
						}
						hasObjectives = true;
					}
				}
			}
		}
		this.uiManager_["ObjectivesTitle"].SetActive(hasObjectives);
		bool hasTimeLimit = false;
		// A Duration that evaluates to zero or less hides the time-limit panel.
		int durationDays = ScriptSystem.ToInt(ScriptSystem.ParseExpressionScript(questData["Duration"]));
		if (durationDays > 0)
		{
			hasTimeLimit = true;
			this.uiManager_["timelimit"].SetText(durationDays + " days");
		}
		this.uiManager_["timelimitPanel"].SetActive(hasTimeLimit);
		bool hasRewards = false;
		GameObject rewards = this.uiManager_["rewards"];
		rewards.Clear();
		// Gold comes first as text plus a coin, then each reward is preceded by ", " when
		// something precedes it; a count prefix such as "3x" appears only above 1.
		if (questData.Contains("GoldReward"))
		{
			hasRewards = true;
			this.uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(ScriptSystem.ParseExpressionScript(questData["GoldReward"]));
			this.uiManager_.CreateFromTemplate(rewards, "objectivesCoin");
		}
		foreach (KeyValuePair<string, SimpleJSON.JSONNode> reward in questData["Rewards"].AsObject)
		{
			if (hasRewards)
			{
				this.uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(", ");
			}
			string rewardSprite = ScriptSystem.ParseExpressionScript(reward.Key);
			int rewardCount = ScriptSystem.ToInt(ScriptSystem.ParseExpressionScript(reward.Value));
			if (rewardCount > 1)
			{
				this.uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(rewardCount + "x");
			}
			this.uiManager_.CreateFromTemplate(rewards, "objectivesIcon").SetNGUISprite(rewardSprite, false);
			hasRewards = true;
		}
		this.uiManager_["rewardPanel"].SetActive(hasRewards);
		this.uiManager_["Scroll View"].UpdateUILayout();
	}

	/// <summary>
	/// Logs an analytics event, evaluates SuccessResult, removes the quest and pops the quest
	/// screen. With goods rewards, OnHandled waits for the reward screen's confirm, and its close
	/// button is hidden; otherwise OnHandled fires at once.
	/// </summary>
	private void CompleteQuestEnd(Quest quest)
	{
		UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent("CompleteQuest", new Dictionary<string, object>{
			{ "quest", quest.ID }
		});
		string completionText = ScriptSystem.ParseExpressionScript(quest.Data["SuccessResult"]);
		Game.GameData.CurrentQuests.Remove(quest);
		ScreenManager.Current.PopScreen();
		if (quest.Data["GoodsReward"].Count > 0)
		{
			GameObject inventoryScreen = ScreenManager.Current.PushScreen("gui/inventoryui", null);
			inventoryScreen.SetJSONDataSource(quest.Data);
			inventoryScreen.FindChild("GoodsLabel").SetText("Reward");
			inventoryScreen.FindChild("close").SetActive(false);
			InventoryGUI inventoryGUI = inventoryScreen.GetComponent<InventoryGUI>();
			inventoryGUI.AddGoods(quest.Data["GoodsReward"].AsArray, false);
			inventoryGUI.OnConfirm = delegate
			{
				if (OnHandled != null)
				{
					OnHandled(completionText);
				}
			};
			ScreenManager.Current.ShowOKDialog("AcceptReward");
		}
		else if (this.OnHandled != null)
		{
			this.OnHandled(completionText);
		}
	}

	/// <summary>
	/// Returns false and does nothing when the quest is not completed, and returns true once
	/// completion has either finished or is waiting on goods selection. A required-goods condition
	/// or transfer script routes through the inventory screen, where cancelling pops that screen
	/// and notifies OnCanceled.
	/// </summary>
	private bool CompleteQuestStart(Quest quest)
	{
		if (quest.IsCompleted())
		{
			if (quest.Data.Contains("RequiredGoodsCondition") || quest.Data.Contains("OnTransferGoodsScript"))
			{
				GameObject inventoryScreen = ScreenManager.Current.PushScreen("gui/inventoryui", null);
				inventoryScreen.SetJSONDataSource(quest.Data);
				inventoryScreen.FindChild("GoodsLabel").SetText("Goods Selected");
				InventoryGUI inventoryGUI = inventoryScreen.GetComponent<InventoryGUI>();
				inventoryGUI.RequiredGoodsCondition = quest.Data["RequiredGoodsCondition"].GetString(string.Empty);
				inventoryGUI.OnTransferGoodsScript = quest.Data["OnTransferGoodsScript"].GetString(string.Empty);
				inventoryGUI.ConfirmDiscardDialog = "ConfirmReturnGoods";
				inventoryGUI.OnConfirm = delegate
				{
					CompleteQuestEnd(quest);
				};
				inventoryGUI.OnCanceled = delegate
				{
					ScreenManager.Current.PopScreen();
					if (this.OnCanceled != null)
					{
						this.OnCanceled(null);
					}
				};
				ScreenManager.Current.ShowOKDialog("SelectGoodsToCompleteQuest");
			}
			else
			{
				CompleteQuestEnd(quest);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Does nothing when Player.AcceptQuest returns false. With CompleteOnAccept, it tries to
	/// complete at once, and a started completion then takes over closing screens and notifying.
	/// Otherwise it pops this screen and sends OnHandled(null).
	/// </summary>
	private void AcceptQuest(JSONClass data)
	{
		if (Player.AcceptQuest(data["_ID_"].Value))
		{
			bool completionStarted = false;
			if (data["CompleteOnAccept"].GetBool(false))
			{
				Quest currentQuest = Player.GetCurrentQuest(data["_ID_"].Value);
				if (currentQuest != null)
				{
					completionStarted = CompleteQuestStart(currentQuest);
				}
			}
			if (!completionStarted)
			{
				ScreenManager.Current.PopScreen();
				if (this.OnHandled != null)
				{
					this.OnHandled(null);
				}
			}
		}
	}
}
