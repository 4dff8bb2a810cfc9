using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using SimpleJSON;

public static class Utilities
{
    public static GameObject CreateFromPrefab(string path)
    {
        return (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path));
    }

    public static GameObject CreateFromPrefab(string path, Vector3 position)
    {
        return (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path), position, Quaternion.identity);
    }

    /// <summary>
    /// Creates the prefab as a child of parent, at the local position.
    /// </summary>
    public static GameObject CreateFromPrefab(GameObject parent, string path, Vector3 localPosition)
    {
        GameObject obj = CreateFromPrefab(path);
        obj.transform.SetParent(parent.transform, false);
        obj.transform.localPosition = localPosition;
        return obj;
    }

    /// <summary>
    /// Creates a visual effect under the battlefield effects, which are cleared after each fight.
    /// </summary>
    public static GameObject CreateExplosion(string path, Vector3 position)
    {
        GameObject explosion = CreateFromPrefab(path, position);
        explosion.transform.parent = BattlefieldEffect.BattlefieldEffectRoot;
        return explosion;
    }

    /// <summary>
    /// Loads the JSON object of a text resource. With addIDs, each top-level entry gets its key
    /// as "_ID_" (read as JSONClass.ID).
    /// </summary>
    public static JSONClass LoadJsonClass(string resourcePath, bool addIDs = false)
    {
        JSONClass data = LoadJson(resourcePath).AsObject;
        if (addIDs)
        {
            foreach (KeyValuePair<string, JSONNode> pair in data)
            {
                pair.Value["_ID_"] = pair.Key;
            }
        }
        return data;
    }

    public static JSONArray LoadJsonArray(string resourcePath)
    {
        return LoadJson(resourcePath).AsArray;
    }

    static JSONNode LoadJson(string resourcePath)
    {
        return JSON.Parse(((TextAsset)Resources.Load(resourcePath, typeof(TextAsset))).text);
    }

    /// <summary>
    /// Sets the public fields of target by field name = JSON key, for the keys present; the other
    /// fields keep their values. JSON Data fields (JSONNode-typed) are left alone. A field marked
    /// [PopulateFromScript] takes ScriptSystem.ParseExpressionScript(value) instead of the value.
    /// Values: int, float, bool and string as JSON values; enums by name; Color as [r, g, b, a?];
    /// a class field as an object (the field's object is populated, or one is created when it is
    /// null); Dictionary&lt;string, T&gt; as an object; List&lt;T&gt; as an array.
    /// An object may name its concrete class with the key "Type", as the elements of
    /// List&lt;CombatEffect&gt; and List&lt;AIAction&gt; do: {"Type": "AttackTarget", "Damage": 5}.
    /// New objects are built through their class's (JSONClass) constructor when it has one.
    /// </summary>
    public static void PopulateFromJson(JSONClass data, object target)
    {
        if (data == null)
        {
            return;
        }
        foreach (KeyValuePair<string, JSONNode> pair in data)
        {
            FieldInfo field = target.GetType().GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance);
            if (field == null || typeof(JSONNode).IsAssignableFrom(field.FieldType))
            {
                continue;
            }
            JSONNode value = pair.Value;
            if (field.IsDefined(typeof(PopulateFromScriptAttribute), true))
            {
                value = ScriptSystem.ParseExpressionScript(value);
            }
            field.SetValue(target, FromJson(value, field.FieldType, field.GetValue(target)));
        }
    }

    static object FromJson(JSONNode value, Type type, object current)
    {
        if (type == typeof(string))
        {
            return value.Value;
        }
        if (type == typeof(int))
        {
            return Mathf.RoundToInt(ScriptSystem.ToFloat(value.Value));
        }
        if (type == typeof(float))
        {
            return ScriptSystem.ToFloat(value.Value);
        }
        if (type == typeof(bool))
        {
            return bool.Parse(value.Value);
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, value.Value, true);
        }
        if (type == typeof(Color))
        {
            return new Color(value[0].AsFloat, value[1].AsFloat, value[2].AsFloat, value.Count > 3 ? value[3].AsFloat : 1f);
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList list = (IList)Activator.CreateInstance(type);
            foreach (JSONNode element in value.AsArray)
            {
                list.Add(FromJson(element, type.GetGenericArguments()[0], null));
            }
            return list;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
        {
            IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
            foreach (KeyValuePair<string, JSONNode> pair in value.AsObject)
            {
                dictionary[pair.Key] = FromJson(pair.Value, type.GetGenericArguments()[1], null);
            }
            return dictionary;
        }
        JSONClass data = value.AsObject;
        if (current != null)
        {
            PopulateFromJson(data, current);
            return current;
        }
        string typeName = data["Type"].Value;
        if (typeName.Length > 0)
        {
            type = type.Assembly.GetType(typeName);
        }
        ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(JSONClass) });
        if (constructor != null)
        {
            return constructor.Invoke(new object[] { data });
        }
        object obj = Activator.CreateInstance(type);
        PopulateFromJson(data, obj);
        return obj;
    }

    /// <summary>
    /// The number with thousands separators, e.g. -1,250.
    /// </summary>
    public static string FormattedString(int value)
    {
        return value.ToString("N0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Shuffles the list in place.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = TDMath.Random(i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    /// <summary>
    /// Reads a d/m/yy date, e.g. "24/8/15".
    /// </summary>
    public static DateTime ToDateTime(string date)
    {
        return DateTime.ParseExact(date, "d/M/yy", CultureInfo.InvariantCulture);
    }
}
