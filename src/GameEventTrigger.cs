using SimpleJSON;
using System;
using UnityEngine;

public class GameEventTrigger : MonoBehaviour
{
    public string Condition;
    public string RunScript;
    [SelectFileAttribute("resources/gui", "*.prefab")]
    public string ShowScreen = String.Empty;
    bool showScreen_ = false;

    // Unity calls this on the first activation too, so it runs once there.
    void OnEnable()
    {
        TriggerEvent();
    }

    void TriggerEvent()
    {
        if (ScriptSystem.ParseCondition(Condition))
        {
            if (this.RunScript != null)
            {
                ScriptSystem.RunScript(this.RunScript);
            }
            if (ShowScreen != String.Empty)
            {
                showScreen_ = true;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (showScreen_)
        {
            showScreen_ = false;
            ScreenManager.Current.PushScreen("GUI/" + ShowScreen, this.gameObject.GetJSONDataSource());
        }
    }
}
