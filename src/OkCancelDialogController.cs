/*
 * Wires the OK and Cancel children found through the GUIManager. Either button pops the current
 * screen first, then raises OnOK or OnCancel when a handler is set.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class OKCancelDialogController : GUIManagerComponent
{
	public EventHandler OnCancel;
	public EventHandler OnOK;
	// Use this for initialization
	void Start () {
		uiManager_["OK"].OnClick(delegate {
			ScreenManager.Current.PopScreen();

			if(OnOK != null)
			{
				OnOK();
			}
		});

		uiManager_["Cancel"].OnClick(delegate {
			ScreenManager.Current.PopScreen();
			
			if(OnCancel != null)
			{
				OnCancel();
			}
		});
	}
}
