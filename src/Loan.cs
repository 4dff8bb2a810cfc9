/// <summary>
/// A guild loan. It falls due Game.LoanDuration days after the day it was taken.
/// </summary>
public class Loan
{
    /// <summary>
    /// The amount borrowed.
    /// </summary>
    public int Amount;

    /// <summary>
    /// The amount still owed.
    /// </summary>
    public int Repay;

    /// <summary>
    /// The day the loan was taken.
    /// </summary>
    public int Start;

    public Loan()
    {
    }

    public Loan(int amount, int repay)
    {
        Amount = amount;
        Repay = repay;
        Start = Game.GameData.CurrentDay;
    }

    /// <summary>
    /// Whether the player holds a loan past its due day.
    /// </summary>
    public static bool HaveOverdueLoan()
    {
        foreach (Loan loan in Game.GameData.Loans)
        {
            if (Game.GameData.CurrentDay > loan.Start + Game.LoanDuration)
            {
                return true;
            }
        }
        return false;
    }
}
