/*
 * Waits until the object's particle system stops playing, or acts at once if it has none. It then
 * sets the current location to the saved last location and loads the World scene.
 */
using UnityEngine;

/// <summary>
/// Teleports back to the location you entered the current location at
/// </summary>
public class TeleportToLastTown : MonoBehaviour
{
    void Update()
    {
        bool isFinished = true;

        ParticleSystem particleSystem = GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            if (particleSystem.isPlaying)
            {
                isFinished = false;
            }
        }

        if (isFinished)
        {
            Game.CurrentLocation = Game.GameData.LastLocation;
            ScreenManager.LoadLevel("World");
        }
    }
}
