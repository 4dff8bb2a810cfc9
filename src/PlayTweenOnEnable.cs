/*
 * Caches the object's UITweener in Awake and replays it from the start on each enable; without
 * one, nothing happens.
 */
using UnityEngine;

// UITweener for resetting itself upon activation.
public class PlayTweenOnEnable : MonoBehaviour
{
    private UITweener tween_;

    private void Awake()
    {
        tween_ = gameObject.GetComponent<UITweener>();
    }

    private void OnEnable()
    {
        if (tween_ != null)
        {
            tween_.ResetToBeginning();
            tween_.PlayForward();
        }
    }
}
