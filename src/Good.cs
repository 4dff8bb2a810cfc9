/// <summary>
/// One physical cargo item in the wagon grid: where it lies, how it is turned, what it cost and
/// how many charges it has left.
/// </summary>
public class Good
{
	/// <summary>
	/// Grid column and row of the item's grid cell [0, 0] in the wagon grid.
	/// </summary>
	public int X;
	public int Y;
	public RotationEnum Rotation = RotationEnum.DEGREE_0;

	/// <summary>
	/// Remaining uses of a charged item, -1 when it has no charges.
	/// </summary>
	public int NumberOfCharges = -1;

	/// <summary>
	/// The average price paid for the stack this item belongs to.
	/// </summary>
	public int PurchasePrice;

	public Good()
	{
	}

	/// <summary>
	/// A new item of the cargo type, unplaced, with its full charges.
	/// </summary>
	public Good(string cargoID)
	{
		NumberOfCharges = Game.Cargo[cargoID]["MaxCharges"].GetInt(-1);
	}

	public Good Clone()
	{
		return (Good)MemberwiseClone();
	}
}
