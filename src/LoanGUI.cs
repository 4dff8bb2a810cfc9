/*
 * Offers a window of four loan tiers from data/Loans ending near the highest tier GetLoanTier()
 * allows. Picking a tier shows its amount and repayment; accepting adds the amount to gold,
 * records a Loan and closes the screen.
 */
using UnityEngine;
using SimpleJSON;

public class LoanGUI : GameScreen
{
	private int currentTier_;

	private void Start()
	{
		uiManager_.Init(gameObject);

		Populate(); 
		uiManager_["ConfirmLoan"].SetActive(false);
		uiManager_["SelectLoan"].SetActive(true);

		
		uiManager_["AcceptLoan"].OnClick( ()=> {
			JSONArray loanTiers = Utilities.LoadJsonArray("data/Loans");
			int loanAmount =loanTiers[currentTier_]["Amount"].GetInt(0);
			// Repayment is the amount plus Interest percent, rounded: an amount of 1000 at
			// Interest 10 gives 1100.
			int  repayment = Mathf.RoundToInt(loanAmount + loanAmount * loanTiers[currentTier_]["Interest"].GetFloat(0) * 0.01f); 
			Game.GameData.Gold += loanAmount;
			Game.GameData.Loans.Add( new Loan(loanAmount, repayment ));
			ScreenManager.Current.PopScreen();
			
		});
		
		uiManager_["CancelLoan"].OnClick ( () => {
			uiManager_["ConfirmLoan"].GUIMoveOut();
			uiManager_["SelectLoan"].GUIMoveIn();
		});
			
	}

	void Populate()
	{
		uiManager_["Table"].Clear();
		JSONArray loanTiers = Utilities.LoadJsonArray("data/Loans");
		

		int highestTierIndex = ScriptSystem.ToInt(ScriptSystem.RunScript("GetLoanTier()"));
		highestTierIndex = Mathf.Min(highestTierIndex, loanTiers.Count);
		
		// The window ends at the allowed tier where it can. With 10 tiers, an allowed tier of 5
		// shows tiers 2 to 5, 1 shows 0 to 3, and 12 is cut to 10 and then clamped to start at 6.
		int minTier = Mathf.Clamp(highestTierIndex - 3, 0, loanTiers.Count - 4);

		for (int i = 0; i < 4; i++)
		{
			// A fresh local on each pass, so each click handler keeps its own tier.
			int currentTier = minTier + i;
			GameObject loanOption = uiManager_.CreateFromTemplate(uiManager_["Table"], "Loan");
			loanOption.SetJSONDataSource( loanTiers[currentTier].AsObject);
			loanOption.FindChild("Due").SetText(Game.LoanDuration.ToString());
			loanOption.OnClick(()=> {
				uiManager_["ConfirmLoan"].GUIMoveIn();
				uiManager_["SelectLoan"].GUIMoveOut();
				uiManager_["ConfirmDue"].SetText(Game.LoanDuration.ToString());
				currentTier_ = currentTier;
				
				int loanAmount =loanTiers[currentTier_]["Amount"].GetInt(0);
				int  repayment = Mathf.RoundToInt(loanAmount + loanAmount * loanTiers[currentTier_]["Interest"].GetFloat(0) * 0.01f); 
				uiManager_["ConfirmLoanAmount"].SetText(loanAmount.ToString());
				uiManager_["ConfirmRepayAmount"].SetText(repayment.ToString());
			});
		}
		
		 uiManager_["Table"].RepositionNGUITable();

		
	}
}
