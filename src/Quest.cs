/*
 * Wraps a quest ID and loads its definition from Game.Quests on first access to Data. The ID
 * constructor copies attributed fields such as Duration from that definition, and completion is
 * decided by its script condition.
 */
using SimpleJSON;
using UnityEngine;

public class Quest
{
    public string ID;

    [PopulateFromScript]
    public int Duration = 1;
    
    private JSONClass data_;
    public Quest()
    {
        
    }

    public Quest(string id)
    {
        ID = id;
        // Reads Data, so ID must already be set here.
        Utilities.PopulateFromJson(Data, this);
    }

    public JSONClass Data
    {
        get
        {
            if (data_ == null)
                data_ = Game.Quests[ID].AsObject;
            return data_;
        }
    }

    public bool IsCompleted()
    {
        return ScriptSystem.CompleteAllQuests || 
            ScriptSystem.ParseCondition(
                Data["SuccessCondition"]
            );
    }
}
