using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Combat on the road between Riverton and Stonebridge, which turns dangerous from the third day: fights, the
/// boss, escape, defeat and the escort, played through typed commands from saves of a new game on that day with
/// the goods it would have bought. The rules they rest on are played in this process.
/// </summary>
[Collection("Game state")]
public class CombatTests : GameTest
{
	/// <summary>Loads slot 1, closes the first-departure message and sets off for Stonebridge.</summary>
	const string Travel = "click Save1;click OK;click MoveToLocationButton(Clone);click OK;";

	/// <summary>
	/// A new game on the third day.
	/// </summary>
	public CombatTests()
	{
		Game.GameData.CurrentDay = 2;
	}

	[Fact]
	public void EnemiesAttackTheWagonWhoseWeaponsFireByThemselvesAndWhereTapped()
	{
		using (PlaySession play = new PlaySession())
		{
			SaveGame(play, () =>
			{
				Player.ChangeVehicle("Caravan");
				Player.AddGood("crossbow", true);
				Player.AddGood("firebomb", true);
				Player.AddGood("repeater", true);
			});
			string screen = play.Run(Travel + "show;click AbilityButton(Clone)#2;tap goblin(Clone)#1;wait 1;show;"
				+ "tap treasurecoins(Clone)#1;tap WolfDen;wait 10;show;click OK;click OK");
			string[] shows = screen.Split("WorldUI(Clone)/Combat/AbilityButton(Clone)#1 [button]").Skip(1).ToArray();

			// Goblins come out and the repeater hits them before anything is tapped.
			Assert.Contains("WorldUI(Clone)/Combat/AbilityButton(Clone)#1/Sprite <crossbow>", shows[0]);
			Assert.Contains("AbilityButton(Clone)#2/Charges \"3\"", shows[0]);
			Assert.Contains("EnemyHealthBar(Clone)", shows[0]);
			Assert.Matches("damage(low|critical)\\(Clone\\)", shows[0]);

			// The fire bomb, chosen and thrown at a goblin, uses a charge and sets the goblins on fire.
			Assert.Contains("AbilityButton(Clone)#2 [button] [x]", shows[1]);
			Assert.Contains("AbilityButton(Clone)#2/Charges \"2\"", shows[1]);
			Assert.Contains("/StatusImage <Burning>", shows[1]);

			// The wagon arrives hurt, with the gold of a tapped treasure.
			Assert.Matches("PlayerHealthBar\\(Clone\\) \\[[0-9]{1,2}%\\]\n(.*\n)*battlereport", screen);
			Assert.True(int.Parse(Regex.Match(screen, "goldGained \"([0-9]+)\"").Groups[1].Value) >= 5);
			NoErrors(screen);

			PersistentGameData saved = SavedGame(play, out Dictionary<string, string> variables);
			Assert.True(saved.EnemiesKilled["goblin"] >= 2);
			Assert.True(saved.ThisYearStats.MonsterDrops >= 5);
			Assert.Equal(2, saved.Goods["firebomb"].Single().NumberOfCharges);
			// The den in the woods let out its wolves once.
			Assert.Equal("1", variables["wolf_den"]);
		}
	}

	[Fact]
	public void ABossNotYetKilledIsSightedWithTheHealthItKeptAndStaysDeadOnceKilled()
	{
		using (PlaySession play = new PlaySession())
		{
			SaveGame(play, () =>
			{
				Player.AddGood("crossbow", true);
				Player.AddGood("repeater", true);
				// An earlier fight left the troll with 12 of its 200 health; the wagon rests in Stonebridge.
				Game.GameData.Bosses["troll"].CurrentHealth = 12;
				Game.CurrentLocation = "main2";
				Game.ArriveAtLocation();
			});
			string taps = string.Concat(Enumerable.Repeat("tap troll(Clone);wait 0.5;", 8));
			string screen = play.Run(Travel + "wait 0.5;show;" + taps + "wait 15;show;click OK;"
				+ "click MoveToLocationButton(Clone);click OK;" + string.Concat(Enumerable.Repeat("wait 1;show;", 8)));
			string[] journeys = screen.Split("battlereport(Clone)/Title");

			Assert.Contains("BossSighted(Clone)/Sprite <troll>", journeys[0]);
			Assert.Contains("BossSighted(Clone)/Label \"The Bridge Troll blocks the road!\"", journeys[0]);
			Assert.Matches("EnemyHealthBar\\(Clone\\) \\[[4-6]%\\]", journeys[0]);
			Assert.Contains("no named troll(Clone)", journeys[0]);
			Assert.Contains("battlereport(Clone)/TownTo \"Riverton\"", journeys[1]);
			// On the way back to the bridge the dead troll is not seen again.
			Assert.Contains("EnemyHealthBar(Clone)", journeys[1]);
			Assert.DoesNotContain("BossSighted", journeys[1]);
			NoErrors(screen);

			Assert.Equal(1, SavedGame(play, out _).EnemiesKilled["troll"]);
		}
	}

