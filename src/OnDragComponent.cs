/*
 * Runs Action once per drag gesture. Inside a scroll view, it fires only when the view cannot move
 * or the drag crosses the view's scroll direction by more than 30 pixels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OnDragComponent : MonoBehaviour
{
    public List<EventDelegate> Action = new List<EventDelegate>();
    private UIScrollView scrollView_;
    private bool haveDragged_;
    void Start()
    {
        scrollView_ = GetComponentInParent<UIScrollView>();
    }
    protected void OnDrag()
    {
        if (!haveDragged_)
        {
            // Example: in a horizontal scroller, a drag with 40 pixels of vertical travel fires
            // Action, while a mostly sideways drag is left to the scroll view.
            if (scrollView_ == null || !scrollView_.shouldMove || (scrollView_.canMoveHorizontally && Mathf.Abs(UICamera.currentTouch.totalDelta.y) > 30.0f)
                || (scrollView_.canMoveVertically && Mathf.Abs(UICamera.currentTouch.totalDelta.x) > 30.0f))
            {
                haveDragged_ = true;
                EventDelegate.Execute(Action);
            }
        }
    }
    protected void OnDragStart()
    {
        // Resets the flag so the next gesture can fire again.
        haveDragged_ = false;
    }
}
