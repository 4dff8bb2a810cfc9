using UnityEngine;

/// <summary>
/// Edits a string field as a key picked from a JSON resource, e.g. ("data/StatusEffects").
/// </summary>
public class SelectJSONAttribute : PropertyAttribute
{
	public string ResourcePath;

	public SelectJSONAttribute(string resourcePath)
	{
		ResourcePath = resourcePath;
	}
}
