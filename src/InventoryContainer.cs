using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

public class InventoryContainer : MonoBehaviour
{
	public float GridWidth = 100;
	public float GridHeight = 100;
	
	//NGUI stuff
	public float UIScreenScale; //simple: UIRoot's localscale, assume we only use same scale for X and Y
	public Vector2 UIScreenDimensions;
	public Vector2 LimitPanelDimensions;
	public Vector2 LimitPanelGridDimensions;	//take note that this is a 2D vector representing a [col,row] grid
	
	//static so that all instances are aware of offset 
	public static Vector2 SelectedOffset;
	
	public InventoryItem[] Items;
	public InventoryItem Selected;
	public InventoryItem ToBeRotated;
	
	public List<EventDelegate> OnArrangementChanged = new List<EventDelegate>();
	private bool haveMoveSelected;
	
	public Vector2 LastValidGridPosition;
	public char[,] GridData;
	private JSONClass jsonData_;
	private int GridCol, GridRow;
	
	public GameObject Background;
	
	public void UpdateChildren() {
		Items = gameObject.GetComponentsInChildren<InventoryItem>();
		foreach(var item in gameObject.GetComponentsInChildren<InventoryItem>()) {
			item.ParentContainer = this;
		}
	}
	
	#region Helper
	public Vector3 ToWorldPosition(Vector2 input)
	{
		Vector3 worldposition;
		float xhalf = ((transform.position.x /UIScreenScale) - (GridCol * GridWidth * 0.5f));
		float yhalf = ((transform.position.y /UIScreenScale) - (GridRow  * GridHeight* 0.5f));
		worldposition.x = (input.x*GridWidth + xhalf) * UIScreenScale;
		worldposition.y = (input.y*GridHeight + yhalf) * UIScreenScale;
		worldposition.z = 0;
		
		return worldposition;
	}
	
	public Vector2 ToGridPosition(Vector3 input)
	{
		//to coordinate from middle to edge
		float aspectratio = (float)Screen.height/(float)Screen.width;
		
		//Fudge the container's parent position offset by NGUI min - max grid..
		float xhalf = ((transform.position.x /UIScreenScale) - (GridCol * GridWidth * 0.5f));
		float yhalf = ((transform.position.y /UIScreenScale) - (GridRow  * GridHeight* 0.5f));
		
		Vector2 position;
		position.x = (input.x - (Screen.width * 0.5f)) / Screen.width;
		position.y = (input.y / Screen.height) - 0.5f;
		position.x = (position.x * UIScreenDimensions.x - xhalf)/GridWidth;
		position.y = (position.y * UIScreenDimensions.x * aspectratio - yhalf)/GridHeight;
		return position;	
	}
	
	public InventoryItem FindNearest(Vector2 gridposition)
	{
		int px = (int)gridposition.x;
		int py = (int)gridposition.y;
		
		// Validate children in reverse order (Assume latest children is on top),
		// and return on first valid grid found
		foreach(var child in Items.Reverse()) {
			if (px >= child.GridPosition.x && py >= child.GridPosition.y &&
			    px <= child.GridPosition.x + (child.GridSize.x - 1) &&
			    py <= child.GridPosition.y + (child.GridSize.y - 1)) {
				
				if (child.GridData[ px - (int)child.GridPosition.x, 
				                  py - (int)child.GridPosition.y] != 'n') {
					return child;
				}
			}
		}
		
		return null;
	}
	
	public InventoryItem FindNearest(Vector3 worldposition)
	{
		Vector2 gridposition = ToGridPosition(worldposition);
		return FindNearest(gridposition);
	}
	#endregion
	
	#region Unity Overrides
	void InitSelectionIndicator()
	{
	}
	
	public void UpdateTilesColor()
	{
		foreach(var item in Items) {
			var blocked = item.CheckIfBlocked ();
			item.UpdateColor (blocked);	
		}
	}
	
	public static InventoryItem LastSelected=null;
	
