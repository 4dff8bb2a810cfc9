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
		this.spriteCache_ = this.uiManager_.GetTemplate("objectivesIcon").GetComponent<UISprite>().atlas;
		JSONClass jSONDataSource = base.gameObject.GetJSONDataSource();
		if (jSONDataSource == null)
		{
			jSONDataSource = Game.Quests["MotherLove1"].AsObject;
			base.gameObject.SetJSONDataSource(jSONDataSource);
		}
		if (IsQuestFailed)
		{
		}
		else
		{
			string text = jSONDataSource["_ID_"].Value;
			Quest currentQuest = Player.GetCurrentQuest(text);
			if (currentQuest == null)
			{
				if (!Game.GameData.InitializedQuests.Contains(text))
				{
					ScriptSystem.RunScript(jSONDataSource["InitScript"]);
					Game.GameData.InitializedQuests.Add(text);
				}
				this.uiManager_["CompleteQuest"].SetActive(false);
				this.uiManager_["AcceptQuest"].SetActive(true);
				this.uiManager_["AcceptQuest"].OnClick(delegate
				{
					if (jSONDataSource["GoodsGiven"].Count > 0)
					{
						GameObject gameObject = ScreenManager.Current.PushScreen("gui/inventoryui", null);
						gameObject.FindChild("GoodsLabel").SetText("Goods Given");
						InventoryGUI component = gameObject.GetComponent<InventoryGUI>();
						component.AddGoods(jSONDataSource["GoodsGiven"].AsArray, true);
						component.OnConfirm = delegate
						{
							this.AcceptQuest(jSONDataSource);
						};
					}
					else if (!jSONDataSource["Companion"].IsNull())
					{
						Game.ShowNewCompanionScreen(Game.NPC[ScriptSystem.ParseExpressionScript(jSONDataSource["Companion"])].AsObject, delegate
						{
							this.AcceptQuest(jSONDataSource);
						}, null);
					}
					else
					{
						this.AcceptQuest(jSONDataSource);
					}
				});
			}
			else
			{
				this.uiManager_["AcceptQuest"].SetActive(false);
				this.uiManager_["CompleteQuest"].SetActive(true);
				this.uiManager_["CompleteQuest"].GetComponent<UIButton>().isEnabled = currentQuest.IsCompleted();
				this.uiManager_["CompleteQuest"].OnClick(delegate
				{
					CompleteQuestStart(currentQuest);
				});
			}
			this.uiManager_["Cancel"].OnClick(delegate
			{
				ScreenManager.Current.PopScreen();
				if (this.OnCanceled != null)
				{
					this.OnCanceled(null);
				}
			});
		}
		bool flag = false;
		GameObject gameObject2 = this.uiManager_["ObjectivesTable"];
		gameObject2.Clear();
		if (jSONDataSource["Objectives"].Count > 0)
		{
			foreach (SimpleJSON.JSONNode current in jSONDataSource["Objectives"].AsArray)
			{
				GameObject gameObject3 = null;
				foreach (SimpleJSON.JSONNode current2 in current.AsArray)
				{
					string text2 = ScriptSystem.ParseExpressionScript(current2);
					if (!string.IsNullOrEmpty(text2))
					{
						if (gameObject3 == null)
						{
							gameObject3 = this.uiManager_.CreateFromTemplate(gameObject2, "objectives");
						}
						if (this.spriteCache_.GetSprite(text2) != null)
						{
							GameObject gameObject4 = this.uiManager_.CreateFromTemplate(gameObject3, "objectivesIcon");
							gameObject4.SetNGUISprite(text2, false);
						}
						else if (text2.StartsWith("<p>"))
						{
							text2 = text2.Remove(0, 3);
							this.uiManager_.CreateFromTemplate(gameObject3, "objectivesParagraph").SetText(text2);
						}
						else
						{
							this.uiManager_.CreateFromTemplate(gameObject3, "objectivesText").SetText(text2);
						}
						flag = true;
					}
				}
			}
		}
		this.uiManager_["ObjectivesTitle"].SetActive(flag);
		bool flag2 = false;
		int @int = ScriptSystem.ToInt(ScriptSystem.ParseExpressionScript(jSONDataSource["Duration"]));
		if (@int > 0)
		{
			flag2 = true;
			this.uiManager_["timelimit"].SetText(@int + " days");
		}
		this.uiManager_["timelimitPanel"].SetActive(flag2);
		bool flag3 = false;
		GameObject gameObject5 = this.uiManager_["rewards"];
		gameObject5.Clear();
		if (jSONDataSource.Contains("GoldReward"))
		{
			flag3 = true;
			this.uiManager_.CreateFromTemplate(gameObject5, "objectivesText").SetText(ScriptSystem.ParseExpressionScript(jSONDataSource["GoldReward"]));
			this.uiManager_.CreateFromTemplate(gameObject5, "objectivesCoin");
		}
		foreach (KeyValuePair<string, SimpleJSON.JSONNode> current3 in jSONDataSource["Rewards"].AsObject)
		{
			if (flag3)
			{
				this.uiManager_.CreateFromTemplate(gameObject5, "objectivesText").SetText(", ");
			}
			string text3 = ScriptSystem.ParseExpressionScript(current3.Key);
			int int2 = ScriptSystem.ToInt(ScriptSystem.ParseExpressionScript(current3.Value));
			if (int2 > 1)
			{
				this.uiManager_.CreateFromTemplate(gameObject5, "objectivesText").SetText(int2 + "x");
			}
			GameObject gameObject6 = this.uiManager_.CreateFromTemplate(gameObject5, "objectivesIcon");
			gameObject6.SetNGUISprite(text3, false);
			flag3 = true;
		}
		this.uiManager_["rewardPanel"].SetActive(flag3);
		this.uiManager_["Scroll View"].UpdateUILayout();
	}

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
			GameObject gameObject = ScreenManager.Current.PushScreen("gui/inventoryui", null);
			gameObject.SetJSONDataSource(quest.Data);
			gameObject.FindChild("GoodsLabel").SetText("Reward");
			gameObject.FindChild("close").SetActive(false);
			InventoryGUI component = gameObject.GetComponent<InventoryGUI>();
			component.AddGoods(quest.Data["GoodsReward"].AsArray, false);
			component.OnConfirm = delegate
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

	private bool CompleteQuestStart(Quest quest)
	{
		if (quest.IsCompleted())
		{
			if (quest.Data.Contains("RequiredGoodsCondition") || quest.Data.Contains("OnTransferGoodsScript"))
			{
				GameObject gameObject = ScreenManager.Current.PushScreen("gui/inventoryui", null);
				gameObject.SetJSONDataSource(quest.Data);
				gameObject.FindChild("GoodsLabel").SetText("Goods Selected");
				InventoryGUI component = gameObject.GetComponent<InventoryGUI>();
				component.RequiredGoodsCondition = quest.Data["RequiredGoodsCondition"].GetString(string.Empty);
				component.OnTransferGoodsScript = quest.Data["OnTransferGoodsScript"].GetString(string.Empty);
				component.ConfirmDiscardDialog = "ConfirmReturnGoods";
				component.OnConfirm = delegate
				{
					CompleteQuestEnd(quest);
				};
				component.OnCanceled = delegate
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

	private void AcceptQuest(JSONClass data)
	{
		if (Player.AcceptQuest(data["_ID_"].Value))
		{
			bool flag = false;
			if (data["CompleteOnAccept"].GetBool(false))
			{
				Quest currentQuest = Player.GetCurrentQuest(data["_ID_"].Value);
				if (currentQuest != null)
				{
					flag = CompleteQuestStart(currentQuest);
				}
			}
			if (!flag)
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
