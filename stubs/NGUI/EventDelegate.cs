// Stand-in for NGUI's EventDelegate: a list entry that calls either a callback added from code or, when set in a
// prefab, a public parameterless method (methodName) on a component (target), found by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    /// <summary>
    /// Component whose method a delegate set in a prefab calls.
    /// </summary>
    public MonoBehaviour target;

    /// <summary>
    /// Name of the public parameterless method on the target.
    /// </summary>
    public string methodName;

    [NonSerialized]
    private Callback callback_;

    public EventDelegate()
    {
    }

    public EventDelegate(Callback callback)
    {
        callback_ = callback;
    }

    /// <summary>
    /// Calls the callback, or the named method on the target. A delegate whose target is gone does nothing.
    /// </summary>
    public bool Execute()
    {
        if (callback_ != null)
        {
            callback_();
            return true;
        }
        if (target == null || string.IsNullOrEmpty(methodName))
        {
            return false;
        }
        MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
        if (method == null)
        {
            Debug.LogError("EventDelegate: " + target.GetType().Name + " has no public method " + methodName + "()");
            return false;
        }
        method.Invoke(target, null);
        return true;
    }

    /// <summary>
    /// Appends a callback to the list.
    /// </summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
        {
            return null;
        }
        foreach (var del in list)
        {
            if (del.callback_ != null && del.callback_.Equals(callback))
            {
                return del;
            }
        }
        var result = new EventDelegate(callback);
        list.Add(result);
        return result;
    }

    /// <summary>
    /// Replaces the list's entries with the callback.
    /// </summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
        {
            return null;
        }
        list.Clear();
        var result = new EventDelegate(callback);
        list.Add(result);
        return result;
    }

    /// <summary>
    /// Runs every entry in order. The entries are copied first, so a callback may change lists or destroy objects.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (var del in list.ToArray())
        {
            if (del != null)
            {
                del.Execute();
            }
        }
    }
}
