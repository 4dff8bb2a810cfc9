/// <summary>
/// A cargo ID with one item of it: a dropped, stolen or treasure good.
/// </summary>
public class IDAndGood
{
    public string ID;
    public Good Good;

    public IDAndGood(string id, Good good)
    {
        ID = id;
        Good = good;
    }
}
