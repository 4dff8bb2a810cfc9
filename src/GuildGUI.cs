/*
 * Drives the guild assignments screen. PopulateQuests rebuilds two lists: the player's current
 * guild quests and the new quests offered here. Selecting an item calls ShowQuest, which stores
 * that quest's data in currentQuestData_ and fills the detail panel. The Accept and Complete
 * buttons are wired once in Start and act on whatever currentQuestData_ holds when clicked, so a
 * quest must be shown before either is pressed. Accepting or completing may first pass through a
 * companion screen or the inventory screen, whose callbacks finish the action. Each change to the
 * quest list ends by calling PopulateQuests again, which selects the first item anew.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class GuildGUI : GUIManagerComponent
{
    /// <summary>
    /// Data of the quest last passed to ShowQuest, read by the button handlers, AcceptQuest and
    /// HandleCompleteQuest. It stays unset until ShowQuest runs.
    /// </summary>
    private JSONClass currentQuestData_;
    /// <summary>
    /// Atlas of the objectivesIcon template. Code tests a parsed string against it to decide
    /// whether that string is drawn as an icon or as text.
    /// </summary>
    private UIAtlas spriteCache_;

    void Start()
    {
        Tutorial.ShowTutorial("TutorialAssignments");
        // The atlas must be cached before PopulateQuests, because PopulateQuestIcon reads
        // spriteCache_.
        spriteCache_ = uiManager_.GetTemplate("objectivesIcon").GetComponent<UISprite>().atlas;
        PopulateQuests();

        uiManager_["AcceptQuest"].OnClick(() =>
        {
            // The assignment cap is checked first, so a full list blocks every quest, including
            // those with a companion or given goods.
            if (Player.CurrentAssignmentsCount() >= Player.MaxAssignments)
            {
                ScreenManager.Current.ShowOKDialog("MaxAssignmentsReached");
            }
            else if (!currentQuestData_["Companion"].IsNull())
            {
                // The Companion value is run as an expression script, and its result keys into
                // Game.NPC. The quest is accepted only from the companion screen's callback.
                var companion = Game.NPC[ScriptSystem.ParseExpressionScript(currentQuestData_["Companion"])].AsObject;
                Game.ShowNewCompanionScreen(companion, () =>
                {
                    AcceptQuest();
                }, null);
            }
            else if (currentQuestData_["GoodsGiven"].Count == 0)
            {
                // With no goods to hand over, the quest is accepted at once.
                AcceptQuest();
            }
            else
            {
                // Otherwise the given goods are loaded into the inventory screen, and acceptance
                // waits for that screen's OnConfirm.
                var screen = ScreenManager.Current.PushScreen("gui/inventoryui");
                var inventoryUI = screen.GetComponent<InventoryGUI>();
                inventoryUI.AddGoods(currentQuestData_["GoodsGiven"].AsArray, true);
                inventoryUI.OnConfirm = () =>
                {
                    AcceptQuest();
                };
            }
        });

        uiManager_["CompleteQuest"].OnClick(() =>
        {
            HandleCompleteQuest();
        });
    }

    void HandleCompleteQuest()
    {
        // Looks up the player's active quest by the shown quest's ID. Nothing happens unless that
        // quest reports IsCompleted.
        var quest = Player.GetCurrentQuest(currentQuestData_["_ID_"].Value);
        if (quest.IsCompleted())
        {
            // If either key is present, completion waits for the player to choose goods in the
            // inventory screen. A missing key is passed on as an empty string through the
            // GetString default.
            if (quest.Data.Contains("RequiredGoodsCondition") || quest.Data.Contains("OnTransferGoodsScript"))
            {
                var screen = ScreenManager.Current.PushScreen("gui/inventoryui");
                screen.FindChild("GoodsLabel").SetText("Goods Selected");
                var inventoryUI = screen.GetComponent<InventoryGUI>();
                inventoryUI.RequiredGoodsCondition = quest.Data["RequiredGoodsCondition"].GetString(string.Empty);
                inventoryUI.OnTransferGoodsScript = quest.Data["OnTransferGoodsScript"].GetString(string.Empty);
                inventoryUI.ConfirmDiscardDialog = "ConfirmReturnGoods";
                inventoryUI.OnConfirm = () =>
                {
                    CompleteQuest(quest);
                };
                ScreenManager.Current.ShowOKDialog("SelectGoodsToCompleteQuest");
            }
            else
            {
                CompleteQuest(quest);
            }
        }
    }

    void CompleteQuest(Quest quest)
    {
        // Both the saved counter and the script variable @guild_quest_completed are increased, so
        // the two stay in step.
        Game.GameData.GuildQuestsCompleted++;
        ScriptSystem.RunScript("@guild_quest_completed = @guild_quest_completed + 1");
        // GoldFromAssignment is true only while SuccessResult is evaluated. The resulting text
        // becomes the body of the completion dialog.
        ScriptSystem.GoldFromAssignment = true;
        var result = ScriptSystem.ParseExpressionScript(quest.Data["SuccessResult"]);
        ScriptSystem.GoldFromAssignment = false;
        // The quest is removed before PopulateQuests, so it drops out of the current list.
        Game.GameData.CurrentQuests.Remove(quest);
        PopulateQuests();
        // The overdue-loan reminder appears only after the player dismisses the completion dialog.
        ScreenManager.Current.ShowOKDialog(ScriptSystem.ParseExpressionScript(quest.Data["TitleText"]), result, () =>
        {
            if (Loan.HaveOverdueLoan())
            {
                ScreenManager.Current.ShowOKDialog("GuildQuestCompleteRepayLoan");
            }
        });
    }

    void AcceptQuest()
    {
        // Nothing further happens when Player.AcceptQuest returns false.
        if (Player.AcceptQuest(currentQuestData_["_ID_"].Value))
        {
            // Quests flagged CompleteOnAccept go straight to completion, which still requires the
            // accepted quest to report IsCompleted.
            if (currentQuestData_["CompleteOnAccept"].GetBool(false))
            {
                HandleCompleteQuest();
            }
            PopulateQuests();
            ScreenManager.Current.ShowOKDialog("QuestAccepted");
        }
    }

    /// <summary>
    /// Sets the list icon from the first entry, across objectives in order, whose parsed text names
    /// a sprite in the cached atlas. If no entry matches, the template's icon is left unchanged.
    /// </summary>
    void PopulateQuestIcon(GameObject questItem, JSONClass data)
    {
        if (data["Objectives"].Count > 0)
        {
            foreach (JSONNode objective in data["Objectives"].AsArray)
            {
                foreach (JSONNode entry in objective.AsArray)
                {
                    var spriteName = ScriptSystem.ParseExpressionScript(entry);
                    if (spriteCache_.GetSprite(spriteName) != null)
                    {
                        questItem.FindChild("QuestIcon").SetNGUISprite(spriteName, false);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the detail panel in three sections: objectives, time limit and rewards. Each
    /// section's panel is hidden when it has nothing to show.
    /// </summary>
    void PopulateObjectives(JSONClass data, bool isCompleted)
    {
        bool hasObjectives = false;
        var objectivesTable = uiManager_["ObjectivesTable"];
        objectivesTable.Clear();
        if (data["Objectives"].Count > 0)
        {
            foreach (JSONNode objective in data["Objectives"].AsArray)
            {
                // Each objective array becomes one row. The row is created lazily, so an objective
                // whose entries all evaluate to empty adds no row.
                GameObject row = null;
                foreach (JSONNode entry in objective.AsArray)
                {
                    var text = ScriptSystem.ParseExpressionScript(entry);
                    if (!string.IsNullOrEmpty(text))
                    {
                        if (row == null)
                        {
                            row = uiManager_.CreateFromTemplate(objectivesTable, "objectives");
                        }
                        // A sprite-name match takes priority over the paragraph and text cases.
                        if (spriteCache_.GetSprite(text) != null)
                        {
                            uiManager_.CreateFromTemplate(row, "objectivesIcon").SetNGUISprite(text, false);
                        }
                        else if (text.StartsWith("<p>"))
                        {
                            // The "<p>" marker is stripped, so "<p>Find the map" becomes the
                            // paragraph "Find the map".
                            text = text.Remove(0, 3);
                            uiManager_.CreateFromTemplate(row, "objectivesParagraph").SetText(text);
                        }
                        else
                        {
                            uiManager_.CreateFromTemplate(row, "objectivesText").SetText(text);
                        }
                        hasObjectives = true;
                    }
                }
            }
        }
        uiManager_["ObjectivesTitle"].SetActive(hasObjectives);

        bool hasTimeLimit = false;
        // Duration is evaluated as a script. A value of 7 shows "7 days", while zero or a negative
        // value hides the panel.
        int duration = ScriptSystem.ToInt(ScriptSystem.ParseExpressionScript(data["Duration"]));
        if (duration > 0)
        {
            hasTimeLimit = true;
            uiManager_["timelimit"].SetText(duration + " days");
        }
        uiManager_["timelimitPanel"].SetActive(hasTimeLimit);

        bool hasRewards = false;
        var rewards = uiManager_["rewards"];
        rewards.Clear();
        if (data.Contains("GoldReward"))
        {
            hasRewards = true;
            float gold = ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(data["GoldReward"]));
            // Only completed quests show gold scaled by the location's GuildRewardModifier and
            // rounded. For example, 100 gold with a modifier of 1.5 shows 150, while other quests
            // show the base amount.
            if (isCompleted)
            {
                var modifier = Game.CurrentLocationInfo.GetLocationModifier();
                gold = Mathf.RoundToInt(gold * modifier.GuildRewardModifier);
            }
            uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(gold.ToString());
            uiManager_.CreateFromTemplate(rewards, "objectivesCoin");
        }
        if (data["Rewards"].Count > 0)
        {
            foreach (KeyValuePair<string, JSONNode> reward in data["Rewards"].AsObject)
            {
                // A ", " separator goes before every reward after the first item shown, including
                // after the gold entry.
                if (hasRewards)
                {
                    uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(", ");
                }
                var spriteName = ScriptSystem.ParseExpressionScript(reward.Key);
                int amount = ScriptSystem.ToInt(ScriptSystem.ParseExpressionScript(reward.Value));
                // An amount of 1 or less shows only the icon. An amount of 3 shows "3x" followed
                // by the icon.
                if (amount > 1)
                {
                    uiManager_.CreateFromTemplate(rewards, "objectivesText").SetText(amount + "x");
                }
                uiManager_.CreateFromTemplate(rewards, "objectivesIcon").SetNGUISprite(spriteName, false);
                hasRewards = true;
            }
        }
        uiManager_["rewardPanel"].SetActive(hasRewards);
    }

    void ShowQuest(JSONClass data, bool isCompleted)
    {
        // Stored first, so the Accept and Complete handlers act on this quest.
        currentQuestData_ = data;
        uiManager_["QuestBody"].SetJSONDataSource(data);
        PopulateObjectives(data, isCompleted);
        uiManager_["QuestBody"].UpdateUILayout();
    }

    void PopulateQuests()
    {
        var modifier = Game.CurrentLocationInfo.GetLocationModifier();
        GameObject firstItem = null;
        var currentAssignments = uiManager_["currentAssignments"];
        currentAssignments.Clear();
        int count = 0;
        // Only quests flagged IsGuildQuest are listed and counted. The count feeds the
        // "count/MaxAssignments" label.
        foreach (Quest currentQuest in Game.GameData.CurrentQuests)
        {
            // Copied into a loop-local so each toggle closure keeps its own quest.
            var quest = currentQuest;
            var data = quest.Data.AsObject;
            if (!data["IsGuildQuest"].GetBool(false))
                continue;

            count++;
            bool isCompleted = quest.IsCompleted();
            var questItem = uiManager_.CreateFromTemplate(currentAssignments, "questItem");
            questItem.FindChild("Completed").SetActive(isCompleted);
            questItem.SetJSONDataSource(data);
            PopulateQuestIcon(questItem, data);
            // For a completed quest in a location whose modifier is not 1, the list's GoldReward
            // label is replaced with the scaled, rounded amount so it matches the detail panel.
            if (isCompleted && modifier.GuildRewardModifier != 1f && data.Contains("GoldReward"))
            {
                float gold = ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(data["GoldReward"])) * modifier.GuildRewardModifier;
                questItem.FindChild("GoldReward").SetText(Mathf.RoundToInt(gold).ToString());
            }
            questItem.OnToggle(() =>
            {
                if (questItem.GetComponent<UIToggle>().value)
                {
                    ShowQuest(data, isCompleted);
                    uiManager_["AcceptQuest"].SetActive(false);
                    uiManager_["CompleteQuest"].SetActive(isCompleted);
                    uiManager_["AbandonQuest"].SetActive(!isCompleted);
                    // Clearing first leaves only the selected quest's handler on the shared
                    // Abandon button. Without it, each selection would add another handler.
                    uiManager_["AbandonQuest"].ClearOnClick();
                    uiManager_["AbandonQuest"].OnClick(() =>
                    {
                        ScreenManager.Current.ShowOKCancelDialog("ConfirmAbandonAssignment", () =>
                        {
                            // Abandoning shows the quest's FailureResult text, removes the quest
                            // and rebuilds both lists.
                            ScreenManager.Current.ShowOKDialog("Assignment Abandoned", ScriptSystem.ParseExpressionScript(data["FailureResult"]), null);
                            Game.GameData.CurrentQuests.Remove(quest);
                            PopulateQuests();
                        }, null);
                    });
                }
            });
            if (firstItem == null)
            {
                firstItem = questItem;
            }
        }
        uiManager_["currentAssignmentCount"].SetText(count + "/" + Player.MaxAssignments);

        var availableAssignments = uiManager_["availableAssignments"];
        availableAssignments.Clear();
        // Refilled below with the ID of each offered quest, so it matches the available list.
        Game.CurrentLocationInfo.CurrentGuildQuests.Clear();
        foreach (JSONNode node in Game.GetNewGuildQuests())
        {
            var data = node.AsObject;
            var questItem = uiManager_.CreateFromTemplate(availableAssignments, "questItem");
            questItem.SetJSONDataSource(data);
            PopulateQuestIcon(questItem, data);
            questItem.OnToggle(() =>
            {
                if (questItem.GetComponent<UIToggle>().value)
                {
                    ShowQuest(data, false);
                    uiManager_["AcceptQuest"].SetActive(true);
                    uiManager_["CompleteQuest"].SetActive(false);
                    uiManager_["AbandonQuest"].SetActive(false);
                }
            });
            Game.CurrentLocationInfo.CurrentGuildQuests.Add(data.ID);
            if (firstItem == null)
            {
                firstItem = questItem;
            }
        }

        // The first item is the first current guild quest, or the first offered quest when there
        // are none. Turning its toggle on leaves a quest selected after every rebuild.
        if (firstItem != null)
        {
            firstItem.GetComponent<UIToggle>().Set(true);
        }
        uiManager_["QuestScrollView"].UpdateUILayout();
    }
}
