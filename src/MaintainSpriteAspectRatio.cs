/*
 * Fits this object's UISprite to its atlas aspect ratio once at start, then removes itself.
 */
using UnityEngine;

public class MaintainSpriteAspectRatio : MonoBehaviour {

	// Use this for initialization
	void Start () {
        var sprite = gameObject.GetComponent<UISprite>();

        if (sprite != null)
        {
            gameObject.AutoSizeNGUISprite();
        }

        Destroy(this);
	}
}
