using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules of the game's own small types: inventory fitting and rotation, populating objects from
/// JSON, sell prices of charged goods and overdue loans.
/// </summary>
[Collection("Game state")]
public class OwnTypesTests
{
	static JSONClass Json(string text)
	{
		return JSONNode.Parse(text.Replace('\'', '"')).AsObject;
	}

	/// <summary>
	/// An L of three cells: the top row is written first, so (0, 1) and (0, 0) are the upright bar
	/// and (1, 0) is the foot.
	/// </summary>
	static void UseCargo()
	{
		Game.Cargo = Json("{'L': {'Grid': ['xn', 'xx']}, 'Gun': {'Grid': ['xx'], 'ItemSlot': 'm', 'MaxCharges': 3}}");
	}

	[Fact]
	public void GridRowsAreTopFirstAndRotationTurnsClockwise()
	{
		UseCargo();
		char[,] upright = InventoryGridHelper.GetGrid("L", RotationEnum.DEGREE_0);
		Assert.Equal(new[] { 2, 2 }, new[] { upright.GetLength(0), upright.GetLength(1) });
		Assert.Equal('n', upright[1, 1]);

		// Turned clockwise, the empty corner goes from top-right to bottom-right.
		Assert.Equal('n', InventoryGridHelper.GetGrid("L", RotationEnum.DEGREE_90)[1, 0]);
		Assert.Equal('n', InventoryGridHelper.GetGrid("L", RotationEnum.DEGREE_270)[0, 1]);

		char[,] gun = InventoryGridHelper.GetGrid("Gun", RotationEnum.DEGREE_90);
		Assert.Equal(new[] { 1, 2 }, new[] { gun.GetLength(0), gun.GetLength(1) });
	}

	[Fact]
	public void GoodsFitOnlyOnFreeCellsInsideTheGrid()
	{
		UseCargo();
		char[,] wagon = InventoryGridHelper.GetGrid(Json("{'Grid': ['oox', 'ooo']}")["Grid"], RotationEnum.DEGREE_0);

		Assert.True(InventoryGridHelper.CanFit(wagon, "L", new Good { X = 0, Y = 0 }));
		Assert.False(InventoryGridHelper.CanFit(wagon, "L", new Good { X = 2, Y = 0 }));
		// The empty corner may lie on the junk cell.
		Assert.True(InventoryGridHelper.CanFit(wagon, "L", new Good { X = 1, Y = 0 }));

		InventoryGridHelper.PopulateGrid(ref wagon, "L", new Good { X = 0, Y = 0 });
		Assert.Equal(new[] { 'x', 'x', 'x', 'o' }, new[] { wagon[0, 0], wagon[1, 0], wagon[0, 1], wagon[1, 1] });
		Assert.False(InventoryGridHelper.CanFit(wagon, "L", new Good { X = 1, Y = 0 }));
		Assert.Equal(new[] { 1, 1 }, InventoryGridHelper.GetAvailableInventorySlot(wagon));
	}

	[Fact]
	public void SlottingTriesTheOtherRotationsAndLeavesTheGridUnmarked()
	{
		UseCargo();
		char[,] wagon = InventoryGridHelper.GetGrid(Json("{'Grid': ['o', 'o', 'x']}")["Grid"], RotationEnum.DEGREE_0);
		var gun = new Good("Gun");

		Assert.True(InventoryGridHelper.SlotGoodInInventory(wagon, "Gun", gun));
		Assert.Equal(RotationEnum.DEGREE_90, gun.Rotation);
		Assert.Equal(new[] { 0, 1 }, new[] { gun.X, gun.Y });
		Assert.Equal('o', wagon[0, 1]);

		InventoryGridHelper.PopulateGrid(ref wagon, "Gun", gun);
		Assert.False(InventoryGridHelper.SlotGoodInInventory(wagon, "Gun", new Good("Gun")));
	}