	public void SetSelected(InventoryItem selected)
	{
		if (selected != null)
		{
			//Remove linger/selected item if it's free move
			//freemove is handled through mouse up
			if (Selected != selected && Selected != null) {
				if (Selected.IsFreeMove) {
					Remove (Selected);
				}
			}
			// Remove ToBeRotated status if new item selected
			// and if its not the item clicked
			if (ToBeRotated != null && ToBeRotated != selected) {
				ToBeRotated.FindChild("Rotate").GetComponent<UIWidget>().alpha = 0;
				ToBeRotated = null;
			}	
			
			Selected = selected;
			SelectedOffset =  Selected.GridPosition - ToGridPosition(Input.mousePosition);
			LastSelected = Selected;
			
			LastValidGridPosition = Selected.GridPosition;
			
			EventDelegate.Execute(Selected.OnSelected);
			
			Selected.gameObject.AdjustNGUIWidgetDepth(1000);
			
			//then normalize all within the gridcontainer
			gameObject.NormaliseNGUIWidgetDepth();
		}
	}
	
	string GetTileName(int x, int y) {
		string tilename = string.Empty;
		// Left Top Right Bottom
		tilename += x == 0 || GridData[x-1, y] == 'x' ? "x" : "o";
		tilename += y == GridRow-1 || GridData[x, y+1] == 'x' ? "x" : "o";
		tilename += x == GridCol-1 || GridData[x+1, y] == 'x' ? "x" : "o";
		tilename += y == 0 || GridData[x, y-1] == 'x' ? "x" : "o";
		return tilename;
	}
	
	public void Init(JSONClass data)
	{
		jsonData_ = data;
		var jsonInventoryData = data;
		
		// Clear first (prevent previous tiles from exist)
		gameObject.Clear();
			
		GridData = InventoryGridHelper.GetGrid(jsonInventoryData["Grid"], RotationEnum.DEGREE_0);
		GridCol = GridData.GetLength(0);
		GridRow = GridData.GetLength(1);
		
		//find scale
		UIRoot root = NGUITools.GetRoot(gameObject).GetComponent<UIRoot>();
		UIScreenScale = root.transform.localScale.x; 
		UIScreenDimensions.x = root.manualWidth;
		UIScreenDimensions.y = root.manualHeight;
		
		float widthsize = GridCol * GridWidth;
		float heightsize = GridRow * GridHeight;
		LimitPanelDimensions.x = widthsize;
		LimitPanelDimensions.y = heightsize;
		
		LimitPanelGridDimensions.x = GridCol;
		LimitPanelGridDimensions.y = GridRow;
		
		for(int i = 0; i < GridCol; i++)
		{
			for(int j = 0; j < GridRow; j++) {
				var tile = CreateTile(new Vector2(i,j));
				//make it box or blank
				if(GridData[i,j] == 'x') {
					tile.SetNGUISprite("junk", false);
				}						
				else if(GridData[i,j] == 'm') {
					tile.SetNGUISprite("active_weapon", false);
				}
				else if(GridData[i,j] == 'w') {
					tile.SetNGUISprite("passive_weapon", false);
				}
			}
		}
		
		if (Background != null) {
			//resize bg accordingly
			UISprite sprite = Background.GetComponent<UISprite>();
			if (sprite != null) {
				UISpriteData spriteData = sprite.GetAtlasSprite ();
				sprite.width = spriteData.borderLeft + spriteData.borderRight + (int)LimitPanelDimensions.x;
				sprite.height = spriteData.borderTop + spriteData.borderBottom + (int)LimitPanelDimensions.y;
			}
		}
	}
	
	public GameObject CreateTile(Vector2 gridPosition) {
		GameObject tile = NGUITools.AddChild(gameObject, 
			(Resources.Load("prefabs/InventoryTile")) as GameObject);
		
		UISprite tileSprite = tile.GetComponent<UISprite>();
		tileSprite.SetDimensions((int)GridWidth, (int)GridHeight);
		tile.transform.position = ToWorldPosition (gridPosition + new Vector2(0.5f, 0.5f));
		tile.transform.parent = transform;
		
		return tile;
	}
	
