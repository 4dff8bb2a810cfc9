using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The hub of the game: the save data, the data tables, the calendar, the daily simulation of the
/// towns, the events and the save file. Every scene calls Init and then StartGame.
/// </summary>
public static class Game
{
    /// <summary>
    /// Days in a year; the calendar and the yearly stats roll over after them.
    /// </summary>
    public const int DaysInYear = 121;

    private static readonly string[] SeasonNames = { "Spring", "Summer", "Autumn", "Winter" };

    private static bool isInitialized_;

    private static GameObject tradeRoutes_;

    private static List<Rumor> validRumors_ = new List<Rumor>();

    /// <summary>
    /// The save data of the current game.
    /// </summary>
    public static PersistentGameData GameData;

    /// <summary>
    /// Whether the per-tick components wait (a screen covers the world).
    /// </summary>
    public static bool IsPaused;

    /// <summary>
    /// Whether a game was started or loaded; StartGame does nothing while it is true.
    /// </summary>
    public static bool HasGameStarted;

    /// <summary>
    /// The save file that Save and Load use.
    /// </summary>
    public static string CurrentSaveFile = "save1.sav";

    /// <summary>
    /// The gold counter shown, which moves toward GameData.Gold.
    /// </summary>
    public static int GoldDisplay;

    /// <summary>
    /// The graphics quality, 0 is lowest.
    /// </summary>
    public static int GraphicsQuality = 1;

    /// <summary>
    /// Lengths of the four seasons, adding up to a year.
    /// </summary>
    public static int[] NumberOfDaysInSeasons = { 30, 30, 30, 31 };

    /// <summary>
    /// Days until a loan is due.
    /// </summary>
    public const int LoanDuration = 30;

    /// <summary>
    /// A good whose sell modifier reaches this is in demand in the town.
    /// </summary>
    public const float GoodInDemandFactor = 1.0f;

    /// <summary>
    /// A good whose sell modifier reaches this is in high demand in the town.
    /// </summary>
    public const float GoodInHighDemandFactor = 1.2f;

    /// <summary>
    /// A produced good whose buy modifier is at most this is cheap.
    /// </summary>
    public const float GoodProducedCheapFactor = 1.1f;

    /// <summary>
    /// A produced good whose buy modifier is at least this is expensive.
    /// </summary>
    public const float GoodProducedExpensiveFactor = 1.4f;

    /// <summary>
    /// A town whose price modifiers reach this wants everything.
    /// </summary>
    public const float TownInDemandOfGoodFactor = 1.2f;

    /// <summary>
    /// Every cargo item, trade goods and equipment, by cargo ID.
    /// </summary>
    public static JSONClass Cargo;

    /// <summary>
    /// The cargo by name.
    /// </summary>
    public static JSONClass CargoByName;

    /// <summary>
    /// The trade goods: cargo that is neither equipment nor a quest item.
    /// </summary>
    public static JSONArray Goods;

    /// <summary>
    /// The equipment by cargo ID.
    /// </summary>
    public static JSONClass Weapons;

    public static JSONClass Vehicles;
    public static JSONClass Enemies;
    public static JSONClass Perks;
    public static JSONArray Rankings;

    /// <summary>
    /// Filled by the start-up script (load_npcs, load_npc_quests, load_guild_quests, load_special_occasions).
    /// </summary>
    public static JSONClass NPC = new JSONClass();
    public static JSONClass Quests = new JSONClass();
    public static JSONClass GuildQuests = new JSONClass();
    public static JSONClass SpecialOccasions = new JSONClass();

    public static List<JSONNode> DailyEvents = new List<JSONNode>();
    public static List<JSONNode> OnArriveEvents = new List<JSONNode>();
    public static List<JSONNode> OnDepartEvents = new List<JSONNode>();
    public static List<JSONNode> LocationEvents = new List<JSONNode>();

    /// <summary>
    /// The date of each special occasion within five days of today.
    /// </summary>
    public static Dictionary<string, int> CurrentSpecialOccasions = new Dictionary<string, int>();

