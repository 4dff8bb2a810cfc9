/*
 * Holds one location's market state: its JSON data is loaded lazily and cached, each good's entry
 * gets defaults filled in from the global cargo data, and buy and sell prices come from
 * multiplying companion, perk, town, per-good and global modifiers. The constructor rolls a random
 * number and then calls InitAfterLoad, which must run before UpdatePrices because UpdatePrices
 * indexes GoodPriceModifiers by every good in GoodInfos. GenerateGoodsInfo refreshes prices and
 * then rebuilds the produced and in-demand lists. UpdateGoodsInfo does the same but keeps only
 * entries that were already listed. LocationModifier combines modifiers field by field through
 * multiplication, starting from 1.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Holds all location information for the game.
/// </summary>
public class LocationInfo
{
    /// <summary>
    /// Null until Data is first read. After that, Data returns this same object without loading it
    /// again.
    /// </summary>
    private SimpleJSON.JSONClass cacheData_;
    
    /// <summary>
    /// Id of the location
    /// </summary>
    public string ID;
    
    /// <summary>
    /// The prices of the products of this town's market place.
    /// </summary>
    public List<PriceModifier> TownPriceModifier = new List<PriceModifier>();
    
    /// <summary>
    /// The prices of the buy options of this town's market place.
    /// </summary>
    public List<PriceModifier> TownBuyPriceModifier = new List<PriceModifier>();

    /// <summary>
    /// A dictionary of goods to their current information.
    /// </summary>
    public Dictionary<string, GoodInfo> GoodInfos = new Dictionary<string, GoodInfo>();
    
    /// <summary>
    /// Town-specific script variables.
    /// </summary>
    public Dictionary<string, string> ScriptVariables = new Dictionary<string, string>();
    
    /// <summary>
    /// The known local modifiers for each good.
    /// </summary>
    public Dictionary<string, List<PriceModifier>> GoodPriceModifiers = new Dictionary<string, List<PriceModifier>>();

    /// <summary>
    /// A list of goods that can be bought by the player at this location.
    /// </summary>
    public List<string> GoodsProduced = new List<string>();
    
    /// <summary>
    /// A list of goods that are in demand by this town.
    /// </summary>
    public List<string> GoodsInDemand = new List<string>();
    
    /// <summary>
    /// A list of the current guild quests at this town.
    /// </summary>
    public List<string> CurrentGuildQuests = new List<string>();

    /// <summary>
    /// A list of the perks that apply to this location.
    /// </summary>
    public List<string> Perks = new List<string>();
    
    /// <summary>
    /// The level of the town on the current day.
    /// </summary>
    public int LocationState;
    
    /// <summary>
    /// How many times the player has visited this town.
    /// </summary>
    public int Visited;
    
    /// <summary>
    /// The rank of the town.
    /// </summary>
    public int Rank;
    
    /// <summary>
    /// How much gold the player spent on goods at this town.
    /// </summary>
    public int GoldSpentForGoods;
    
    /// <summary>
    /// How much gold the player earned in this town.
    /// </summary>
    public int GoldEarned;
    
    /// <summary>
    /// How much gold the player spent for repairs at this town.
    /// </summary>
    public int GoldSpentForRepairs;
    
    /// <summary>
    /// How much gold the player spent on equipments at this town.
    /// </summary>
    public int GoldSpentForEquipments;
    
    /// <summary>
    /// How much gold the player spent on wagons.
    /// </summary>
    public int GoldSpentForWagons;
    
    /// <summary>
    /// Random number rolled when the location is created.
    /// </summary>
    public int LocationRandom;
    
    /// <summary>
    /// Whether perk modifier is current. Boolean used for caching.
    /// </summary>
    public bool IsPerkModifierCurrent;
    
    /// <summary>
    /// The current modifier from perks.
    /// </summary>
    private LocationModifier modifierFromPerks_;
    
    /// <summary>
    /// Leaves ID unset and runs no initialization. ID must be assigned before Data, Name or
    /// InitAfterLoad are used, because they build the data path from it.
    /// </summary>
    public LocationInfo()
    {
    }

    public LocationInfo(string locationName)
    {
        ID = locationName;
        // Rolled once, when the location is created, and stored with the location.
        LocationRandom = TDMath.Random(1000000);
        // Must come after ID is set, since InitAfterLoad reads Data, whose path is built from ID.
        InitAfterLoad();
    }

    public SimpleJSON.JSONClass Data
    {
        get
        {
            // A null result from the loader is not cached, so a failed load is retried on the next
            // access.
            if (cacheData_ == null)
            {
                cacheData_ = Utilities.LoadJsonClass("data/locations/" + ID);
            }
            return cacheData_;
        }
    }

    public string Name
    {
        get
        {
            // The display name comes from the location data's NameText field, not from ID.
            return Data["NameText"].Value;
        }
    }

    /// <summary>
    /// Can run again on an existing instance: only goods missing from GoodInfos get a new GoodInfo,
    /// so counts and modifiers already held are left alone. Missing JSON fields are still filled
    /// from the cargo defaults each time.
    /// </summary>
    public void InitAfterLoad()
    {
        SimpleJSON.JSONNode goodsData = Data["Goods"];
        foreach (KeyValuePair<string, SimpleJSON.JSONNode> cargo in Game.Cargo.AsObject)
        {
            SimpleJSON.JSONNode goodData = goodsData[cargo.Key];
            // When the location's data has no entry for a good, the global cargo entry is used for
            // the whole good, so the fallbacks below find its fields already present.
            if (goodData.IsNull())
            {
                goodsData[cargo.Key] = cargo.Value;
                goodData = cargo.Value;
            }
            if (goodData["MaxDemand"].IsNull())
            {
                goodData["MaxDemand"] = cargo.Value["MaxDemand"];
            }
            if (goodData["Inelasticity"].IsNull())
            {
                goodData["Inelasticity"] = cargo.Value["Inelasticity"];
            }
            if (goodData["Replenishment"].IsNull())
            {
                goodData["Replenishment"] = cargo.Value["Replenishment"];
            }
            if (goodData["Consumption"].IsNull())
            {
                goodData["Consumption"] = cargo.Value["Consumption"];
            }
            // GoodInfos and GoodPriceModifiers gain keys together in this branch and must stay in
            // step. Add throws if GoodPriceModifiers already holds a key that GoodInfos lacks.
            if (!GoodInfos.ContainsKey(cargo.Key))
            {
                GoodInfo goodInfo = new GoodInfo();
                GoodInfos.Add(cargo.Key, goodInfo);
                goodInfo.MaxCharges = cargo.Value["MaxCharges"].GetInt(-1);
                if (!goodData.IsNull())
                {
                    // A value of -1 marks the modifier as unset.
                    // LocationWaypoint.CalculateGoodsPriceModifiers later replaces any value that
                    // is not above 0.
                    goodInfo.PriceModifier = goodData["PriceModifier"].GetFloat(-1f);
                }
                float replenishment = ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(goodData["Replenishment"]));
                int maxSupply = goodData["MaxSupply"].GetInt(0);
                // The shop sells a good only if the data's condition script holds and MaxSupply is
                // positive. It also produces the good only if replenishment is positive as well.
                goodInfo.CanBeSoldByShop = (ScriptSystem.ParseCondition(goodData["Condition"]) && maxSupply > 0);
                goodInfo.IsProducedAndSoldByShop = (goodInfo.CanBeSoldByShop && replenishment > 0f);
                if (goodInfo.IsProducedAndSoldByShop)
                {
                    // Stock starts at 80 percent of the unmodified MaxSupply; for example, a
                    // MaxSupply of 50 gives a Quantity of 40.
                    goodInfo.Quantity = maxSupply * 0.8f;
                }
                goodInfo.IsEquipment = cargo.Value["Equippable"].GetBool(false);
                goodInfo.IsQuestItem = cargo.Value["IsQuestItem"].GetBool(false);
                GoodPriceModifiers.Add(cargo.Key, new List<PriceModifier>());
            }
        }
    }

    public bool IsProducing(string goodName)
    {
        // Throws KeyNotFoundException for a good that InitAfterLoad never added.
        return GoodInfos[goodName].IsProducedAndSoldByShop;
    }

    /// <summary>
    /// Builds a fresh modifier from the current companion's modifiers and the location's perk
    /// modifiers. The perk product is cached and is rebuilt only while IsPerkModifierCurrent is
    /// false.
    /// </summary>
    public LocationModifier GetLocationModifier()
    {
        LocationModifier locationModifier = new LocationModifier();
        if (Player.CurrentCompanion != null)
        {
            locationModifier *= Player.CurrentCompanion.Modifiers;
        }
        // Nothing in this class sets the flag back to false. Changing Perks therefore has no
        // effect on prices until something clears the flag.
        if (!IsPerkModifierCurrent)
        {
            LocationModifier perksModifier = new LocationModifier();
            foreach (string perk in Perks)
            {
                // Each perk name is looked up in Game.Perks, and its LocationModifier node is
                // parsed and multiplied in. With no perks, the result stays at the neutral
                // defaults.
                perksModifier *= new LocationModifier(Game.Perks[perk]["LocationModifier"]);
            }
            modifierFromPerks_ = perksModifier;
            IsPerkModifierCurrent = true;
        }
        // operator * returns a new object, so callers can't alter the cached perk modifier through
        // the returned value.
        return locationModifier * modifierFromPerks_;
    }

    /// <summary>
    /// For each good, this multiplies the town-wide, per-location and global price-modifier lists
    /// into single factors. It then recomputes the shop flags using the modified supply and prices
    /// the good through one of three cases: equipment, goods the shop sells, and goods the shop
    /// only buys.
    /// </summary>
    public void UpdatePrices()
    {
        LocationModifier locationModifier = GetLocationModifier();
        foreach (KeyValuePair<string, GoodInfo> good in GoodInfos)
        {
            float townBuyModifier = 1f;
            float localGoodModifier = 1f;
            float globalGoodModifier = 1f;
            float townModifier = 1f;
            GoodModifier goodModifier = null;
            locationModifier.GoodModifiers.TryGetValue(good.Key, out goodModifier);
            // Goods without their own entry in the combined modifier get a default-constructed
            // GoodModifier, so the multiplications below need no null checks.
            if (goodModifier == null)
            {
                goodModifier = new GoodModifier();
            }
            foreach (PriceModifier priceModifier in TownBuyPriceModifier)
            {
                townBuyModifier *= priceModifier.Modifier;
            }
            foreach (PriceModifier priceModifier in TownPriceModifier)
            {
                townModifier *= priceModifier.Modifier;
            }
            foreach (PriceModifier priceModifier in GoodPriceModifiers[good.Key])
            {
                localGoodModifier *= priceModifier.Modifier;
            }
            // The global GoodPriceModifiers dictionary must also hold every good key, or this
            // indexer throws.
            foreach (PriceModifier priceModifier in Game.GameData.GoodPriceModifiers[good.Key])
            {
                globalGoodModifier *= priceModifier.Modifier;
            }
            SimpleJSON.JSONNode goodData = Data["Goods"][good.Key];
            SimpleJSON.JSONNode cargoData = Game.Cargo[good.Key];
            GoodInfo goodInfo = good.Value;
            float basePrice = cargoData["Price"].GetFloat(0f);
            float replenishment = ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(goodData["Replenishment"]));
            // Supply is scaled by the location and per-good supply modifiers here. The flags below
            // can therefore differ from the ones InitAfterLoad set from the raw MaxSupply.
            float maxSupply = goodData["MaxSupply"].GetInt(0) * locationModifier.SupplyModifier * goodModifier.SupplyModifier;
            goodInfo.CanBeSoldByShop = (ScriptSystem.ParseCondition(goodData["Condition"]) && maxSupply > 0f);
            goodInfo.IsProducedAndSoldByShop = (goodInfo.CanBeSoldByShop && replenishment > 0f);
            // Equipment ignores stock, the town lists and the global price modifier. With a base
            // price of 200 and an equipment modifier of 1, SellPrice is 150 and BuyPrice is 200,
            // both rounded to the nearest integer.
            if (goodInfo.IsEquipment)
            {
                goodInfo.CalculatedSellModifier = 0.75f * locationModifier.EquipmentPriceModifier;
                goodInfo.SellPrice = Mathf.RoundToInt(basePrice * goodInfo.CalculatedSellModifier);
                goodInfo.CalculatedBuyModifier = 1f * locationModifier.EquipmentPriceModifier;
                goodInfo.BuyPrice = Mathf.RoundToInt(basePrice * goodInfo.CalculatedBuyModifier);
            }
            else if (goodInfo.CanBeSoldByShop)
            {
                // The shortage below maxSupply raises the price. For example, maxSupply 100,
                // Quantity 40 and Inelasticity 2 give 1 + 60/2/100*0.75 = 1.225. A full or
                // overfull stock gives 1, and an empty stock with Inelasticity 1 gives 1.75.
                float scarcityModifier = 1f + Mathf.Max(0f, maxSupply - goodInfo.Quantity) / goodData["Inelasticity"].GetFloat(1f) / maxSupply * 0.75f;
                goodInfo.CalculatedBuyModifier = locationModifier.BuyPriceModifier * goodModifier.BuyPriceModifier * townModifier * goodInfo.PriceModifier * scarcityModifier * localGoodModifier * globalGoodModifier * townBuyModifier;
                // Clamped at 0, because the product can go negative, for example while
                // PriceModifier still holds the unset value of -1.
                goodInfo.CalculatedBuyModifier = Mathf.Max(0f, goodInfo.CalculatedBuyModifier);
                // The shop buys this good back at half the modifier it sells at.
                goodInfo.CalculatedSellModifier = goodInfo.CalculatedBuyModifier * 0.5f;
                goodInfo.BuyPrice = (int)(basePrice * Game.GameData.GlobalPriceModifier * goodInfo.CalculatedBuyModifier);
                // The cast above truncates, and the shop's selling price is then kept at 1 or
                // more. SellPrice has no such floor and can be 0.
                goodInfo.BuyPrice = Mathf.Max(1, goodInfo.BuyPrice);
                goodInfo.SellPrice = (int)(basePrice * Game.GameData.GlobalPriceModifier * goodInfo.CalculatedSellModifier);
            }
            else
            {
                float maxDemand = goodData["MaxDemand"].GetFloat(5f);
                maxDemand = maxDemand * locationModifier.DemandModifier * goodModifier.DemandModifier;
                // Demand falls as stock grows. For example, maxDemand 5, Quantity 2 and
                // Inelasticity 1 give (5 - 2)/5 = 0.6, and a Quantity of 5 or more gives 0.
                float demandModifier = Mathf.Clamp(maxDemand - goodInfo.Quantity / goodData["Inelasticity"].GetFloat(1f), 0f, maxDemand) / maxDemand;
                // Both modifiers get the same value, and townBuyModifier is not applied. BuyPrice
                // is not assigned in this case, so it keeps whatever value it had before.
                goodInfo.CalculatedBuyModifier = (goodInfo.CalculatedSellModifier = locationModifier.SellPriceModifier * goodModifier.SellPriceModifier * townModifier * goodInfo.PriceModifier * demandModifier * localGoodModifier * globalGoodModifier);
                goodInfo.SellPrice = (int)(basePrice * Game.GameData.GlobalPriceModifier * goodInfo.CalculatedSellModifier);
            }
        }
    }

    /// <summary>
    /// Snapshots the current lists before GenerateGoodsInfo clears them in place. It then keeps
    /// only old entries that still qualify, in their old order, so goods that newly qualify are not
    /// added.
    /// </summary>
    public void UpdateGoodsInfo()
    {
        List<string> knownProduced = (from item in GoodsProduced
                                   select (string)item.Clone()).ToList<string>();
        List<string> knownInDemand = (from item in GoodsInDemand
                                    select (string)item.Clone()).ToList<string>();
        GenerateGoodsInfo();
        int i = 0;
        // The index advances only when nothing is removed, because RemoveAt shifts the next
        // element into slot i.
        while (i < knownProduced.Count)
        {
            if (!GoodsProduced.Contains(knownProduced[i]))
            {
                knownProduced.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        int j = 0;
        while (j < knownInDemand.Count)
        {
            if (!GoodsInDemand.Contains(knownInDemand[j]))
            {
                knownInDemand.RemoveAt(j);
            }
            else
            {
                j++;
            }
        }
        // The list objects are replaced, not refilled, so references to the old lists held
        // elsewhere don't see the result.
        GoodsProduced = knownProduced;
        GoodsInDemand = knownInDemand;
    }

    public void GenerateGoodsInfo()
    {
        // Must run first, because the produced flag and CalculatedSellModifier checked below are
        // set by UpdatePrices.
        UpdatePrices();
        GoodsProduced.Clear();
        GoodsInDemand.Clear();
        foreach (KeyValuePair<string, GoodInfo> good in GoodInfos)
        {
            if (good.Value.IsProducedAndSoldByShop)
            {
                GoodsProduced.Add(good.Key);
            }
            if (!good.Value.IsEquipment)
            {
                if (!good.Value.IsQuestItem)
                {
                    // Equipment and quest items are never listed as in demand. Goods at or above
                    // the high-demand factor are inserted at the front, so they come before the
                    // ordinary in-demand goods, in reverse of the dictionary's iteration order.
                    if (good.Value.CalculatedSellModifier >= Game.GoodInDemandFactor)
                    {
                        if (good.Value.CalculatedSellModifier >= Game.GoodInHighDemandFactor)
                        {
                            GoodsInDemand.Insert(0, good.Key);
                        }
                        else
                        {
                            GoodsInDemand.Add(good.Key);
                        }
                    }
                }
            }
        }
    }
}
/// <summary>
/// All factors start at 1, so a default instance leaves any product unchanged. This is what lets
/// GetLocationModifier start from new LocationModifier().
/// </summary>
public class LocationModifier
{
    /// <summary>
    /// Per-good modifiers, keyed by good ID, looked up by UpdatePrices.
    /// </summary>
    public Dictionary<string, GoodModifier> GoodModifiers = new Dictionary<string, GoodModifier>();
    public float RepairCostModifier = 1f;
    public float WagonCostModifier = 1f;
    public float EquipmentPriceModifier = 1f;
    public float BuyPriceModifier = 1f;
    public float SellPriceModifier = 1f;
    public float GuildRewardModifier = 1f;
    public float SupplyModifier = 1f;
    public float DemandModifier = 1f;

    public LocationModifier()
    {
    }

    public LocationModifier(SimpleJSON.JSONNode data)
    {
        // Fields are filled from the members of the JSON object by Utilities.PopulateFromJson.
        Utilities.PopulateFromJson(data.AsObject, this);
    }

    /// <summary>
    /// Multiplies every scalar field pairwise; for example, BuyPriceModifier 0.9 times 1.1 gives
    /// 0.99. Goods on only one side are cloned into the result, and goods on both sides are
    /// combined with GoodModifier's own multiplication.
    /// </summary>
    public static LocationModifier operator *(LocationModifier lhs, LocationModifier rhs)
    {
        LocationModifier locationModifier = new LocationModifier();
        locationModifier.RepairCostModifier = lhs.RepairCostModifier * rhs.RepairCostModifier;
        locationModifier.WagonCostModifier = lhs.WagonCostModifier * rhs.WagonCostModifier;
        locationModifier.EquipmentPriceModifier = lhs.EquipmentPriceModifier * rhs.EquipmentPriceModifier;
        locationModifier.BuyPriceModifier = lhs.BuyPriceModifier * rhs.BuyPriceModifier;
        locationModifier.SellPriceModifier = lhs.SellPriceModifier * rhs.SellPriceModifier;
        locationModifier.GuildRewardModifier = lhs.GuildRewardModifier * rhs.GuildRewardModifier;
        locationModifier.SupplyModifier = lhs.SupplyModifier * rhs.SupplyModifier;
        locationModifier.DemandModifier = lhs.DemandModifier * rhs.DemandModifier;
        foreach (KeyValuePair<string, GoodModifier> goodModifier in lhs.GoodModifiers)
        {
            locationModifier.GoodModifiers.Add(goodModifier.Key, goodModifier.Value.Clone());
        }
        foreach (KeyValuePair<string, GoodModifier> goodModifier in rhs.GoodModifiers)
        {
            if (locationModifier.GoodModifiers.ContainsKey(goodModifier.Key))
            {
                // The entry here is already a clone of lhs's modifier, so it is replaced by its
                // product with rhs's entry.
                locationModifier.GoodModifiers[goodModifier.Key] *= goodModifier.Value;
            }
            else
            {
                locationModifier.GoodModifiers.Add(goodModifier.Key, goodModifier.Value.Clone());
            }
        }
        return locationModifier;
    }
}
