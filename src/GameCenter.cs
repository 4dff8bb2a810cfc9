 /*
  * Declares static entry points into native functions linked into the player itself
  * ("__Internal"), each bound to the symbol named by its EntryPoint. The class holds no state, and
  * callers invoke the methods directly. The shown GUI reaches them only after checking that it
  * runs as an iPhone player.
  */
 using UnityEngine;
 using System.Runtime.InteropServices;
 
 public class GameCenter
 {
 	[DllImport("__Internal", EntryPoint = "AuthenticateLocalUser")]
 	public static extern void AuthenticateLocalUser();

 	[DllImport("__Internal", EntryPoint = "SubmitScore")]
 	public static extern void SubmitScore(float score, string GameCenterName);

 	[DllImport("__Internal", EntryPoint = "reportAchievementIdentifier")]
 	public static extern void reportAchievementIdentifier(float percentComplete, string identifier);

 	[DllImport("__Internal", EntryPoint = "showGameCenter")]
 	public static extern void showGameCenter();

 	[DllImport("__Internal", EntryPoint = "showLeaderboard")]
 	public static extern void showLeaderboard();

 	[DllImport("__Internal", EntryPoint = "showAchievements")]
 	public static extern void showAchievements();

 	[DllImport("__Internal", EntryPoint = "showBanner")]
 	public static extern void showBanner(string title, string message);

 	[DllImport("__Internal", EntryPoint = "resetAchievements")]
 	public static extern void resetAchievements();

 	[DllImport("__Internal", EntryPoint = "IsLogin")]
 	public static extern bool IsLogin();
 }
