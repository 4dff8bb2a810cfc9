using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ScreenManager
{
	static public JSONClass Dialogs = new JSONClass();


	/// <summary>
	/// Current instance of the screen manager.
	/// </summary>
	private static ScreenManager current_;

	public static ScreenManager Current
	{
		get
		{
			if (current_ == null)
			{
				current_ = new ScreenManager();
				current_.BaseScreen = UnityEngine.Object.FindObjectOfType<GameScreen>();
			}
			
			return current_;
		}
	}

	static public string LastLevel = null;

	public static void LoadLevel(string name)
	{
		current_ = null;
		LastLevel = name;
		Application.LoadLevel(name);
	}

	public static AsyncOperation LoadLevelAsync(int index)
	{
		current_ = null;
		return Application.LoadLevelAsync(index);
	}

	public static AsyncOperation LoadLevelAsync(string name)
	{
		current_ = null;
		return Application.LoadLevelAsync(name);
	}

	/// <summary>
	/// The base screen of the game.
	/// </summary>
	public GameScreen BaseScreen;

	/// <summary>
	/// The current screen that is showing.
	/// </summary>
	public GameScreen CurrentScreen;

	public List<Conditional> Conditionals = new List<Conditional>();

	/// <summary>
	/// The stack of screens currently showing.
	/// </summary>
	List<GameObject> currentScreens = new List<GameObject>();

	GameObject uiRoot_;
	Animator animator_;
	GameObject animationBlock_;

	EventHandler onAnimationComplete_;

	public ScreenManager()
	{
		uiRoot_ = GameObject.Find("UI Root");

		var animationRoot = GameObject.Find("AnimationRoot");
		
		if (animationRoot != null)
		{
			animator_ = animationRoot.GetComponent<Animator>();
			animator_.enabled = false;
		
			NGUITools.AddMissingComponent<SceneAnimationManager>(animationRoot);
		}
	}

	public void UpdateConditionals()
	{
		foreach (var conditional in Conditionals) {
			if (conditional != null) {
				conditional.gameObject.SetActive (ScriptSystem.ParseCondition (conditional.Condition));

				if (conditional.gameObject.transform.parent != null) {
					NGUIExtension.RepositionAllNGUITables (conditional.gameObject.transform.parent.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Plays a scene animation.
	/// </summary>
	/// <param name="animationName">Animation name.</param>
	public void PlayAnimation(string animationName, EventHandler onComplete = null)
	{
		if (animator_ != null)
		{
			animator_.enabled = true;
			animator_.Play(animationName);
			animationBlock_ = GUIManager.LoadUI(uiRoot_, "FullScreenBlock");

			var pos = animationBlock_.transform.position;
			pos.z = -5;
			animationBlock_.transform.position = pos;

			onAnimationComplete_ = onComplete;
		}
		else
		{
			Debug.LogWarning("Unable to playback animation: " + animationName + " animator is not available");
		}
	}

	public void HandleAnimationComplete()
	{
		if (animationBlock_ != null)
		{
			UnityEngine.Object.Destroy(animationBlock_);
		}

		if (onAnimationComplete_ != null)
		{
			onAnimationComplete_();
			onAnimationComplete_ = null;
		}
	}

	/// <summary>
	/// Destroies the screen.
	/// </summary>
	void DestroyScreen(GameObject screen)
	{
		// Fire move out and destroy events.
		foreach (var anim in screen.GetComponents<GEAnim>())
		{
			anim.MoveOut();
		}

		foreach (var anim in screen.GetComponentsInChildren<GEAnim>())
		{
			anim.MoveOut();
		}

		var gameScreen = screen.GetComponent<GameScreen>();

		// Disable all colliders
		foreach (var collider in screen.GetComponents<BoxCollider>())
		{
			collider.enabled = false;
		}

		foreach (var collider in screen.GetComponentsInChildren<BoxCollider>())
		{
			collider.enabled = false;
		}

		// Fire the OnClosed event and disable event handling in the GameScreen
		if (gameScreen != null && gameScreen.OnClosed != null)
		{
			gameScreen.OnClosed();
			gameScreen.enabled = false;
		}

		// Disable event handling in GUIManagerCompinent
		var guimanager = screen.GetComponent<GUIManagerComponent>();
		if (guimanager != null)
			guimanager.enabled = false;

		GameObject.Destroy(screen, 0.5f);
	}

	public GameObject LoadScreen(string screenName)
	{
		var screen = GUIManager.LoadUI(uiRoot_, screenName);

		return screen;
	}

	/// <summary>
	/// Change the screen.
	/// </summary>
	/// <param name="screenName">Screen name.</param>
	public GameObject ChangeScreen(string screenName, JSONClass data = null)
	{
		var screen = LoadScreen(screenName);
		ChangeScreen(screen, data);

		return screen;
	}

	public GameObject ChangeScreen(GameObject screen, JSONClass data = null)
	{
		// Check if a screen is displayed, if true, the base screen is still showing
		if (currentScreens.Count == 0 && BaseScreen != null)
		{
			BaseScreen.HandleCover();
		}

		// Remove all the current dialogs.
		foreach (var currentScreen in currentScreens)
		{
			DestroyScreen(currentScreen);
		}

		currentScreens.Clear();

		PushModalScreen(screen, data);

		return screen;
	}

	/// <summary>
	/// Push a dialog onto the stack.
	/// </summary>
	/// <param name="dialogName">Dialog name.</param>
	public GameObject PushScreen(string screenName, JSONClass data = null)
	{
		var screen = GUIManager.LoadUI(uiRoot_, screenName);

		return PushModalScreen(screen, data);
	}

	public GameObject PushScreen(GameObject screen, JSONClass data = null)
	{
		NGUITools.BringForward(screen);
		
		if (currentScreens.Count == 0 && BaseScreen != null)
		{
			BaseScreen.HandleCover();
		}
		else if (currentScreens.Count > 0)
		{
			// Find the GameScreen of the topmost screen in the current stack.
			var parent = currentScreens[currentScreens.Count - 1].GetComponentInChildren<GameScreen>();
			
			if (parent != null)
			{
				parent.HandleCover();
			}
		}

		// If data is avialable send to the object.
		if (data != null)
		{
			screen.SetJSONDataSource(data);
		}
		
		currentScreens.Add(screen);

		UpdateConditionals();

		return screen;
	}

	/// <summary>
	/// Pop the topmost dialog off the stack and destroys it.
	/// </summary>
	public void PopScreen()
	{
		if (currentScreens.Count > 0)
		{
			var currentScreen = currentScreens[currentScreens.Count - 1];
			currentScreens.Remove(currentScreen);

			DestroyScreen(currentScreen);

			if (currentScreens.Count == 0 && BaseScreen != null)
			{
				BaseScreen.HandleUncover();
			}
			else if (currentScreens.Count > 0)
			{
				// Find the GameScreen of the topmost screen in the current stack.
				var parent = currentScreens[currentScreens.Count - 1].GetComponentInChildren<GameScreen>();
				
				if (parent != null)
				{
					parent.HandleUncover();
				}
			}

			UpdateConditionals();
		}
	}

	/// <summary>
	/// Determines wether a screen is currently showing.
	/// </summary>
	/// <returns><c>true</c> if is showing; otherwise, <c>false</c>.</returns>
	public bool IsShowing()
	{
		return currentScreens.Count > 0;
	}

	/// <summary>
	/// Pushs a modal dialog onto the stack.
	/// </summary>
	/// <returns>The modal dialog.</returns>
	/// <param name="dialogName">Dialog name.</param>
	public GameObject PushModalScreen(GameObject screen, JSONClass data)
	{
		NGUITools.AddChild(screen, Resources.Load("FullScreenBlock", typeof(GameObject)) as GameObject);

		return PushScreen(screen, data);
	}

	/// <summary>
	/// Shows the custom OKD ialog.
	/// </summary>
	/// <returns>The custom OKD ialog.</returns>
	/// <param name="dialogName">Dialog name.</param>
	public GameObject ShowCustomOKDialog(string dialogName, EventHandler onClosed = null)
	{
		var dialog = LoadScreen(dialogName);

		var controller = dialog.AddComponent<OKDialogController>();
		controller.OnClosed = onClosed;
		
		PushModalScreen(dialog, null);
		
		return dialog;
	}

	public GameObject ShowCustomOKDialog(string dialogName, string title, string message, EventHandler onClosed)
	{
		var dialog = LoadScreen(dialogName);
		
		var titleobj = dialog.FindChild("Title");
		if (titleobj != null)
		{
			titleobj.SetText(title);
		}

		var msgobj = dialog.FindChild("Description");
		if (msgobj != null)
		{
			msgobj.SetText(message);
		}
		
		var controller = dialog.AddComponent<OKDialogController>();
		controller.OnClosed = onClosed;
		
		PushModalScreen(dialog, null);
		
		return dialog;
	}

	/// <summary>
	/// Displays the OK dialog.
	/// </summary>
	/// <param name="title">Title.</param>
	/// <param name="message">Message.</param>
	/// <param name="onClosed">On closed.</param>
	public GameObject ShowOKDialog(string title, string message, EventHandler onClosed = null)
	{
		var dialog = LoadScreen("GUI/okdialog");
		
		dialog.FindChild("Title").SetText(title);
		dialog.FindChild("Description").SetText(message);
		
		var controller = dialog.AddComponent<OKDialogController>();
		controller.OnClosed = onClosed;
		
		PushModalScreen(dialog, null);

		return dialog;
	}

	public void ShowOKDialog(string jsonID)
	{
		var data = Dialogs[jsonID];
		EventHandler handler = null;

		if (!data["OnClosed"].IsNull())
		{
			handler = delegate() {
				ScriptSystem.RunScript(data["OnClosed"]);
			};
		}

		var dialog = LoadScreen("gui/" + data["Dialog"].GetString("okdialog"));
		dialog.SetJSONDataSource(data.AsObject);

		var controller = dialog.AddComponent<OKDialogController>();
		controller.OnClosed = handler;

		PushModalScreen(dialog, null);
	}

	/// <summary>
	/// Shows the custom OKC ancel dialog.
	/// </summary>
	/// <returns>The custom OKC ancel dialog.</returns>
	/// <param name="dialogName">Dialog name.</param>
	/// <param name="okEvent">Ok event.</param>
	/// <param name="cancelEvent">Cancel event.</param>
	public GameObject ShowCustomOKCancelDialog(string dialogName, EventHandler okEvent, EventHandler cancelEvent = null)
	{
		var dialog = LoadScreen(dialogName);
		
		var controller = dialog.AddComponent<OKCancelDialogController>();
		controller.OnOK = okEvent;
		controller.OnCancel = cancelEvent;
		
		PushModalScreen(dialog, null);

		return dialog;
	}

	public void ShowOKCancelDialog(string jsonID, EventHandler okEvent, EventHandler cancelEvent = null)
	{
		var data = Dialogs[jsonID];

		var dialog = LoadScreen("gui/" + data["Dialog"].GetString("okcanceldialog"));
		dialog.SetJSONDataSource(data.AsObject);
		dialog.RepositionAllNGUITables();

		var controller = dialog.AddComponent<OKCancelDialogController>();
		controller.OnOK = okEvent;
		controller.OnCancel = cancelEvent;
		
		PushModalScreen(dialog, null);
	}

	public void ShowOKCancelDialog(string title, string message, EventHandler okEvent, EventHandler cancelEvent = null)
	{
		var dialog = LoadScreen("gui/okcanceldialog");
		
		if ( title == string.Empty )
		{
			dialog.FindChild("Title").SetActive(false);
		}
		else
		{
			dialog.FindChild("Title").SetText(title);
		}
			
		dialog.FindChild("Description").SetText(message);
		dialog.RepositionAllNGUITables();

		var controller = dialog.AddComponent<OKCancelDialogController>();
		controller.OnOK = okEvent;
		controller.OnCancel = cancelEvent;
		
		PushModalScreen(dialog, null);
	}
}
