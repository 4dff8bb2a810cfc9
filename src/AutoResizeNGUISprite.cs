/*
 * Remembers the UISprite's starting width and height as a bounding box and refits the sprite into
 * it whenever its sprite name changes. It removes itself when there is no UISprite.
 */
using UnityEngine;

/// <summary>
/// Resizes a NGUI sprite to best fit inside the width and height specified, using
/// as much of each component as possible while preserving aspect ratio.
/// Useful for making responsive menu buttons.
/// </summary>
public class AutoResizeNGUISprite : MonoBehaviour {
	
	private string spriteName_;
	private UISprite sprite_;
	private int width_;
	private int height_;
	
	// Use this for initialization
	void Awake () {
		sprite_ = gameObject.GetComponent<UISprite>();
		
		// get all components needed or destroy this script //
		if (sprite_ == null)
		{
			Destroy (this);
		}
		else
		{
			spriteName_ = sprite_.spriteName;
			width_ = sprite_.width;
			height_ = sprite_.height;
			
			UpdateSize ();
		}
	}

	/// <summary>
	/// Compares aspect ratios including atlas padding. With a 200 by 100 box (ratio 2), a 300 by
	/// 100 sprite (ratio 3) gets width 200 and height round(200/3)=67, while a square sprite gets
	/// height 100 and width 100. When the atlas has no such sprite, nothing changes.
	/// </summary>
	private void UpdateSize()
	{
		// attempt to obtain the size of the sprite given dimensions
		UISpriteData atlasSprite = sprite_.GetAtlasSprite();
		float ratio = width_ / (float)height_;
		if (atlasSprite != null)
		{
			float spriteWidth = (atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight);
			float spriteHeight = (atlasSprite.height + atlasSprite.paddingTop + atlasSprite.paddingBottom);
			
			float spriteRatio = spriteWidth / spriteHeight;
			// determine if resizing for width or height //
			if (spriteRatio > ratio)
			{
				sprite_.width = width_;
				sprite_.height = Mathf.RoundToInt(width_ / spriteRatio);
			}
			else
			{
				sprite_.height = height_;
				sprite_.width = Mathf.RoundToInt(height_ * spriteRatio);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (sprite_ != null && sprite_.spriteName != spriteName_)
		{
			spriteName_ = sprite_.spriteName;
			UpdateSize ();
		}
	}
}
