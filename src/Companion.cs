/*
 * Tracks a recruitable NPC by ID and the location where it was last left, reading its definition
 * lazily from Game.NPC. JoinParty and LeaveParty switch the active companion in the game data.
 * Each then recomputes the current location's prices, which pick up this companion's
 * LocationModifier.
 */
using UnityEngine;

/// <summary>
/// Represents the dynamic data of having an NPC following you around
/// </summary>
public class Companion
{
    public string ID;
    public string LocationID;

    private SimpleJSON.JSONClass data_;
    public SimpleJSON.JSONClass Data
    {
        get
        {
            // ReferenceEquals tests the actual reference and sidesteps any equality overload on
            // the JSON type, so the lookup runs only until a node is cached.
            if (ReferenceEquals(data_, null))
            {
                data_ = Game.NPC[ID].AsObject;
            }
            return data_;
        }
    }

    public string SpriteID
    {
        get
        {
            return ScriptSystem.ParseExpressionScript(Data["Prefab"]);
        }
    }

    /// <summary>
    /// Modifiers applied when this character follows you around
    /// </summary>
    public LocationModifier Modifiers
    {
        get
        {
            // Built fresh from the JSON on every read, so edits to the returned object are not
            // kept.
            LocationModifier modifier = new LocationModifier();
            Utilities.PopulateFromJson(Data["LocationModifier"].AsObject, modifier);
            return modifier;
        }
    }

    // populate with default for initialization //
    public Companion() {}

    public Companion(string id, string locationID)
    {
        ID = id;
        data_ = Game.NPC[ID].AsObject;
        LocationID = locationID;
    }

    public static void JoinParty(string id)
    {
        Companion comp = null;
        // Reuses an existing record, so a rejoining companion keeps its stored data; only a first
        // join creates one at the current location.
        Game.GameData.Companions.TryGetValue(id, out comp);

        if (comp == null)
        {
            comp = new Companion(id, Game.CurrentLocation);
            Game.GameData.Companions.Add(id, comp);
        }
        Game.GameData.CompanionID = id;

        Game.CurrentLocationInfo.UpdatePrices(); // this will setup modifiers //
    }

    public static void LeaveParty()
    {
        Companion comp = null;
        if (Game.GameData.Companions.TryGetValue(Game.GameData.CompanionID, out comp))
        {
            // Records where the companion was dropped off before the ID is cleared.
            comp.LocationID = Game.CurrentLocation;
        }

        Game.GameData.CompanionID = string.Empty;

        Game.CurrentLocationInfo.UpdatePrices(); // this will setup modifiers //
    }
}
