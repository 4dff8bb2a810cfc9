// Stand-in for the app-rating plugin: there is no store here, so opening the rating page is logged.
using UnityEngine;

public static class AppraterScript
{
    public static void OpenRateURL()
    {
        Debug.Log("Opening the store page to rate the game");
    }
}
