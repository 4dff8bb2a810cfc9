/*
 * Writes a fixed log line when either authentication-change method is invoked; neither method
 * takes arguments or keeps state.
 */
using UnityEngine;

public class GameCenterEvents : MonoBehaviour
{
	void AuthenticationChanged_player_authenticated()
	{
		Debug.Log("AuthenticationChanged_player_authenticated");
	}

	void AuthenticationChanged_player_not_authenticated()
	{
		Debug.Log("AuthenticationChanged_player_not_authenticated");
	}
}