	[Fact]
	public void TheEscapeItemTakesTheWagonBackToTheLastTownAndUsesACharge()
	{
		using (PlaySession play = new PlaySession())
		{
			SaveGame(play, () => Player.AddGood("smokebomb", true));
			string screen = play.Run(Travel + "wait 1;show;click TargetSelfAbilityButton(Clone);wait 2;show");
			string[] shows = screen.Split("WorldUI(Clone)/PlayerHealthBar(Clone)").Skip(1).ToArray();

			Assert.Contains("TargetSelfAbilityButton(Clone)/Sprite <smokebomb>", screen);
			Assert.Contains("TargetSelfAbilityButton(Clone)/Charges \"2\"", screen);
			Assert.Contains("EnemyHealthBar(Clone)", shows[0]);
			// Back on the map in Riverton, with the road to Stonebridge ahead.
			Assert.DoesNotContain("EnemyHealthBar(Clone)", shows[1]);
			Assert.Contains("WorldUI(Clone)/MoveToLocationButton(Clone)/Time \"2 days\"", shows[1]);
			NoErrors(screen);

			PersistentGameData saved = SavedGame(play, out _);
			Assert.Equal("main1", saved.CurrentLocation);
			Assert.Equal(1, saved.Goods["smokebomb"].Single().NumberOfCharges);
		}
	}

	[Fact]
	public void AWreckedWagonGoesToTheTownChosenWithTheOutcomesEffects()
	{
		using (PlaySession play = new PlaySession())
		{
			SaveGame(play, () => Game.GameData.Health = 5);
			string screen = play.Run(Travel + "wait 5;show;click OK;show");
			Assert.Contains("Defeated(Clone)/Wagon <caravan1_dmg2>", screen);
			Assert.Contains("Defeated(Clone)/Description \"Your wagon was wrecked. Repairs on the way back cost you 100 gold.\"", screen);
			Assert.Contains("WorldUI(Clone)/PlayerHealthBar(Clone) [100%]", screen.Split("Defeated(Clone)/OK")[1]);
			NoErrors(screen);
			PersistentGameData saved = SavedGame(play, out _);
			Assert.Equal("main1", saved.CurrentLocation);
			Assert.Equal(100, saved.Health);
			Assert.True(saved.Gold <= 400);
		}
		using (PlaySession play = new PlaySession())
		{
			// Wrecked on the way home from Stonebridge, the player may go back there instead.
			SaveGame(play, () =>
			{
				Game.GameData.Health = 5;
				Game.CurrentLocation = "main2";
				Game.ArriveAtLocation();
			});
			string screen = play.Run(Travel + "wait 5;click OK;show;click Cancel;show", seed: 27);
			Assert.Contains("okcanceldialog(Clone)/Description \"Go back home to Riverton (OK) or to Stonebridge (Cancel)?\"", screen);
			// With seed 27 an enemy of the old map reaches for the screen right after Cancel; the new map's screen stays under "UI Root".
			Assert.Contains("WorldUI(Clone)/PlayerHealthBar(Clone) [100%]", screen.Split("okcanceldialog(Clone)/Cancel")[1]);
			NoErrors(screen);
			Assert.Equal("main2", SavedGame(play, out _).CurrentLocation);
		}
	}

