/*
 * Starts the game, then builds a HUD for each town waypoint under the trade routes. The HUD shows
 * the town's name and an icon for each produced good that is not equipment, or a "??" entry when
 * there are none. Goods info is generated and updated before being read.
 */
using UnityEngine;
using SimpleJSON;

public class WorldMapPoster : GUIManagerComponent
{
	public float HUDScale = 1.0f;
	
	// Use this for initialization
	void Start ()
	{
		Game.Init();
		Game.StartGame();
		
		foreach (Transform itTransform in Game.TradeRoutes.transform)
		{
			LocationWaypoint waypoint = itTransform.GetComponent<LocationWaypoint>();
			if (waypoint.IsTown)
			{
				var go = new GameObject();
				// Passing false keeps the new object at the waypoint's local origin, so the HUD
				// follows the waypoint.
				go.transform.SetParent(waypoint.transform, false);
				
				LocationInfo info = waypoint.GetLocationInfo();
				info.GenerateGoodsInfo();
				info.UpdateGoodsInfo();
				
				GameObject hudUI = uiManager_.CreateHUDFromTemplate(null, "LocationInfo", go);
				hudUI.GetComponent<UnitHUD>().Scale = HUDScale;
				hudUI.FindChild("LocationName").SetText(info.Name);
				GameObject goodTable = hudUI.FindChild("GoodTable");
				
				bool haveGoodIcon = false;
				foreach (string goodName in info.GoodsProduced)
				{
					GoodInfo goodInfo = info.GoodInfos[goodName];
					JSONNode goodData = Game.Cargo[goodName];
					
					if (goodInfo.IsEquipment)
						continue;
					
					GameObject goodUI = uiManager_.CreateFromTemplate(goodTable, "Good");
					NGUIExtension.SetNGUISprite(goodUI, goodData["Image"].GetString(goodName), true);
						
					haveGoodIcon = true;
				}
				
				if (haveGoodIcon == false)
				{
					uiManager_.CreateFromTemplate(goodTable, "??");
				}
				
				hudUI.UpdateUILayout();
			}
		}
	}
}
