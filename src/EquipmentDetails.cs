/*
 * Fills an equipment detail screen from its JSON data. Init sets up the UI manager and then turns
 * the data into labels: a damage total summed at every depth, range and cooldown bands, a
 * targeting mode and the parsed description.
 */
using System;

using UnityEngine;

using SimpleJSON;

public class EquipmentDetails : GameScreen {

	#region Unity Functions

	/// <summary>
	/// Recursively sums every "Damage" key at any depth; {Damage:5, Shots:[{Damage:2},{Damage:3}]}
	/// gives 10. The Damage value itself is neither a class nor an array, so it is not counted
	/// twice.
	/// </summary>
	int GetDamage(JSONNode data) {
		int damage = 0;

		if (data is JSONClass) {
			damage += data["Damage"].GetInt(0);

			foreach (var kvp in data.AsObject) {
				damage += GetDamage(kvp.Value);
			}
		} else if (data is JSONArray) {
			foreach (var item in data.AsArray) {
				damage += GetDamage(item);
			}
		}

		return damage;
	}

	public void Init(JSONClass data) {
		uiManager_.Init(gameObject);

		uiManager_["Name"].SetText(data["Name"].Value);
		uiManager_["Image"].SetNGUISprite(data["Image"].GetString(data.ID), false);

		int damage = GetDamage(data);

		uiManager_["Attack"].SetText(damage > 0 ? damage.ToString() : "-");

		float maxrange = data["MaxRange"].GetFloat(0);

		string rangeType = "Self";

		// MaxRange above 5 is Far, above 1 is Near, above 0 is Melee, and otherwise Self.
		if (maxrange > 5) {
			rangeType = "Far";
		}
		else if (maxrange > 1) {
			rangeType = "Near";
		}
		else if (maxrange > 0) {
			rangeType = "Melee";
		}

		uiManager_["Range"].SetText(rangeType);

		float refireTime = data["RefireTime"].GetFloat(0);
		float reloadTime = data["ReloadTime"].GetFloat(0);

		float totalTime = refireTime + reloadTime;

		string type = "Fast";

		// Refire plus reload time above 2 is Very Slow, above 1 is Slow, and otherwise Fast.
		if (totalTime > 2) {
			type = "Very Slow";
		}
		else if (totalTime > 1) {
			type = "Slow";
		}

		uiManager_["Cooldown"].SetText(type);

		if (data.Contains("ActivationMode")) {
			// Enum.Parse throws if the value does not name a member of the enum.
			Equipment.ActivationModeEnum mode = (Equipment.ActivationModeEnum) Enum.Parse(typeof(Equipment.ActivationModeEnum), data["ActivationMode"].Value);

			if (mode == Equipment.ActivationModeEnum.HoldToFire || 
			    mode == Equipment.ActivationModeEnum.TapToFire || 
			    mode == Equipment.ActivationModeEnum.TapToTargetSelf)
			{
				uiManager_["Targetting"].SetText("Manual");
			}
			else
			{
				uiManager_["Targetting"].SetText("Auto");
			}
		} else {
			uiManager_["Targetting"].SetText("-");
		}

		uiManager_["AdditionalInfo"].SetText(ScriptSystem.ParseExpressionScript(data["Description"]));
	}

	#endregion
}
