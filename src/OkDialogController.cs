/*
 * Clicking the OK child pops the current screen, then raises OnClosed when a handler is set.
 */
using System;
using SimpleJSON;

public class OKDialogController : GUIManagerComponent
{
	public EventHandler OnClosed;
	// Use this for initialization
	void Start () {
		uiManager_["OK"].OnClick(delegate {
			ScreenManager.Current.PopScreen();
			
			if(OnClosed != null)
			{
				OnClosed();
			}
		});
	}
}
