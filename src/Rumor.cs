using SimpleJSON;
using System;


/// <summary>
/// Rumors are private data the Player has in his/her GameData.  They are more complex than
/// Quests, though, as they have Locations that are not stored in the JSONNode Rumors/Data file.
/// </summary>
public class Rumor
{
    /// <summary>
    /// Day the rumor was registered as heard
    /// </summary>
    public int Day;

    /// <summary>
    /// The condition this rumor becomes known at.
    /// </summary>
    public String Condition = string.Empty;

    /// <summary>
    /// The thing talked about
    /// </summary>
    [PopulateFromScript]
    public String Speech;

    /// <summary>
    /// The image of NPC speech
    /// </summary>
    [PopulateFromScript]
    public String Image = string.Empty;

    /// <summary>
    /// The location this rumor is about
    /// </summary>
    [PopulateFromScript]
    public String Location = string.Empty;
    public String Effects = string.Empty;

    public Rumor() { }

    public Rumor(JSONClass data)
	{
        Day = Game.GameData.CurrentDay;
        Utilities.PopulateFromJson(data, this);
        //Check that the location is valid
        if (this.Location != string.Empty) 
        {
            var loc = Game.GetLocationInfo(this.Location);
            if (loc != null)
            {
                Location = loc.ID;
            }
            else
            {
                UnityEngine.Debug.LogError("Invalid Location for Rumor: " + data.ToString());
                Location = string.Empty;
            }
        }
	}

    public void FinishHearing()
    {
        Day = Game.GameData.CurrentDay;
        ScriptSystem.RunScript(Effects);
    }


}
