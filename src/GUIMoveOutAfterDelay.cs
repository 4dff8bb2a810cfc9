/*
 * Plays the GUI move-out on this object a set time after it is enabled, counting down once per
 * fixed update.
 */
using UnityEngine;

public class GUIMoveOutAfterDelay : MonoBehaviour
{
    [Range(0f, 10f)]
    public float Delay = 1f;
    private int delay_ = 0;
    // Use this for initialization
    void Start()
    {
        Reset();
    }
    void OnEnable()
    {
        Reset();
    }
    public void Reset()
    {
        delay_ = TDMath.TimeToTick(Delay);
    }
    // Update is called once per frame
    void FixedUpdate()
    {
        // Zero means idle, so move-out fires once per Reset; GUIMoveIn calls Reset to rearm it.
        if (delay_ > 0)
        {
            delay_--;
            if (delay_ == 0)
            {
                gameObject.GUIMoveOut();
            }
        }
    }
}
