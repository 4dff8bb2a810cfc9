// Stand-in for NGUI's controls: UIButton (a click runs onClick while enabled), UIToggle (on/off with radio groups
// and onChange) and UIProgressBar (a value from 0 to 1). The host's pointer does the clicking.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField]
    private bool isEnabled_ = true;

    /// <summary>
    /// Whether a click reaches onClick: the button is enabled and its collider, if any, is on.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            var collider = GetComponent<Collider>();
            return enabled && isEnabled_ && (collider == null || collider.enabled);
        }
        set { isEnabled_ = value; }
    }
}

public class UIToggle : MonoBehaviour
{
    private static List<UIToggle> active_ = new List<UIToggle>();

    /// <summary>
    /// Toggles of the same non-zero group form a radio group: turning one on turns the others off.
    /// </summary>
    public int group;
    /// <summary>
    /// The state the toggle starts in.
    /// </summary>
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private bool value_;
    private bool started_;

    public bool value
    {
        get
        {
            Init();
            return value_;
        }
        set { Set(value); }
    }

    private void Init()
    {
        if (!started_)
        {
            started_ = true;
            value_ = startsActive;
        }
    }

    private void OnEnable()
    {
        active_.Add(this);
    }

    private void OnDisable()
    {
        active_.Remove(this);
    }

    /// <summary>
    /// Sets the state; a change fires onChange, and switching on turns off the rest of the group.
    /// </summary>
    public void Set(bool state)
    {
        Init();
        if (value_ == state)
        {
            return;
        }
        value_ = state;
        if (state && group != 0)
        {
            foreach (var other in active_.ToArray())
            {
                if (other != this && other != null && other.group == group)
                {
                    other.Set(false);
                }
            }
        }
        EventDelegate.Execute(onChange);
    }
}

public class UIProgressBar : MonoBehaviour
{
    [SerializeField]
    private float value_ = 1f;

    public float value
    {
        get { return value_; }
        set { value_ = Mathf.Clamp01(value); }
    }
}
