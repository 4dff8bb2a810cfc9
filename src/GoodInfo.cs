using UnityEngine;

/// <summary>
/// Market state of one good in one town (LocationInfo.GoodInfos). LocationInfo.UpdatePrices sets
/// the prices and modifiers; trades change the stock and the counts.
/// </summary>
public class GoodInfo
{
    /// <summary>
    /// Town stock: the shop's supply of a produced good, or what the town was sold of a demanded one.
    /// </summary>
    public float Quantity;

    /// <summary>
    /// Items the player sold here.
    /// </summary>
    public int Sold;

    /// <summary>
    /// Items the player bought here.
    /// </summary>
    public int Bought;

    /// <summary>
    /// What the shop asks of the player.
    /// </summary>
    public int BuyPrice;

    /// <summary>
    /// What the town pays the player for an item at full charge.
    /// </summary>
    public int SellPrice;

    public float CalculatedBuyModifier;
    public float CalculatedSellModifier;
    public bool CanBeSoldByShop;
    public bool IsProducedAndSoldByShop;
    public bool IsEquipment;
    public bool IsQuestItem;

    /// <summary>
    /// The charges of a new item of this good, -1 when it has none.
    /// </summary>
    public int MaxCharges = -1;

    /// <summary>
    /// The town's base preference for the good; -1 until it is set.
    /// </summary>
    public float PriceModifier = -1f;

    /// <summary>
    /// What the town pays for this item: SellPrice, scaled by the charges left on a charged good.
    /// Without an item (null) it is the price at full charge.
    /// </summary>
    public int GetSellPrice(Good good)
    {
        if (good != null && MaxCharges > 0)
        {
            return Mathf.RoundToInt(SellPrice * (float)good.NumberOfCharges / MaxCharges);
        }
        return SellPrice;
    }
}
