/*
 * Holds inspector-set data for a map spawn point: which enemies to spawn, how many and with what
 * status, the ranges, a condition, scripts and tap-to-spawn rewards. No behaviour is defined here.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Represents a spawn point to spawn enemies from the map
/// </summary>
public class EnemySpawnPoint : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so it starts false on every load.
    /// </summary>
    [System.NonSerialized]
    public bool Alert;

    [HideInInspector]
    public int SpawnRandom;

    [HideInInspector]
    public List<EnemySpawnItem> SpawnItems = new List<EnemySpawnItem>();
    [Range(5, 100)]
    public float Range = 10;
    [Range(0, 100)]
    public float SpawnRange = 5;
    [HideInInspector]
    public string Condition = string.Empty;
    public string AfterSpawnScript = string.Empty;

	public bool TapToSpawn = false;
	public int TapCompleteTreasure = 0;
	public string TapCompleteGood = string.Empty;
	public string TapCompleteScript = string.Empty;
}

[System.Serializable]
public class EnemySpawnItem
{
    public string EnemyName = string.Empty;
    public string SpawnAmount = "1";

    [SelectJSON("data/StatusEffects")]
    public string OnSpawnStatus = string.Empty;
}
