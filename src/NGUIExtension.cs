/*
 * Chainable NGUI helpers for filling labels from an object's members, setting text, colour,
 * sprite, alpha and size, repositioning tables and scroll views, playing GEAnim move-in and
 * move-out, and shifting depths. Most helpers use the component on the object itself and expect it
 * to be present. The label setters fall back to the first UILabel found in the children.
 */
using UnityEngine;
using System.Reflection;
using SimpleJSON;
using System;

public static class NGUIExtension
{
    /// <summary>
    /// Public properties come first, then public fields. Each member is written to the descendant
    /// with the same name; members without a matching descendant are skipped. A null value is
    /// written as an empty string by Convert.ToString.
    /// </summary>
    public static GameObject PopulateNGUILabelFromObject(this GameObject gameObject, object obj, bool formatNumber = false)
    {
        var t = obj.GetType();
        foreach (var prop in t.GetProperties())
        {
            var child = gameObject.FindChild(prop.Name);
            if (child != null)
            {
                // Only int members are formatted. Example: a member Gold of -20 with formatNumber
                // shows Utilities' formatted text in red; any other type is written as plain text.
                if (prop.PropertyType == typeof(int) && formatNumber)
                {
                    int val = Convert.ToInt32(prop.GetValue(obj, null));
                    child.SetNGUIFormattedText(val);
                }
                else
                {
                    child.SetText(Convert.ToString(prop.GetValue(obj, null)));
                }
            }
        }
        foreach (var field in t.GetFields())
        {
            var child = gameObject.FindChild(field.Name);
            if (child != null)
            {
                if (field.FieldType == typeof(int) && formatNumber)
                {
                    int val = Convert.ToInt32(field.GetValue(obj));
                    child.SetNGUIFormattedText(val);
                }
                else
                {
                    child.SetText(Convert.ToString(field.GetValue(obj)));
                }
            }
        }

        return gameObject;
    }

    /// <summary>
    /// Sets the progress of a UI progressbar.
    /// </summary>
    public static GameObject SetProgress(this GameObject gameObject, float progress)
    {
        var progressBar = gameObject.GetComponent<UIProgressBar>();
        progressBar.value = progress;
        return gameObject;
    }
    public static GameObject SetText(this GameObject gameObject, string text)
    {
        var label = gameObject.GetComponent<UILabel>();
        if (label == null)
        {
            label = gameObject.GetComponentInChildren<UILabel>();
        }
        label.text = text;
        return gameObject;
    }
    /// <summary>
    /// The node is evaluated through ScriptSystem before it is shown.
    /// </summary>
    public static GameObject SetScriptText(this GameObject gameObject, JSONNode node)
    {
        return gameObject.SetText(ScriptSystem.ParseExpressionScript(node));
    }
    public static GameObject SetNGUITextColor(this GameObject gameObject, Color color)
    {
        var label = gameObject.GetComponent<UILabel>();
        if (label == null)
        {
            label = gameObject.GetComponentInChildren<UILabel>();
        }
        label.color = color;
        return gameObject;
    }
    public static GameObject SetNGUIFormattedText(this GameObject gameObject, int val)
    {
        var label = gameObject.GetComponent<UILabel>();
        if (label == null)
        {
            label = gameObject.GetComponentInChildren<UILabel>();
        }
        label.text = Utilities.FormattedString(val);

        // Negative values turn red; zero and positive values turn green.
        if (val < 0)
        {
            label.color = Color.red;
        }
        else
        {
            label.color = Color.green;
        }
        return gameObject;
    }
    public static GameObject SetNGUIAlpha(this GameObject gameObject, float alpha)
    {
        var widget = gameObject.GetComponent<UIWidget>();
        widget.alpha = alpha;
        return gameObject;
    }
    public static GameObject SetNGUISpriteColor(this GameObject gameObject, Color color)
    {
        var sprite = gameObject.GetComponent<UISprite>();
        sprite.color = color;
        return gameObject;
    }
    public static GameObject SetNGUISprite(this GameObject gameObject, string spriteName, bool usePreviousIfNotFound = false)
    {
        var sprite = gameObject.GetComponent<UISprite>();
        var oldName = sprite.spriteName;
        sprite.spriteName = spriteName;
        // GetAtlasSprite returns null when the atlas has no sprite by that name, so the old name
        // is restored.
        if (usePreviousIfNotFound && sprite.GetAtlasSprite() == null)
        {
            // Revert
            sprite.spriteName = oldName;
        }
        return gameObject;
    }
    /// <summary>
    /// Gets the height of the ngui.
    /// </summary>
    public static int GetNGUIHeight(this GameObject gameObject)
    {
        var widget = gameObject.GetComponent<UIWidget>();
        return widget.height;
    }

