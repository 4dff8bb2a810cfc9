/*
 * Base screen component that exposes a GUIManager and forwards cover and uncover calls to
 * overridable hooks. It also tracks per-frame state for three mouse buttons, ignoring presses that
 * begin over NGUI UI.
 */
using UnityEngine;
using SimpleJSON;
using System;

public class GameScreen : MonoBehaviour
{
    [HideInInspector]
    public EventHandler OnClosed;
    /// <summary>
    /// Helper class that locates ui elements by name and creates ui elements from templates.
    /// </summary>
    protected GUIManager uiManager_ = new GUIManager();

	[HideInInspector]
	public bool[] IsMouseClicked = new bool[3];
	[HideInInspector]
	public bool[] IsMouseDown = new bool[3];
	[HideInInspector]
	public bool[] IsMouseUp = new bool[3];
	[HideInInspector]
	public bool[] IsMouseDepressed = new bool[3];
	[HideInInspector]
	public Vector3[] MouseDownPosition = new Vector3[3];
	
    public GUIManager UIManager
    {
        get
        {
            return uiManager_;
        }
    }
    public void HandleCover()
    {
        OnCover();
    }

    public void HandleUncover()
    {
        OnUncover();
    }
    public virtual void OnCover()
    {
    }
    public virtual void OnUncover()
    {
    }
	/// <summary>
	/// Meant to run once per frame. Down, Up and Clicked are one-frame flags cleared at the start
	/// of each call, while Depressed persists from press to release.
	/// </summary>
	public void UpdateMouseInputs()
	{
		// Reset states
		for(var i = 0; i < 3; ++i)
		{
			IsMouseUp[i] = false;
			IsMouseDown[i] = false;
			IsMouseClicked[i] = false;
		}
		
		// Check the mouse buttons
		if(UICamera.isOverUI == false)
		{
			for(var i = 0; i < 3; ++i)
			{
				if(Input.GetMouseButtonDown(i) == true)
				{
					IsMouseDepressed[i] = true;
					IsMouseDown[i] = true;
					MouseDownPosition[i] = Input.mousePosition;
				}
			}
		}
		
		for(var i = 0; i < 3; ++i)
		{
			if(Input.GetMouseButtonUp(i) == true)
			{
				if(UICamera.isOverUI == false)
				{
					IsMouseUp[i] = true;
					// A click is a release less than 50 pixels from the press point. Example: a
					// press at (100,100) and a release at (130,140) are exactly 50 apart, so they
					// do not count.
					if(IsMouseDepressed[i] && Vector3.Distance(Input.mousePosition, MouseDownPosition[i]) < 50.0f)
					{
						IsMouseClicked[i] = true;
					}
				}
				// A release over UI still clears Depressed, so a press that ends over UI never
				// becomes a click.
				IsMouseDepressed[i] = false;
			}
		}
	}
}
