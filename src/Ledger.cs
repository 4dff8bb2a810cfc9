/*
 * Fills the this-year and last-year labels from the yearly stats objects.
 */
using UnityEngine;

public class Ledger : GUIManagerComponent
{
	void Start ()
	{
		uiManager_["ThisYear"].PopulateNGUILabelFromObject(Game.GameData.ThisYearStats);
		uiManager_["LastYear"].PopulateNGUILabelFromObject(Game.GameData.LastYearStats);
	}
}
