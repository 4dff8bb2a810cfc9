// Stand-in for NGUI's layout parts: UIRoot (scales the UI so that its world coordinates map onto the screen),
// UIPanel (depth and clip region), UITable (lays out its children in rows and columns) and UIScrollView.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    /// <summary>
    /// The virtual screen size the UI is laid out for, in UI pixels.
    /// </summary>
    public int manualWidth = 1280;
    public int manualHeight = 720;

    private void Awake()
    {
        UpdateScale();
    }

    private void Update()
    {
        UpdateScale();
    }

    /// <summary>
    /// The manualWidth x manualHeight area fits the screen (NGUI's constrained fit): its active height, manualHeight
    /// or more on a screen narrower than it, spans 2 world units, the height an orthographic UI camera of size 1 sees.
    /// </summary>
    private void UpdateScale()
    {
        float scale = 2f / Mathf.Max(manualHeight, manualWidth * (float)Screen.height / Screen.width);
        transform.localScale = new Vector3(scale, scale, scale);
    }
}

public class UIPanel : MonoBehaviour
{
    public int depth;
    /// <summary>
    /// Clip rectangle: centre (x, y) and size (z, w) in the panel's space; a zero size does not clip.
    /// </summary>
    public Vector4 baseClipRegion;
}

public class UITable : MonoBehaviour
{
    /// <summary>
    /// Children per row; 0 puts them all in one row.
    /// </summary>
    public int columns;
    public Vector2 padding;
    public bool hideInactive = true;

    /// <summary>
    /// Places the children in order, each column as wide as its widest cell and each row as tall as its tallest.
    /// </summary>
    public void Reposition()
    {
        var children = new List<Transform>();
        foreach (Transform child in transform)
        {
            if (!hideInactive || child.gameObject.activeSelf)
            {
                children.Add(child);
            }
        }
        int cols = columns > 0 ? columns : Math.Max(children.Count, 1);
        int rows = (children.Count + cols - 1) / cols;
        var colWidth = new float[cols];
        var rowHeight = new float[rows];
        for (int i = 0; i < children.Count; i++)
        {
            var widget = children[i].GetComponentInChildren<UIWidget>();
            if (widget != null)
            {
                colWidth[i % cols] = Math.Max(colWidth[i % cols], widget.width + padding.x * 2f);
                rowHeight[i / cols] = Math.Max(rowHeight[i / cols], widget.height + padding.y * 2f);
            }
        }
        float y = 0f;
        for (int r = 0; r < rows; r++)
        {
            float x = 0f;
            for (int c = 0; c < cols && r * cols + c < children.Count; c++)
            {
                var child = children[r * cols + c];
                child.localPosition = new Vector3(x + colWidth[c] * 0.5f, y - rowHeight[r] * 0.5f, child.localPosition.z);
                x += colWidth[c];
            }
            y -= rowHeight[r];
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
    }

    public Movement movement = Movement.Horizontal;

    private Vector3 startPosition_;

    public bool canMoveHorizontally
    {
        get { return movement != Movement.Vertical; }
    }

    public bool canMoveVertically
    {
        get { return movement != Movement.Horizontal; }
    }

    /// <summary>
    /// Whether the content is larger than the panel's clip region along a direction it can scroll.
    /// </summary>
    public bool shouldMove
    {
        get
        {
            var panel = GetComponent<UIPanel>();
            if (panel == null)
            {
                return false;
            }
            Vector4 clip = panel.baseClipRegion;
            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
            foreach (var widget in GetComponentsInChildren<UIWidget>())
            {
                Vector3 offset = Vector3.zero;
                for (var t = widget.transform; t != null && t != transform; t = t.parent)
                {
                    offset += t.localPosition;
                }
                minX = Math.Min(minX, offset.x - widget.width * 0.5f);
                maxX = Math.Max(maxX, offset.x + widget.width * 0.5f);
                minY = Math.Min(minY, offset.y - widget.height * 0.5f);
                maxY = Math.Max(maxY, offset.y + widget.height * 0.5f);
            }
            return (canMoveHorizontally && clip.z > 0f && maxX - minX > clip.z)
                || (canMoveVertically && clip.w > 0f && maxY - minY > clip.w);
        }
    }

    private void Awake()
    {
        startPosition_ = transform.localPosition;
    }

    /// <summary>
    /// Scrolls back to the start of the content.
    /// </summary>
    public void ResetPosition()
    {
        transform.localPosition = startPosition_;
    }
}
