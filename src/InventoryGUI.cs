/*
 * Lets the player rearrange goods between a vehicle's grid inventory and a side list of set-aside
 * goods, then commit the result to the game data. CurrentInventory holds what sits in the grid and
 * GoodDiscarded holds the list. Removing an item from the grid moves its Good into GoodDiscarded,
 * while dragging or re-clicking a list entry moves that type's first Good back through
 * RepurchaseSoldGood, and every move rebuilds the list. Start wires the buttons and builds both
 * views, using any vehicle_, CurrentInventory and GoodDiscarded already set by CheckInventory or
 * AddGoods. Confirming either writes both dictionaries back as inventory and storage, or checks
 * required goods and then runs Confirmed.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class InventoryGUI : GUIManagerComponent
{
	public delegate void EventHandler();
	
	/// <summary>
	/// Static view of the live GoodDiscarded dictionary, refreshed on each arrangement change and
	/// on confirm. It references the same object, so the Clear in Confirmed empties it too.
	/// </summary>
	public static Dictionary<string, List<Good>> CurrentGoodDiscarded;
	
	private Dictionary<string, List<Good>> GoodDiscarded = new Dictionary<string, List<Good>>();
	private Dictionary<string, List<Good>> CurrentInventory;
	
	/// <summary>
	/// Goods created by AddGoods with isRequired set; confirming while any of them is still in the
	/// list is refused.
	/// </summary>
	private List<Good> requiredGoods_ = new List<Good>();

	public string RequiredGoodsCondition = string.Empty;
	public string OnTransferGoodsScript = string.Empty;
	public string ConfirmDiscardDialog = "ConfirmDiscardGoods";

	private string vehicle_;
	private string currentSelection;

	public EventHandler OnConfirm;
	public EventHandler OnCanceled;
	public bool AccessStorage;

	void Start()
	{
		// In storage mode the list starts as clones of everything in storage, so edits stay off
		// the stored lists until confirm writes them back.
		if(AccessStorage)
		{
			foreach(KeyValuePair<string, List<Good>> pair in Game.GameData.GoodsInStorage)
			{
				List<Good> goodsDiscarded = new List<Good>();
				GoodDiscarded.Add(pair.Key, goodsDiscarded);
				
				foreach(Good good in pair.Value)
				{
					goodsDiscarded.Add(good.Clone());
				}
			}
		}

		// Falls back to the current vehicle only when CheckInventory has not already chosen one.
		if(vehicle_ == null)
		{
			vehicle_ = Game.GameData.Vehicle;
		}
	
		uiManager_["close"].OnClick(()=>{
			if(OnCanceled != null)
			{
				OnCanceled();
			}
		});
		
		uiManager_["confirm"].OnClick(() => {
			// Storage mode commits both sides and closes without calling Confirmed, so
			// OnTransferGoodsScript and OnConfirm are not invoked on this path.
			if(AccessStorage)
			{
				Game.GameData.Goods = CurrentInventory;
				Game.GameData.GoodsInStorage = GoodDiscarded;
				Player.UpdateEquipments();
				
				ScreenManager.Current.PopScreen();
			}
			else
			{
				bool hasDiscarded = false;
				
				foreach(KeyValuePair<string, List<Good>> pair in GoodDiscarded)
				{
					foreach(Good discardedGood in pair.Value)
					{
						// A single required good left in the list shows a notice and aborts before
						// anything is written.
						if(requiredGoods_.Contains(discardedGood))
						{
							ScreenManager.Current.ShowOKDialog("QuestGoodNotTaken");
							return;
						}
						hasDiscarded = true;
					}
				}
				
				// Any good in the list asks for confirmation first; with an empty list the
				// transfer goes through directly.
				if(hasDiscarded)
				{
					ScreenManager.Current.ShowOKCancelDialog(ConfirmDiscardDialog, () => {
						Confirmed();
					});
				}
				else
				{
					Confirmed();
				}
			}
		});

		InventoryContainer inventory = uiManager_["inventory"].GetComponent<InventoryContainer>();

		// Re-evaluated on every grid change: confirm is enabled only when the layout is valid and
		// RequiredGoodsCondition passes. An invalid layout also slides in the InvalidInventory
		// panel.
		EventDelegate.Add(inventory.OnArrangementChanged, new EventDelegate.Callback(() =>{
			bool inventoryIsValid = inventory.IsValid();

			if (!inventoryIsValid)
			{
				uiManager_["InvalidInventory"].GUIMoveIn();
			}


			CurrentGoodDiscarded = GoodDiscarded;

			bool conditionCheck = ScriptSystem.ParseCondition(RequiredGoodsCondition);

			uiManager_["confirm"].GetComponent<UIButton>().isEnabled = conditionCheck && inventoryIsValid;

		}));
		UpdateInventory();
		UpdateGoodList();
		
		uiManager_["goodInfo"].SetNGUIAlpha(0f);
	}
	
	void Confirmed()
	{
		// Game data takes the edited grid contents before the transfer script runs. The later
		// Clear and null reset leave this screen empty, and the screen is popped before OnConfirm
		// is called.
		CurrentGoodDiscarded = GoodDiscarded;
		Game.GameData.Goods = CurrentInventory;
		
		ScriptSystem.RunScript(OnTransferGoodsScript);

		GoodDiscarded.Clear();
		CurrentInventory = null;
		
		Player.UpdateEquipments();
		
		if(OnConfirm == null)
		{
			ScreenManager.Current.PopScreen();
		}
		else
		{
			ScreenManager.Current.PopScreen();
			OnConfirm();
		}
	}
	
	/// <summary>
	/// Each array element maps a good-type expression to a quantity expression, and each unit
	/// becomes a new Good in the list. If they evaluate to "Wood" and "3" with isRequired set,
	/// three Wood goods go into both GoodDiscarded and requiredGoods_. The quantity goes through
	/// int.Parse, so non-integer text throws; zero or a negative value leaves only an empty list
	/// entry.
	/// </summary>
	public void AddGoods(JSONArray data, bool isRequired)
	{
		foreach(JSONNode node in data)
		{
			foreach(KeyValuePair<string, JSONNode> pair in node.AsObject)
			{
				string goodType = ScriptSystem.ParseExpressionScript(pair.Key);
				int quantity = int.Parse(ScriptSystem.ParseExpressionScript(pair.Value));
				
				if(!GoodDiscarded.ContainsKey(goodType))
				{
					GoodDiscarded.Add(goodType, new List<Good>());
				}
				
				for(int i = 0; i < quantity; ++i) 
				{
					Good good = new Good(goodType);
					if(isRequired)
					{
						requiredGoods_.Add(good);
					}
					GoodDiscarded[goodType].Add(good);
				}
			}
		}
	}
	
	/// <summary>
	/// Fills the info panel with a good's image, name, description and unit price. The price is the
	/// PurchasePrice of the first owned good of that type in Game.GameData.Goods, or "-" when that
	/// list is empty; the type must have an entry there. A charge count appears only for equipment
	/// whose cargo entry defines MaxCharges, and falls back to that maximum when no Good is given.
	/// </summary>
	void UpdateGoodInfo(string goodName, Good good)
	{
		GoodInfo goodInfo = Game.CurrentLocationInfo.GoodInfos[goodName];
		int price = -1;

		List<Good> goodsList = Game.GameData.Goods[goodName];
		if(goodsList.Count > 0)
		{
			price = goodsList[0].PurchasePrice;
		}
		
		uiManager_["goodInfo"].SetNGUIAlpha(1f);
		uiManager_["GoodImage"].SetNGUISprite(Game.Cargo[goodName]["Image"].GetString(goodName));
		uiManager_["goodName"].SetText(Game.Cargo[goodName]["Name"].GetString(goodName));
		uiManager_["goodDescription"].SetText(Game.Cargo[goodName]["Description"].Value);
		uiManager_["unitPrice"].SetText(price >= 0 ? price.ToString() : "-");
		
		uiManager_["Details"].SetActive(false);

		bool isWeapon = goodInfo.IsEquipment && Game.Cargo[goodName].Contains("MaxCharges");
		uiManager_["ChargesInfo"].SetActive(isWeapon);

		if(isWeapon)
		{
			int charges = (good == null) ? Game.Cargo[goodName]["MaxCharges"].GetInt(0) : good.NumberOfCharges;
			uiManager_["ChargesCount"].SetText(charges.ToString());
		}
	}
	
	/// <summary>
	/// Click and select both clear currentSelection, so the next list click on any type only
	/// selects it instead of moving a good back. EventDelegate.Set replaces earlier handlers, so
	/// rebinding an item does not stack them.
	/// </summary>
	void BindInventoryItemClicked(InventoryItem item)
	{
		EventDelegate.Set(item.OnClicked, () => {
			currentSelection = null;
			UpdateGoodInfo(item.GoodType, item.Good);
		});

		EventDelegate.Set(item.OnSelected, () => {
			currentSelection = null;
			UpdateGoodInfo(item.GoodType, item.Good);
		});
	}
	
	void UpdateInventory()
	{
		InventoryContainer container = uiManager_["inventory"].GetComponent<InventoryContainer>();

		// Laid out from the vehicle's JSON definition, then populated from the player's goods the
		// first time, or from the edited CurrentInventory when one is already set.
		container.Init(Game.Vehicles[vehicle_].AsObject);
		
		if(CurrentInventory == null)
		{
			CurrentInventory = container.PopulateFromPlayerGoods();	
		}
		else
		{
			CurrentInventory = container.PopulateFromGoods(CurrentInventory);
		}
		
		foreach(InventoryItem item in container.Items)
		{
			// The handlers below capture this per-item copy, so each one acts on its own item.
			InventoryItem currentItem = item;
			BindInventoryItemClicked(currentItem);
			
			// Removing an item from the grid moves its Good into the list, creating the type's
			// entry if needed, and rebuilds the list.
			EventDelegate.Set(item.OnRemove, new EventDelegate.Callback(() => {
				if(!GoodDiscarded.ContainsKey(currentItem.GoodType))
				{
					GoodDiscarded.Add(currentItem.GoodType, new List<Good>());
				}
				GoodDiscarded[currentItem.GoodType].Add(currentItem.Good);
				CurrentInventory[currentItem.GoodType].Remove(currentItem.Good);
				UpdateGoodList();
			}));
		}
	}

	/// <summary>
	/// Moves the first listed Good of goodName into the grid as a new item and returns it. The list
	/// must hold at least one good of that type; UpdateGoodList only offers types with a count
	/// above zero. The item's remove handler reverses the move.
	/// </summary>
	private InventoryItem RepurchaseSoldGood(InventoryContainer container, string goodName)
	{
		Good good = GoodDiscarded[goodName][0];
		
		GoodDiscarded[goodName].Remove(good);
		if(!CurrentInventory.ContainsKey(goodName))
		{
			CurrentInventory.Add(goodName, new List<Good>());
		}
		CurrentInventory[goodName].Add(good);
		
		InventoryItem item = container.CreateItem(goodName, good, true, true);
		
		EventDelegate.Set(item.OnRemove, new EventDelegate.Callback(() => {
			GoodDiscarded[goodName].Add(good);
			CurrentInventory[goodName].Remove(good);
			UpdateGoodList();
		}));
		
		UpdateGoodInfo(goodName, good);
		BindInventoryItemClicked(item);
		UpdateGoodList();

		return item;
	}
	
	void CreateGoodGrid(GameObject gridObject, string goodName)
	{
		
		// Cells are indexed [x, y]; a cell holding 'n' is empty and gets no tile.
		char[,] grid = InventoryGridHelper.GetGrid(Game.Cargo[goodName]["Grid"], RotationEnum.DEGREE_0);
		Color spriteColor = InventoryGridHelper.GetTileColor(goodName);
		
		// height = rows
		int gridWidth = grid.GetLength(0);
		int gridHeight = grid.GetLength(1);
		// The offsets centre the tiles on the shape object. Width 3 gives halfWidth 1 and columns
		// at -1, 0 and 1 tile widths; width 2 gives 0.5 and columns at -0.5 and 0.5.
		float halfWidth = (gridWidth-1) / 2f;
		float halfHeight = (gridHeight-1) / 2f;
		
		for(int y = 0; y < gridHeight; ++y)
		{
			for(int x = 0; x < gridWidth; ++x)
			{
				if(grid[x, y] == 'n')
				{
					continue;
				}
				
				GameObject sprite = uiManager_.CreateFromTemplate(gridObject, "tile");
				UISprite spriteBehaviour = sprite.GetComponent<UISprite>();
				
				Vector2 spriteSize = spriteBehaviour.localSize;
				
				sprite.SetNGUISpriteColor(spriteColor);
				sprite.transform.localPosition = new Vector3((x - halfWidth)*spriteSize.x, (y - halfHeight)*spriteSize.y, 0f);
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the list from GoodDiscarded, with one entry per type whose count is above zero,
	/// showing its shape, its image and an "x" count.
	/// </summary>
	void UpdateGoodList()
	{
		InventoryContainer container = uiManager_["inventory"].GetComponent<InventoryContainer>();

		GameObject goodList = uiManager_["goodList"];
		goodList.Clear();
		
		foreach(KeyValuePair<string, List<Good>> pair in GoodDiscarded)
		{
			string goodName = pair.Key;
			int count = pair.Value.Count;
			
			if(count > 0)
			{
				Good good = pair.Value[0];
				GameObject giftItem = uiManager_.CreateFromTemplate(goodList, "item");
				
				CreateGoodGrid(giftItem.FindChild("shape"), goodName);
				
				GameObject goodImage = giftItem.FindChild("goodImage");
				goodImage.SetActive(true);
				
				goodImage.SetNGUISprite(Game.Cargo[goodName]["Image"].GetString(goodName));
				
				goodImage.AutoSizeNGUISprite();
				
				giftItem.FindChild("quantity").SetText("x" + count);

				// Dragging pulls one good straight into the grid at the pointer and selects it
				// there.
				giftItem.OnDrag(new EventDelegate.Callback(() =>
				{
					InventoryItem item = RepurchaseSoldGood(container, goodName);
					item.CenterToWorldPosition(Input.mousePosition);
					container.SetSelected(item);
				}));

				giftItem.OnClick(new EventDelegate.Callback(() => {
					// The first click on a type selects it and shows its info; a second click on
					// the same type moves one good back into the grid.
					if(currentSelection == goodName)
					{
						RepurchaseSoldGood(container, goodName);
					}
					else
					{
						currentSelection = goodName;
						UpdateGoodInfo(goodName, good);
					}
				}));
			}
		}
		
		goodList.GetComponent<UITable>().Reposition();
	}
	
	/// <summary>
	/// Pre-packs the player's goods into the grid of vehicleName before opening this screen. Each
	/// good is cloned and placed wherever CanFit allows, and PopulateGrid marks its cells in
	/// gridOpen so later goods see them. Goods that do not fit go to extraGoods. A second pass
	/// tries SlotGoodInInventory on each leftover and moves any it places into remainingGoods, and
	/// the closing dialog says whether space ran short.
	/// </summary>
	public static void CheckInventory(string vehicleName, EventHandler onConfirm)
	{
		Dictionary<string, List<Good>> remainingGoods = new Dictionary<string, List<Good>>();
		Dictionary<string, List<Good>> extraGoods = new Dictionary<string, List<Good>>();

		char[,] gridOpen = InventoryGridHelper.GetGrid(Game.Vehicles[vehicleName]["Grid"], RotationEnum.DEGREE_0);
		
		foreach(KeyValuePair<string, List<Good>> pair in Game.GameData.Goods)
		{
			string goodType = string.Copy(pair.Key);
			List<Good> goods = new List<Good>();
			remainingGoods.Add(goodType, goods);
			
			foreach(Good good in pair.Value)
			{
				Good newGood = good.Clone();
				
				if(InventoryGridHelper.CanFit(gridOpen, goodType, newGood))
				{
					goods.Add(newGood);
					
					InventoryGridHelper.PopulateGrid(ref gridOpen, goodType, newGood);
				}
				else
				{
					if(!extraGoods.ContainsKey(goodType))
					{
						extraGoods.Add(goodType, new List<Good>());
					}
					extraGoods[goodType].Add(newGood);
				}
			}
		}
		
		bool hasExtra = false;
		
		foreach(KeyValuePair<string, List<Good>> pair in extraGoods)
		{
			// Placed goods are collected first and removed after the loop, because removing from
			// pair.Value while iterating over it would throw.
			List<Good> removal = new List<Good>();
			foreach(Good good in pair.Value)
			{
				if(InventoryGridHelper.SlotGoodInInventory(gridOpen, pair.Key, good))
				{
					InventoryGridHelper.PopulateGrid(ref gridOpen, pair.Key, good);
					
					removal.Add(good);
					remainingGoods[pair.Key].Add(good);
				}
			
			}
			
			foreach(var r in removal)
			{
				pair.Value.Remove(r);	
			}

			if(pair.Value.Count > 0)
			{
				hasExtra = true;
			}
		}
		
		// Start reads these fields, so the grid opens with remainingGoods and the list with
		// extraGoods. extraGoods may hold empty lists, which UpdateGoodList skips.
		GameObject screen = ScreenManager.Current.PushScreen("gui/inventoryui", null);
		InventoryGUI inventoryGui = screen.GetComponent<InventoryGUI>();
		inventoryGui.vehicle_ = vehicleName;
		inventoryGui.OnConfirm = onConfirm;
		
		inventoryGui.CurrentInventory = remainingGoods;
		inventoryGui.GoodDiscarded = extraGoods;
		
		ScreenManager.Current.ShowOKDialog(hasExtra ? "NotEnoughWagonSpace" : "ConfirmNewWagon");
	}
	
}
