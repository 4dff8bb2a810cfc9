/*
 * Shows a location's details: its JSON data, the goods it produces split into equipment and supply
 * tables, and the goods it demands, with arrow markers on notable prices. With no LocationID it
 * uses the current location, and "main1" if that is empty too.
 */
using UnityEngine;
using SimpleJSON;

public class LocationDetails : GameScreen
{
	[HideInInspector]
	public string LocationID = string.Empty;
	
	private void Start()
	{
		if(LocationID == string.Empty)
		{
			LocationID = Game.CurrentLocation;
			if(LocationID == string.Empty)
			{
				LocationID = "main1";
			}
		}
		
		uiManager_.Init(gameObject);
		
		LocationInfo info = Game.GetLocationInfo(LocationID);
		
		uiManager_.UIRoot.SetJSONDataSource(info.Data);
		
		if(info.GoodsProduced.Count > 0)
		{
			GameObject supplyTable = uiManager_["SupplyTable"];
			GameObject equipmentTable = uiManager_["EquipmentTable"];
			foreach(string goodType in info.GoodsProduced)
			{
				GoodInfo goodInfo = info.GoodInfos[goodType];
				JSONNode good = Game.Cargo[goodType];
				GameObject newItem = uiManager_.CreateFromTemplate(goodInfo.IsEquipment ? equipmentTable : supplyTable, "goodItem");
				newItem.FindChild("Sprite").SetNGUISprite(good["Image"].GetString(goodType), true);
				newItem.SetText(good["Name"].GetString(goodType));
				
				
				// Supply goods get "increase" when the buy modifier is at or below the cheap
				// factor and "decrease" at or above the expensive factor. Between the two, and for
				// all equipment, no marker is shown.
				if(!goodInfo.IsEquipment)
				{
					float trueBuyModifier = goodInfo.CalculatedBuyModifier;
					if(trueBuyModifier <= Game.GoodProducedCheapFactor)
					{
						newItem.FindChild("modifier").SetNGUISprite("increase").SetActive(true);
					}
					else if(trueBuyModifier >= Game.GoodProducedExpensiveFactor)
					{
						newItem.FindChild("modifier").SetNGUISprite("decrease").SetActive(true);
					}
				}

			}
		}

		if(info.GoodsInDemand.Count > 0)
		{
			GameObject demandTable = uiManager_["DemandTable"];
			foreach(string goodType in info.GoodsInDemand)
			{
				JSONNode good = Game.Cargo[goodType];

				GameObject newItem = uiManager_.CreateFromTemplate(demandTable, "goodItem");
				newItem.FindChild("Sprite").SetNGUISprite(good["Image"].GetString(goodType), true);
				newItem.SetText(good["Name"].GetString(goodType));
				// Only a sell modifier at or above the high-demand factor gets a marker.
				float trueSellModifier = info.GoodInfos[goodType].CalculatedSellModifier;
				if(trueSellModifier >= Game.GoodInHighDemandFactor)
				{
					newItem.FindChild("modifier").SetNGUISprite("increase").SetActive(true);
				}
			}		
		}

				
		// The layout is redone once, after all tables are filled.
		uiManager_.UIRoot.UpdateUILayout();
	}
}
