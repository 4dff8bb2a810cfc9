/*
 * Runs a market screen where the player moves goods between a shop list and an inventory
 * container. Pending purchases are kept in GoodsBuying and pending sales in GoodsSelling until the
 * trade is confirmed. Start wires the confirm button and arrangement checks, UpdateInventory fills
 * the container from the player's goods, and UpdateGoodList rebuilds the shop list. A drag or a
 * repeated click on a list row calls BuyGood or RepurchaseSoldGood, which move a Good into the
 * container and rebuild the list, while removing an item from the container undoes the matching
 * change. GetTotalCost sums the pending trade and drives both the total label and the confirm
 * button.
 */
using UnityEngine;
using System.Collections.Generic;

public class MarketGUI : GUIManagerComponent
{
	/// <summary>
	/// Chooses which goods the buy rows of UpdateGoodList offer: goods whose IsEquipment is true
	/// for Equipments, and false for Goods.
	/// </summary>
	public enum SellingEnum
	{
		Equipments = 0,
		Goods = 1
	}

	// name of the goods that player is trading recently (on previous trading)
	string currentSelection = null;

	// current selling mode 
	public SellingEnum Selling = SellingEnum.Goods;

	// all goods player is buying
	public Dictionary<string, List<Good>> GoodsBuying = new Dictionary<string, List<Good>>();

	// all goods player is selling
	public Dictionary<string, List<Good>> GoodsSelling = new Dictionary<string, List<Good>>();

	// current inventory containing goods
	public Dictionary<string, List<Good>> CurrentInventory = new Dictionary<string, List<Good>>();
	
	//
	// Methods
	//
	private void Start()
	{
		// The equipment tutorial is shown only in equipment mode.
		if(Selling == MarketGUI.SellingEnum.Equipments)
			Tutorial.ShowTutorial("TutorialBuyEquipment");

		// Prices are refreshed before anything reads GoodInfos, because UpdateGoodList,
		// UpdateGoodInfo and GetTotalCost all take their prices from it.
		Game.CurrentLocationInfo.UpdatePrices();
		uiManager_["confirm"].OnClick(() => {
			// When any buy or sell is pending, confirmation goes through the ConfirmTrade screen
			// with this market as its Owner; otherwise only the arrangement changed and it is
			// saved directly.
			if (this.IsTrading())
			{
				ScreenManager.Current.PushScreen("GUI/ConfirmTrade", null).GetComponent<ConfirmTrade>().Owner = this;
			}
			else
			{
				// The container's dictionary becomes the saved goods, and the field is cleared so
				// this screen no longer holds it.
				Game.GameData.Goods = CurrentInventory;
				CurrentInventory = null;
				Player.UpdateEquipments(true);
				ScreenManager.Current.PopScreen();
			}
		});
		// Confirm stays disabled until the first arrangement-changed event checks validity and
		// affordability.
		uiManager_["confirm"].GetComponent<UIButton>().isEnabled = false;
		InventoryContainer container = uiManager_["inventory"].GetComponent<InventoryContainer>();
		EventDelegate.Add(container.OnArrangementChanged, delegate
		{
			bool isValid = container.IsValid();
			if (!isValid)
			{
				uiManager_["InvalidInventory"].GUIMoveIn();
			}
			// GetTotalCost is negative when the player spends, so adding it to Gold checks
			// affordability; for example Gold 100 with cost -120 gives -20, which disables
			// confirm.
			bool isEnabled = this.GetTotalCost() + Game.GameData.Gold >= 0 && isValid;
			uiManager_["confirm"].GetComponent<UIButton>().isEnabled = isEnabled;
		});
		this.UpdateInventory();
		this.UpdateGoodList();
		// The info panel stays invisible until a good is selected, and UpdateGoodInfo sets its
		// alpha back to 1.
		uiManager_["goodInfo"].SetNGUIAlpha(0f);
	}