    /// <summary>
    /// Gets the width of the ngui.
    /// </summary>
    public static int GetNGUIWidth(this GameObject gameObject)
    {
        var widget = gameObject.GetComponent<UIWidget>();
        return widget.width;
    }
    public static GameObject SetNGUIDimensions(this GameObject gameObject, int width, int height)
    {
        var widget = gameObject.GetComponent<UIWidget>();
        widget.SetDimensions(width, height);
        return gameObject;
    }
    /// <summary>
    /// Keeps the current box and shrinks one side to match the atlas sprite's ratio. Example: a
    /// 200x100 box (ratio 2) with a 300x100 atlas sprite (ratio 3) becomes 200x66, the height
    /// truncated. With a 50x50 sprite (ratio 1) it becomes 100x100. A sprite missing from the atlas
    /// leaves the size unchanged.
    /// </summary>
    public static UISprite AutoSizeNGUISprite(this UISprite sprite)
    {
        int width = sprite.width;
        int height = sprite.height;
        var spriteInAtlas = sprite.GetAtlasSprite();
        var userRatio = (float)width / (float)height;
        if (spriteInAtlas != null)
        {
            var atlasRatio = (float)spriteInAtlas.width / (float)spriteInAtlas.height;
            if (atlasRatio > userRatio)
            {
                sprite.height = (int)((float)sprite.width / atlasRatio);
            }
            else
            {
                sprite.width = (int)((float)sprite.height * atlasRatio);
            }
        }
        return sprite;
    }
    public static GameObject AutoSizeNGUISprite(this GameObject gameObject)
    {
        var sprite = gameObject.GetComponent<UISprite>();
        sprite.AutoSizeNGUISprite();
        return gameObject;
    }
    public static GameObject RepositionAllNGUITables(this GameObject gameObject)
    {
        // Children are handled first, so nested tables have their final sizes before the tables
        // that contain them reposition.
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.RepositionAllNGUITables();
        }
        var uiTable = gameObject.GetComponent<UITable>();
        if (uiTable != null)
        {
            uiTable.Reposition();
        }
        return gameObject;
    }
    public static GameObject UpdateUILayout(this GameObject gameObject)
    {
        var layoutUpdate = gameObject.GetComponent<UpdateUILayout>();
        if (layoutUpdate == null)
        {
            layoutUpdate = gameObject.AddComponent<UpdateUILayout>();
        }
        // Only marks the layout as needing an update; the UpdateUILayout component acts on the
        // flag.
        layoutUpdate.HasUpdated = false;
        return gameObject;
    }
    public static GameObject RepositionScrollViewContent(this GameObject gameObject)
    {
        var scrollView = gameObject.GetComponent<UIScrollView>();
        // Tables are repositioned before ResetPosition so the scroll view measures the final
        // content.
        gameObject.RepositionAllNGUITables();
        scrollView.ResetPosition();
        return gameObject;
    }
    public static GameObject RepositionNGUITable(this GameObject gameObject)
    {
        var table = gameObject.GetComponent<UITable>();
        table.Reposition();
        return gameObject;
    }
    /// <summary>
    /// Converts a point in world space to the GUI viewport position.
    /// </summary>
    public static Vector3 WorldToGUIPosition(Vector3 worldPosition)
    {
        // Projects the world point through the main camera into viewport space, then back out
        // through the UI camera. The result is a world position in the UI camera's space.
        var position = Camera.main.WorldToViewportPoint(worldPosition);
        var worldPos = UICamera.currentCamera.ViewportToWorldPoint(position);
        return worldPos;
    }
    /// <summary>
    /// Starts GUI move out animation. If no animation is found, the attached GameObject will be set to inactive.
    /// </summary>
    public static GameObject GUIMoveOut(this GameObject gameObject)
    {
        var geAnimComponents = gameObject.GetComponentsInChildren<GEAnim>();
        bool hasMoveOut = false;
        // Every GEAnim in the active hierarchy plays move-out, and the object stays active. Only
        // an object with no GEAnim is deactivated directly.
        foreach (var geAnimComponent in geAnimComponents)
        {
            geAnimComponent.MoveOut();
            hasMoveOut = true;
        }
        if (!hasMoveOut)
        {
            gameObject.SetActive(false);
        }
        return gameObject;
    }
    /// <summary>
    /// Starts GUI move in animation. Sets attached GameObject to active.
    /// </summary>
    public static GameObject GUIMoveIn(this GameObject gameObject)
    {
        // Activation comes first because GetComponentsInChildren skips inactive objects by
        // default.
        if(gameObject.activeInHierarchy == false)
        	gameObject.SetActive(true);

        var geAnimComponents = gameObject.GetComponentsInChildren<GEAnim>();
        foreach (var geAnimComponent in geAnimComponents)
        {
            geAnimComponent.MoveIn();
            // Rearms any GUIMoveOutAfterDelay on the same object so its countdown restarts on
            // every move-in.
            var autoMoveOut = geAnimComponent.GetComponent<GUIMoveOutAfterDelay>();
            if (autoMoveOut != null)
            {
                autoMoveOut.Reset();
            }
            
        }
        return gameObject;
    }
    public static GameObject AdjustNGUIDepth(this GameObject gameObject, int offset)
    {
        int adjust = NGUITools.AdjustDepth(gameObject, offset);
        // A result of 1 is treated as panel depths having changed and 2 as widget depths having
        // changed; that kind is renormalized.
        if (adjust == 1)
        {
            NGUITools.NormalizePanelDepths();
        }
        else if (adjust == 2)
        {
            NGUITools.NormalizeWidgetDepths();
        }
        return gameObject;
    }
    public static GameObject AdjustNGUIWidgetDepth(this GameObject gameObject, int offset)
    {
        // Shifts every widget in the hierarchy, this object's own included, by the same offset and
        // does not normalize afterwards.
        var widgets = gameObject.GetComponentsInChildren<UIWidget>();
        foreach (var w in widgets)
        {
            int depth = w.depth + offset;
            w.depth = depth;
        }
        return gameObject;
    }
    public static GameObject AdjustNGUIPanelDepth(this GameObject gameObject, int offset)
    {
        var panels = gameObject.GetComponentsInChildren<UIPanel>();
        foreach (var panel in panels)
        {
            int depth = panel.depth + offset;
            panel.depth = depth;
        }
        return gameObject;
    }
    public static GameObject NormaliseNGUIWidgetDepth(this GameObject gameObject)
    {
        // Normalizes only the widgets within this hierarchy.
        NGUITools.NormalizeWidgetDepths(gameObject.GetComponentsInChildren<UIWidget>());
        return gameObject;
    }
}
