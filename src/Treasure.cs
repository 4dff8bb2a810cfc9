/*
 * A pickup that carries either a good or an amount of gold. Start tosses it upward with a random
 * drift, and FixedUpdate simulates the arc until it drops below a random floor. Open credits the
 * player once, shows a HUD popup and then destroys the object after its animation or a fade. The
 * static SpawnTreasure overloads create pickups from prefabs, splitting gold into bars, chests,
 * purses and coins.
 */
using UnityEngine;

/// <summary>
/// Treasure for the PC to pickup.  Can have different Goods or just gold.  Can be animated.
/// A bounce and sparkle means it doesn't auto-pickup when walking through it.
/// </summary>
public class Treasure : MonoBehaviour
{
    /// <summary>
    /// Created on first access through TreasureRoot; every treasure is reparented under it in
    /// Start.
    /// </summary>
    static private GameObject treasureRoot_;

    /// <summary>
    /// When set, Open adds this good; when null, Open grants Amount gold instead.
    /// </summary>
    public IDAndGood IDAndGood;

    /// <summary>
    /// Whether this treasure is kept or not
    /// </summary>
    public bool CanBeAutoPickup = true;

    /// <summary>
    /// Written through Amount, which keeps it at least 1.
    /// </summary>
    private int amount_ = 1;
    
    // We keep track of the position separately for a "z" value
    private Vector3 velocity;
    /// <summary>
    /// The simulated position; its z is added to screen y in FixedUpdate to fake depth.
    /// </summary>
    private Vector3 position;
    private Animator anim;
    /// <summary>
    /// A y threshold up to 0.3 above or below the spawn height; once the transform falls below it,
    /// motion stops.
    /// </summary>
    private float floor;
    public bool IsOpened;

    public Treasure()
    {
    }

    static public Transform TreasureRoot
    {
        get
        {
            if (treasureRoot_ == null)
            {
                treasureRoot_ = new GameObject("TreasureRoot");
            }
            return treasureRoot_.transform;
        }
    }

    public int Amount
    {
        get
        { 
            return amount_;
        }
        set
        {
            // Values below 1 become 1; for example 0 or -5 both store 1.
            amount_ = Mathf.Max(1, value);
        }
    }

    private void Start()
    {
        // Upward speed 0.3 per fixed step, with small random sideways and depth drift.
        velocity = new Vector3(Random.Range(-0.05f, 0.05f), 0.3f, Random.Range(-0.05f, 0.05f));
        position = transform.position + Vector3.up;
        floor = transform.position.y + Random.Range(-0.3f, 0.3f);

        anim = GetComponent<Animator>();
        if (anim != null)
        {
            // Kept off until Open enables it to play the opening animation.
            anim.enabled = false;
        }

        // Move them all under one global
        transform.parent = TreasureRoot;
    }

    void FixedUpdate()
    {
        if (Game.IsPaused)
        {
            return;
        }

        // Checks the rendered y, which already includes the z offset.
        if (transform.position.y >= floor)
        {
            position += velocity;
            // Gravity of 0.02 per step; an upward speed of 0.3 reaches zero after 15 steps.
            velocity.y -= 0.02f;
            Vector3 newPos = position;
            newPos.z = 0.0f;
            // Depth is folded into height and the rendered z is flattened to 0.
            newPos.y = position.z + position.y;
            transform.position = newPos;
            // The first child's draw order is refreshed each step because its screen y changes.
            SpriteHelper.SortByPosition(transform.GetChild(0).GetComponent<Renderer>());
        }
    }

