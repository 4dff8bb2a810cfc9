/*
 * Wires the hero house storefront: the exit button loads the Location level, and Storage opens the
 * inventory screen labelled "Storage" with AccessStorage set.
 */
using UnityEngine;

public class HeroHouse : Storefront
{
    public override void OnStart()
    {
        uiManager_["ExitButton"].OnClick(() =>
        {
            ScreenManager.LoadLevel("Location");
        });


        uiManager_["Storage"].OnClick(() =>
        {
            var screen = ScreenManager.Current.PushScreen("gui/InventoryUI");
            var inventoryUI = screen.GetComponent<InventoryGUI>();
            screen.FindChild("GoodsLabel").SetText("Storage");
            inventoryUI.AccessStorage = true;
        });
    }
}
