/*
 * Extension helpers for finding named descendants, wiring NGUI button, toggle and drag callbacks,
 * attaching JSON data, measuring bounds and setting layers. Name lookups search descendants only,
 * never the starting object, and most helpers return the same GameObject so calls can be chained.
 * JSON data lives on a JSONGUIPopulator. Setting data adds or reuses one on the object and runs it
 * at once, and reading data walks up to the nearest ancestor that has one.
 */
using UnityEngine;
using SimpleJSON;
using System;

public static class GameObjectExtensions
{
    /// <summary>
    /// Transform.Find is tried first at each level, then each child is searched recursively in
    /// order. The result is depth-first, not the shallowest match. Example: with A/B/D/X and A/C/X,
    /// the search from A fails at A, descends into B, and returns B/D/X before ever reaching C.
    /// </summary>
    public static Transform FindChild(Transform transform, string childName)
    {
        var child = transform.Find(childName);
        if (child == null)
        {
            foreach (Transform t in transform)
            {
                child = FindChild(t, childName);
                if (child != null)
                {
                    break;
                }
            }
        }
        return child;
    }
    public static GameObject FindChild(this GameObject gameObject, string childName)
    {
        var child = FindChild(gameObject.transform, childName);
        if (child == null)
        {
            return null;
        }
        return child.gameObject;
    }
    public static Transform FindInChildren(this Transform transform, string childName)
    {
        return FindChild(transform, childName);
    }
    public static GameObject FindChild(this Component component, string childName)
    {
        return component.gameObject.FindChild(childName);
    }
    /// <summary>
    /// Finds a named descendant, when it has a T.
    /// </summary>
    public static GameObject FindChild<T>(this GameObject gameObject, string childName) where T : Component
    {
        var child = gameObject.FindChild(childName);
        // Only the first descendant found with that name is checked; another descendant of the
        // same name that has a T is not looked for.
        if (child == null || child.GetComponent<T>() == null)
        {
            return null;
        }
        return child;
    }
    public static UIButton GetButton(this GameObject gameObject, string buttonName)
    {
        // Expects the named descendant to exist.
        return gameObject.FindChild(buttonName).GetComponent<UIButton>();
    }
    public static GameObject ClearOnClick(this GameObject gameObject)
    {
        // Falls back to the first UIButton in the children, so calling this on a container affects
        // its first button.
        var button = gameObject.GetComponent<UIButton>();
        if (button == null)
        {
            button = gameObject.GetComponentInChildren<UIButton>();
        }
        // Removes every delegate on onClick, including those added through OnClick.
        button.onClick.Clear();
        return gameObject;
    }
    // Set a callback delegate on the UIButton event.
    public static GameObject OnClick(this GameObject gameObject, EventDelegate.Callback callback)
    {
        // Same fallback as ClearOnClick: a container wires its first child button.
        var button = gameObject.GetComponent<UIButton>();
        if (button == null)
        {
            button = gameObject.GetComponentInChildren<UIButton>();
        }
        EventDelegate.Add(button.onClick, callback);
        return gameObject;
    }
    public static bool IsToggled(this GameObject gameObject)
    {
        var toggle = gameObject.GetComponent<UIToggle>();
        return toggle.value;
    }
    public static GameObject SetToggle(this GameObject gameObject, bool status)
    {
        var toggle = gameObject.GetComponent<UIToggle>();
        toggle.value = status;
        return gameObject;
    }
    public static GameObject OnToggle(this GameObject gameObject, EventDelegate.Callback callback)
    {
        var toggle = gameObject.GetComponent<UIToggle>();
        EventDelegate.Add(toggle.onChange, callback);
        return gameObject;
    }
    public static GameObject OnDrag(this GameObject gameObject, EventDelegate.Callback callback)
    {
        // The drag component is added on demand; each call adds another callback to its Action
        // list.
        OnDragComponent onDrag = gameObject.GetComponent<OnDragComponent>();
        if (onDrag == null)
        {
            onDrag = gameObject.AddComponent<OnDragComponent>();
        }
        EventDelegate.Add(onDrag.Action, callback);
        return gameObject;
    }
    public static GameObject Clear(this GameObject gameObject)
    {
        // Always destroys index 0. The loop relies on NGUITools.Destroy detaching the child right
        // away; a child that stayed attached would keep childCount above zero.
        while (gameObject.transform.childCount > 0)
        {
            NGUITools.Destroy(gameObject.transform.GetChild(0).gameObject);
        }
        return gameObject;
    }
    public static GameObject SetJSONDataSource(this GameObject gameObject, JSONClass data)
    {
        // Null data is ignored, and any populator and data already on the object are left
        // untouched.
        if (data != null)
        {
            var pop = gameObject.GetComponent<JSONGUIPopulator>();
            if (pop == null)
            {
                pop = gameObject.AddComponent<JSONGUIPopulator>();
            }
            pop.Data = data;
            // Running it now sets its executed flag, so its own Start does not run it a second
            // time.
            pop.Execute();
        }

        return gameObject;
    }
    private static JSONGUIPopulator GetPopulator(Transform trans)
    {
        // Checks the transform itself first, then each ancestor up to the top.
        var pop = trans.GetComponent<JSONGUIPopulator>();
        if (pop == null && trans.parent != null)
        {
            pop = GetPopulator(trans.parent);
        }
        return pop;
    }
    public static JSONClass GetJSONDataSource(this GameObject gameObject)
    {
        // Returns the data of the nearest populator found going up, or null when no populator
        // exists or its data is unset.
        var pop = GetPopulator(gameObject.transform);
        if (pop != null)
        {
            return pop.Data;
        }
        return null;
    }
    public static Bounds GetBounds(this GameObject gameObject)
    {
        return gameObject.transform.GetBounds();
    }
    /// <summary>
    /// The combined bounds of the renderers of the transform and its children; an empty box at its
    /// position when it has none.
    /// </summary>
    public static Bounds GetBounds(this Transform transform)
    {
        // The search includes the transform's own renderer; encapsulating renderers[0] a second
        // time leaves the box unchanged.
        var renderers = transform.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            return new Bounds(transform.position, Vector3.zero);
        }
        var bounds = renderers[0].bounds;
        foreach (var renderer in renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }
        return bounds;
    }
    public static float GetSpriteHeight(this GameObject gameObject)
    {
        // Height in world units, from the sprite's own height times the object's y scale. Example:
        // a 1.5-unit sprite at scale 2 gives 3. Needs a SpriteRenderer on this object.
        return gameObject.transform.localScale.y * gameObject.GetComponent<SpriteRenderer>().sprite.bounds.size.y;
    }

    /// <summary>
    /// Fades out any alpha sprites.
    /// </summary>
    public static GameObject FadeOut(this GameObject gameObject, float duration)
    {
        // Each call adds another TweenAlpha. The curve is linear from 0 to 1 over the duration.
        var alphaTween = gameObject.AddComponent<TweenAlpha>();
        alphaTween.to = 0f;
        alphaTween.duration = duration;
        alphaTween.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        alphaTween.enabled = true;

        return gameObject;
    }

    /// <summary>
    /// Set the layer recursively for objects.
    /// </summary>
    public static void SetLayerRecursively(this GameObject obj, string layerName)
    {
        var layer = LayerMask.NameToLayer(layerName);
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            // Resolves the name once, then passes the layer number to the int overload.
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    public static void SetLayerRecursively(this GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
}
