/// <summary>
/// Keeps one year's money figures as separate income and expenditure counters, all starting at
/// zero. The totals and ProfitLoss are computed from the fields on every read, not stored.
/// </summary>
public class YearlyStats {
	public int MonsterDrops = 0;
	public int GoodSales = 0;
	public int EquipmentSales = 0;
	public int AssignmentRewards = 0;
	public int OtherIncome = 0;
	
	public int GoodPurchases = 0;
	public int EquipmentPurchases = 0;
	public int WagonPurchases = 0;
	public int RepairCost = 0;
	public int OtherExpenditure = 0;
	
	public int TotalIncome { get {
			return MonsterDrops + GoodSales + EquipmentSales + AssignmentRewards + OtherIncome;
		} }
	public int TotalExpenditure { get {
			return GoodPurchases + EquipmentPurchases + WagonPurchases + RepairCost + OtherExpenditure;
		} }
	public int ProfitLoss { get { return TotalIncome + TotalExpenditure; } }
};
