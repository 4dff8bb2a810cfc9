using SimpleJSON;
using UnityEngine;



/// <summary>
/// Use in testing scenes, helps test different classes more easily
/// </summary>
public static class TestingHelper
{
    public static bool PauseWagon;
    public static bool InvulnerableWagon;
    public static bool AutoMove;
    public static bool PauseEnemies;
    public static bool SpawnEscort;
    public static bool UpdateEquipments;
    public static bool UnlockAllRoutes;
    public static bool UseBattleCamera = true;
    public static string EnemyToSpawn = string.Empty;

}
