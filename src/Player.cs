using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player. Mostly a static object (since there's only one) but possibly run as a flewining object instead
/// to ease transitions.
/// </summary>
public static class Player
{
    /// <summary>
    /// Cache the player's max health.
    /// </summary>
    public static int MaxHealth = 0;

    /// <summary>
    /// The current companion
    /// </summary>
    public static Companion CurrentCompanion
    {
        get 
        {
            if (Game.GameData.CompanionID == string.Empty)
            {
                return null;
            }
            return Game.GameData.Companions[Game.GameData.CompanionID];
        }
    }

    /// <summary>
    /// Max assignement wagon can have.
    /// </summary>
    public static int MaxAssignments = 2;

    /// <summary>
    /// Sets of equipment player current has equiped.
    /// </summary>
    public static List<Equipment> EquippedItems = new List<Equipment>();

    /// <summary>
    /// Get the properties of current vehicle.
    /// </summary>
    public static JSONClass VehicleData
    {
        get 
        { 
            return Game.Vehicles[Game.GameData.Vehicle].AsObject; 
        }
    }

    /// <summary>
    /// Cost of repairing current vehicle.
    /// </summary>
    /// <returns></returns>
    public static int GetRepairCost()
    {
        float percentageDamaged = 1.0f - ((float)Game.GameData.Health / (float)MaxHealth); // How much damage our vehicle currently has (in percentage)
        float BaseCost = percentageDamaged * (170 +(VehicleData["Price"].AsInt * 0.03f));
        int repairCost = Mathf.RoundToInt(Game.CurrentLocationInfo.GetLocationModifier().RepairCostModifier * BaseCost);
        return repairCost;
    }

    /// <summary>
    /// Get the prices received if scrapping the vehicle
    /// </summary>
    /// <returns></returns>
    public static int ScrapPrice()
    {
        return Mathf.Max(0, Mathf.RoundToInt(VehicleData["Price"].GetInt(0) * 0.5f) - GetRepairCost());
    }

    /// <summary>
    /// Change current vehicle. This includes change inventory and other properties of the vehicle.
    /// It's better if you use Game.PurchaseVehicle.
    /// </summary>
    /// <param name="name"></param>
    public static void ChangeVehicle(string name)
    {
        Game.GameData.Vehicle = name;

        // Adjust wagon space based on inventory grid
        JSONNode grid = VehicleData["Grid"];
        WagonSpaces = 0;
        for (int i = 0; i < grid.Count; i++)
        {
            string row = grid[i].Value;
            for (int j = 0; j < row.Length; j++)
            {
                char current = row[j];
                if (current != 'x')
                {
                    WagonSpaces++;
                }
            }
        }

        UpdateEquipments(false);
        Game.GameData.Health = MaxHealth;
    }

    /// <summary>
    /// Wagon space player current has.
    /// </summary>
    public static int WagonSpaces = 1;


    /// <summary>
    /// Get sprite name of current wagon.
    /// The wagon sprite would change according to current health of player.
    /// </summary>
    /// <returns></returns>
    public static string GetWagonSprite()
    {
        return GetWagonSprite((float)Game.GameData.Health / (float)MaxHealth);
    }

    public static string GetWagonSprite(float health)
    {
        string sprite = VehicleData["WagonSprite"].Value;
        if (health < 0.33f)
        {
            sprite += "_dmg2";
        }
        else if (health < 0.67f)
        {
            sprite += "_dmg1";
        }
        return sprite;
    }

    /// <summary>
    /// Get an inventory grid of current wagon, without worrying about occupied slots.
    /// </summary>
    public static char[,] GetInventoryGrid()
    {
        return InventoryGridHelper.GetGrid(VehicleData["Grid"], RotationEnum.DEGREE_0);
    }

    /// <summary>
    /// Get the inventory grid with occupied slots state.
    /// </summary>
    /// <returns></returns>
    public static char[,] GetOccuppiedInventoryGrid()
    {
        char[,] grid = GetInventoryGrid();

        foreach (var items in Game.GameData.Goods)
        {
            foreach (var good in items.Value)
            {
                InventoryGridHelper.PopulateGrid(ref grid, items.Key, good);
            }
        }
        return grid;
    }

    /// <summary>
    /// Update all equippment player currently have,
    /// use caller should also called NotifyEquipmentChanged
    /// to refresh inventory UI.
    /// </summary>
    public static void UpdateEquipments(bool updateHealth = true)
    {
        float percent = (float)Game.GameData.Health / (float)MaxHealth;
        // Clear current status.
        EquippedItems.Clear();

        char[,] realGrid = Player.GetInventoryGrid();
        // Next, see which equipment we have that slides into our Real Grid
        foreach (KeyValuePair<string, List<Good>> items in Game.GameData.Goods)
        {            
            var goodData = Game.Cargo[items.Key];

            if (Game.IsEquipment(items.Key))
            {
                JSONNode eqRows = goodData["Grid"]; // extract the grid from the Config's Cargo
                char eqSlot = goodData["ItemSlot"].GetChar('-');

                foreach (var good in items.Value)
                {
                    char[,] eqGrid = InventoryGridHelper.GetGrid(eqRows, good.Rotation);

                    // If the item is in an equip-able spot.
                    if (InventoryGridHelper.IsEquipped(realGrid, eqGrid, good, eqSlot))
                    {
                        Equipment newEquipment = new Equipment(items.Key);
                        newEquipment.Good = good;
                        EquippedItems.Add(newEquipment);
                    }
                }
            }
        }

        // Update max health.
        Player.MaxHealth = VehicleData["Health"].AsInt + GetEquipmentCombatModifier().HealthBonus;

        // Update current health.
        if (updateHealth)
        {
            Game.GameData.Health = Mathf.RoundToInt(percent * MaxHealth);
        }
        
    }

    /// <summary>
    /// Get combat modifier of current equipped item.
    /// </summary>
    /// <returns></returns>
    public static CombatModifier GetEquipmentCombatModifier()
    {
        CombatModifier combat = new CombatModifier();

        foreach (var equipment in EquippedItems)
        {
            if (equipment.Data.Contains("CombatModifier"))
            combat *= new CombatModifier(equipment.Data["CombatModifier"]);
        }

        // Consider vehicle and make take these into an account.
        combat.Defence += VehicleData["Armor"].GetInt(0);

        return combat;
    }

    /// <summary>
    /// Accept a quest.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static bool AcceptQuest(string id)
    {
        var quest = Game.Quests[id].AsObject;

        if (ScriptSystem.ParseCondition(quest["AcceptanceCondition"]))
        {
            ScriptSystem.RunScript(quest["AcceptanceScript"]);
            Game.GameData.CurrentQuests.Add(new Quest(id));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Check whether player current has the given quest.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static bool HaveQuest(string id)
    {
        foreach (var quest in Game.GameData.CurrentQuests)
        {
            if (quest.ID == id)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Get a quest by the given quest id, return null if quest not found.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static Quest GetCurrentQuest(string id)
    {
        foreach (var quest in Game.GameData.CurrentQuests)
        {
            if (quest.ID == id)
                return quest;
        }
        return null;
    }


    /// <summary>
    /// Number of guild quests PC current has.
    /// </summary>
    /// <returns></returns>
    public static int CurrentAssignmentsCount()
    {
        int result = 0;
        foreach (var quest in Game.GameData.CurrentQuests)
        {
            if (quest.Data["IsGuildQuest"].GetBool(false))
                result++;
        }
        return result;
    }

    /// <summary>
    /// Get the total value of all goods player current has.
    /// </summary>
    /// <returns></returns>
    public static int GetValueOfGoods()
    {
        int value = 0;
        foreach (var goods in Game.GameData.Goods)
        {
            value += Game.Cargo[goods.Key]["Price"].GetInt(0) * goods.Value.Count;
        }
        return value;
    }

    /// <summary>
    /// Remove a random good from PC, return the dropped colletion if inventory is not empty, else
    /// return null.
    /// </summary>
    /// <returns></returns>
    public static IDAndGood DropRandomGood()
    {
        // Generate a collection of all items PC current has.
        List<string> items = new List<string>();
        foreach (var pair in Game.GameData.Goods)
        {
            string goodID = string.Copy(pair.Key);
            if (Game.IsDroppable(goodID))
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    items.Add(goodID);
                }
            }
        }

        if (items.Count > 0)
        {
            string goodID = items[TDMath.Random(items.Count)];
            Good dropped = Game.GameData.Goods[goodID][0];
            Game.GameData.Goods[goodID].RemoveAt(0);
            return new IDAndGood(goodID, dropped);
        }
        return null;
    }

    /// <summary>
    /// Add the given amount of good to player, user always should use this interface rather than
    /// hack with GameData.Goods directly.
    /// This function would try to determine the slot the good can be 
    /// fit into.
    /// </summary>
    public static void AddGood(string goodID, bool updateEquipment)
    {
        List<Good> goods = Game.GameData.Goods[goodID];
        char[,] realGrid = GetOccuppiedInventoryGrid();

        var good = new Good(goodID);

        if (InventoryGridHelper.SlotGoodInInventory(realGrid, goodID, good))
        {
            goods.Add(good);
            if (updateEquipment)
            {
                UpdateEquipments(true);
            }
        }
    }

    public static void AddGood(IDAndGood good, bool updateEquipment)
    {
        var goods = Game.GameData.Goods[good.ID];
        var grid = GetOccuppiedInventoryGrid();

        if (InventoryGridHelper.SlotGoodInInventory(grid, good.ID, good.Good))
        {
            goods.Add(good.Good);
            if (updateEquipment)
            {
                UpdateEquipments(true);
            }
        }
    }

    /// <summary>
    /// Mark a rumor is heard by player.
    /// </summary>
    public static void HeardRumor(Rumor rumor)
    {
        Game.GameData.RumorsHeard.Add(rumor);
        ScriptSystem.RunScript("@rumor_heard = @rumor_heard + 1");
    }

    /// <summary>
    /// Returns the road level between two cities, 0 meaning no road, which is impossible
    /// 1 meaning one sided, 2 meaning complete.
    /// </summary>
    /// <param name="fromID"></param>
    /// <param name="toID"></param>
    /// <returns></returns>
    public static int GetRoadLevel(string fromID, string toID)
    {
        int result = 0;
        if (Game.GameData.CompletedRoutes.Contains(new KeyValuePair<string, string>(fromID, toID)))
        {
            result++;
        }
        if (Game.GameData.CompletedRoutes.Contains(new KeyValuePair<string, string>(toID, fromID)))
        {
            result++;
        }
        return result;
    }

}
