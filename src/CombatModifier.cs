/*
 * A bundle of stat adjustments that can be read from JSON and combined with the * operator. A new
 * default instance is neutral: zeros for the added stats, and 1 for the one stat that is
 * multiplied.
 */
using UnityEngine;
using SimpleJSON;

public class CombatModifier
{
	[Range(0, 10)]
	public float AttackModifier;
	public int Defence;
	[Range(0, 0.1f)]
	public float SpeedBonus;
	public float TreasureCollectionRange;
	public int HealthBonus;
	[Range(.1f, 2f)]
	public float SightModifier = 1f;

	public CombatModifier() {}
	public CombatModifier(JSONNode data)
	{
		Utilities.PopulateFromJson(data.AsObject, this);
	}

	/// <summary>
	/// All stats add except SightModifier, which multiplies. Attack 0.5 and 0.3 give 0.8, while
	/// sight 1.2 and 0.5 give 0.6.
	/// </summary>
	public static CombatModifier operator *(CombatModifier lhs, CombatModifier rhs)
	{
		return new CombatModifier()
		{
			AttackModifier = lhs.AttackModifier + rhs.AttackModifier,
			Defence = lhs.Defence + rhs.Defence,
			HealthBonus = lhs.HealthBonus + rhs.HealthBonus,
			SpeedBonus = lhs.SpeedBonus + rhs.SpeedBonus,
			SightModifier = lhs.SightModifier * rhs.SightModifier,
			TreasureCollectionRange = lhs.TreasureCollectionRange + rhs.TreasureCollectionRange
		};
	}
}
