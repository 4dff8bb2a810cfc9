using UnityEngine;

/// <summary>
/// Marks a battlefield effect whose object stays when the effect completes: the effect only
/// disables itself (BattlefieldEffect).
/// </summary>
public class DestroyVisualEffect : MonoBehaviour
{
}
