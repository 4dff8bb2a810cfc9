/*
 * At start, loads a JSON array from the data folder and shows the Speech of the first entry whose
 * Condition passes; if none passes, the text is left as it was.
 */
using UnityEngine;
using SimpleJSON;

public class GenerateDialogFromJSON : MonoBehaviour {
	[SelectFileAttribute("Resources/data", "*.json")]
	public string JSONFileName = null;

	// Use this for initialization
	void Start () {
		var items = Utilities.LoadJsonArray("data/" + JSONFileName);
		foreach(var node in items)
		{
			if(ScriptSystem.ParseCondition(node["Condition"]))
			{
				gameObject.SetScriptText(node["Speech"]);
				break;
			}
		}
	}
}