	[Fact]
	public void AnItemIsEquippedOnlyWithAllItsCellsOnTheSlot()
	{
		UseCargo();
		char[,] wagon = InventoryGridHelper.GetGrid(Json("{'Grid': ['mmo']}")["Grid"], RotationEnum.DEGREE_0);
		char[,] gun = InventoryGridHelper.GetGrid("Gun", RotationEnum.DEGREE_0);

		Assert.True(InventoryGridHelper.IsEquipped(wagon, gun, new Good { X = 0 }, 'm'));
		Assert.False(InventoryGridHelper.IsEquipped(wagon, gun, new Good { X = 1 }, 'm'));
		Assert.False(InventoryGridHelper.IsEquipped(wagon, gun, new Good { X = 0 }, 'w'));
	}

	[Fact]
	public void PopulateFromJsonFillsFieldsEnumsAndTypedLists()
	{
		var equipment = new Equipment(Json(
			"{'MagazineSize': 4, 'ReloadTime': 1.5, 'ActivationMode': 'TapToFire', 'Unknown': 1," +
			" 'CombatEffects': [{'Type': 'AttackTarget', 'Damage': 5," +
			"   'OnHitEnemyEffects': [{'Type': 'ApplyStatusEffect', 'AttackEffect': 'Burn'}]}]}"));

		Assert.Equal(4, equipment.MagazineSize);
		Assert.Equal(1.5f, equipment.ReloadTime);
		Assert.Equal(0.1f, equipment.MaxRange);
		Assert.Equal(Equipment.ActivationModeEnum.TapToFire, equipment.ActivationMode);
		var attack = Assert.IsType<AttackTarget>(Assert.Single(equipment.CombatEffects));
		Assert.Equal(5, attack.Damage);
		Assert.Equal("Burn", Assert.IsType<ApplyStatusEffect>(Assert.Single(attack.OnHitEnemyEffects)).AttackEffect);

		Assert.Throws<System.ArgumentException>(() => new Equipment(Json("{'CombatEffects': [{'Type': 'NoSuchEffect'}]}")));
	}

	[Fact]
	public void PopulateFromJsonFillsNestedObjectsDictionariesScriptsAndColours()
	{
		var modifier = new LocationModifier(Json("{'RepairCostModifier': 0.5, 'GoodModifiers': {'Fish': {'SupplyModifier': 2}}}"));
		Assert.Equal(0.5f, modifier.RepairCostModifier);
		Assert.Equal(2f, modifier.GoodModifiers["Fish"].SupplyModifier);
		Assert.Equal(1f, modifier.GoodModifiers["Fish"].DemandModifier);

		var enemy = new GameObject("enemy").AddComponent<Enemy>();
		CombatModifier combatModifier = enemy.CombatModifier;
		Utilities.PopulateFromJson(Json("{'CombatModifier': {'Defence': 3}, 'GoldDrop': '{2 * 3}', 'AIActions': [{'Type': 'AIWait', 'TimeToWait': 4}]}"), enemy);
		Assert.Same(combatModifier, enemy.CombatModifier);
		Assert.Equal(3, enemy.CombatModifier.Defence);
		Assert.Equal(6, enemy.GoldDrop);
		Assert.Equal(4f, Assert.IsType<AIWait>(Assert.Single(enemy.AIActions)).TimeToWait);

		var blueprint = new EffectBlueprint();
		Utilities.PopulateFromJson(Json("{'SpriteColor': [1, 0, 0], 'Stacking': true}"), blueprint);
		Assert.Equal(Color.red, blueprint.SpriteColor);
		Assert.True(blueprint.Stacking);
	}

	[Fact]
	public void UsedChargesLowerTheSellPrice()
	{
		var info = new GoodInfo { SellPrice = 100, MaxCharges = 4 };
		Assert.Equal(25, info.GetSellPrice(new Good { NumberOfCharges = 1 }));
		Assert.Equal(100, info.GetSellPrice(null));
		Assert.Equal(100, new GoodInfo { SellPrice = 100 }.GetSellPrice(new Good { NumberOfCharges = 1 }));
	}

	[Fact]
	public void ALoanIsOverdueTheDayAfterItFallsDue()
	{
		Game.GameData = new PersistentGameData();
		Game.GameData.CurrentDay = 10;
		Game.GameData.Loans.Add(new Loan(100, 110));

		Game.GameData.CurrentDay = 10 + Game.LoanDuration;
		Assert.False(Loan.HaveOverdueLoan());
		Game.GameData.CurrentDay++;
		Assert.True(Loan.HaveOverdueLoan());
	}
}
