/*
 * Parameterless public methods that an animation event or message can call to destroy this object
 * or its parent, or to run the Script text.
 */
using UnityEngine;

public class AnimationEvents : MonoBehaviour {

    [TextArea]
    public string Script = string.Empty;

	public void DestroyObject() {
		Destroy(gameObject);
	}

    public void DestroyParent() {
        Destroy(transform.parent.gameObject);
    }

    public void RunScript() {
        ScriptSystem.RunScript(Script);
    }
}
