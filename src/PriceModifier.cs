/*
 * Holds a price multiplier, 1.0 by default, and a duration defaulting to 1.
 */
using SimpleJSON;
using UnityEngine;

public class PriceModifier
{
    public float Modifier = 1.0f;
    public int Duration = 1;
}
