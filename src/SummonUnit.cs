/*
 * Spawns allied units around the target position on the source's side, optionally limited in
 * number and lifetime. The effect keeps its own list of spawned objects across activations.
 * Destroyed entries are pruned before the list is counted against MaxSummons. Units given a
 * Duration remove themselves from the list through the KillEnemyAfterDuration callback when their
 * time ends.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class SummonUnit : CombatEffect
{
    [Range(0.0f, 30.0f)]
    public float SpawnRadius;
    [Range(0.0f, 1000.0f)]
    public float Duration;
    [Range(0, 100)]
    public int SpawnCount = 1;

    [SelectFile("Resources/Characters", "*.prefab")]
    public string SummonName = string.Empty;

    [SelectFile("Resources/Explosions", "*.prefab")]
    public string SummonVisual = string.Empty;

    /// <summary>
    /// Zero or a negative value means no cap.
    /// </summary>
    public int MaxSummons = -1;

    private List<GameObject> summons_ = new List<GameObject>();

    public SummonUnit(JSONClass data) : base(data)
    {
    }

    /// <summary>
    /// Reports whether another summon would fit under the cap, pruning null entries first.
    /// </summary>
    public override bool HasEffect()
    {
        while (summons_.Contains(null))
        {
            summons_.Remove(null);
        }
        return MaxSummons <= 0 || summons_.Count < MaxSummons;
    }

	public override void Activate(Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target)
	{
        if (SummonName.Length == 0)
        {
            return;
        }

        // Remove null (ie deleted) instances
        while (summons_.Contains(null))
        {
            summons_.Remove(null);
        }

        int maxsummons = 9999;
        if (MaxSummons > 0)
        {
            maxsummons = MaxSummons;
        }

        bool spawned = false;
        // Spawning stops at the cap; e.g. MaxSummons 3 with 2 alive and SpawnCount 2 spawns one.
        // Without a source the summon joins side 0.
        for (int i = 0; i < SpawnCount && summons_.Count < maxsummons; i++)
        {
            int side = 0;
            if (source != null)
            {
                side = source.CombatSide;
            }
            Enemy summon = Enemy.Spawn(SummonName, targetPos + TDMath.Random2DOffset(this.SpawnRadius), side);

            if (Duration > 0)
            {
                KillEnemyAfterDuration death = summon.gameObject.AddComponent<KillEnemyAfterDuration>();
                death.Duration = TDMath.TimeToTick(Duration);
                // Removing the summon on expiry frees its slot before the dead object would be
                // pruned.
                EventDelegate.Add(death.OnDurationEnd, delegate()
                {
                    summons_.Remove(summon.gameObject);
                }
                );
            }
            summons_.Add(summon.gameObject);
            spawned = true;
        }

        // The visual plays once at targetPos, and only if at least one unit appeared.
        if (spawned && SummonVisual.Length > 0)
        {
            CreateExplosion("Explosions/" + SummonVisual, targetPos, null);
        }
	}
}