	/// <summary>
	/// Draws a good's shape preview. The grid is indexed [x, y], 'n' marks an empty cell, and each
	/// filled cell gets one tile centred on the origin; for a width of 3, centerX is 1, so the
	/// columns sit at -1, 0 and +1 tile widths.
	/// </summary>
	void CreateGoodGrid(GameObject gridObject, string goodName)
	{
		char[,] grid = InventoryGridHelper.GetGrid(Game.Cargo[goodName]["Grid"], RotationEnum.DEGREE_0);
		Color tileColor = InventoryGridHelper.GetTileColor(goodName);
		int gridWidth = grid.GetLength(0);
		int gridHeight = grid.GetLength(1);
		float centerX = (gridWidth - 1) / 2f;
		float centerY = (gridHeight - 1) / 2f;
		for (int j = 0; j < gridHeight; j++)
		{
			for (int k = 0; k < gridWidth; k++)
			{
				if (grid[k, j] != 'n')
				{
					GameObject tile = uiManager_.CreateFromTemplate(gridObject, "tile");
					Vector2 localSize = tile.GetComponent<UISprite>().localSize;
					tile.SetNGUISpriteColor(tileColor);
					tile.transform.localPosition = new Vector3((k - centerX) * localSize.x, (j - centerY) * localSize.y, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Fills the info panel for a good type. good is null when a list row is selected, which falls
	/// back to MaxCharges for the charges count; otherwise the instance's own sell price and
	/// charges are used. Buy price shows "-" at 0 or below, while sell price and unit price show
	/// "-" only when negative; unit price stays -1 when the player owns none of this good.
	/// </summary>
	void UpdateGoodInfo (string goodName, Good good)
	{
		LocationInfo currentLocationInfo = Game.CurrentLocationInfo;
		GoodInfo goodInfo = currentLocationInfo.GoodInfos[goodName];
		int buyPrice = goodInfo.BuyPrice;
		int sellPrice = goodInfo.GetSellPrice(good);
		int unitPrice = -1;
		List<Good> ownedGoods = Game.GameData.Goods[goodName];
		if (ownedGoods.Count > 0)
		{
			unitPrice = ownedGoods[0].PurchasePrice;
		}
		uiManager_["goodInfo"].SetNGUIAlpha(1f);
		uiManager_["GoodImage"].SetNGUISprite(Game.Cargo[goodName]["Image"].GetString(goodName), false);
		uiManager_["goodName"].SetText(Game.Cargo[goodName]["Name"].GetString(goodName));
		uiManager_["goodDescription"].SetText(Game.Cargo[goodName]["Description"].Value);
		uiManager_["buyPrice"].SetText((buyPrice > 0) ? buyPrice.ToString() : "-");
		uiManager_["sellPrice"].SetText((sellPrice >= 0) ? sellPrice.ToString() : "-");
		uiManager_["unitPrice"].SetText((unitPrice >= 0) ? unitPrice.ToString() : "-");
		uiManager_["Details"].SetActive(false);
		// Charges appear only for equipment whose cargo entry defines MaxCharges.
		bool hasCharges = goodInfo.IsEquipment && Game.Cargo[goodName].Contains("MaxCharges");
		uiManager_["ChargesInfo"].SetActive(hasCharges);
		if (hasCharges)
		{
			int charges = (good == null) ? Game.Cargo[goodName]["MaxCharges"].GetInt(0) : good.NumberOfCharges;
			uiManager_["ChargesCount"].SetText(charges.ToString());
		}
	}

	/// <summary>
	/// Builds a four-letter code from a cell's neighbours in the order x-1, y+1, x+1, y-1. Each
	/// letter is 'x' at a grid edge or next to an 'n' cell and 'o' next to a filled cell, so a lone
	/// cell in a 1x1 grid gives "xxxx".
	/// </summary>
	string GetTileName(char[,] grid, int x, int y)
	{
		int gridWidth = grid.GetLength(0);
		int gridHeight = grid.GetLength(1);
		string text = string.Empty;
		text += ((x == 0 || grid[x - 1, y] == 'n') ? "x" : "o");
		text += ((y == gridHeight - 1 || grid[x, y + 1] == 'n') ? "x" : "o");
		text += ((x == gridWidth - 1 || grid[x + 1, y] == 'n') ? "x" : "o");
		return text + ((y == 0 || grid[x, y - 1] == 'n') ? "x" : "o");
	}

	/// <summary>
	/// Clicking or selecting a container item clears currentSelection, so the next click on a list
	/// row selects that row instead of trading it.
	/// </summary>
	void BindInventoryItemClicked(InventoryItem item)
	{
		// EventDelegate.Set replaces earlier handlers, so binding the same item again does not
		// stack callbacks.
		EventDelegate.Set(item.OnClicked, delegate
		{
			currentSelection = null;
			UpdateGoodInfo(item.GoodType, item.Good);
		});

		EventDelegate.Set(item.OnSelected, delegate
		{
			currentSelection = null;
			UpdateGoodInfo(item.GoodType, item.Good);
		});
	}
	// create items using inventory container
	public void UpdateInventory()
	{
		// Re-initialises the container and clears both pending dictionaries, which discards any
		// trade in progress.
		InventoryContainer inventoryContainer = uiManager_["inventory"].GetComponent<InventoryContainer>();
		inventoryContainer.Init(Player.VehicleData);
		GoodsBuying.Clear();
		GoodsSelling.Clear();
		LocationInfo currentLocationInfo = Game.CurrentLocationInfo;

		// Each good in stock gets an empty purchase list here; BuyGood indexes GoodsBuying
		// directly and relies on this key.
		foreach (KeyValuePair<string, GoodInfo> current in currentLocationInfo.GoodInfos)
		{
			if (current.Value.Quantity > 0f)
			{
				GoodsBuying.Add(current.Key, new List<Good>());
			}
		}
		CurrentInventory = inventoryContainer.PopulateFromPlayerGoods();
		foreach (InventoryItem item in inventoryContainer.Items)
		{
			// The loop variable is copied into a local so that each closure captures its own item.
			InventoryItem currentItem = item;
			BindInventoryItemClicked(currentItem);

			// Dragging an owned item out of the container records it as a pending sale, and the
			// list for its type is created on the first sale.
			EventDelegate.Set(currentItem.OnRemove, delegate
			{
				if (!GoodsSelling.ContainsKey(currentItem.GoodType))
				{
					GoodsSelling.Add(currentItem.GoodType, new List<Good>());
				}
				GoodsSelling[currentItem.GoodType].Add(currentItem.Good);
				UpdateGoodList();
			});
		}
	}

	/// <summary>
	/// Returns the first pending sold Good of this type to the container and rebuilds the list. It
	/// is reached only from sold rows, which exist only while that list is non-empty. Removing the
	/// item again puts the same Good back into GoodsSelling.
	/// </summary>
	InventoryItem RepurchaseSoldGood(InventoryContainer container, string goodName)
	{
		Good good = GoodsSelling[goodName][0];
		GoodsSelling[goodName].Remove(good);
		InventoryItem inventoryItem = container.CreateItem(goodName, good, true, true);
		EventDelegate.Set(inventoryItem.OnRemove, delegate
		{
			GoodsSelling[goodName].Add(good);
			UpdateGoodList();
		});
		UpdateGoodInfo(goodName, good);
		BindInventoryItemClicked(inventoryItem);
		UpdateGoodList();
		return inventoryItem;
	}

	/// <summary>
	/// Creates a new Good, records it as a pending purchase and places it in the container. Buy
	/// rows appear only when Quantity minus bought is above zero, which means Quantity &gt; 0, so
	/// UpdateInventory has already created the GoodsBuying key. Removing the item cancels that
	/// purchase.
	/// </summary>
	InventoryItem BuyGood(InventoryContainer container, string goodName)
	{
		Good good = new Good(goodName);
		GoodsBuying[goodName].Add(good);
		InventoryItem inventoryItem = container.CreateItem(goodName, good, false, true);
		EventDelegate.Set(inventoryItem.OnRemove, delegate
		{
			GoodsBuying[goodName].Remove(good);
			UpdateGoodList();
		});
		UpdateGoodInfo(goodName, good);
		BindInventoryItemClicked(inventoryItem);
		UpdateGoodList();
		return inventoryItem;
	}

	/// <summary>
	/// Clears the list and rebuilds it in two passes. The first pass adds a sold row for every type
	/// with pending sales, whatever the mode. The second adds buy rows for goods that match the
	/// mode, are not being sold, can be sold by the shop and still have stock. It ends by
	/// refreshing the total.
	/// </summary>
	public void UpdateGoodList()
	{
		InventoryContainer container = uiManager_["inventory"].GetComponent<InventoryContainer>();
		GameObject goodList = uiManager_["goodList"];
		goodList.Clear();

		LocationInfo currentLocationInfo = Game.CurrentLocationInfo;
		foreach (KeyValuePair<string, GoodInfo> current in currentLocationInfo.GoodInfos)
		{
			string goodName = current.Key;
			int soldCount = 0;
			if (GoodsSelling.ContainsKey(goodName))
			{
				soldCount = GoodsSelling[goodName].Count;
			}
			// Sold rows show the location's SellPrice, while GetTotalCost uses GetSellPrice for
			// each good.
			if (soldCount > 0)
			{
				int sellPrice = currentLocationInfo.GoodInfos[goodName].SellPrice;
				GameObject soldItem = uiManager_.CreateFromTemplate(goodList, "soldItem");
				CreateGoodGrid(soldItem.FindChild("shape"), goodName);
				GameObject goodImage = soldItem.FindChild("goodImage");
				goodImage.SetActive(true);
				goodImage.SetNGUISprite(Game.Cargo[goodName]["Image"].GetString(goodName), false);
				soldItem.FindChild("quantity").SetText("x" + soldCount);
				soldItem.FindChild("goodPrice").SetText(sellPrice.ToString());
				soldItem.OnDrag(delegate
				{
					InventoryItem inventoryItem = RepurchaseSoldGood(container, goodName);
					inventoryItem.CenterToWorldPosition(Input.mousePosition);
					container.SetSelected(inventoryItem);
				});
				soldItem.OnClick(delegate
				{
					// The first click on a row selects it and shows its info; a second click on
					// the same row trades it.
					if (currentSelection == goodName)
					{
						RepurchaseSoldGood(container, goodName);
					}
					else
					{
						currentSelection = goodName;
						UpdateGoodInfo(goodName, null);
					}
				});
			}
		}
		
		foreach (KeyValuePair<string, GoodInfo> current in currentLocationInfo.GoodInfos)
		{
			bool sellingEquipments = Selling == SellingEnum.Equipments;
			if (current.Value.IsEquipment != sellingEquipments)
			{
				continue;
			}
			string goodName = string.Copy(current.Key);
			int soldCount = 0;
			if (GoodsSelling.ContainsKey(goodName))
			{
				soldCount = GoodsSelling[goodName].Count;
			}
			// A good with pending sales appears only as a sold row, so the same type cannot be
			// bought and sold at once.
			if (soldCount != 0)
			{
				continue;
			}
			if (current.Value.CanBeSoldByShop == false)
			{
				continue;
			}
			int buyPrice = currentLocationInfo.GoodInfos[goodName].BuyPrice;
			int boughtCount = 0;
			if (GoodsBuying.ContainsKey(goodName))
			{
				boughtCount = GoodsBuying[goodName].Count;
			}
			// Stock left after pending buys; for example Quantity 5 with 2 bought shows "x3", and
			// the row disappears at 0. The int cast truncates a fractional quantity.
			int available = (int)(current.Value.Quantity - boughtCount);
			if (available <= 0)
			{
				continue;
			}
			GameObject item = uiManager_.CreateFromTemplate(goodList, "item");
			CreateGoodGrid(item.FindChild("shape"), goodName);
			GameObject goodImage = item.FindChild("goodImage");
			goodImage.SetActive(true);
			goodImage.SetNGUISprite(Game.Cargo[goodName]["Image"].GetString(goodName), false);
			item.FindChild("quantity").SetText("x" + available);
			item.FindChild("goodPrice").SetText(buyPrice.ToString());
			item.OnDrag(delegate
			{
				InventoryItem inventoryItem = BuyGood(container, goodName);
				inventoryItem.CenterToWorldPosition(Input.mousePosition);
				container.SetSelected(inventoryItem);
			});
			item.OnClick(delegate
			{
				if (currentSelection == goodName)
				{
					BuyGood(container, goodName);
				}
				else
				{
					currentSelection = goodName;
					UpdateGoodInfo(goodName, null);
				}
			});
		}
		goodList.RepositionNGUITable();
		UpdateCost();
	}

	/// <summary>
	/// Returns true when any pending list is non-empty; the empty lists that UpdateInventory
	/// creates do not count.
	/// </summary>
	public bool IsTrading()
	{
		foreach (KeyValuePair<string, List<Good>> bought in GoodsBuying)
		{
			if (bought.Value.Count > 0)
			{
				return true;
			}
		}
		foreach (KeyValuePair<string, List<Good>> sold in GoodsSelling)
		{
			if (sold.Value.Count > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns sale income minus purchase spending; for example, buying 2 at 30 and selling one
	/// good priced at 50 gives -60 + 50 = -10.
	/// </summary>
	public int GetTotalCost()
	{
		int totalCost = 0;
		LocationInfo currentLocationInfo = Game.CurrentLocationInfo;
		foreach (KeyValuePair<string, List<Good>> bought in GoodsBuying)
		{
			int buyPrice = currentLocationInfo.GoodInfos[bought.Key].BuyPrice;
			totalCost -= buyPrice * bought.Value.Count;
		}
		foreach (KeyValuePair<string, List<Good>> sold in GoodsSelling)
		{
			GoodInfo goodInfo = currentLocationInfo.GoodInfos[sold.Key];
			foreach (Good good in sold.Value)
			{
				totalCost += goodInfo.GetSellPrice(good);
			}
		}
		return totalCost;
	}

	/// <summary>
	/// Adds sell price minus PurchasePrice over the pending sales only; purchases do not affect it.
	/// </summary>
	public int GetTotalProfit()
	{
		int totalProfit = 0;
		foreach (KeyValuePair<string, List<Good>> sold in GoodsSelling)
		{
			GoodInfo goodInfo = Game.CurrentLocationInfo.GoodInfos[sold.Key];
			foreach (Good good in sold.Value)
			{
				totalProfit += goodInfo.GetSellPrice(good) - good.PurchasePrice;
			}
		}
		return totalProfit;
	}

	public void UpdateCost()
	{
		int totalCost = this.GetTotalCost();
		// Zero or above is shown with "+" in green and negatives in red, so 0 shows "+0" in green.
		uiManager_["total"].SetText((totalCost >= 0) ? ("+" + totalCost) : ("" + totalCost));
		uiManager_["total"].GetComponent<UILabel>().color = ((totalCost >= 0) ? Color.green : Color.red);
	}
}
