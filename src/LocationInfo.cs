using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Holds all location information for the game.
/// </summary>
public class LocationInfo
{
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
    
    public LocationInfo()
    {
    }

    public LocationInfo(string locationName)
    {
        ID = locationName;
        LocationRandom = TDMath.Random(1000000);
        InitAfterLoad();
    }

    public SimpleJSON.JSONClass Data
    {
        get
        {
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
            return Data["NameText"].Value;
        }
    }

    public void InitAfterLoad()
    {
        SimpleJSON.JSONNode jsonnode2 = Data["Goods"];
        foreach (KeyValuePair<string, SimpleJSON.JSONNode> keyValuePair in Game.Cargo.AsObject)
        {
            SimpleJSON.JSONNode jsonnode3 = jsonnode2[keyValuePair.Key];
            if (jsonnode3.IsNull())
            {
                jsonnode2[keyValuePair.Key] = keyValuePair.Value;
                jsonnode3 = keyValuePair.Value;
            }
            if (jsonnode3["MaxDemand"].IsNull())
            {
                jsonnode3["MaxDemand"] = keyValuePair.Value["MaxDemand"];
            }
            if (jsonnode3["Inelasticity"].IsNull())
            {
                jsonnode3["Inelasticity"] = keyValuePair.Value["Inelasticity"];
            }
            if (jsonnode3["Replenishment"].IsNull())
            {
                jsonnode3["Replenishment"] = keyValuePair.Value["Replenishment"];
            }
            if (jsonnode3["Consumption"].IsNull())
            {
                jsonnode3["Consumption"] = keyValuePair.Value["Consumption"];
            }
            if (!GoodInfos.ContainsKey(keyValuePair.Key))
            {
                GoodInfo goodInfo = new GoodInfo();
                GoodInfos.Add(keyValuePair.Key, goodInfo);
                goodInfo.MaxCharges = keyValuePair.Value["MaxCharges"].GetInt(-1);
                if (!jsonnode3.IsNull())
                {
                    goodInfo.PriceModifier = jsonnode3["PriceModifier"].GetFloat(-1f);
                }
                float num = ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(jsonnode3["Replenishment"]));
                int num2 = jsonnode3["MaxSupply"].GetInt(0);
                goodInfo.CanBeSoldByShop = (ScriptSystem.ParseCondition(jsonnode3["Condition"]) && num2 > 0);
                goodInfo.IsProducedAndSoldByShop = (goodInfo.CanBeSoldByShop && num > 0f);
                if (goodInfo.IsProducedAndSoldByShop)
                {
                    goodInfo.Quantity = (float)num2 * 0.8f;
                }
                goodInfo.IsEquipment = keyValuePair.Value["Equippable"].GetBool(false);
                goodInfo.IsQuestItem = keyValuePair.Value["IsQuestItem"].GetBool(false);
                GoodPriceModifiers.Add(keyValuePair.Key, new List<PriceModifier>());
            }
        }
    }

    public bool IsProducing(string goodName)
    {
        return GoodInfos[goodName].IsProducedAndSoldByShop;
    }

    public LocationModifier GetLocationModifier()
    {
        LocationModifier locationModifier = new LocationModifier();
        if (Player.CurrentCompanion != null)
        {
            locationModifier *= Player.CurrentCompanion.Modifiers;
        }
        if (!IsPerkModifierCurrent)
        {
            LocationModifier locationModifier2 = new LocationModifier();
            foreach (string text in Perks)
            {
                locationModifier2 *= new LocationModifier(Game.Perks[text]["LocationModifier"]);
            }
            modifierFromPerks_ = locationModifier2;
            IsPerkModifierCurrent = true;
        }
        return locationModifier * modifierFromPerks_;
    }

    public void UpdatePrices()
    {
        LocationModifier locationModifier = GetLocationModifier();
        foreach (KeyValuePair<string, GoodInfo> keyValuePair in GoodInfos)
        {
            float num = 1f;
            float num2 = 1f;
            float num3 = 1f;
            float num4 = 1f;
            GoodModifier goodModifier = null;
            locationModifier.GoodModifiers.TryGetValue(keyValuePair.Key, out goodModifier);
            if (goodModifier == null)
            {
                goodModifier = new GoodModifier();
            }
            foreach (PriceModifier priceModifier in TownBuyPriceModifier)
            {
                num *= priceModifier.Modifier;
            }
            foreach (PriceModifier priceModifier2 in TownPriceModifier)
            {
                num4 *= priceModifier2.Modifier;
            }
            foreach (PriceModifier priceModifier3 in GoodPriceModifiers[keyValuePair.Key])
            {
                num2 *= priceModifier3.Modifier;
            }
            foreach (PriceModifier priceModifier4 in Game.GameData.GoodPriceModifiers[keyValuePair.Key])
            {
                num3 *= priceModifier4.Modifier;
            }
            SimpleJSON.JSONNode jsonnode = Data["Goods"][keyValuePair.Key];
            SimpleJSON.JSONNode jsonnode2 = Game.Cargo[keyValuePair.Key];
            GoodInfo goodInfo = keyValuePair.Value;
            float num5 = jsonnode2["Price"].GetFloat(0f);
            float num6 = ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(jsonnode["Replenishment"]));
            float num7 = (float)jsonnode["MaxSupply"].GetInt(0) * locationModifier.SupplyModifier * goodModifier.SupplyModifier;
            goodInfo.CanBeSoldByShop = (ScriptSystem.ParseCondition(jsonnode["Condition"]) && num7 > 0f);
            goodInfo.IsProducedAndSoldByShop = (goodInfo.CanBeSoldByShop && num6 > 0f);
            if (goodInfo.IsEquipment)
            {
                goodInfo.CalculatedSellModifier = 0.75f * locationModifier.EquipmentPriceModifier;
                goodInfo.SellPrice = Mathf.RoundToInt(num5 * goodInfo.CalculatedSellModifier);
                goodInfo.CalculatedBuyModifier = 1f * locationModifier.EquipmentPriceModifier;
                goodInfo.BuyPrice = Mathf.RoundToInt(num5 * goodInfo.CalculatedBuyModifier);
            }
            else if (goodInfo.CanBeSoldByShop)
            {
                float num8 = 1f + Mathf.Max(0f, num7 - goodInfo.Quantity) / jsonnode["Inelasticity"].GetFloat(1f) / num7 * 0.75f;
                goodInfo.CalculatedBuyModifier = locationModifier.BuyPriceModifier * goodModifier.BuyPriceModifier * num4 * goodInfo.PriceModifier * num8 * num2 * num3 * num;
                goodInfo.CalculatedBuyModifier = Mathf.Max(0f, goodInfo.CalculatedBuyModifier);
                goodInfo.CalculatedSellModifier = goodInfo.CalculatedBuyModifier * 0.5f;
                goodInfo.BuyPrice = (int)(num5 * Game.GameData.GlobalPriceModifier * goodInfo.CalculatedBuyModifier);
                goodInfo.BuyPrice = Mathf.Max(1, goodInfo.BuyPrice);
                goodInfo.SellPrice = (int)(num5 * Game.GameData.GlobalPriceModifier * goodInfo.CalculatedSellModifier);
            }
            else
            {
                float num9 = jsonnode["MaxDemand"].GetFloat(5f);
                num9 = num9 * locationModifier.DemandModifier * goodModifier.DemandModifier;
                float num10 = Mathf.Clamp(num9 - goodInfo.Quantity / jsonnode["Inelasticity"].GetFloat(1f), 0f, num9) / num9;
                goodInfo.CalculatedBuyModifier = (goodInfo.CalculatedSellModifier = locationModifier.SellPriceModifier * goodModifier.SellPriceModifier * num4 * goodInfo.PriceModifier * num10 * num2 * num3);
                goodInfo.SellPrice = (int)(num5 * Game.GameData.GlobalPriceModifier * goodInfo.CalculatedSellModifier);
            }
        }
    }

    public void UpdateGoodsInfo()
    {
        List<string> collection = (from item in GoodsProduced
                                   select (string)item.Clone()).ToList<string>();
        List<string> collection2 = (from item in GoodsInDemand
                                    select (string)item.Clone()).ToList<string>();
        GenerateGoodsInfo();
        int i = 0;
        while (i < collection.Count)
        {
            if (!GoodsProduced.Contains(collection[i]))
            {
                collection.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        int j = 0;
        while (j < collection2.Count)
        {
            if (!GoodsInDemand.Contains(collection2[j]))
            {
                collection2.RemoveAt(j);
            }
            else
            {
                j++;
            }
        }
        GoodsProduced = collection;
        GoodsInDemand = collection2;
    }

    public void GenerateGoodsInfo()
    {
        UpdatePrices();
        GoodsProduced.Clear();
        GoodsInDemand.Clear();
        foreach (KeyValuePair<string, GoodInfo> keyValuePair in GoodInfos)
        {
            if (keyValuePair.Value.IsProducedAndSoldByShop)
            {
                GoodsProduced.Add(keyValuePair.Key);
            }
            if (!keyValuePair.Value.IsEquipment)
            {
                if (!keyValuePair.Value.IsQuestItem)
                {
                    if (keyValuePair.Value.CalculatedSellModifier >= Game.GoodInDemandFactor)
                    {
                        if (keyValuePair.Value.CalculatedSellModifier >= Game.GoodInHighDemandFactor)
                        {
                            GoodsInDemand.Insert(0, keyValuePair.Key);
                        }
                        else
                        {
                            GoodsInDemand.Add(keyValuePair.Key);
                        }
                    }
                }
            }
        }
    }
}
public class LocationModifier
{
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
        Utilities.PopulateFromJson(data.AsObject, this);
    }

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
        foreach (KeyValuePair<string, GoodModifier> keyValuePair in lhs.GoodModifiers)
        {
            locationModifier.GoodModifiers.Add(keyValuePair.Key, keyValuePair.Value.Clone());
        }
        foreach (KeyValuePair<string, GoodModifier> keyValuePair2 in rhs.GoodModifiers)
        {
            if (locationModifier.GoodModifiers.ContainsKey(keyValuePair2.Key))
            {
                Dictionary<string, GoodModifier> goodModifiers = locationModifier.GoodModifiers;
                string key = keyValuePair2.Key;
                goodModifiers[key] *= keyValuePair2.Value;
            }
            else
            {
                locationModifier.GoodModifiers.Add(keyValuePair2.Key, keyValuePair2.Value.Clone());
            }
        }
        return locationModifier;
    }
}
