/*
 * Turns one good into a draggable shape on its parent container's grid. Init reads the good type's
 * cargo entry to build a rotated cell mask, then adds one tile child per filled cell and a label
 * child. UpdateDisplay names and places those tiles and the label, and moves the object to its
 * grid position. SetGridPosition and RotateClockWise change placement and write it back to Good.
 * CheckIfBlocked tests container walls and overlap with sibling items. ParentContainer must be set
 * before Init runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

// Handles reliance to grid cell logic.
public class InventoryItem : MonoBehaviour {
	public InventoryContainer ParentContainer;
	/// <summary>
	/// Grid position of mask cell [0,0], in container cell units; it can be fractional while
	/// IsFreeMove is true.
	/// </summary>
	public Vector2 GridPosition;
	public Vector2 GridSize;
	/// <summary>
	/// Indexed [column, row]; 'n' marks an empty cell inside the bounding box, and any other char
	/// is a filled cell.
	/// </summary>
	public char[,] GridData;
	public Good Good;
	public string GoodType;
	public bool IsFreeMove; //indicate if this item could align free
	public List<EventDelegate> OnRemove = new List<EventDelegate>();
	public List<EventDelegate> OnSelected = new List<EventDelegate>();
	public List<EventDelegate> OnClicked = new List<EventDelegate>();
	public string extraText = string.Empty;
	public Color color = Color.white;
	
	/// <summary>
	/// Looked up in Game.Cargo on every read; nothing is cached.
	/// </summary>
	public JSONNode Data { get { return Game.Cargo[GoodType]; } }
	
	public void Init(string goodType, Good good) {
		GoodType = goodType;
		Good = good;
		var json = Game.Cargo[goodType];
		// The mask is already rotated, so GridSize holds the rotated width and height.
		GridData = InventoryGridHelper.GetGrid(json["Grid"], good.Rotation);
		GridSize = new Vector2(GridData.GetLength(0), GridData.GetLength(1));
		
		GridPosition = new Vector2(good.X, good.Y);
		
		//clamp to within the boundaries of the inventory container
		ParentContainer.ClampToLimitPanel(this, ref GridPosition);
		
		// Walks rows on the outside and columns on the inside, skipping 'n'; UpdateDisplay walks
		// in the same order to map child indices back to cells.
		for(int i = 0; i < GridSize.y; i++)
		{
			for(int j = 0; j< GridSize.x; j++) {
				//check if it has box or blank
				if(GridData[j,i] == 'n')
					continue;
				
				// Tiles are added before the label so they take child indices 0..n-1, which
				// UpdateDisplay reads with GetChild.
				GameObject tile = NGUITools.AddChild(gameObject.transform.gameObject, 
					(Resources.Load("prefabs/InventoryTile")) as GameObject);
				
				UISprite tileSprite = tile.GetComponent<UISprite>();
				
				// Each tile is two units larger than a cell, so neighbouring tiles overlap
				// slightly.
				tileSprite.SetDimensions((int)ParentContainer.GridWidth + 2, (int)ParentContainer.GridHeight + 2);
			}
		}
		
		string label = "InventoryLabel";
		
		// A missing Equippable flag reads as false and selects the plain label prefab.
		if (json["Equippable"].GetBool(false)) {
			label = "InventoryWeaponLabel";
		}
		
		// Create Label
		GameObject itemLabel = NGUITools.AddChild(gameObject.transform.gameObject, 
			(Resources.Load("prefabs/" + label)) as GameObject);
		// Hidden at first; the container shows it when the item becomes the one awaiting rotation.
		itemLabel.FindChild("Rotate").GetComponent<UIWidget>().alpha = 0;			
		// Renamed so lookups by "InventoryLabel" work whichever prefab was loaded.
		itemLabel.name="InventoryLabel";
		
		var spriteObj = itemLabel.FindChild("Sprite");
		spriteObj.SetNGUISprite(json["Image"].GetString(GoodType), false);
		
		// if sprite is missing, use placeholder image
		if (spriteObj.GetComponent<UISprite>().GetAtlasSprite() == null) {
			// If the atlas has no such sprite, the good type's name is shown as text instead.
			itemLabel.FindChild("Text").SetText(GoodType).SetActive(true);
			spriteObj.SetActive(false);
		}
		UpdateDisplay();
	}
	
	/// <summary>
	/// Centres the bounding box on a world point and marks the item free-moving; for example, a 2x3
	/// item at grid point (5,5) gets GridPosition (4,3.5). Good is not updated here.
	/// </summary>
	public void CenterToWorldPosition(Vector3 position)
	{
		transform.position = position;
		GridPosition = ParentContainer.ToGridPosition(position);
		
		//center around the mouse
		GridPosition -= GridSize * 0.5f;
		
		IsFreeMove = true;
	}
	
	/// <summary>
	/// Steps to the next rotation, wrapping from DEGREE_270 to DEGREE_0. It rebuilds the mask,
	/// resets the position from Good, and clamps, because the new size can pass an edge: a 1x3 item
	/// at x=8 in 10 columns becomes 3x1 and is clamped to x=7.
	/// </summary>
	public void RotateClockWise()
	{
		if (Good.Rotation == RotationEnum.DEGREE_270) {
			Good.Rotation = RotationEnum.DEGREE_0;
		}
		else {
			Good.Rotation++;
		}
		
		GridData = InventoryGridHelper.GetGrid(Game.Cargo[GoodType]["Grid"], Good.Rotation);
		GridSize = new Vector2(GridData.GetLength(0), GridData.GetLength(1));
		GridPosition = new Vector2(Good.X, Good.Y);
		
		ParentContainer.ClampToLimitPanel(this, ref GridPosition);
		
		UpdateDisplay();
		HandleMoveToNewGridPosition();
	}
	
	/// <summary>
	/// Builds a Left-Top-Right-Bottom key, with 'x' where a side meets an edge or an empty cell and
	/// 'o' where it joins another filled cell. A lone cell gives "xxxx".
	/// </summary>
	string GetTileName(int x, int y) {
		string tilename = string.Empty;
		// Left Top Right Bottom
		tilename += x == 0 || GridData[x-1, y] == 'n' ? "x" : "o";
		tilename += y == GridSize.y-1 || GridData[x, y+1] == 'n' ? "x" : "o";
		tilename += x == GridSize.x-1 || GridData[x+1, y] == 'n' ? "x" : "o";
		tilename += y == 0 || GridData[x, y-1] == 'n' ? "x" : "o";
		return tilename;
	}
	
	/// <summary>
	/// Checks that the cells under a label point are all filled. An integer coordinate sits on a
	/// cell boundary, so two cells are checked: xPos=1 gives xN=2, x=2 and ux=0, which means cells
	/// 0 and 1. A half-integer sits at a cell centre: xPos=1.5 gives x=1 and ux=1.
	/// </summary>
	bool IsValidLabelPosition(float xPos, float yPos)
	{
		//align back to one
		int xN = Mathf.RoundToInt(xPos * 2);
		int yN = Mathf.RoundToInt(yPos * 2);
		
		//middle point
		int x = 2 - xN % 2;
		int y = 2 - yN % 2;
		
		//unit length
		int ux = Mathf.FloorToInt(xPos - 0.1f);
		int uy = Mathf.FloorToInt(yPos - 0.1f);
		
		for(int i = 0; i < y; i++)
		{
			for(int j = 0; j< x; j++) {
				
				int xx = ux + j;
				int yy = uy + i;
				
				if(xx < 0 || yy < 0 || xx >= GridSize.x || yy >= GridSize.y)
					return false;
				
				//check if it has box or blank
				if(GridData[xx,yy] == 'n')
					return false;
			}
		}
		
		//nicely within the item
		return true;
	}
	
	public void UpdateDisplay()
	{
		string imgName;
		
		var json = Game.Cargo[GoodType];
		if (json["Equippable"].GetBool(false)) {
			// Equippable goods with slot "m" use the active-weapon prefix; any other slot uses the
			// passive one.
			if (json["ItemSlot"].Value == "m") {
				imgName = "active_weapon_";
			}
			else {
				imgName = "passive_weapon_";
			}
		}
		else {
			// Non-equippable goods use TileImage as the prefix, defaulting to "misc".
			imgName = json["TileImage"].GetString("misc") + "_";
		}

		int index = 0;
		for(int i = 0; i < GridSize.y; i++) {
			for(int j = 0; j< GridSize.x; j++) {
				//check if it has box or blank
				if(GridData[j,i] == 'n')
					continue;
				
				// index counts only filled cells, matching the order in which Init created the
				// tiles.
				GameObject tile = transform.GetChild(index).gameObject;
				tile.GetComponent<UISprite>().spriteName = imgName + GetTileName(j, i);
				index++;
				
				//place it in the right spot
				tile.transform.localPosition = new Vector3((j+0.5f) * ParentContainer.GridWidth, (i+0.5f) * ParentContainer.GridHeight, 0);
			}
		}
		
		//update the label position
		Vector3 labelPosition = new Vector3( 0.5f*GridSize.x, 0.5f*GridSize.y, 0);
		
		// When the box centre is over an empty cell, the search moves up then down in half-cell
		// steps. For a 2x2 L with [1,1] empty, (1,1) fails, then (1,1.5) fails on [1,1], and
		// (1,0.5) passes.
		if (!IsValidLabelPosition(labelPosition.x, labelPosition.y))
		{
			int numOfSteps = Mathf.CeilToInt(labelPosition.y);
			float baseY = labelPosition.y;
			float baseX = labelPosition.x;
			
			bool success = false;
			for(int i = 0; i < numOfSteps; i++) {
				
				labelPosition.y = baseY + (i+1) * 0.5f;
				if (IsValidLabelPosition(labelPosition.x, labelPosition.y))
				{
					success = true;
					break;
				}
				
				labelPosition.y = baseY + (i+1) * -0.5f;
				if (IsValidLabelPosition(labelPosition.x, labelPosition.y))
				{
					success = true;
					break;
				}
			}
			
			// If no Y offset works, Y is restored and only X is searched the same way; if that
			// also fails, the label stays at the centre.
			if (success == false)
			{
				//reset back to starting Y
				labelPosition.y = baseY;
				
				//try with X
				int numOfStepsX = Mathf.CeilToInt(baseX);
				for(int i = 0; i < numOfStepsX; i++) {
					
					labelPosition.x =  baseX + (i+1) * 0.5f;
					if (IsValidLabelPosition(labelPosition.x, labelPosition.y))
					{
						success = true;
						break;
					}
					
					labelPosition.x =  baseX + (i+1) * -0.5f;
					if (IsValidLabelPosition(labelPosition.x, labelPosition.y))
					{
						success = true;
						break;
					}
				}
			}
		}
		
		// Converts the label point from cell units to local units.
		labelPosition.x *= ParentContainer.GridWidth;
		labelPosition.y *=  ParentContainer.GridHeight;
		transform.FindChild("InventoryLabel").transform.localPosition = labelPosition;
		
		//update the game object itself
		gameObject.transform.position = ParentContainer.ToWorldPosition(GridPosition);
	}
	
	void SetTileColor(Color color)
	{
		foreach (Transform tile in transform)
		{
			UISprite sprite = tile.GetComponent<UISprite>();
			sprite.color = color;
		}
	}
	
	/// <summary>
	/// Asks InventoryGridHelper whether the rotated shape, given the Good and its slot char, sits
	/// on the container's slot cells. If it does, the EquippedToolTip slides in and is raised above
	/// its siblings.
	/// </summary>
	void HandleMoveToNewGridPosition() {
		
		//Equipped First
		bool equipped = false;
		if (Game.IsEquipment(GoodType)) {
			char slot = Game.GetEquipmentSlot(GoodType);
			equipped = InventoryGridHelper.IsEquipped(ParentContainer.GridData,
				InventoryGridHelper.GetGrid(GoodType, Good.Rotation), Good, slot);
		}
		
		if (equipped) {
			GameObject equippedToolTip = gameObject.FindChild("EquippedToolTip");
			
			equippedToolTip.GUIMoveIn();
			NGUIExtension.AdjustNGUIWidgetDepth(equippedToolTip, 1000);
			ParentContainer.gameObject.NormaliseNGUIWidgetDepth();
		}
	}
	
	/// <summary>
	/// A blocked item gets red tiles, a white icon and a hidden Equipped badge. Otherwise the tiles
	/// are white, and equipment that is not on its slot gets a gray icon.
	/// </summary>
	public void UpdateColor(bool isBlocked)
	{
		bool equipped = false;
		Color iconColor = Color.white;

		if (isBlocked) {
			SetTileColor(Color.red);
		}
		else {					
			SetTileColor(Color.white);
				
			//UpdateEquipped
			if (Game.IsEquipment(GoodType)) {
				char slot = Game.GetEquipmentSlot(GoodType);
				equipped = InventoryGridHelper.IsEquipped(ParentContainer.GridData,
					InventoryGridHelper.GetGrid(GoodType, Good.Rotation), Good, slot);

				if (!equipped) {
					iconColor = Color.gray;	
				}
			}
		}
		
		SetIconColor(iconColor);
		gameObject.FindChild("Equipped").GetComponent<UIWidget>().alpha = equipped ? 1 : 0;
	}
	
	public void SetIconColor(Color color)
	{
		GameObject iconObject = gameObject.FindChild("InventoryLabel").FindChild("Sprite");
		iconObject.SetNGUISpriteColor(color);
	}
	
	#region IEnumerators
	/// <summary>
	/// Moves 10% of the remaining distance in each of 20 steps, covering about 88% (1-0.9^20), then
	/// hands the final placement to SetGridPosition.
	/// </summary>
	public IEnumerator SlideBackToLastValidGridPosition(Vector2 LastValidGridPosition) 
	{
		Vector3 desiredworldposition = ParentContainer.ToWorldPosition(LastValidGridPosition);
	
		for (int i=0; i < 20; i++) {
			gameObject.transform.position += (desiredworldposition - gameObject.transform.position) * 0.1f;
			yield return new WaitForSeconds(0.01f);
		}
		SetGridPosition (LastValidGridPosition, false);
	}
	#endregion
	
	/// <summary>
	/// Sets the grid position.
	/// </summary>
	/// <param name='position'>Position in grid space</param>
	/// <param name='freemove'>True to allow freem movement, false to snap to grid </param>
	public bool SetGridPosition(Vector2 position, bool freemove)
	{
		// Set before the early return, so the mode changes even when the position does not.
		IsFreeMove = freemove;
		
		Vector2 newGridPosition;
		if (freemove == false)
		{
			// Snapping rounds and then clamps: (3.6,-1.2) rounds to (4,-1) and is clamped to
			// (4,0).
			newGridPosition.x = Mathf.Round(position.x);
			newGridPosition.y = Mathf.Round(position.y);
			
			//clamp to within the boundaries of the inventory container
			ParentContainer.ClampToLimitPanel(this, ref newGridPosition);
		}
		else
			newGridPosition = position;
		
		// Returning false here leaves the container's haveMoveSelected unset, so a press and
		// release without movement counts as a click.
		if (GridPosition == newGridPosition)
			return false;
		
		GridPosition = newGridPosition;
		
		//also sync back the world position...
		Good.X = (int)GridPosition.x;
		Good.Y = (int)GridPosition.y;
		
		gameObject.transform.position = ParentContainer.ToWorldPosition(GridPosition);
		HandleMoveToNewGridPosition();
		return true;
	}
	
	/// <summary>
	/// Container bounds and walls are checked first. Then each sibling's bounding box is compared
	/// as a cheap filter before the cell-by-cell test.
	/// </summary>
	public bool CheckIfBlocked() {
		if (ParentContainer != null) {
			
			//also check whether we're outside the limit panel
			if (ParentContainer.CheckIfBlocked(this))
				return true;
			
			foreach(var inventorySlot in ParentContainer.Items) {
				if (inventorySlot == this)
					continue;
				
				// The inequalities are strict, so boxes that only touch at an edge do not overlap.
				if (inventorySlot.GridPosition.x < GridPosition.x + GridSize.x &&
				    inventorySlot.GridPosition.x + inventorySlot.GridSize.x > GridPosition.x &&
				    inventorySlot.GridPosition.y < GridPosition.y + GridSize.y &&
				    inventorySlot.GridPosition.y + inventorySlot.GridSize.y > GridPosition.y) {
					if (CheckIfBlockedDetail(inventorySlot))
						return true;
				} else {
					continue;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Compares every filled cell of this item with every filled cell of the other, after
	/// truncating positions to whole cells, and returns true at the first shared cell.
	/// </summary>
	public bool CheckIfBlockedDetail(InventoryItem other) {
		for(int i = 0; i < GridSize.y; i++) {
			for(int j = 0; j< GridSize.x; j++) {
				//check if it has box or blank
				if(GridData[j,i] == 'n')
					continue;
				
				int cellX = (int)(j + GridPosition.x);
				int cellY = (int)(i + GridPosition.y);
				
				for(int i2 = 0; i2 < other.GridSize.y; i2++) {
					for(int j2 = 0; j2 < other.GridSize.x; j2++) {
						//check if it has box or blank
						if (other.GridData[j2,i2] == 'n')
							continue;
						
						int otherCellX = (int)(j2 + other.GridPosition.x);
						int otherCellY = (int)(i2 + other.GridPosition.y);
						
						//check if they harken of the same position
						if (cellX == otherCellX && cellY == otherCellY) {
							return true;
						}
					}
				}
			}
		}
		
		return false;
	}
}
