/*
 * Repair screen: paying the repair cost sets health to maximum, and Update then raises the
 * displayed health one point per frame, closing the screen when it reaches the new value.
 */
using SimpleJSON;

public class RepairGUI : GUIManagerComponent
{
	private int displayHealth_;

	//
	// Methods
	//
	private void Start()
	{
		this.displayHealth_ = Game.GameData.Health;
		this.uiManager_["repair"].OnClick(delegate
		{
			int repairCost = Player.GetRepairCost();
			// When gold is short, the click does nothing.
			if (Game.GameData.Gold >= repairCost)
			{
				ScriptSystem.RunScript("@repair_count = @repair_count + 1");
				// The yearly stat is lowered by the cost, so repairs are stored as a negative
				// amount.
				Game.GameData.ThisYearStats.RepairCost -= repairCost;
				Game.GameData.Gold -= repairCost;
				Game.CurrentLocationInfo.GoldSpentForWagons += repairCost;
				Game.GameData.Health = Player.MaxHealth;
				this.UpdateRepairInfo();
			}
		});
		this.uiManager_["ownWagonInfo"].SetJSONDataSource(Player.VehicleData);
		this.UpdateRepairInfo();
	}

	private void UpdateRepairInfo()
	{
		// At full health, the button is disabled and the cost shows 0.
		if (Game.GameData.Health == Player.MaxHealth)
		{
			this.uiManager_["repair"].GetComponent<UIButton>().isEnabled = false;
			this.uiManager_["RepairCost"].SetText("0");
		}
		else
		{
			this.uiManager_["RepairCost"].SetText(Player.GetRepairCost().ToString());
		}
	}

	private void Update()
	{
		// The screen pops only when an increase catches up; if health is already full at Start, it
		// stays open.
		if (this.displayHealth_ < Game.GameData.Health)
		{
			this.displayHealth_++;
			if (this.displayHealth_ == Game.GameData.Health)
			{
				ScreenManager.Current.PopScreen();
			}
		}
		this.uiManager_["HealthText"].SetText(this.displayHealth_ + "/" + Player.MaxHealth);
		this.uiManager_["health"].SetProgress((float)this.displayHealth_ / (float)Player.MaxHealth);
		this.uiManager_["WagonSprite"].SetNGUISprite(Player.GetWagonSprite((float)this.displayHealth_ / (float)Player.MaxHealth), false);
	}
}
