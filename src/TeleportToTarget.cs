/*
 * Moves an enemy caster to near the target point, spawning optional visuals at its old position
 * and at the destination. Casters that are not an Enemy are left untouched.
 */
using UnityEngine;

public class TeleportToTarget : CombatEffect
{
    [SelectFile("Resources/Explosions", "*.prefab")]
    public string StartVisual = string.Empty;

    [SelectFile("Resources/Explosions", "*.prefab")]
    public string EndVisual = string.Empty;

    [Range(0.5f, 10.0f)]
    public float RadiusFromTarget = 0.5f;

    public TeleportToTarget(SimpleJSON.JSONClass data) : base(data) {}

    public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
    {
        if (source != null && source is Enemy)
        {
            Enemy enemy = (Enemy)source;

            if (StartVisual.Length > 0)
            {
                // Spawned before the move, so it appears where the enemy stood. An empty name
                // skips the visual.
                CreateExplosion("Explosions/" + StartVisual, source.GetCenter(), source);
            }

            if (EndVisual.Length > 0)
            {
                CreateExplosion("Explosions/" + EndVisual, targetPos, source);
            }

            enemy.Position = targetPos + TDMath.Random2DOffset(RadiusFromTarget);
        }
    }
}
