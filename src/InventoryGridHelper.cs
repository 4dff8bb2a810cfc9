using UnityEngine;
using SimpleJSON;

/// <summary>
/// Inventory logic on char grids indexed grid[x, y]: GetLength(0) is the width, GetLength(1) the
/// height, and y = 0 is the bottom row. A JSON "Grid" is an array of row strings written top row
/// first, as the grid looks on screen; each char of a row is one column.
/// Vehicle cells: 'x' unusable (occupied cells are marked 'x' too), 'm' an active weapon slot,
/// 'w' a passive weapon slot, any other char a free cell. Item cells: 'n' empty, any other char
/// part of the item. An item at (X, Y) puts its cell [i, j] on the vehicle cell [X + i, Y + j].
/// </summary>
public static class InventoryGridHelper
{
	/// <summary>
	/// The grid of the JSON rows, turned clockwise by the rotation.
	/// </summary>
	public static char[,] GetGrid(JSONNode rows, RotationEnum rotation)
	{
		int height = rows.Count;
		int width = rows[0].Value.Length;
		char[,] grid = new char[width, height];
		for (int row = 0; row < height; row++)
		{
			string cells = rows[row].Value;
			for (int x = 0; x < width; x++)
			{
				grid[x, height - 1 - row] = cells[x];
			}
		}
		for (RotationEnum turned = RotationEnum.DEGREE_0; turned < rotation; turned++)
		{
			grid = RotateClockwise(grid);
		}
		return grid;
	}

	public static char[,] GetGrid(string cargoID, RotationEnum rotation)
	{
		return GetGrid(Game.Cargo[cargoID]["Grid"], rotation);
	}

	static char[,] RotateClockwise(char[,] grid)
	{
		int width = grid.GetLength(0);
		int height = grid.GetLength(1);
		char[,] rotated = new char[height, width];
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				rotated[y, width - 1 - x] = grid[x, y];
			}
		}
		return rotated;
	}

	/// <summary>
	/// The tile colour of a vehicle cell.
	/// </summary>
	public static Color GetTileColor(char cell)
	{
		switch (cell)
		{
		case 'x':
			return Color.gray;
		case 'm':
			return Color.red;
		case 'w':
			return Color.blue;
		default:
			return Color.white;
		}
	}

	/// <summary>
	/// The tile colour of a good: that of the slot it is equipped in.
	/// </summary>
	public static Color GetTileColor(string cargoID)
	{
		return GetTileColor(Game.Cargo[cargoID]["ItemSlot"].GetChar('-'));
	}

	/// <summary>
	/// Marks the cells the item covers at (x, y) as occupied.
	/// </summary>
	public static void PopulateGrid(ref char[,] grid, int x, int y, char[,] itemGrid)
	{
		for (int i = 0; i < itemGrid.GetLength(0); i++)
		{
			for (int j = 0; j < itemGrid.GetLength(1); j++)
			{
				if (itemGrid[i, j] != 'n' && IsInside(grid, x + i, y + j))
				{
					grid[x + i, y + j] = 'x';
				}
			}
		}
	}

	public static void PopulateGrid(ref char[,] grid, string cargoID, Good good)
	{
		PopulateGrid(ref grid, good.X, good.Y, GetGrid(cargoID, good.Rotation));
	}

	/// <summary>
	/// Whether the good fits at its X, Y and Rotation: inside the grid and on free cells only.
	/// </summary>
	public static bool CanFit(char[,] grid, string cargoID, Good good)
	{
		return Fits(grid, good.X, good.Y, GetGrid(cargoID, good.Rotation));
	}

	/// <summary>
	/// Finds a place for the good, trying its own rotation first and then the next ones clockwise,
	/// each over the cells from the top row down and from the left. On success it sets the good's
	/// X, Y and Rotation; the grid is not marked.
	/// </summary>
	public static bool SlotGoodInInventory(char[,] grid, string cargoID, Good good)
	{
		for (int turn = 0; turn < 4; turn++)
		{
			RotationEnum rotation = (RotationEnum)(((int)good.Rotation + turn) % 4);
			char[,] itemGrid = GetGrid(cargoID, rotation);
			for (int y = grid.GetLength(1) - 1; y >= 0; y--)
			{
				for (int x = 0; x < grid.GetLength(0); x++)
				{
					if (Fits(grid, x, y, itemGrid))
					{
						good.X = x;
						good.Y = y;
						good.Rotation = rotation;
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Whether every cell of the item placed at the good's X and Y lies on a vehicle cell of the slot.
	/// </summary>
	public static bool IsEquipped(char[,] vehicleGrid, char[,] itemGrid, Good good, char slot)
	{
		for (int i = 0; i < itemGrid.GetLength(0); i++)
		{
			for (int j = 0; j < itemGrid.GetLength(1); j++)
			{
				if (itemGrid[i, j] != 'n' && (!IsInside(vehicleGrid, good.X + i, good.Y + j) || vehicleGrid[good.X + i, good.Y + j] != slot))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// {x, y} of the first free cell from the top row down and from the left; {0, 0} when none is free.
	/// </summary>
	public static int[] GetAvailableInventorySlot(char[,] grid)
	{
		for (int y = grid.GetLength(1) - 1; y >= 0; y--)
		{
			for (int x = 0; x < grid.GetLength(0); x++)
			{
				if (grid[x, y] != 'x')
				{
					return new int[] { x, y };
				}
			}
		}
		return new int[] { 0, 0 };
	}

	static bool Fits(char[,] grid, int x, int y, char[,] itemGrid)
	{
		for (int i = 0; i < itemGrid.GetLength(0); i++)
		{
			for (int j = 0; j < itemGrid.GetLength(1); j++)
			{
				if (itemGrid[i, j] != 'n' && (!IsInside(grid, x + i, y + j) || grid[x + i, y + j] == 'x'))
				{
					return false;
				}
			}
		}
		return true;
	}

	static bool IsInside(char[,] grid, int x, int y)
	{
		return x >= 0 && y >= 0 && x < grid.GetLength(0) && y < grid.GetLength(1);
	}
}