	[Fact]
	public void ACompanionWhoEscortsFightsBesideTheWagon()
	{
		using (PlaySession play = new PlaySession())
		{
			SaveGame(play, () => { });
			// Brom joins in Riverton; the wagon itself carries no weapon.
			string screen = play.Run("click Save1;click OK;click EnterLocationButton(Clone);click OK;tap guard;"
				+ "click RightDialog(Clone);show;click OK;click Leave;click MoveToLocationButton(Clone);click OK;wait 2;show;wait 3;show");
			Assert.Contains("NewCompanion(Clone)/Name \"Brom\"", screen);
			Assert.Contains("WorldUI(Clone)/EscortHealthBar(Clone)", screen);
			Assert.Matches("EnemyHealthBar\\(Clone\\)(#[0-9]+)? \\[[0-9]{1,2}%\\]", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void StatusEffectsChangeSpeedAttackAndHealthForTheirTimeAndARepeatRefreshesThem()
	{
		StatusEffectManager effects = new StatusEffectManager();
		Assert.False(effects.ApplyEffect(null, "Unknown"));
		Assert.True(effects.ApplyEffect(null, "Slowed"));
		Assert.True(effects.ApplyEffect(null, "Enraged"));
		Assert.Equal(1f, effects.SpeedModifier);
		effects.Update();
		Assert.Equal(0.48f, effects.SpeedModifier, 3);
		Assert.Equal(1.5f, effects.AttackModifier);

		// Slowed lasts 2 s (100 ticks); applied again after 1 s it lasts 2 s from then, in one entry.
		Tick(effects, 50);
		Assert.False(effects.ApplyEffect(null, "Slowed"));
		Assert.Equal(2, effects.CurrentEffects.Count);
		Tick(effects, 100);
		Assert.Equal(0.48f, effects.SpeedModifier, 3);
		Tick(effects, 1);
		Assert.Equal(1.2f, effects.SpeedModifier, 3);
		// Enraged lasts 5 s (250 ticks) from its start.
		Tick(effects, 98);
		Assert.Equal(1.5f, effects.AttackModifier);
		Tick(effects, 1);
		Assert.Equal(1f, effects.SpeedModifier);
		Assert.Equal(1f, effects.AttackModifier);

		// Burning takes 1 health every half second for its 3 s; a net holds the unit for 1.5 s.
		effects.ApplyEffect(null, "Burning");
		effects.ApplyEffect(null, "Netted");
		Tick(effects, 24);
		Assert.Equal(0, effects.LifeChange);
		Assert.False(effects.CanMove);
		Tick(effects, 1);
		Assert.Equal(-1, effects.LifeChange);
		Tick(effects, 200);
		Assert.Equal(-6, effects.LifeChange);
		Assert.True(effects.CanMove);
		Assert.Empty(effects.CurrentEffects);
	}

	[Fact]
	public void ThornsHalveABlowWhenReadyAndStrikeBackAfterTheAttackersBoostAndTheWagonsDefence()
	{
		// On the first day the road is safe: only the goblin put there attacks.
		Game.GameData.CurrentDay = 0;
		Player.AddGood("crossbow", true);
		Player.AddGood("thorns", true);
		Play("World", "click OK;click MoveToLocationButton(Clone);click OK");
		Wagon wagon = Wagon.Instance;
		Assert.Equal(1, wagon.CombatModifier.Defence);
		Enemy goblin = Enemy.Spawn("goblin", wagon.transform.position + new Vector3(4, 0, 0));
		goblin.StatusEffects.ApplyEffect(goblin, "Enraged");
		goblin.StatusEffects.Update();

		// 10 raised by half to 15, less 1 defence, halved by the ready thorns: 7; the goblin takes 6 or more.
		wagon.TakeDamage(10, goblin.transform.position, goblin);
		Assert.Equal(93, Game.GameData.Health);
		int goblinHealth = goblin.Health;
		Assert.InRange(goblinHealth, 2, 14);
		// Until the thorns are ready again (2 s), blows land whole and nothing strikes back.
		wagon.TakeDamage(10, goblin.transform.position, goblin);
		Assert.Equal(79, Game.GameData.Health);
		Assert.Equal(goblinHealth, goblin.Health);
		wagon.TakeDamage(1, goblin.transform.position, null);
		Assert.Equal(78, Game.GameData.Health);
		Command("wait 2");
		wagon.TakeDamage(10, goblin.transform.position, goblin);
		Assert.Equal(71, Game.GameData.Health);
	}

	[Fact]
	public void AKilledEnemyDropsItsGoldInTheLargestPilesAndItsGoodsOnceAndCountsButAnEscortDoesNot()
	{
		Play("World", "click OK");
		Treasure.SpawnTreasure(157, Vector3.zero);
		// Both are struck down as they appear, before their first frame, and fade away.
		Enemy.Spawn("shaman", new Vector3(3, 0, 0)).TakeDamage(1000, Vector3.zero, null);
		Enemy.Spawn("brom", new Vector3(-3, 0, 0), 1).TakeDamage(1000, Vector3.zero, null);
		Command("wait 1");
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Enemy>());

		// 157 gold is a bar, a chest, a purse and 2 coins; the shaman's 12 are 2 purses and 2 coins, and its spices.
		Dictionary<string, int> piles = Treasure.TreasureRoot.GetComponentsInChildren<Treasure>()
			.GroupBy(t => t.name).ToDictionary(g => g.Key, g => g.Count());
		Assert.Equal(new Dictionary<string, int> { { "treasuregoldbars(Clone)", 1 }, { "treasurechest(Clone)", 1 },
			{ "treasurecoins(Clone)", 3 }, { "treasurecoin(Clone)", 4 }, { "spices(Clone)", 1 } }, piles);
		Assert.Equal(1, Game.GameData.EnemiesKilled["shaman"]);
		Assert.Equal(0, Game.GameData.EnemiesKilled["brom"]);

		int gold = Game.GameData.Gold;
		foreach (Treasure treasure in Treasure.TreasureRoot.GetComponentsInChildren<Treasure>())
		{
			treasure.Open();
			treasure.Open();
		}
		Assert.Equal(gold + 169, Game.GameData.Gold);
		Assert.Equal(169, Game.GameData.ThisYearStats.MonsterDrops);
		Assert.Single(Game.GameData.Goods["spices"]);
	}

	[Fact]
	public void AnEnemyThatLeavesTheRoadLeavesTheFightAndABossKeepsItsHealth()
	{
		Play("World", "click OK");
		Enemy.FleePath = new List<Vector3> { new Vector3(10, 0, 0), new Vector3(12, 0, 0) };
		Enemy goblin = Enemy.Spawn("goblin", new Vector3(11, 0, 0));
		Enemy troll = Enemy.Spawn("troll", new Vector3(-11, 0, 0));
		// A goblin that has stolen runs for the nearest end of the road and is gone.
		goblin.UnitState = 1;
		Command("wait 0.5");
		troll.TakeDamage(50, Vector3.zero, null);
		int health = troll.Health;
		UnityEngine.Object.Destroy(troll.gameObject);
		Command("wait 0.1");
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Enemy>());
		Assert.Empty(Unit.FindEnemies(new Vector3(11, 0, 0), 5, Wagon.Instance));
		Assert.True(health < 200);
		Assert.Equal(health, Game.GameData.Bosses["troll"].CurrentHealth);

		// A goblin that fled up the road once, and flees again from the far end, runs down it and off.
		Vector3 wagon = Wagon.Instance.transform.position;
		goblin = Enemy.Spawn("goblin", wagon + new Vector3(20, 0, 0));
		Command("wait 0.1");
		Enemy.FleePath = new List<Vector3> { wagon, wagon + new Vector3(10, 0, 0), wagon + new Vector3(20, 0, 0) };
		goblin.Position = wagon + new Vector3(20, 0, 0);
		goblin.BeginFlee();
		Enemy.FleePath = new List<Vector3> { wagon - new Vector3(20, 0, 0), wagon - new Vector3(10, 0, 0), wagon };
		goblin.Position = wagon - new Vector3(20, 0, 0);
		goblin.BeginFlee();
		goblin.UpdateFleeing();
		Assert.Equal(Enemy.FleePath[0], goblin.Destination);
	}

	[Fact]
	public void AnEnemyWhoseArtStartsClearFadesIn()
	{
		Play("World", "click OK");
		Enemy goblin = Enemy.Spawn("goblin", new Vector3(3, 0, 0));
		SpriteRenderer sprite = goblin.transform.FindChild("Character").GetComponent<SpriteRenderer>();
		sprite.color = new Color(1, 1, 1, 0);
		Command("wait 0.1");
		Assert.InRange(sprite.color.a, 0.1f, 0.5f);
		Command("wait 1");
		Assert.True(sprite.color.a >= 1);
	}

	[Fact]
	public void AWeaponFiresItsMagazineThenReloadsAndTheLastChargeOfAnItemRemovesIt()
	{
		Game.GameData.CurrentDay = 0;
		Player.ChangeVehicle("Caravan");
		Player.AddGood("crossbow", true);
		Player.AddGood("firebomb", true);
		Game.GameData.Goods["firebomb"][0].NumberOfCharges = 1;
		Play("World", "click OK");
		Equipment crossbow = Player.EquippedItems.Single(e => e.EquipmentName == "crossbow");
		Vector3 ahead = Wagon.Instance.transform.position + new Vector3(3, 0, 0);

		// Three bolts half a second apart; the reload takes 2 s, and then the half second between bolts.
		for (int i = 0; i < 3; i++)
		{
			Assert.True(crossbow.CanAttack());
			crossbow.OnTapToFire(ahead);
			Assert.False(crossbow.CanAttack());
			Tick(crossbow, 25);
		}
		Assert.True(crossbow.IsReloading());
		Tick(crossbow, 75);
		Assert.False(crossbow.CanAttack());
		Tick(crossbow, 24);
		Assert.True(crossbow.CanAttack());

		string printed = string.Empty;
		foreach (string command in new[] { "click MoveToLocationButton(Clone)", "click OK", "show" })
		{
			printed += Command(command) + Command("wait 0.6");
		}
		Assert.Contains("AbilityButton(Clone)#2/Charges \"1\"", printed);
		Equipment firebomb = Player.EquippedItems.Single(e => e.EquipmentName == "firebomb");
		firebomb.OnTapToFire(ahead);
		Assert.Equal(0, firebomb.Good.NumberOfCharges);
		printed = Command("wait 0.1") + Command("show");
		Assert.Empty(Game.GameData.Goods["firebomb"]);
		Assert.DoesNotContain("firebomb", printed);
		Assert.Contains("AbilityButton(Clone)/Sprite <crossbow>", printed);
	}

	[Fact]
	public void AWeaponHeldDownChargesOnceThenStrikesAndItsChargeVanishes()
	{
		Game.GameData.CurrentDay = 0;
		Game.Cargo["crossbow"]["ActivationMode"] = "HoldToFire";
		Game.Cargo["crossbow"]["ChargeTime"] = "0.5";
		Game.Cargo["crossbow"]["ChargeupVisual"] = "Charge";
		Player.AddGood("crossbow", true);
		Play("World", "click OK");
		Equipment crossbow = Player.EquippedItems.Single(e => e.EquipmentName == "crossbow");
		Vector3 ahead = Wagon.Instance.transform.position + new Vector3(3, 0, 0);

		for (int i = 0; i < TDMath.TimeToTick(0.5f); i++)
		{
			crossbow.OnHoldToFire(ahead);
			Assert.True(crossbow.IsCharging());
			crossbow.FixedUpdate();
		}
		Assert.False(crossbow.IsCharging());
		Assert.True(crossbow.TimeToReadyAttack() > 0);
		Command("wait 0.1");
		Assert.Null(GameObject.Find("Charge(Clone)"));
	}

	[Fact]
	public void AProjectileThatStrikesAsItsFlightEndsGoesOffOnce()
	{
		// Seeded so that the one hit is not a critical one, which would also take 10.
		Host.Seed(1);
		Play("World", "click OK");
		Enemy goblin = Enemy.Spawn("goblin", Wagon.Instance.transform.position + new Vector3(3, 0, 0));
		Command("wait 0.1");
		JSONNode bolt = JSON.Parse("{\"Damage\": 0, \"Speed\": 0.5, \"TriggerRadius\": 0.5, \"TriggerMode\": \"HitTargetAndExpire\", \"PersistDuration\": 0, "
			+ "\"OnTriggerEffects\": [{\"Type\": \"AttackArea\", \"Damage\": 5, \"Radius\": 1}]}");
		ProjectileScript.Spawn("Bolt", bolt, goblin.GetCenter(), goblin.GetCenter() + new Vector3(0.05f, 0, 0), Wagon.Instance);
		Command("wait 0.1");
		Assert.Equal(15, goblin.Health);
	}

	static void Tick(Equipment equipment, int ticks)
	{
		for (int i = 0; i < ticks; i++)
		{
			equipment.FixedUpdate();
		}
	}

	static void Tick(StatusEffectManager effects, int ticks)
	{
		for (int i = 0; i < ticks; i++)
		{
			effects.Update();
		}
	}
}
