// Stand-in for NGUI's UICamera: the component on a camera that draws UI, and the pointer state that the host sets
// as it moves the pointer (the object under it, the current touch) for the game to read. It sends OnDragStart and OnDrag
// to the object the pointer was pressed on.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>
    /// One pointer or touch; totalDelta is how far it moved since it was pressed, in pixels.
    /// </summary>
    public class MouseOrTouch
    {
        public Vector2 totalDelta;
    }

    /// <summary>
    /// The enabled UI cameras.
    /// </summary>
    internal static List<UICamera> list_ = new List<UICamera>();
    private static Camera currentCamera_;
    private GameObject pressed_;
    private Vector2 pressedAt_;
    private Vector2 lastPosition_;
    private bool dragging_;

    /// <summary>
    /// The object under the pointer, or fallThrough when no UI is there.
    /// </summary>
    public static GameObject hoveredObject { get; set; }

    /// <summary>
    /// The object that receives pointer events that no UI takes (the world map or the town).
    /// </summary>
    public static GameObject fallThrough { get; set; }

    public static MouseOrTouch currentTouch { get; set; } = new MouseOrTouch();

    /// <summary>
    /// Whether the pointer is over a UI object rather than nothing or fallThrough.
    /// </summary>
    public static bool isOverUI
    {
        get { return hoveredObject != null && hoveredObject != fallThrough; }
    }

    /// <summary>
    /// The UI camera of the last event, or the first UI camera.
    /// </summary>
    public static Camera currentCamera
    {
        get
        {
            if (currentCamera_ == null && list_.Count > 0)
            {
                currentCamera_ = list_[0].GetComponent<Camera>();
            }
            return currentCamera_;
        }
        set { currentCamera_ = value; }
    }

    private void OnEnable()
    {
        list_.Add(this);
    }

    private void OnDisable()
    {
        list_.Remove(this);
    }

    /// <summary>
    /// Sends OnDragStart to the object under the pointer when it was pressed once the pressed pointer moves, then
    /// OnDrag each frame that it moves, with currentTouch.totalDelta the distance since the press.
    /// </summary>
    private void Update()
    {
        Vector2 position = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            pressed_ = hoveredObject;
            pressedAt_ = lastPosition_ = position;
            dragging_ = false;
        }
        else if (Input.GetMouseButton(0) && pressed_ != null && position != lastPosition_)
        {
            currentTouch.totalDelta = position - pressedAt_;
            lastPosition_ = position;
            if (!dragging_)
            {
                dragging_ = true;
                Notify(pressed_, "OnDragStart");
            }
            Notify(pressed_, "OnDrag");
        }
    }

    /// <summary>
    /// Calls the parameterless method of that name on each behaviour of the object that has one, as SendMessage does.
    /// </summary>
    private static void Notify(GameObject target, string message)
    {
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(behaviour, null);
            }
        }
    }
}
