/*
 * Draws immediate-mode buttons that each start one native Game Center call. OnGUI runs on every
 * GUI event, but GUI.Button returns true only when a click completes, so each call fires once per
 * click. A call is skipped unless the platform is iPhone player.
 */
using UnityEngine;

public class GameCenterGUI : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	void OnGUI()
	{
		// Each Rect is x, y, width, height in pixels from the top-left, so this first column
		// stacks 150-pixel squares at y 0, 150 and 300.
		if(GUI.Button(new Rect(0, 0, 150, 150), "Authenticate Local User"))
			if(Application.platform == RuntimePlatform.IPhonePlayer){
			GameCenter.AuthenticateLocalUser();
			}


		
		if(GUI.Button(new Rect(0, 150, 150, 150), "Submit Score"))
				if(Application.platform == RuntimePlatform.IPhonePlayer){
	        // Sends a fixed score of 12000 with a fixed name.
	        GameCenter.SubmitScore(12000.0f, "CrocodileWorld");
				}
		
		if(GUI.Button(new Rect(0, 300, 150, 150), "Report Achievement"))
		if(Application.platform == RuntimePlatform.IPhonePlayer){
			
		
			
				GameCenter.reportAchievementIdentifier(100.0f, "Terminator");
			}

		if(GUI.Button(new Rect(200, 150, 150, 150), "Show Banner"))
			if(Application.platform == RuntimePlatform.IPhonePlayer){
			
		
			
				GameCenter.showBanner("Your Title", "Your Message");
			}

		if(GUI.Button(new Rect(200, 300, 150, 150), "Show GameCenter"))
			if(Application.platform == RuntimePlatform.IPhonePlayer){
			
		
			
				GameCenter.showGameCenter();
			}

		if(GUI.Button(new Rect(200, 450, 150, 150), "Reset Achievements"))
			if(Application.platform == RuntimePlatform.IPhonePlayer){
			
		
			
				GameCenter.resetAchievements();
			}

		if(GUI.Button(new Rect(200, 0, 150, 150), "IsLogin"))
			if(Application.platform == RuntimePlatform.IPhonePlayer){
			
				// The login state is read at click time and goes only to the log, not to the
				// screen.
				Debug.Log("IS login "+GameCenter.IsLogin());
			}
		if(GUI.Button(new Rect(350, 0, 150, 150), "showLeaderboard"))
			if(Application.platform == RuntimePlatform.IPhonePlayer){
			
			
				GameCenter.showLeaderboard();
			}
		if(GUI.Button(new Rect(500, 0, 150, 150), "showAchievements"))
			if(Application.platform == RuntimePlatform.IPhonePlayer){
			
			
				GameCenter.showAchievements();
			}
	}

}
