/// <summary>
/// The per-good part of a LocationModifier. A new instance is neutral; combined with * the
/// modifiers multiply.
/// </summary>
public class GoodModifier
{
    public float SupplyModifier = 1f;
    public float DemandModifier = 1f;
    public float BuyPriceModifier = 1f;
    public float SellPriceModifier = 1f;

    public GoodModifier Clone()
    {
        return (GoodModifier)MemberwiseClone();
    }

    public static GoodModifier operator *(GoodModifier lhs, GoodModifier rhs)
    {
        GoodModifier goodModifier = new GoodModifier();
        goodModifier.SupplyModifier = lhs.SupplyModifier * rhs.SupplyModifier;
        goodModifier.DemandModifier = lhs.DemandModifier * rhs.DemandModifier;
        goodModifier.BuyPriceModifier = lhs.BuyPriceModifier * rhs.BuyPriceModifier;
        goodModifier.SellPriceModifier = lhs.SellPriceModifier * rhs.SellPriceModifier;
        return goodModifier;
    }
}
