/// <summary>
/// A change, for some days, to how many units of a kind spawn and what status they spawn with.
/// </summary>
public class UnitSpawnModifier
{
    public float SpawnCountModifier = 1.0f;

    /// <summary>
    /// Days left.
    /// </summary>
    public int Duration = 1;

    /// <summary>
    /// A status effect every spawned unit gets; empty for none.
    /// </summary>
    public string StatusEffect = string.Empty;
}
