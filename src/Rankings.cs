/*
 * Lists the ten entries of Game.Rankings with the highest evaluated NetWorth, numbered by rank.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Rankings : GUIManagerComponent
{
	private void Start()
	{
		var rankings = new List<JSONNode>();
		foreach (JSONNode ranking in Game.Rankings)
		{
			rankings.Add(ranking);
		}
		// Sorts in descending order by rounding p2 minus p1, so net worths less than 0.5 apart
		// compare as equal.
		rankings.Sort((JSONNode p1, JSONNode p2) => UnityEngine.Mathf.RoundToInt(ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(p2["NetWorth"])) - ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(p1["NetWorth"]))));
		GameObject table = this.uiManager_["Table"];
		int rank = 0;
		foreach (JSONNode ranking in rankings)
		{
			rank++;
			GameObject item = this.uiManager_.CreateFromTemplate(table, "Item");
			item.FindChild("Rank").SetText(rank.ToString());
			item.SetJSONDataSource(ranking.AsObject);
			// Stops after the tenth row.
			if (rank == 10)
			{
				break;
			}
		}
		this.uiManager_.UIRoot.UpdateUILayout();
	}
}
