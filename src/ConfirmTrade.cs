/*
 * Shows and applies a pending market trade held by Owner, which must be set before Start runs.
 * Start builds a table of buy rows, sell rows, a "Nothing" row for either empty side and a footer
 * with totals. The Accept handler adds Owner.GetTotalCost() to gold, moves goods between the
 * location's stock and Owner.CurrentInventory, re-averages purchase prices and updates yearly and
 * location stats. It then refreshes prices and Owner's views and pops two screens.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SimpleJSON;

public class ConfirmTrade : GUIManagerComponent {
	public MarketGUI Owner;

	void Start() {
		uiManager_["Accept"].OnClick(() => {
            ScriptSystem.FinishTransaction = true;
			// The total is added to gold directly, so it carries the sign of the net change; buy
			// rows show their cost as negative.
			Game.GameData.Gold = (Game.GameData.Gold + Owner.GetTotalCost());

			LocationInfo location = Game.CurrentLocationInfo;

			foreach (KeyValuePair<string, List<Good>> currentGood in Owner.GoodsBuying) {
				if (currentGood.Value.Count > 0) {
					GoodInfo info = location.GoodInfos[currentGood.Key];

					//Update purchase price
					int total = 0;
					// The total starts from what the goods already held of this kind cost.
					List<Good> myGoods = Owner.CurrentInventory[currentGood.Key];

					foreach(Good good in myGoods) {
						total += good.PurchasePrice;
					}

					total += currentGood.Value.Count * info.BuyPrice;

					info.Quantity = (info.Quantity - currentGood.Value.Count);
					info.Bought = (info.Bought + currentGood.Value.Count);

					// The bought goods are added before the average is taken, so the count
					// includes them.
					myGoods.AddRange(currentGood.Value);

					// Averages the cost over every unit held; 2 held at 10 plus 3 bought at 15
					// gives (20 + 45) / 5 = 13, with integer division truncating. The count cannot
					// be zero because this branch requires at least one purchase.
					int price = total / myGoods.Count;

					foreach (var myGood in myGoods) {
						myGood.PurchasePrice = price;
					}

                    // Yearly stats store spending as a negative number, while the location's
                    // totals store it as a positive one.
                    int cost = currentGood.Value.Count * info.BuyPrice;

                    if (info.IsEquipment) {
                        Game.GameData.ThisYearStats.EquipmentPurchases -= cost;
                        location.GoldSpentForEquipments += cost;
                    } else {
                        Game.GameData.ThisYearStats.GoodPurchases -= cost;
                        location.GoldSpentForGoods += cost;
                    }
				}
			}

			foreach (KeyValuePair<string, List<Good>> currentGood in Owner.GoodsSelling) {
				GoodInfo info = location.GoodInfos[currentGood.Key];
				// Sold goods go back into the location's stock and raise its Sold counter.
				info.Quantity = (info.Quantity + currentGood.Value.Count);
				info.Sold = (info.Sold + currentGood.Value.Count);

				foreach(Good good in currentGood.Value) {
					Owner.CurrentInventory[currentGood.Key].Remove(good);
                    // The sell price is taken per good because GetSellPrice depends on the
                    // individual good.
                    int sellPrice = info.GetSellPrice(good);
                    location.GoldEarned += sellPrice;
                    if (info.IsEquipment) {
                        Game.GameData.ThisYearStats.EquipmentSales += sellPrice;
                    } else {
                        Game.GameData.ThisYearStats.GoodSales += sellPrice;
                    }
				}
			}

			// The updated inventory is written back before the equipment refresh.
			Game.GameData.Goods = Owner.CurrentInventory;
			Player.UpdateEquipments(true);

			// Prices are recomputed only after every quantity change has been applied.
			location.UpdatePrices();

			Owner.UpdateCost();
			Owner.UpdateInventory();
			Owner.UpdateGoodList();

			ScreenManager.Current.PopScreen();

			// Pops twice: once for this dialog and once for the screen beneath it.
			ScreenManager.Current.PopScreen();
		});

		LocationInfo locationInfo = Game.CurrentLocationInfo;

		uiManager_.CreateFromTemplate(uiManager_["Table"], "BuyHeader");

		// Tracks whether a section got any rows, so an empty side shows a "Nothing" row instead.
		bool gotSomething = false;

		foreach (KeyValuePair<string, List<Good>> currentGood in Owner.GoodsBuying) {
			if (currentGood.Value.Count > 0) {
				GameObject buyItem = uiManager_.CreateFromTemplate(uiManager_["Table"], "BuyItem");

				JSONClass data = Game.Cargo[currentGood.Key].AsObject;

				buyItem.SetJSONDataSource(data);

				buyItem.FindChild("Quantity").SetText("x " + currentGood.Value.Count);

				GoodInfo info = locationInfo.GoodInfos[currentGood.Key];
				int cost = info.BuyPrice * currentGood.Value.Count;

				// Falls back to the cargo key when the data has no Name.
				buyItem.FindChild("Name").SetText(data["Name"].GetString(currentGood.Key));
				buyItem.FindChild("Price").SetNGUIFormattedText(-cost);
				buyItem.FindChild("Sprite").SetNGUISprite(data["Image"].GetString(currentGood.Key), false);

				gotSomething = true;
			}
		}
		
		if (gotSomething == false) {
			uiManager_.CreateFromTemplate(uiManager_["Table"], "Nothing");
		}

		uiManager_.CreateFromTemplate(uiManager_["Table"], "SellHeader");

		gotSomething = false;

		foreach (KeyValuePair<string, List<Good>> currentGood in Owner.GoodsSelling) {
			if (currentGood.Value.Count > 0) {
				GameObject sellItem = uiManager_.CreateFromTemplate(uiManager_["Table"], "SellItem");                

				JSONClass data = Game.Cargo[currentGood.Key].AsObject;

				sellItem.SetJSONDataSource(data);

				sellItem.FindChild("Quantity").SetText("x " + currentGood.Value.Count);

				GoodInfo info = locationInfo.GoodInfos[currentGood.Key];

				int total = 0;
				int profit = 0;

				foreach (var good in currentGood.Value) {
					total += info.GetSellPrice(good);
					// Profit for each good is its sell price minus the purchase price stored on
					// it.
					profit += info.GetSellPrice(good) - good.PurchasePrice;
				}

				sellItem.FindChild("Name").SetText(data["Name"].GetString(currentGood.Key));
				sellItem.FindChild("Price").SetNGUIFormattedText(total);
				sellItem.FindChild("Profit").SetNGUIFormattedText(profit);
				sellItem.FindChild("Sprite").SetNGUISprite(data["Image"].GetString(currentGood.Key), false);

				gotSomething = true;
			}
		}

		if (gotSomething == false) {
			uiManager_.CreateFromTemplate(uiManager_["Table"], "Nothing");
		}

		GameObject footer = uiManager_.CreateFromTemplate(uiManager_["Table"], "Total");

		int totalCost = Owner.GetTotalCost();

		footer.FindChild("TotalCost").SetNGUIFormattedText(totalCost);
		footer.FindChild("Profit").SetNGUIFormattedText(Owner.GetTotalProfit());

		uiManager_["Scroll View"].UpdateUILayout();
	}
}
