// Stand-in for NGUI's NGUITools: adding and destroying UI children, and bringing UI forward by depth.
using System;
using System.Linq;
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Creates an empty child under the parent.
    /// </summary>
    public static GameObject AddChild(GameObject parent)
    {
        var go = new GameObject();
        Attach(parent, go);
        return go;
    }

    /// <summary>
    /// Clones the prefab or template under the parent, with a reset local transform and the parent's layer,
    /// and returns the clone active.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = (GameObject)UnityEngine.Object.Instantiate(prefab);
        Attach(parent, go);
        go.SetActive(true);
        return go;
    }

    private static void Attach(GameObject parent, GameObject go)
    {
        if (parent != null)
        {
            var t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
    }

    /// <summary>
    /// Detaches a game object from its parent at once, then destroys it at the end of the frame.
    /// </summary>
    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj == null)
        {
            return;
        }
        var go = obj as GameObject;
        if (go != null)
        {
            go.transform.parent = null;
        }
        UnityEngine.Object.Destroy(obj);
    }

    public static T AddMissingComponent<T>(GameObject go) where T : Component
    {
        var component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
        }
        return component;
    }

    /// <summary>
    /// Puts the object's panels, or else its widgets, in front of all others.
    /// </summary>
    public static void BringForward(GameObject go)
    {
        int adjust = AdjustDepth(go, 1000);
        if (adjust == 1)
        {
            NormalizePanelDepths();
        }
        else if (adjust == 2)
        {
            NormalizeWidgetDepths();
        }
    }

    /// <summary>
    /// Adds the adjustment to the depth of the object's panels and returns 1, or when it has none, to its widgets
    /// and returns 2; returns 0 when it has neither.
    /// </summary>
    public static int AdjustDepth(GameObject go, int adjustment)
    {
        if (go == null)
        {
            return 0;
        }
        var panels = go.GetComponentsInChildren<UIPanel>(true);
        if (panels.Length > 0)
        {
            foreach (var panel in panels)
            {
                panel.depth += adjustment;
            }
            return 1;
        }
        var widgets = go.GetComponentsInChildren<UIWidget>(true);
        foreach (var widget in widgets)
        {
            widget.depth += adjustment;
        }
        return widgets.Length > 0 ? 2 : 0;
    }

    /// <summary>
    /// The topmost object above this one (the UI root).
    /// </summary>
    public static GameObject GetRoot(GameObject go)
    {
        var t = go.transform;
        while (t.parent != null)
        {
            t = t.parent;
        }
        return t.gameObject;
    }

    /// <summary>
    /// The UI camera on that layer, else the current UI camera, else the main camera.
    /// </summary>
    public static Camera FindCameraForLayer(int layer)
    {
        foreach (var uiCamera in UICamera.list_)
        {
            if (uiCamera.gameObject.layer == layer && uiCamera.GetComponent<Camera>() != null)
            {
                return uiCamera.GetComponent<Camera>();
            }
        }
        return UICamera.currentCamera != null ? UICamera.currentCamera : Camera.main;
    }

    /// <summary>
    /// Renumbers the depths of all panels from 0 upwards, keeping their order and ties.
    /// </summary>
    public static void NormalizePanelDepths()
    {
        Normalize(UnityEngine.Object.FindObjectsOfType<UIPanel>(), p => p.depth, (p, d) => p.depth = d);
    }

    public static void NormalizeWidgetDepths()
    {
        NormalizeWidgetDepths(UnityEngine.Object.FindObjectsOfType<UIWidget>());
    }

    /// <summary>
    /// Renumbers the depths of these widgets from 0 upwards, keeping their order and ties.
    /// </summary>
    public static void NormalizeWidgetDepths(UIWidget[] list)
    {
        Normalize(list, w => w.depth, (w, d) => w.depth = d);
    }

    private static void Normalize<T>(T[] list, Func<T, int> getDepth, Action<T, int> setDepth)
    {
        int last = int.MinValue;
        int next = -1;
        foreach (var item in list.OrderBy(getDepth).ToArray())
        {
            if (getDepth(item) != last)
            {
                last = getDepth(item);
                next++;
            }
            setDepth(item, next);
        }
    }
}
