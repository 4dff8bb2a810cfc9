/*
 * Fills a progress bar every frame with the player's health over Player.MaxHealth.
 */
using UnityEngine;
using ES2Types;

public class UpdatePlayerHealthBar : MonoBehaviour 
{
    void Start()
    {
    }

    void Update()
    {
        gameObject.SetProgress( (float)Game.GameData.Health / (float)Player.MaxHealth );
    }
}
