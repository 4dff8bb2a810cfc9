/*
 * Drives a wagon shop screen. Start wires the Buy button to a confirmation dialog and then calls
 * UpdateUI, which lists the player's current vehicle first, followed by every other vehicle that
 * passes its condition, sorted by price. Toggling a list entry calls ShowNewWagon, which stores
 * the name in newWagonName_ and shows that wagon's stats, net price and cargo grid. The Buy dialog
 * reads newWagonName_ again, so it acts on the last entry toggled on. The net price is the
 * location's WagonCostModifier times the wagon's Price, minus Player.ScrapPrice().
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SimpleJSON;

public class BlacksmithGUI : GUIManagerComponent {

	/// <summary>
	/// Cache the wagon name when previewing the wagon.
	/// </summary>
	string newWagonName_;

	#region Unity Functions

	/// <summary>
	/// Creates one tile per cell of the unrotated grid, centered on the parent's origin, and
	/// returns the grid's total size; for a width of 3, centerX is 1, so the columns sit at -1, 0
	/// and +1 tile widths. The size is read from the tile sprite, so all tiles are taken to be the
	/// same size.
	/// </summary>
	private Vector2 CreateGrid(GameObject gridObject, JSONNode data) {
		char[,] grid = InventoryGridHelper.GetGrid(data, RotationEnum.DEGREE_0);

		int gridWidth = grid.GetLength(0);
		int gridHeight = grid.GetLength(1);

		float centerX = (gridWidth - 1) / 2f;
		float centerY = (gridHeight - 1) / 2f;

		Vector2 size = Vector2.one;

		for (int y = 0; y < gridHeight; y++) {
			for (int x = 0; x < gridWidth; x++) {
				Color tileColor = InventoryGridHelper.GetTileColor(grid[x, y]);
				GameObject tile = uiManager_.CreateFromTemplate(gridObject, "tile");
				UISprite sprite = tile.GetComponent<UISprite>();
				size = sprite.localSize;
				// Keeps the template's alpha so that only the hue comes from the cell type.
				tileColor.a = sprite.color.a;
				sprite.color = tileColor;
				tile.transform.localPosition = new Vector3((x - centerX) * size.x, (y - centerY) * size.y, 0);
			}
		}

		return new Vector2(gridWidth * size.x, gridHeight * size.y);
	}

	/// <summary>
	/// Populate the panel with info of the wagon with specified name.
	/// </summary>
	/// <param name="name">Name.</param>
	void ShowNewWagon(string name) {
		newWagonName_ = name;
		JSONClass data = Game.Vehicles[name].AsObject;

		uiManager_["WagonDetails"].SetJSONDataSource(data);

		float speed = data["Speed"].AsFloat;
		// Turns the raw speed into a display value; for example, Speed 0.05 gives 250 - 150 = 100.
		uiManager_["DisplaySpeed"].SetText((Mathf.RoundToInt(speed * 5000f) - 150).ToString());
		// The cast truncates, so a modifier of 1.1 on a price of 105 gives 115; after the scrap
		// value is subtracted, the net price can be negative.
		int price = (int)(Game.CurrentLocationInfo.GetLocationModifier().WagonCostModifier * data["Price"].AsInt);

        price -= Player.ScrapPrice();

		// Buying is blocked for the vehicle already owned, or when gold is below the net price.
		uiManager_["Buy"].GetComponent<UIButton>().isEnabled = (name != Game.GameData.Vehicle) && Game.GameData.Gold >= price;

		if (name == Game.GameData.Vehicle) {
			uiManager_["total"].SetText(string.Empty);
		} else {
			// The price is negated, so a net cost displays as a negative amount.
			uiManager_["total"].SetNGUIFormattedText(-price);
		}

		GameObject grid = uiManager_["Configuration"];
		grid.Clear();
		Vector2 size = CreateGrid(grid, data["Grid"]);

		UISprite gridFrame = grid.GetComponent<UISprite>();
		if (gridFrame != null) {
			UISpriteData sprite = gridFrame.GetAtlasSprite();
			// The frame fits the grid plus the sprite's borders and 20 units of padding on each
			// axis.
			gridFrame.width = sprite.borderLeft + sprite.borderRight + (int)size.x + 20;
			gridFrame.height = sprite.borderTop + sprite.borderBottom + (int)size.y + 20;
		}
	}

	void CreateMenuItem(GameObject inventory, string name) {
		GameObject wagonItem = uiManager_.CreateFromTemplate(inventory, "buyVehicleButton");

		JSONClass data = Game.Vehicles[name].AsObject;
		wagonItem.SetJSONDataSource(data);

		// Reacts only when the entry is toggled on, so the off event of the previously selected
		// entry is ignored.
		wagonItem.OnToggle(() => {
			if (wagonItem.GetComponent<UIToggle>().value) {
				ShowNewWagon(name);
			}
		});

		wagonItem.FindChild("Current").SetActive(name == Game.GameData.Vehicle);
		wagonItem.FindChild("PricePanel").SetActive(name != Game.GameData.Vehicle);
	}

	void Start() {
		Tutorial.ShowTutorial ("TutorialBuyWagon");
		
		uiManager_["Buy"].OnClick(() => {
            GameObject dialog = ScreenManager.Current.ShowCustomOKCancelDialog("gui/ConfirmWagonPurchase", new EventHandler(() => {

                // Recomputes the net price at confirm time with the same formula and checks gold
                // again before anything is charged.
                int price = (int)(Game.CurrentLocationInfo.GetLocationModifier().WagonCostModifier
                                * Game.Vehicles[newWagonName_]["Price"].AsInt);

                price -= Player.ScrapPrice();

                if (Game.GameData.Gold >= price) {
                    // Gold, stats and the vehicle change are applied only inside the
                    // CheckInventory callback.
                    InventoryGUI.CheckInventory(newWagonName_, delegate {
                        Game.GameData.Gold -= price;
                        // The yearly stats record the spending as a negative amount, while the
                        // location's total below counts it as positive.
                        Game.GameData.ThisYearStats.WagonPurchases -= price;

                        Game.CurrentLocationInfo.GoldSpentForWagons += price;

                        Player.ChangeVehicle(newWagonName_);
                        ScriptSystem.FinishTransaction = true;

                        ScreenManager.Current.PopScreen();
                    });
                }

            }), null);
            
            GUIManager guiDialog = new GUIManager(dialog);
            JSONClass purchase = Game.Vehicles[newWagonName_].AsObject;
            int scrapValue = Player.ScrapPrice();
            // purchaseAmount is negative, so totalAmount is scrap minus cost; scrap 40 and cost
            // 100 give -60, the same as -price.
            int purchaseAmount = -(int)(Game.CurrentLocationInfo.GetLocationModifier().WagonCostModifier * purchase["Price"].GetInt(0));
            int totalAmount = scrapValue + purchaseAmount;

            guiDialog["Scrap"].SetJSONDataSource(Player.VehicleData);
            guiDialog["Purchase"].SetJSONDataSource(purchase);

            guiDialog["ScrapValue"].SetNGUIFormattedText(scrapValue);
            guiDialog["PurchasePrice"].SetNGUIFormattedText(purchaseAmount);
            guiDialog["TotalCost"].SetNGUIFormattedText(totalAmount);

        });

		UpdateUI ();
	}

	void UpdateUI(){
		uiManager_["WagonInfo"].SetJSONDataSource(Player.VehicleData);

		GameObject grid = uiManager_["vehicleInventory"];
		grid.Clear();

		// The current vehicle is added first, and the loop below skips it so that it is not listed
		// twice.
		CreateMenuItem(grid, Game.GameData.Vehicle);

		List<JSONClass> wagons = new List<JSONClass>();

        foreach (KeyValuePair<string, JSONNode> currentData in Game.Vehicles) {
            if (ScriptSystem.EnableAllWagons || ScriptSystem.ParseCondition(currentData.Value["Condition"])) {
                if (currentData.Key != Game.GameData.Vehicle) {
                    wagons.Add(currentData.Value.AsObject);
                }
            }
        }

		// Sorts by ascending Price, with a missing Price treated as 0.
		wagons.Sort((p1, p2) => p1["Price"].GetInt(0) - p2["Price"].GetInt(0));

		foreach (JSONClass wagonData in wagons) {
			CreateMenuItem(grid, wagonData.ID);
		}

		uiManager_["wagonMenu"].UpdateUILayout();
	}

	#endregion
	
}