    public void Open()
    {
        // Avoid double-pickup
        if (!IsOpened)
        {
            // Set before crediting so a second call does nothing.
            IsOpened = true;
            if (IDAndGood != null)
            {
                // AddGood stores the good only if it fits in the inventory grid, and equipment is
                // not recalculated here; the treasure is marked opened either way.
                Player.AddGood(IDAndGood, false);
                if (ScreenManager.Current.BaseScreen.UIManager.HasTemplate("GoodGained"))
                {
                    var hud = ScreenManager.Current.BaseScreen.UIManager.CreateHUDFromTemplate(null, "GoodGained", this.gameObject, Vector3.zero);
                    var image = hud.FindChild("Good");

                    image.SetNGUISprite(Game.Cargo[IDAndGood.ID]["Image"].GetString(IDAndGood.ID));
                }
            }
            else
            {
                var amount = Amount;

                Game.GameData.Gold += amount;
                // Gold from treasures also counts toward this year's MonsterDrops stat.
                Game.GameData.ThisYearStats.MonsterDrops += amount;
                if (ScreenManager.Current.BaseScreen.UIManager.HasTemplate("GoldGained"))
                {
                    var hud = ScreenManager.Current.BaseScreen.UIManager.CreateHUDFromTemplate(null, "goldGained", this.gameObject, Vector3.zero);
                    hud.SetText("" + amount);
                }
            }

            if (anim != null)
            {
                anim.enabled = true;
                // Animated treasures are removed after 2 seconds; the others fade with their
                // children and go after 1 second.
                Destroy(gameObject, 2.0f);
            }
            else
            {
                gameObject.FadeOut(1.0f);
                foreach (Transform child in gameObject.transform)
                {
                    child.gameObject.FadeOut(1.0f);
                }
                Destroy(gameObject, 1.0f);
            }
        }
    }

    static public void SpawnTreasure(int gold, Vector3 position)
    {
        // Zero or negative gold spawns nothing.
        if (gold > 0)
        {
            // Releastically handle the display of coins
            int coins = gold;
            // For example 163 gold gives 1 bar (125), then 38 gives 1 chest (25), then 13 gives 2
            // purses (10), leaving 3 single coins.
            int bars = coins / 125;         // Display in Bars
            coins -= bars * 125;
            int chests = coins / 25;        // Display in Chests
            coins -= chests * 25;
            int purses = coins / 5;         // Display in Purses
            coins -= purses * 5;            // Display individually

            for (int i = 0; i < bars; i++)
            {
                Utilities.CreateFromPrefab("prefabs/treasuregoldbars", position).AddComponent<Treasure>().Amount = 125;
            }

            for (int i = 0; i < chests; i++)
            {
                Utilities.CreateFromPrefab("prefabs/treasurechest", position).AddComponent<Treasure>().Amount = 25;
            }

            for (int i = 0; i < purses; i++)
            {
                Utilities.CreateFromPrefab("prefabs/treasurecoins", position).AddComponent<Treasure>().Amount = 5;
            }

            for (int i = 0; i < coins; i++)
            {
                Utilities.CreateFromPrefab("prefabs/treasurecoin", position).AddComponent<Treasure>().Amount = 1;
            }
        }
    }

    static public void SpawnTreasure(string goodID, Vector3 position, bool canBeAutoPickup = true)
    {
        // Find the image from Cargo
        string image = Game.Cargo[goodID]["Image"].GetString(goodID);

        // The Cargo Image entry chooses the prefab, falling back to the good ID.
        Treasure t = Utilities.CreateFromPrefab("Goods/" + image, position).AddComponent<Treasure>();
        t.IDAndGood = new IDAndGood(goodID, new Good(goodID));
        t.CanBeAutoPickup = canBeAutoPickup;
    }

    static public void SpawnTreasure(IDAndGood pair, Vector3 position, bool canBeAutoPickup = true)
    {
        // Find the image from Cargo
        string image = Game.Cargo[pair.ID]["Image"].GetString(pair.ID);

        Treasure t = Utilities.CreateFromPrefab("Goods/" + image, position).AddComponent<Treasure>();
        // The given Good instance is kept as is instead of being created fresh.
        t.IDAndGood = pair;
        t.CanBeAutoPickup = canBeAutoPickup;
    }
}
