using System;
using System.Collections.Generic;

/// <summary>
/// Save file. Holds persistent game data.
/// </summary>
public class PersistentGameData
{
    /// <summary>
    /// The most current location of the player. 
    /// </summary>
    public string CurrentLocation = string.Empty;
    
    /// <summary>
    /// The last location of the player.
    /// </summary>
    public string LastLocation = string.Empty;
    
    /// <summary>
    /// Yearly statistics from the last year.
    /// </summary>
    public YearlyStats LastYearStats = new YearlyStats();
    
    /// <summary>
    /// Yearly statistics from the current year.
    /// </summary>
    public YearlyStats ThisYearStats = new YearlyStats();
    
    /// <summary>
    /// All prior daily events.
    /// </summary>
    public Stack<DailyEvent> PastDailyEvents = new Stack<DailyEvent>();
    
    /// <summary>
    /// A list of all rumors (both read and unread).
    /// </summary>
    public List<Rumor> Rumors = new List<Rumor>();
    
    /// <summary>
    /// A dictionary of all companions.
    /// </summary>
    public Dictionary<string, Companion> Companions = new Dictionary<string, Companion>();
    
    /// <summary>
    /// A dictionary of at mapping each town's ID to its LocationInfo.
    /// </summary>
    public Dictionary<string, LocationInfo> LocationInfos = new Dictionary<string, LocationInfo>();
    
    /// <summary>
    /// A dictionary mapping each type of enemy to the number of that type killed.
    /// </summary>
    public Dictionary<string, int> EnemiesKilled = new Dictionary<string, int>();
    
    /// <summary>
    /// A dictionary of query IDs to information on boss enemies.
    /// </summary>
    public Dictionary<string, BossEnemy> Bosses = new Dictionary<string, BossEnemy>();
    
    /// <summary>
    /// A dictionary mapping good IDs to the modifiers on price each good is expirencing.
    /// </summary>
    public Dictionary<string, List<PriceModifier>> GoodPriceModifiers = new Dictionary<string, List<PriceModifier>>();
    
    /// <summary>
    /// A dictionary of query IDs to unit spawn modifiers.
    /// </summary>
    public Dictionary<string, List<UnitSpawnModifier>> UnitSpawnModifiers = new Dictionary<string, List<UnitSpawnModifier>>();

    /// <summary>
    /// Set of towns known to the player.
    /// </summary>
    public HashSet<string> KnownTowns = new HashSet<string>();
    
    /// <summary>
    /// Set of quests initailized
    /// </summary>
    public List<string> InitializedQuests = new List<string>();

    /// <summary>
    /// At which dates did each special occassion pass.
    /// </summary>
    public Dictionary<string, int> LastSpecialOccasionsDate = new Dictionary<string, int>();
    
    /// <summary>
    /// All special occasions that the player has encountered so far.
    /// </summary>
    public HashSet<string> KnownSpecialOccasions = new HashSet<string>();
    
    public HashSet<System.Collections.Generic.KeyValuePair<string, string>> UnlockedRoutes = new HashSet<System.Collections.Generic.KeyValuePair<string, string>>();

    public HashSet<System.Collections.Generic.KeyValuePair<string, string>> CompletedRoutes = new HashSet<KeyValuePair<string, string>>();

    /// <summary>
    /// Random numbers used for generating good preferences.
    /// </summary>
    public Dictionary<string, int> GoodRandomNumbers = new Dictionary<string, int>();

    /// <summary>
    /// The current health of the player.
    /// </summary>
    public int Health;
    
    /// <summary>
    /// The amount of gold the player has.
    /// </summary>
    public int Gold = 500;
    
    /// <summary>
    /// Which vehicle is the player currently in.
    /// </summary>
    public string Vehicle = "Wagon";
    
    /// <summary>
    /// The current day of the game.
    /// </summary>
    public int CurrentDay;
    
    /// <summary>
    /// The list of loans the player has.
    /// </summary>
    public List<Loan> Loans = new List<Loan>();
    
    /// <summary>
    /// How many guild quests has the player completed.
    /// </summary>
    public int GuildQuestsCompleted;
    
    /// <summary>
    /// Which companion did the player get.
    /// </summary>
    public string CompanionID = string.Empty;
    
    /// <summary>
    /// The level of the current playerhouse.
    /// </summary>
    public int HouseLevel;
    
    /// <summary>
    /// The rumors that were heard by player.
    /// </summary>
    public List<Rumor> RumorsHeard = new List<Rumor>();

    /// <summary>
    /// The amount of each good the player has in his wagon.
    /// </summary>
    public Dictionary<string, List<Good>> Goods = new Dictionary<string, List<Good>>();
    
    /// <summary>
    /// The amount of each good in storage at player's house.
    /// </summary>
    public Dictionary<string, List<Good>> GoodsInStorage = new Dictionary<string, List<Good>>();
    
    /// <summary>
    /// All current quests of the player.
    /// </summary>
    public List<Quest> CurrentQuests = new List<Quest>();
    
    /// <summary>
    /// The current price modifier on all goods.
    /// </summary>
    public float GlobalPriceModifier = 1f;
}