    /// <summary>
    /// Goods produced in the current town with a known town (by name) that demands them, in random order.
    /// </summary>
    public static List<KeyValuePair<string, string>> ProfitableTrades = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// The world's waypoints: each direct child carries a LocationWaypoint.
    /// </summary>
    public static GameObject TradeRoutes
    {
        get
        {
            if (tradeRoutes_ == null)
            {
                tradeRoutes_ = Utilities.CreateFromPrefab("prefabs/TradeRoutes");
                UnityEngine.Object.DontDestroyOnLoad(tradeRoutes_);
            }
            return tradeRoutes_;
        }
    }

    /// <summary>
    /// The ID of the current town. Changing it keeps the previous one as GameData.LastLocation.
    /// </summary>
    public static string CurrentLocation
    {
        get
        {
            return GameData.CurrentLocation;
        }
        set
        {
            if (GameData.CurrentLocation != value)
            {
                GameData.LastLocation = GameData.CurrentLocation;
                GameData.CurrentLocation = value;
            }
        }
    }

    public static LocationInfo CurrentLocationInfo
    {
        get
        {
            return GetLocationInfo(GameData.CurrentLocation);
        }
    }

    public static int TotalEnemiesKilled
    {
        get
        {
            return GameData.EnemiesKilled.Values.Sum();
        }
    }

    #region Calendar

    public static int DayOfTheSeason
    {
        get { return GetDayOfTheSeason(GameData.CurrentDay); }
    }

    public static int DayOfTheWeek
    {
        get { return GetDayOfTheWeek(GameData.CurrentDay); }
    }

    /// <summary>
    /// The day in the year, from 1.
    /// </summary>
    public static int DayOfTheYear
    {
        get { return GameData.CurrentDay % DaysInYear + 1; }
    }

    public static int Season
    {
        get { return GetSeason(GameData.CurrentDay); }
    }

    public static string SeasonName
    {
        get { return GetSeasonName(GameData.CurrentDay); }
    }

    /// <summary>
    /// The year, from 1.
    /// </summary>
    public static int Year
    {
        get { return GameData.CurrentDay / DaysInYear + 1; }
    }

    /// <summary>
    /// The season (0 to 3) of the date.
    /// </summary>
    public static int GetSeason(int date)
    {
        int day = date % DaysInYear;
        int season = 0;
        while (day >= NumberOfDaysInSeasons[season])
        {
            day -= NumberOfDaysInSeasons[season];
            season++;
        }
        return season;
    }

    public static string GetSeasonName(int date)
    {
        return SeasonNames[GetSeason(date)];
    }

    /// <summary>
    /// The day of the week, 0 being Sunday.
    /// </summary>
    public static int GetDayOfTheWeek(int date)
    {
        return date % 7;
    }

    /// <summary>
    /// The day in the season, from 1.
    /// </summary>
    public static int GetDayOfTheSeason(int date)
    {
        int day = date % DaysInYear;
        for (int i = 0; i < GetSeason(date); i++)
        {
            day -= NumberOfDaysInSeasons[i];
        }
        return day + 1;
    }

    public static int GetNumberOfDaysInSeason(int season)
    {
        return NumberOfDaysInSeasons[season];
    }

    /// <summary>
    /// The number of seasons since the first day.
    /// </summary>
    public static int GetSeasonCount(int date)
    {
        return date / DaysInYear * 4 + GetSeason(date);
    }

    /// <summary>
    /// Shows the calendar at the date of the special occasion.
    /// </summary>
    public static void ShowCalendarPopup(string occasionID)
    {
        int date;
        if (!CurrentSpecialOccasions.TryGetValue(occasionID, out date))
        {
            date = -1;
        }
        ScreenManager.Current.PushScreen("gui/Calendar").GetComponent<Calendar>().FocusOnDate = date;
    }

