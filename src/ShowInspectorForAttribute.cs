/// <summary>
/// Shows, in the inspector of the class it marks, the fields of another type that the class builds
/// from the same JSON (e.g. the Equipment of AIUseEquipment).
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class)]
public class ShowInspectorForAttribute : System.Attribute
{
	public System.Type Type;

	public ShowInspectorForAttribute(System.Type type)
	{
		Type = type;
	}
}
