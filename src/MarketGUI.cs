using UnityEngine;
using System.Collections.Generic;

public class MarketGUI : GUIManagerComponent
{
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
		if(Selling == MarketGUI.SellingEnum.Equipments)
			Tutorial.ShowTutorial("TutorialBuyEquipment");

		Game.CurrentLocationInfo.UpdatePrices();
		uiManager_["confirm"].OnClick(() => {
			if (this.IsTrading())
			{
				GameObject gameObject = ScreenManager.Current.PushScreen("GUI/ConfirmTrade", null);
				gameObject.GetComponent<ConfirmTrade>().Owner = this;
			}
			else
			{
				Game.GameData.Goods = CurrentInventory;
				CurrentInventory = null;
				Player.UpdateEquipments(true);
				ScreenManager.Current.PopScreen();
			}
		});
		uiManager_["confirm"].GetComponent<UIButton>().isEnabled = false;
		GameObject gameObject2 = uiManager_["inventory"];
		InventoryContainer container = gameObject2.GetComponent<InventoryContainer>();
		EventDelegate.Add(container.OnArrangementChanged, delegate
		{
			bool flag = container.IsValid();
			if (!flag)
			{
				uiManager_["InvalidInventory"].GUIMoveIn();
			}
			bool isEnabled = this.GetTotalCost() + Game.GameData.Gold >= 0 && flag;
			uiManager_["confirm"].GetComponent<UIButton>().isEnabled = isEnabled;
		});
		this.UpdateInventory();
		this.UpdateGoodList();
		uiManager_["goodInfo"].SetNGUIAlpha(0f);
	}

	void CreateGoodGrid(GameObject gridObject, string goodName)
	{
		char[,] grid = InventoryGridHelper.GetGrid(Game.Cargo[goodName]["Grid"], RotationEnum.DEGREE_0);
		Color tileColor = InventoryGridHelper.GetTileColor(goodName);
		int num = grid.GetLength(0);
		int num2 = grid.GetLength(1);
		float num3 = (float)(num - 1) / 2f;
		float num4 = (float)(num2 - 1) / 2f;
		for (int j = 0; j < num2; j++)
		{
			for (int k = 0; k < num; k++)
			{
				if (grid[k, j] != 'n')
				{
					GameObject gameObject = uiManager_.CreateFromTemplate(gridObject, "tile");
					UISprite component = gameObject.GetComponent<UISprite>();
					Vector2 localSize = component.localSize;
					gameObject.SetNGUISpriteColor(tileColor);
					gameObject.transform.localPosition = new Vector3(((float)k - num3) * localSize.x, ((float)j - num4) * localSize.y, 0f);
				}
			}
		}
	}

	void UpdateGoodInfo (string goodName, Good good)
	{
		LocationInfo currentLocationInfo = Game.CurrentLocationInfo;
		GoodInfo goodInfo = currentLocationInfo.GoodInfos[goodName];
		int buyPrice = goodInfo.BuyPrice;
		int num = goodInfo.GetSellPrice(good);
		int num2 = -1;
		List<Good> list = Game.GameData.Goods[goodName];
		if (list.Count > 0)
		{
			num2 = list[0].PurchasePrice;
		}
		uiManager_["goodInfo"].SetNGUIAlpha(1f);
		uiManager_["GoodImage"].SetNGUISprite(Game.Cargo[goodName]["Image"].GetString(goodName), false);
		uiManager_["goodName"].SetText(Game.Cargo[goodName]["Name"].GetString(goodName));
		uiManager_["goodDescription"].SetText(Game.Cargo[goodName]["Description"].Value);
		uiManager_["buyPrice"].SetText((buyPrice > 0) ? buyPrice.ToString() : "-");
		uiManager_["sellPrice"].SetText((num >= 0) ? num.ToString() : "-");
		uiManager_["unitPrice"].SetText((num2 >= 0) ? num2.ToString() : "-");
		uiManager_["Details"].SetActive(false);
		bool flag = goodInfo.IsEquipment && Game.Cargo[goodName].Contains("MaxCharges");
		uiManager_["ChargesInfo"].SetActive(flag);
		if (flag)
		{
			int num3 = (good == null) ? Game.Cargo[goodName]["MaxCharges"].GetInt(0) : good.NumberOfCharges;
			uiManager_["ChargesCount"].SetText(num3.ToString());
		}
	}

	string GetTileName(char[,] grid, int x, int y)
	{
		int num = grid.GetLength(0);
		int num2 = grid.GetLength(1);
		string text = string.Empty;
		text += ((x == 0 || grid[x - 1, y] == 'n') ? "x" : "o");
		text += ((y == num2 - 1 || grid[x, y + 1] == 'n') ? "x" : "o");
		text += ((x == num - 1 || grid[x + 1, y] == 'n') ? "x" : "o");
		return text + ((y == 0 || grid[x, y - 1] == 'n') ? "x" : "o");
	}

	void BindInventoryItemClicked(InventoryItem item)
	{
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
		GameObject gameObject = uiManager_["inventory"];
		InventoryContainer inventoryContainer = gameObject.GetComponent<InventoryContainer>();
		inventoryContainer.Init(Player.VehicleData);
		GoodsBuying.Clear();
		GoodsSelling.Clear();
		LocationInfo currentLocationInfo = Game.CurrentLocationInfo;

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
			InventoryItem currentItem = item;
			BindInventoryItemClicked(currentItem);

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

	public void UpdateGoodList()
	{
		GameObject gameObject = uiManager_["inventory"];
		InventoryContainer container = gameObject.GetComponent<InventoryContainer>();
		GameObject tempObject = uiManager_["goodList"];
		tempObject.Clear();

		LocationInfo currentLocationInfo = Game.CurrentLocationInfo;
		foreach (KeyValuePair<string, GoodInfo> current in currentLocationInfo.GoodInfos)
		{
			string goodName = current.Key;
			int num = 0;
			if (GoodsSelling.ContainsKey(goodName))
			{
				num = GoodsSelling[goodName].Count;
			}
			if (num > 0)
			{
				int sellPrice = currentLocationInfo.GoodInfos[goodName].SellPrice;
				GameObject gameObject2 = uiManager_.CreateFromTemplate(tempObject, "soldItem");
				CreateGoodGrid(gameObject2.FindChild("shape"), goodName);
				GameObject gameObject3 = gameObject2.FindChild("goodImage");
				gameObject3.SetActive(true);
				gameObject3.SetNGUISprite(Game.Cargo[goodName]["Image"].GetString(goodName), false);
				gameObject2.FindChild("quantity").SetText("x" + num);
				gameObject2.FindChild("goodPrice").SetText(sellPrice.ToString());
				gameObject2.OnDrag(delegate
				{
					InventoryItem inventoryItem2 = RepurchaseSoldGood(container, goodName);
					inventoryItem2.CenterToWorldPosition(Input.mousePosition);
					container.SetSelected(inventoryItem2);
				});
				gameObject2.OnClick(delegate
				{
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
			bool flag = Selling == SellingEnum.Equipments;
			if (current.Value.IsEquipment != flag)
			{
				continue;
			}
			string goodName = string.Copy(current.Key);
			int num = 0;
			if (GoodsSelling.ContainsKey(goodName))
			{
				num = GoodsSelling[goodName].Count;
			}
			if (num != 0)
			{
				continue;
			}
			if (current.Value.CanBeSoldByShop == false)
			{
				continue;
			}
			int buyPrice = currentLocationInfo.GoodInfos[goodName].BuyPrice;
			int num2 = 0;
			if (GoodsBuying.ContainsKey(goodName))
			{
				num2 = GoodsBuying[goodName].Count;
			}
			int num3 = (int)(current.Value.Quantity - (float)num2);
			if (num3 <= 0)
			{
				continue;
			}
			GameObject gameObject5 = uiManager_.CreateFromTemplate(tempObject, "item");
			CreateGoodGrid(gameObject5.FindChild("shape"), goodName);
			GameObject gameObject6 = gameObject5.FindChild("goodImage");
			gameObject6.SetActive(true);
			gameObject6.SetNGUISprite(Game.Cargo[goodName]["Image"].GetString(goodName), false);
			gameObject5.FindChild("quantity").SetText("x" + num3);
			gameObject5.FindChild("goodPrice").SetText(buyPrice.ToString());
			gameObject5.OnDrag(delegate
			{
				InventoryItem inventoryItem3 = BuyGood(container, goodName);
				inventoryItem3.CenterToWorldPosition(Input.mousePosition);
				container.SetSelected(inventoryItem3);
			});
			gameObject5.OnClick(delegate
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
		tempObject.RepositionNGUITable();
		UpdateCost();
	}

	public bool IsTrading()
	{
		using (Dictionary<string, List<Good>>.Enumerator enumerator = GoodsBuying.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, List<Good>> current = enumerator.Current;
				if (current.Value.Count > 0)
				{
					return true;
				}
			}
		}
		foreach (KeyValuePair<string, List<Good>> current2 in GoodsSelling)
		{
			if (current2.Value.Count > 0)
			{
				return true;
			}
		}
		return false;
	}

	public int GetTotalCost()
	{
		int num = 0;
		LocationInfo currentLocationInfo = Game.CurrentLocationInfo;
		using (Dictionary<string, List<Good>>.Enumerator enumerator = GoodsBuying.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, List<Good>> current = enumerator.Current;
				int buyPrice = currentLocationInfo.GoodInfos[current.Key].BuyPrice;
				num -= buyPrice * current.Value.Count;
			}
		}
		foreach (KeyValuePair<string, List<Good>> current2 in GoodsSelling)
		{
			GoodInfo goodInfo = currentLocationInfo.GoodInfos[current2.Key];
			foreach (Good current3 in current2.Value)
			{
				num += goodInfo.GetSellPrice(current3);
			}
		}
		return num;
	}

	public int GetTotalProfit()
	{
		int num = 0;
		using (Dictionary<string, List<Good>>.Enumerator enumerator = GoodsSelling.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, List<Good>> current = enumerator.Current;
				GoodInfo goodInfo = Game.CurrentLocationInfo.GoodInfos[current.Key];
				foreach (Good current2 in current.Value)
				{
					num += goodInfo.GetSellPrice(current2) - current2.PurchasePrice;
				}
			}
		}
		return num;
	}

	public void UpdateCost()
	{
		int totalCost = this.GetTotalCost();
		uiManager_["total"].SetText((totalCost >= 0) ? ("+" + totalCost) : ("" + totalCost));
		uiManager_["total"].GetComponent<UILabel>().color = ((totalCost >= 0) ? Color.green : Color.red);
	}
}