    /// <summary>
    /// Finds the special occasions within five days of today, preferring today, then the coming days.
    /// </summary>
    private static void UpdateSpecialOccasions()
    {
        int today = GameData.CurrentDay;
        CurrentSpecialOccasions.Clear();
        for (int i = 0; i <= 10; i++)
        {
            int date = today + (i <= 5 ? i : 5 - i);
            if (date < 0)
            {
                continue;
            }
            GameData.CurrentDay = date;
            foreach (KeyValuePair<string, JSONNode> pair in SpecialOccasions)
            {
                if (!CurrentSpecialOccasions.ContainsKey(pair.Key) && ScriptSystem.ParseCondition(pair.Value["Condition"]))
                {
                    CurrentSpecialOccasions.Add(pair.Key, date);
                }
            }
        }
        GameData.CurrentDay = today;

        foreach (KeyValuePair<string, int> pair in CurrentSpecialOccasions)
        {
            if (pair.Value <= today)
            {
                GameData.LastSpecialOccasionsDate[pair.Key] = pair.Value;
            }
        }
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Loads the data tables and runs the start-up script, once.
    /// </summary>
    public static void Init()
    {
        if (isInitialized_)
        {
            return;
        }
        isInitialized_ = true;

        // One frame per fixed step (Time.fixedDeltaTime = 0.02 s): the code counts frames as ticks.
        Application.targetFrameRate = 50;

        Cargo = Utilities.LoadJsonClass("data/Cargo", true);
        CargoByName = new JSONClass();
        Goods = new JSONArray();
        Weapons = new JSONClass();
        foreach (KeyValuePair<string, JSONNode> pair in Cargo)
        {
            CargoByName.Add(pair.Value["Name"].Value, pair.Value);
            if (pair.Value["Equippable"].GetBool(false))
            {
                Weapons.Add(pair.Key, pair.Value);
            }
            else if (!pair.Value["IsQuestItem"].GetBool(false))
            {
                Goods.Add(pair.Value);
            }
        }

        Vehicles = Utilities.LoadJsonClass("data/Vehicles", true);
        Enemies = Utilities.LoadJsonClass("data/Enemies", true);
        Perks = Utilities.LoadJsonClass("data/Perks", true);
        Rankings = Utilities.LoadJsonArray("data/Rankings");

        StatusEffectManager.LoadEffectsLookup();

        ScriptSystem.ParseScriptFile("Scripts/Init");
    }

    /// <summary>
    /// Starts a new game in the home town, unless a game runs.
    /// </summary>
    public static void StartGame()
    {
        if (HasGameStarted)
        {
            return;
        }

        GameData = new PersistentGameData();
        ScriptSystem.ScriptVariables.Clear();
        AddMissingData();

        CurrentLocation = "main1";
        GameData.KnownTowns.Add(CurrentLocation);

        Player.ChangeVehicle(GameData.Vehicle);

        foreach (JSONNode node in Utilities.LoadJsonArray("data/Rumors"))
        {
            GameData.Rumors.Add(new Rumor(node.AsObject));
        }

        AfterStart();
    }

    /// <summary>
    /// Writes the game to CurrentSaveFile: first the date shown in the start menu, then the game data,
    /// the global script variables and the player's assignment limit.
    /// </summary>
    public static void Save()
    {
        using (ES2Writer writer = ES2Writer.Create(CurrentSaveFile))
        {
            writer.Write(SeasonName + " " + DayOfTheSeason + ", Year " + Year);
            writer.Write(GameData);
            writer.Write(ScriptSystem.ScriptVariables);
            writer.Write(Player.MaxAssignments);
            writer.Save(false);
        }
    }

    /// <summary>
    /// Reads the game from CurrentSaveFile and goes to the world map.
    /// </summary>
    public static void Load()
    {
        using (ES2Reader reader = ES2Reader.Create(CurrentSaveFile))
        {
            reader.Read<string>();
            GameData = reader.Read<PersistentGameData>();
            ScriptSystem.ScriptVariables = reader.Read<Dictionary<string, string>>();
            Player.MaxAssignments = reader.Read<int>();
        }

        AddMissingData();

        int health = GameData.Health;
        Player.ChangeVehicle(GameData.Vehicle);
        GameData.Health = health;

        AfterStart();
        ScreenManager.LoadLevel("World");
    }

    /// <summary>
    /// Gives the game data an entry for every cargo, enemy and town it lacks (all of them for a new game,
    /// those added since the save for a loaded one), and prices the towns.
    /// </summary>
    private static void AddMissingData()
    {
        foreach (KeyValuePair<string, JSONNode> pair in Cargo)
        {
            if (!GameData.Goods.ContainsKey(pair.Key))
            {
                GameData.Goods.Add(pair.Key, new List<Good>());
            }
            if (!GameData.GoodsInStorage.ContainsKey(pair.Key))
            {
                GameData.GoodsInStorage.Add(pair.Key, new List<Good>());
            }
            if (!GameData.GoodPriceModifiers.ContainsKey(pair.Key))
            {
                GameData.GoodPriceModifiers.Add(pair.Key, new List<PriceModifier>());
            }
            if (!GameData.GoodRandomNumbers.ContainsKey(pair.Key))
            {
                GameData.GoodRandomNumbers.Add(pair.Key, TDMath.Random(1000000));
            }
        }

        foreach (KeyValuePair<string, JSONNode> pair in Enemies)
        {
            if (!GameData.EnemiesKilled.ContainsKey(pair.Key))
            {
                GameData.EnemiesKilled.Add(pair.Key, 0);
            }
            if (pair.Value["IsBoss"].GetBool(false) && !GameData.Bosses.ContainsKey(pair.Key))
            {
                GameData.Bosses.Add(pair.Key, new BossEnemy { CurrentHealth = pair.Value["MaxHealth"].GetInt(1) });
            }
        }

        List<LocationWaypoint> towns = GetTowns();
        foreach (LocationWaypoint town in towns)
        {
            LocationInfo info;
            if (GameData.LocationInfos.TryGetValue(town.ID, out info))
            {
                info.IsPerkModifierCurrent = false;
                info.InitAfterLoad();
            }
            else
            {
                GameData.LocationInfos.Add(town.ID, new LocationInfo(town.ID));
            }
        }

        foreach (LocationWaypoint town in towns)
        {
            town.CalculateGoodsPriceModifiers();
        }

        ForEachTown(info => info.UpdatePrices());
    }

    /// <summary>
    /// What a new and a loaded game both set up once the game data is complete.
    /// </summary>
    private static void AfterStart()
    {
        GoldDisplay = GameData.Gold;
        UpdateSpecialOccasions();
        UpdateProfitableTrades();
        CalculateValidRumors();
        HasGameStarted = true;
    }

    /// <summary>
    /// Runs the action for every town, with that town as the current one for the scripts it runs.
    /// </summary>
    private static void ForEachTown(Action<LocationInfo> action)
    {
        string current = GameData.CurrentLocation;
        foreach (LocationInfo info in GameData.LocationInfos.Values)
        {
            GameData.CurrentLocation = info.ID;
            action(info);
        }
        GameData.CurrentLocation = current;
    }

    /// <summary>
    /// Passes a day (when advanceDay): the calendar, special occasions, the durations of modifiers and quests,
    /// the daily events, the towns' stock and prices; then the arrival in the current town (when arrived).
    /// When interactive, failed quests and daily events are shown one after another; onComplete runs after
    /// the last is closed.
    /// </summary>
    public static void NewDay(bool advanceDay, bool arrived, bool interactive, EventHandler onComplete = null)
    {
        List<KeyValuePair<string, string>> messages = new List<KeyValuePair<string, string>>();
        if (advanceDay)
        {
            GameData.CurrentDay++;
            if (GameData.CurrentDay % DaysInYear == 0)
            {
                GameData.LastYearStats = GameData.ThisYearStats;
                GameData.ThisYearStats = new YearlyStats();
            }
            UpdateSpecialOccasions();

            foreach (List<PriceModifier> modifiers in GameData.GoodPriceModifiers.Values)
            {
                CountDown(modifiers);
            }
            foreach (List<UnitSpawnModifier> modifiers in GameData.UnitSpawnModifiers.Values)
            {
                modifiers.RemoveAll(modifier => --modifier.Duration <= 0);
            }

            ForEachTown(info =>
            {
                LocationModifier locationModifier = info.GetLocationModifier();
                foreach (KeyValuePair<string, GoodInfo> pair in info.GoodInfos)
                {
                    JSONNode data = info.Data["Goods"][pair.Key];
                    GoodInfo goodInfo = pair.Value;
                    if (goodInfo.IsProducedAndSoldByShop)
                    {
                        GoodModifier goodModifier;
                        float maxSupply = data["MaxSupply"].GetInt(0) * locationModifier.SupplyModifier;
                        if (locationModifier.GoodModifiers.TryGetValue(pair.Key, out goodModifier))
                        {
                            maxSupply *= goodModifier.SupplyModifier;
                        }
                        float replenishment = ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(data["Replenishment"]));
                        goodInfo.Quantity = Mathf.Min(goodInfo.Quantity + replenishment, maxSupply);
                    }
                    else
                    {
                        float consumption = ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(data["Consumption"]));
                        goodInfo.Quantity = Mathf.Max(0f, goodInfo.Quantity - consumption);
                    }
                }

                CountDown(info.TownPriceModifier);
                CountDown(info.TownBuyPriceModifier);
                foreach (List<PriceModifier> modifiers in info.GoodPriceModifiers.Values)
                {
                    CountDown(modifiers);
                }
            });

            foreach (Quest quest in GameData.CurrentQuests.ToList())
            {
                if (quest.Duration > 0 && --quest.Duration == 0)
                {
                    GameData.CurrentQuests.Remove(quest);
                    AddMessage(messages, ScriptSystem.ParseExpressionScript(quest.Data["TitleText"]), ScriptSystem.ParseExpressionScript(quest.Data["FailureResult"]));
                }
            }

            foreach (JSONNode node in DailyEvents.ToList())
            {
                if (ScriptSystem.ParseCondition(node["Condition"]))
                {
                    ScriptSystem.RunScript(node["Effects"]);
                    DailyEvent dailyEvent = new DailyEvent();
                    dailyEvent.Day = GameData.CurrentDay;
                    dailyEvent.Title = ScriptSystem.ParseExpressionScript(node["Title"]);
                    dailyEvent.Description = ScriptSystem.ParseExpressionScript(node["Description"]);
                    if (AddMessage(messages, dailyEvent.Title, dailyEvent.Description))
                    {
                        GameData.PastDailyEvents.Push(dailyEvent);
                    }
                }
            }

            ForEachTown(info => info.UpdatePrices());
            WorldController.NewDay = true;
        }

