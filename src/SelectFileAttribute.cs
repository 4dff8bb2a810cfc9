using UnityEngine;

/// <summary>
/// Edits a string field as a file picked from a folder, e.g. ("Resources/Explosions", "*.prefab").
/// </summary>
public class SelectFileAttribute : PropertyAttribute
{
	public string Folder;
	public string Pattern;

	public SelectFileAttribute(string folder, string pattern)
	{
		Folder = folder;
		Pattern = pattern;
	}
}
