/*
 * Visual, picked from Resources/Explosions, decides whether Activate spawns a prefab or a bare
 * object, which then carries the teleport component.
 */
using SimpleJSON;
using UnityEngine;


public class EscapeFromCombat : CombatEffect
{
    [SelectFile( "Resources/Explosions", "*.prefab" )]
    public string Visual = string.Empty;

    public EscapeFromCombat( JSONClass data )
        : base( data )
    {
    }

    public override void Activate( Vector3 sourcePos, Vector3 targetPos, GameObject sourceGameObject, Unit source, Unit target )
    {
        GameObject explosion;
        // An empty Visual skips loading any prefab.
        if( Visual == string.Empty )
        {
            explosion = new GameObject();
            explosion.transform.position = targetPos;
        }
        else
        {
            // The "Explosions/" prefix matches the Resources/Explosions folder that SelectFile
            // lists.
            explosion = CreateExplosion( "Explosions/" + Visual, targetPos, source );
        }
        explosion.AddComponent<TeleportToLastTown>();
        Wagon.Instance.Speed = 0;
    }
}