	// Use this for initialization
	void Start () 
	{
		InitSelectionIndicator();
		UpdateChildren();
	}
	
	private void Remove(InventoryItem item)
	{
		EventDelegate.Execute(item.OnRemove);
		item.transform.parent = null;
		
		Destroy(item.gameObject);
		UpdateChildren();
	}
	
	void OnGUI()
	{
		//when clicking on our object
		bool hoveringOnContainer = (UICamera.hoveredObject == this.gameObject);
		
		// Don't care about swapping anymore
		// worry about simple case first
		if (hoveringOnContainer && Input.GetMouseButtonDown(0))
		{
			SetSelected(FindNearest(Input.mousePosition));
			
			if (Selected == null && ToBeRotated != null) {
				ToBeRotated.FindChild("Rotate").GetComponent<UIWidget>().alpha = 0;
				ToBeRotated = null;
			}
		}
		
		if (ToBeRotated != null) {
			ToBeRotated.FindChild("Rotate").GetComponent<UIWidget>().alpha = ToBeRotated.IsFreeMove ? 0 : 1;
		}
		
		if (Selected != null && Input.GetMouseButton(0))
		{
			Vector2 newGridPosition = ToGridPosition(Input.mousePosition) + SelectedOffset;
			if (CheckOutsideLimitPanel(Selected, newGridPosition))
			{
				Selected.SetGridPosition(newGridPosition, true);
				haveMoveSelected = true;
			}
			else
			{
				if (Selected.SetGridPosition(newGridPosition, false))
				{
					haveMoveSelected = true;
				}
			}
			
			UpdateTilesColor();			
		}
		
		if (Input.GetMouseButtonUp (0)) {
			if (Selected != null) {
				if (!haveMoveSelected) {
					if (Selected == ToBeRotated) {
						ToBeRotated.RotateClockWise();
					}
					
					EventDelegate.Execute(Selected.OnClicked);
				}
				else if (Selected.IsFreeMove) {
					Remove(Selected);
					Selected = null;
				}
				
				if (ToBeRotated == null) {
					ToBeRotated = Selected;
				}
			}
			
			haveMoveSelected = false;
			Selected = null;
			UpdateTilesColor ();
			
			//emit
			EventDelegate.Execute(OnArrangementChanged);
		}
	}
	
	public bool IsValid() {
		foreach (var item in Items)
			if (item.CheckIfBlocked ())
				return false;
		
		return true;
	}
	#endregion
	
	public bool CheckOutsideLimitPanel(InventoryItem item, Vector2 newGridPosition)
	{
		//have small fudge factor for UI screen size inconsistency..
		const float myFudgeFactor = 0.2f;
		
		if (newGridPosition.x < -myFudgeFactor)
			return true;
		
		if (newGridPosition.y < -myFudgeFactor)
			return true;
		
		if (newGridPosition.x + item.GridSize.x >= LimitPanelGridDimensions.x + myFudgeFactor)
			return true;
		
		if (newGridPosition.y + item.GridSize.y >= LimitPanelGridDimensions.y + myFudgeFactor)
			return true;
		
		return false;
	}
	
	public void ClampToLimitPanel(InventoryItem item, ref Vector2 newGridPosition)
	{
		//check all the four bounds
		if (newGridPosition.x < 0)
			newGridPosition.x = 0;
		
		if (newGridPosition.y < 0)
			newGridPosition.y = 0;
		
		//negated size
		if ((int)newGridPosition.x + item.GridSize.x > LimitPanelGridDimensions.x)
			newGridPosition.x = LimitPanelGridDimensions.x - item.GridSize.x;
		
		if ((int)newGridPosition.y + item.GridSize.y > LimitPanelGridDimensions.y)
			newGridPosition.y = LimitPanelGridDimensions.y - item.GridSize.y;
	}
	
