public static class Tutorial
{
	/// <summary>
	/// Shows the tutorial dialog of that name (a ScreenManager.Dialogs entry) the first time only.
	/// That it was shown is kept in the script variable of the same name, which is saved with the game.
	/// </summary>
	public static void ShowTutorial(string name)
	{
		if (!ScriptSystem.ScriptVariables.ContainsKey(name))
		{
			ScriptSystem.ScriptVariables[name] = ScriptSystem.TRUE;
			ScreenManager.Current.ShowOKDialog(name);
		}
	}
}