        if (arrived)
        {
            ArriveAtLocation();
        }
        CalculateValidRumors();
        WorldController.RequireRefreshUI = true;

        if (!interactive)
        {
            messages.Clear();
        }
        ShowMessages(messages, 0, onComplete);
    }

    /// <summary>
    /// Adds a message with a text; false when both title and description are empty.
    /// </summary>
    private static bool AddMessage(List<KeyValuePair<string, string>> messages, string title, string description)
    {
        if (title.Length == 0 && description.Length == 0)
        {
            return false;
        }
        messages.Add(new KeyValuePair<string, string>(title, description));
        return true;
    }

    /// <summary>
    /// Takes a day off each modifier and removes those that run out.
    /// </summary>
    private static void CountDown(List<PriceModifier> modifiers)
    {
        modifiers.RemoveAll(modifier => --modifier.Duration <= 0);
    }

    /// <summary>
    /// Shows the messages (title, text) in OK dialogs one after another, then calls onComplete.
    /// </summary>
    private static void ShowMessages(List<KeyValuePair<string, string>> messages, int index, EventHandler onComplete)
    {
        if (index < messages.Count)
        {
            ScreenManager.Current.ShowOKDialog(messages[index].Key, messages[index].Value, () =>
            {
                ShowMessages(messages, index + 1, onComplete);
            });
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Adds the events to the list.
    /// </summary>
    public static void LoadEvents(JSONArray events, List<JSONNode> into)
    {
        foreach (JSONNode node in events)
        {
            into.Add(node);
        }
    }

    /// <summary>
    /// Runs each event whose Condition holds, one after another: its Effects, then its Title and
    /// Description in an OK dialog (none when both are empty). onComplete runs after the last one.
    /// </summary>
    public static void ProcessEvents(List<JSONNode> events, EventHandler onComplete = null)
    {
        ProcessEvents(events, 0, onComplete);
    }

    private static void ProcessEvents(List<JSONNode> events, int index, EventHandler onComplete)
    {
        for (; index < events.Count; index++)
        {
            JSONNode node = events[index];
            if (ScriptSystem.ParseCondition(node["Condition"]))
            {
                ScriptSystem.RunScript(node["Effects"]);
                string title = ScriptSystem.ParseExpressionScript(node["Title"]);
                string description = ScriptSystem.ParseExpressionScript(node["Description"]);
                if (title.Length > 0 || description.Length > 0)
                {
                    int next = index + 1;
                    ScreenManager.Current.ShowOKDialog(title, description, () =>
                    {
                        ProcessEvents(events, next, onComplete);
                    });
                    return;
                }
            }
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    #endregion

    #region Locations

    /// <summary>
    /// The town with that ID or name, or null.
    /// </summary>
    public static LocationInfo GetLocationInfo(string idOrName)
    {
        LocationInfo info;
        if (GameData.LocationInfos.TryGetValue(idOrName, out info))
        {
            return info;
        }
        return GetLocationInfoByName(idOrName);
    }

    public static LocationInfo GetLocationInfoByName(string name)
    {
        foreach (LocationInfo info in GameData.LocationInfos.Values)
        {
            if (info.Name == name)
            {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// The towns with that ID, name or tag.
    /// </summary>
    public static List<LocationInfo> GetLocations(string idNameOrTag)
    {
        return GameData.LocationInfos.Values.Where(info =>
            info.ID == idNameOrTag || info.Name == idNameOrTag || info.Data["Tags"].ContainsValue(idNameOrTag)).ToList();
    }

    /// <summary>
    /// The town waypoint with that ID, or null.
    /// </summary>
    public static LocationWaypoint GetLocationWaypointByID(string id)
    {
        return GetTowns().Find(town => town.ID == id);
    }

    private static List<LocationWaypoint> GetTowns()
    {
        List<LocationWaypoint> towns = new List<LocationWaypoint>();
        foreach (Transform child in TradeRoutes.transform)
        {
            LocationWaypoint waypoint = child.GetComponent<LocationWaypoint>();
            if (waypoint.IsTown)
            {
                towns.Add(waypoint);
            }
        }
        return towns;
    }

    /// <summary>
    /// Arrival in the current town: a visit, the town known, its goods known, rumours and trades anew.
    /// </summary>
    public static void ArriveAtLocation()
    {
        LocationInfo info = CurrentLocationInfo;
        info.Visited++;
        GameData.KnownTowns.Add(CurrentLocation);
        info.GenerateGoodsInfo();
        UpdateProfitableTrades();
        CalculateValidRumors();
        WorldController.RequireRefreshUI = true;
    }

    #endregion

    #region Trade

    private static void UpdateProfitableTrades()
    {
        ProfitableTrades.Clear();
        foreach (KeyValuePair<string, GoodInfo> pair in CurrentLocationInfo.GoodInfos)
        {
            if (!pair.Value.IsProducedAndSoldByShop || pair.Value.IsEquipment)
            {
                continue;
            }
            foreach (string town in GameData.KnownTowns)
            {
                LocationInfo other = GetLocationInfo(town);
                if (other != null && other != CurrentLocationInfo && other.GoodsInDemand.Contains(pair.Key))
                {
                    ProfitableTrades.Add(new KeyValuePair<string, string>(pair.Key, other.Name));
                }
            }
        }
        ProfitableTrades.Shuffle();
    }

    /// <summary>
    /// The cargo IDs with that ID, name or tag.
    /// </summary>
    public static List<string> GetGoods(string goodNameIDOrTag)
    {
        List<string> goods = new List<string>();
        foreach (KeyValuePair<string, JSONNode> pair in Cargo)
        {
            if (ScriptSystem.MatchCargoIDNameOrTag(pair.Key, goodNameIDOrTag))
            {
                goods.Add(pair.Key);
            }
        }
        return goods;
    }

    public static bool IsEquipment(string cargoID)
    {
        return Cargo[cargoID]["Equippable"].GetBool(false);
    }

    /// <summary>
    /// Whether the good can be lost from a damaged wagon: equipment and quest items are not.
    /// </summary>
    public static bool IsDroppable(string cargoID)
    {
        return !IsEquipment(cargoID) && !Cargo[cargoID]["IsQuestItem"].GetBool(false);
    }

    /// <summary>
    /// The vehicle slot the equipment works in: 'm' active, 'w' passive, '-' none.
    /// </summary>
    public static char GetEquipmentSlot(string cargoID)
    {
        return Cargo[cargoID]["ItemSlot"].GetChar('-');
    }

    /// <summary>
    /// Whether the blacksmith offers a vehicle other than the current one.
    /// </summary>
    public static bool HasVehiclesForSale()
    {
        foreach (KeyValuePair<string, JSONNode> pair in Vehicles)
        {
            if (pair.Key != GameData.Vehicle && (ScriptSystem.EnableAllWagons || ScriptSystem.ParseCondition(pair.Value["Condition"])))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Whether the current town's shop has equipment in stock.
    /// </summary>
    public static bool HasEquipmentsForSale()
    {
        return CurrentLocationInfo.GoodInfos.Values.Any(info => info.IsEquipment && info.CanBeSoldByShop && info.Quantity >= 1f);
    }

    #endregion

    #region Quests, NPCs and rumors

    /// <summary>
    /// The guild assignments offered here: those whose Condition holds (all with EnableAllQuests) and
    /// that the player does not hold.
    /// </summary>
    public static List<JSONNode> GetNewGuildQuests()
    {
        List<JSONNode> quests = new List<JSONNode>();
        foreach (KeyValuePair<string, JSONNode> pair in GuildQuests)
        {
            if (!Player.HaveQuest(pair.Key) && (ScriptSystem.EnableAllQuests || ScriptSystem.ParseCondition(pair.Value["Condition"])))
            {
                quests.Add(pair.Value);
            }
        }
        return quests;
    }

    public static bool HasGuildQuests()
    {
        return GetNewGuildQuests().Count > 0;
    }

    /// <summary>
    /// Adds the NPCs, each with its key as "_ID_".
    /// </summary>
    public static void LoadNPC(JSONClass npcs)
    {
        foreach (KeyValuePair<string, JSONNode> pair in npcs)
        {
            pair.Value["_ID_"] = pair.Key;
            NPC.Add(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Adds the quests, each with its key as "_ID_", and the NPCs they bring.
    /// </summary>
    public static void LoadNPCQuests(JSONClass quests)
    {
        foreach (KeyValuePair<string, JSONNode> pair in quests)
        {
            pair.Value["_ID_"] = pair.Key;
            Quests.Add(pair.Key, pair.Value);

            JSONNode npc = pair.Value["NPC"];
            if (!npc.IsNull())
            {
                LoadNPC(npc.AsObject);
            }
        }
    }

    /// <summary>
    /// Offers the NPC as companion; on OK it joins the party.
    /// </summary>
    public static void ShowNewCompanionScreen(JSONClass npcData, EventHandler onAccept, EventHandler onCancel)
    {
        ScreenManager.Current.ShowCustomOKCancelDialog("gui/NewCompanion", () =>
        {
            Companion.JoinParty(npcData.ID);
            if (onAccept != null)
            {
                onAccept();
            }
        }, onCancel).SetJSONDataSource(npcData);
    }

    /// <summary>
    /// The number of rumors that can be heard now.
    /// </summary>
    public static int RumorCount
    {
        get { return validRumors_.Count; }
    }

    /// <summary>
    /// A random rumor that can be heard now, registered as heard; null when there is none.
    /// </summary>
    public static Rumor GetRumor()
    {
        if (validRumors_.Count == 0)
        {
            return null;
        }
        Rumor rumor = validRumors_[TDMath.Random(validRumors_.Count)];
        validRumors_.Remove(rumor);
        Player.HeardRumor(rumor);
        return rumor;
    }

    /// <summary>
    /// Finds the rumors not heard yet whose Condition holds.
    /// </summary>
    public static void CalculateValidRumors()
    {
        validRumors_.Clear();
        foreach (Rumor rumor in GameData.Rumors)
        {
            if (!GameData.RumorsHeard.Exists(heard => heard.Speech == rumor.Speech) && ScriptSystem.ParseCondition(rumor.Condition))
            {
                validRumors_.Add(rumor);
            }
        }
    }

    #endregion
}