	public char GetGridData(int x, int y) {
		if (x >= 0 && x < GridCol && y >= 0 && y < GridRow)
			return GridData[x, y];
		
		return 'x';
	}
	
	public bool CheckIfBlocked(InventoryItem item) {
		//convert Item's grid into our reference
		if (CheckOutsideLimitPanel(item, item.GridPosition))
			return true;
		
		for(int i = 0; i < item.GridSize.y; i++)
			for(int j = 0; j< item.GridSize.x; j++) {
				//check if it has box or blank
				if(item.GridData[j,i] == 'n')
					continue;
				
				int cellX = (int)(j + item.GridPosition.x);
				int cellY = (int)(i + item.GridPosition.y);
				
				//see if its within bounds
				if (GetGridData(cellX, cellY) == 'x') {
					return true;
				}
			}
		
		return false;
	}
	
	public bool IsEquipped(InventoryItem item) {
		return (item.Data["ItemSlot"] == GetGridData(item.Good.X, item.Good.Y));
	}
	
	// Generates a grid from already slotted items
	char[,] GetOccupiedGrid() {
		char[,] grid = InventoryGridHelper.GetGrid(jsonData_["Grid"], RotationEnum.DEGREE_0);
		foreach(var inventoryItem in Items) {
			InventoryGridHelper.PopulateGrid(ref grid, inventoryItem.Good.X, inventoryItem.Good.Y, inventoryItem.GridData);
		}
		
		return grid;
	}
	
	public InventoryItem CreateItem(string goodName, Good good, bool isOwned, bool autoFit) 
	{
		if (autoFit) {
			char[,] grid = GetOccupiedGrid();
			bool success = InventoryGridHelper.SlotGoodInInventory(grid, goodName, good);
			
			if (!success) {
				//use the default method to find one
				int[] slot = InventoryGridHelper.GetAvailableInventorySlot(GridData);
				good.X = slot[0];
				good.Y = slot[1];
				good.Rotation = RotationEnum.DEGREE_0;
			}	
		}
		
		GameObject newItem = NGUITools.AddChild(gameObject);
		InventoryItem item = newItem.AddComponent<InventoryItem>();
		item.ParentContainer = this;
		item.Init(goodName, good);
		
		UpdateChildren();
		
		item.UpdateColor (CheckIfBlocked(item));
		
		// Remove purchase option
		if (isOwned)
			item.FindChild("Purchase").SetActive(false);
		
		if (autoFit) {
			UpdateTilesColor ();
		}
		
		// Adjust the depth of the item to be on top of the container
		newItem.AdjustNGUIWidgetDepth(1000);
		
		// Re-adjust the depth of the children to appear correctly in the ui layout
		gameObject.NormaliseNGUIWidgetDepth();

		//emit
		EventDelegate.Execute(OnArrangementChanged);
		
		return item;
	}
	
	public Dictionary<string, List<Good>> PopulateFromGoods(Dictionary<string, List<Good>> goodsToPopulateFrom) {
		
		//put the inventory items to within the dictionary so that we can pack unpack back...
		Dictionary<string, List<Good>> goodsPopulatedContainer = new Dictionary<string, List<Good>>();
		
		foreach(var sectionGoods in goodsToPopulateFrom) {
			
			//cloning the key to make sure we don't capture anything weird with the iterator...
			string sectionName = string.Copy(sectionGoods.Key);
			List<Good> subList = new List<Good>();
			goodsPopulatedContainer.Add(sectionName, subList);
			
			foreach(var good in sectionGoods.Value) {
				
				var newGood = good.Clone();
				
				subList.Add(newGood);
				CreateItem(sectionName, newGood, true, false);
			}
		}
		
		return goodsPopulatedContainer;
	}
	
	public Dictionary<string, List<Good>> PopulateFromPlayerGoods() {
		return PopulateFromGoods(Game.GameData.Goods);
	}
}
