/// <summary>
/// Rotation of an item shape in the inventory grid, in clockwise steps of 90 degrees.
/// </summary>
public enum RotationEnum
{
	DEGREE_0,
	DEGREE_90,
	DEGREE_180,
	DEGREE_270
}
