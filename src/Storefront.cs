/*
 * Shows a speech dialog on a store screen, picked from a JSON array of events whose conditions
 * currently hold. The pick runs on Start after the OnStart hook, and again each time the screen is
 * uncovered. Update hides the dialog once it has been shown too long.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ES2Types;

public class Storefront : GameScreen
{
    [SelectFile("Resources/data","*.json")]
    public string JSONFileName;
    private float timeSinceShown_;

    void Start()
    {
        uiManager_.Init( gameObject );

        OnStart();

        UpdateEvents();
    }

    public virtual void OnStart()
    {
    }

    void UpdateEvents()
    {
        List<SimpleJSON.JSONNode> events = new List<SimpleJSON.JSONNode>();

        foreach ( SimpleJSON.JSONNode node in Utilities.LoadJsonArray("data/" + JSONFileName ) )
        {
            var condition = node["Condition"];

            if ( ScriptSystem.ParseCondition( condition ) )
            {
                events.Add( node );
            }
        }
        

        if ( events.Count > 0 )
        {
            // Shuffling first randomises the choice among events that share the top priority. The
            // sort then puts higher Priority first: for example, priorities 1, 4, 4 become 4, 4,
            // 1, and one of the 4s is shown.
            Utilities.Shuffle( events );

            events.Sort( delegate(SimpleJSON.JSONNode p1, SimpleJSON.JSONNode p2) 
            { 
                return  p2[ "Priority" ].GetInt( 0 ) - p1[ "Priority" ].GetInt( 0 );   
            });    
            
            uiManager_["Dialog"].SetScriptText( events[0]["Speech"]  );

            if ( !uiManager_["Dialog"].activeInHierarchy )
            {
                uiManager_["Dialog"].transform.parent.gameObject.GUIMoveIn();
            }
            
            timeSinceShown_ = 0f;
        }
    }

    public override void OnCover()
    {
    }

    public override void OnUncover()
    {
        UpdateEvents();
    }

    void Update()
    {
        timeSinceShown_ += Time.deltaTime;

        // The timer restarts at each pick, so the dialog stays up about 6.5 seconds.
        if ( timeSinceShown_ > 6.5f && uiManager_["Dialog"].activeInHierarchy )
        {
            uiManager_["Dialog"].transform.parent.gameObject.GUIMoveOut();

            timeSinceShown_ = 0f;
        }
    }
}
