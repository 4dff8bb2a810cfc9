/// <summary>
/// A boss's state that lasts between fights (GameData.Bosses, by enemy ID).
/// </summary>
public class BossEnemy
{
    /// <summary>
    /// The health the boss has left; the next fight starts it with this.
    /// </summary>
    public int CurrentHealth;
}
