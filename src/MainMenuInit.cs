/*
 * Initializes the game on Awake, then opens the start menu in Start.
 */
using UnityEngine;

public class MainMenuInit : MonoBehaviour
{
    private void Awake()
    {
        Game.Init();
    }

    private void Start()
    {
        ScreenManager.Current.ChangeScreen("GUI/StartMenu");
    }
}
