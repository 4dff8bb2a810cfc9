using UnityEngine;

/// <summary>
/// The tooltip text of a GUI item.
/// </summary>
public class ShowTooltip : MonoBehaviour
{
	public string Title = string.Empty;
}
