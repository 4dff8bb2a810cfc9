using UnityEngine;

/// <summary>
/// Receives the scene animations' events on the AnimationRoot. An animation ends with the event
/// OnAnimationComplete, which hands back to the screen manager.
/// </summary>
public class SceneAnimationManager : MonoBehaviour
{
	public void OnAnimationComplete()
	{
		ScreenManager.Current.HandleAnimationComplete();
	}
}
