/*
 * Writes each key of Data into the descendant of that name. Labels get evaluated script text,
 * progress bars get a float clamped to 0..1, and sprites get a sprite name; children with none of
 * these are skipped.
 */
using UnityEngine;
using SimpleJSON;

public class JSONGUIPopulator : MonoBehaviour {
	public JSONClass Data;
	private bool hasExecute_;
	// Use this for initialization
	void Start () {
		// Skips the run when SetJSONDataSource already executed it.
		if(!hasExecute_)
			Execute();
	}

	public void Execute()
	{
		if(Data != null)
		{
			hasExecute_ = true;
			foreach(var kvp in Data)
			{
				var child = gameObject.FindChild(kvp.Key);
				if(child != null)
				{
					var label = child.GetComponent<UILabel>();
					if(label != null)
					{
						child.SetScriptText(kvp.Value);
					}
					else
					{
						var progress = child.GetComponent<UIProgressBar>();
						if(progress == null)
						{
							var sprite = child.GetComponent<UISprite>();
							if(sprite != null)
							{
								sprite.spriteName = ScriptSystem.ParseExpressionScript(kvp.Value);
							}
						}
						else
						{
							// Example: an expression evaluating to 1.7 sets the bar to 1.0, and
							// -0.2 sets it to 0.
							progress.value = Mathf.Clamp(ScriptSystem.ToFloat(ScriptSystem.ParseExpressionScript(kvp.Value)), 0.0f, 1.0f);
						}
					}
				}
			}
		}
	}
}
