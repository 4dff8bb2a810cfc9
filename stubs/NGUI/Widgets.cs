// Stand-in for NGUI's widgets: UIWidget (size, depth, colour), UILabel (text), UISprite (a sprite named in an
// atlas), UIAtlas (a serialized list of sprite entries) and UISpriteData. Nothing is drawn; the values are kept.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    /// <summary>
    /// Drawing order within the panel: higher is in front.
    /// </summary>
    public int depth;
    public int width = 100;
    public int height = 100;
    public Color color = Color.white;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    /// <summary>
    /// The widget's size in its own space.
    /// </summary>
    public Vector2 localSize
    {
        get { return new Vector2(width, height); }
    }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName = string.Empty;

    /// <summary>
    /// The atlas entry for spriteName, or null when there is no atlas or no such sprite.
    /// </summary>
    public UISpriteData GetAtlasSprite()
    {
        return atlas != null ? atlas.GetSprite(spriteName) : null;
    }
}

public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> sprites = new List<UISpriteData>();

    /// <summary>
    /// The sprite with that name, or null when the atlas holds none.
    /// </summary>
    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        foreach (var sprite in sprites)
        {
            if (sprite != null && sprite.name == name)
            {
                return sprite;
            }
        }
        return null;
    }
}

[Serializable]
public class UISpriteData
{
    public string name;
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;
    public int paddingLeft;
    public int paddingRight;
    public int paddingTop;
    public int paddingBottom;
}
