using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Rankings : GUIManagerComponent
{
	private void Start()
	{
		var list = new List<JSONNode>();
		foreach (JSONNode current in Game.Rankings)
		{
			list.Add(current);
		}
		list.Sort((JSONNode p1, JSONNode p2) => UnityEngine.Mathf.RoundToInt(ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(p2["NetWorth"])) - ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(p1["NetWorth"]))));
		GameObject gameObject = this.uiManager_["Table"];
		int num = 0;
		foreach (JSONNode current2 in list)
		{
			num++;
			GameObject gameObject2 = this.uiManager_.CreateFromTemplate(gameObject, "Item");
			gameObject2.FindChild("Rank").SetText(num.ToString());
			gameObject2.SetJSONDataSource(current2.AsObject);
			if (num == 10)
			{
				break;
			}
		}
		this.uiManager_.UIRoot.UpdateUILayout();
	}
}
