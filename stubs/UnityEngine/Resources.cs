// Stand-in for the Unity engine: resources and prefabs (Resources, TextAsset, prefab loading, Instantiate).
//
// Resources.Load(path) reads the Resources folder (Host.ResourcesPath): the path is case-insensitive and has no
// extension. *.prefab gives a GameObject (an asset: not in the scene, sent no messages; Instantiate and
// NGUITools.AddChild clone it), *.mat a Material, *.mixer an AudioMixer, any other file a TextAsset (its text).
//
// THE PREFAB FORMAT. A *.prefab file is JSON: one object per GameObject, the root first.
//   {
//     "name": "Dialog",              name (default: the file name)
//     "tag": "Template",             optional (default "Untagged")
//     "active": false,               optional (default true)
//     "position": [0, 120, 0],       local position, optional; "scale": [1, 1, 1] likewise
//     "components": [ { "type": "UILabel", "text": "Hello" }, ... ],
//     "children": [ { "name": "OK", ... }, ... ]
//   }
// A component's "type" is its simple class name, looked up in all loaded assemblies (its Transform is always
// there and is not listed). Its other keys set serialized fields, as Unity serializes them: public fields and
// [SerializeField] private ones that are not static, readonly or [NonSerialized], also those of base classes;
// failing a field, a public property with a setter of that name is set ("enabled": false works on any
// behaviour). Values:
//   numbers, strings, booleans; an enum by name ("Left", or "A, B" for flags) or number;
//   Vector2/Vector3 [x, y(, z)], Color [r, g, b(, a)];
//   a [Serializable] class or struct as a JSON object of its fields; arrays and List<T> as JSON arrays;
//   a reference to an object of this prefab as its path from the root: "" or "." is the root, "A/B" a
//     descendant; for a Component-typed field the first component of the field's type on that object, or
//     "A/B:UIButton" to name the class;
//   a reference to another asset as "res:Path/To/Asset" (a prefab, material, text...), "res:Path:UIAtlas" for a
//     component on a prefab's root;
//   a Sprite by any other string: a blank sprite of that name.
// The engine's own components take Unity's names: SpriteRenderer "color", "sprite", "sortingOrder",
// "sortingLayerName", "material"; Camera "fieldOfView", "orthographic", "orthographicSize"; ParticleSystem
// "duration", "loop" (Unity's defaults: 5 s, looping, so an effect that must end says "loop": false).
// An unknown key, type, path or value is logged with Debug.LogError naming the prefab.
//
// Instantiate copies a tree: the objects with their name, tag, layer, active state and local transform, and each
// component with its serialized fields (class values and lists copied deep; references to objects inside the
// tree point at the copies, others stay); the other fields keep what the constructor gives. Awake and OnEnable
// follow once the whole tree exists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string text_;

        internal TextAsset(string text)
        {
            text_ = text;
        }

        public string text { get { return text_; } }

        public override string ToString()
        {
            return text_;
        }
    }

    public static class Resources
    {
        static string root_;
        static Dictionary<string, List<string>> index_;
        static readonly Dictionary<string, Object> cache_ = new Dictionary<string, Object>();

        internal static string Root
        {
            get { return root_ ?? (root_ = FindRoot()); }
            set
            {
                root_ = value;
                ClearCache();
            }
        }

        static string FindRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "Resources");
                    if (Directory.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            return Path.GetFullPath("Resources");
        }

        internal static void ClearCache()
        {
            index_ = null;
            cache_.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>The asset at the path (no extension, any case) of that type, or null; loaded once and cached.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (index_ == null)
            {
                index_ = new Dictionary<string, List<string>>();
                if (Directory.Exists(Root))
                {
                    foreach (string file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories))
                    {
                        if (Path.GetExtension(file) == ".meta")
                        {
                            continue;
                        }
                        string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                        string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
                        if (!index_.TryGetValue(key, out List<string> files))
                        {
                            index_[key] = files = new List<string>();
                        }
                        files.Add(file);
                    }
                }
            }
            if (!index_.TryGetValue(path.Replace('\\', '/').Trim('/').ToLowerInvariant(), out List<string> candidates))
            {
                return null;
            }
            foreach (string file in candidates)
            {
                if (systemTypeInstance.IsAssignableFrom(AssetType(file)))
                {
                    if (!cache_.TryGetValue(file, out Object asset))
                    {
                        asset = LoadFile(file);
                    }
                    return asset;
                }
            }
            return null;
        }

        static Type AssetType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab": return typeof(GameObject);
                case ".mat": return typeof(Material);
                case ".mixer": return typeof(Audio.AudioMixer);
                default: return typeof(TextAsset);
            }
        }

        static Object LoadFile(string file)
        {
            Type type = AssetType(file);
            Object asset;
            if (type == typeof(GameObject))
            {
                // The loader caches the root itself before it resolves references, so that they may loop.
                return new PrefabReader(file).Read();
            }
            else if (type == typeof(TextAsset))
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type);
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            cache_[file] = asset;
            return asset;
        }

        internal static void Cache(string file, Object asset)
        {
            cache_[file] = asset;
        }
    }

    /// <summary>Reads one prefab file (format at the top of this file).</summary>
    class PrefabReader
    {
        readonly string file_;
        readonly string prefab_;
        GameObject root_;
        readonly List<(Component component, JsonElement json)> components_ = new List<(Component, JsonElement)>();
        static readonly Dictionary<string, Type> types_ = new Dictionary<string, Type>();
        static int assemblyCount_;
        static bool referencesLoaded_;

        internal PrefabReader(string file)
        {
            file_ = file;
            prefab_ = Path.GetRelativePath(Resources.Root, file).Replace('\\', '/');
        }

        void Error(string message)
        {
            Debug.LogError("Prefab " + prefab_ + ": " + message);
        }

        internal GameObject Read()
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(File.ReadAllText(file_), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                Error(e.Message);
                return null;
            }
            using (doc)
            {
                root_ = Create(doc.RootElement, null, Path.GetFileNameWithoutExtension(file_));
                Resources.Cache(file_, root_);
                foreach (var (component, json) in components_)
                {
                    foreach (JsonProperty p in json.EnumerateObject())
                    {
                        if (p.Name != "type")
                        {
                            SetMember(component, p.Name, p.Value);
                        }
                    }
                }
            }
            return root_;
        }

        GameObject Create(JsonElement json, Transform parent, string defaultName)
        {
            var go = new GameObject(defaultName, true);
            if (parent != null)
            {
                go.transform.parent_ = parent;
                parent.children_.Add(go.transform);
            }
            foreach (JsonProperty p in json.EnumerateObject())
            {
                try
                {
                    switch (p.Name)
                    {
                        case "name": go.name = p.Value.GetString(); break;
                        case "tag": go.tag = p.Value.GetString(); break;
                        case "active": go.activeSelf_ = p.Value.GetBoolean(); break;
                        case "position": go.transform.localPosition_ = (Vector3)Convert(p.Value, typeof(Vector3)); break;
                        case "scale": go.transform.localScale_ = (Vector3)Convert(p.Value, typeof(Vector3)); break;
                        case "components": break;
                        case "children": break;
                        default: Error("unknown key '" + p.Name + "' on " + go.name); break;
                    }
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException)
                {
                    Error(go.name + "." + p.Name + ": " + e.Message);
                }
            }
            if (json.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement c in components.EnumerateArray())
                {
                    string typeName = c.TryGetProperty("type", out JsonElement t) ? t.GetString() : null;
                    Type type = typeName == null ? null : FindComponentType(typeName);
                    if (type == null)
                    {
                        Error("unknown component type '" + typeName + "' on " + go.name);
                        continue;
                    }
                    components_.Add((go.AddComponent(type), c));
                }
            }
            if (json.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    Create(child, go.transform, "GameObject");
                }
            }
            return go;
        }

        /// <summary>A Component class by its simple name, in any loaded assembly (or one they reference).</summary>
        internal static Type FindComponentType(string name)
        {
            if (types_.TryGetValue(name, out Type found))
            {
                return found;
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (!referencesLoaded_)
            {
                // A miss: load what the loaded assemblies reference, once (a level may name a class before anything
                // has touched its assembly).
                referencesLoaded_ = true;
                foreach (Assembly a in assemblies)
                {
                    foreach (AssemblyName r in a.GetReferencedAssemblies())
                    {
                        try
                        {
                            Assembly.Load(r);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
            }
            if (assemblies.Length != assemblyCount_)
            {
                assemblyCount_ = assemblies.Length;
                foreach (Assembly a in assemblies)
                {
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (Type t in types)
                    {
                        if (t != null && !t.IsAbstract && typeof(Component).IsAssignableFrom(t) && !types_.ContainsKey(t.Name))
                        {
                            types_[t.Name] = t;
                        }
                    }
                }
            }
            return types_.TryGetValue(name, out found) ? found : null;
        }

        void SetMember(object target, string key, JsonElement value)
        {
            Type type = target.GetType();
            try
            {
                FieldInfo field = Serialization.Fields(type).Find(f => f.Name == key);
                if (field != null)
                {
                    field.SetValue(target, Convert(value, field.FieldType));
                    return;
                }
                PropertyInfo property = type.GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
                if (property != null && property.CanWrite && property.GetSetMethod() != null)
                {
                    property.SetValue(target, Convert(value, property.PropertyType));
                    return;
                }
                Error(type.Name + " has no serialized field '" + key + "'");
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
            {
                Error(type.Name + "." + key + ": " + e.Message);
            }
        }

        static float[] Floats(JsonElement json)
        {
            var list = new List<float>();
            foreach (JsonElement e in json.EnumerateArray())
            {
                list.Add(e.GetSingle());
            }
            return list.ToArray();
        }

        object Convert(JsonElement json, Type type)
        {
            if (json.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return json.GetString();
            }
            if (type == typeof(bool))
            {
                return json.GetBoolean();
            }
            if (type.IsEnum)
            {
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString(), true) : Enum.ToObject(type, json.GetInt64());
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))
            {
                float[] f = Floats(json);
                Array.Resize(ref f, 4);
                if (type == typeof(Vector2)) return new Vector2(f[0], f[1]);
                if (type == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
                return new Color(f[0], f[1], f[2], json.GetArrayLength() > 3 ? f[3] : 1);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return Reference(json.GetString(), type);
            }
            Type element = Serialization.ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                foreach (JsonElement e in json.EnumerateArray())
                {
                    items.Add(Convert(e, element));
                }
                return Serialization.MakeList(type, element, items);
            }
            if (Serialization.IsSerializableClass(type))
            {
                object value = Serialization.New(type);
                foreach (JsonProperty p in json.EnumerateObject())
                {
                    SetMember(value, p.Name, p.Value);
                }
                return value;
            }
            throw new FormatException("cannot read a value of type " + type.Name);
        }

        /// <summary>"path[:Type]" inside the prefab, "res:Path[:Type]" for another asset, a sprite name.</summary>
        Object Reference(string text, Type type)
        {
            bool resource = text.StartsWith("res:");
            if (!resource && typeof(Sprite).IsAssignableFrom(type))
            {
                return new Sprite { name = text };
            }
            string path = resource ? text.Substring(4) : text;
            string typeName = null;
            int colon = path.LastIndexOf(':');
            if (colon >= 0)
            {
                typeName = path.Substring(colon + 1);
                path = path.Substring(0, colon);
            }
            Object target;
            if (resource)
            {
                target = Resources.Load(path);
            }
            else
            {
                target = path == "" || path == "." ? root_.transform : root_.transform.Find(path);
                target = (target as Transform)?.gameObject;
            }
            if (target is GameObject go && (typeName != null || !type.IsInstanceOfType(go)))
            {
                Type wanted = typeName == null ? type : FindComponentType(typeName);
                target = wanted == null ? null : go.GetComponent(wanted);
            }
            if (target == null || !type.IsInstanceOfType(target))
            {
                throw new FormatException("no " + type.Name + " at '" + text + "'");
            }
            return target;
        }
    }

    /// <summary>What Unity serializes, and the deep copy that Instantiate makes of it.</summary>
    static class Serialization
    {
        static readonly Dictionary<Type, List<FieldInfo>> fields_ = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Public and [SerializeField] instance fields (base classes' too) that are not readonly or [NonSerialized], of a serializable type.</summary>
        internal static List<FieldInfo> Fields(Type type)
        {
            if (fields_.TryGetValue(type, out List<FieldInfo> list))
            {
                return list;
            }
            list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            fields_[type] = list;
            return list;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly)
            {
                return true;
            }
            Type element = ElementType(t);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }
            return IsSerializableClass(t);
        }

        /// <summary>A [Serializable] class or struct of the game's or a kit's own, not a collection or delegate of System.</summary>
        internal static bool IsSerializableClass(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        /// <summary>The element type of T[] or List&lt;T&gt;, else null.</summary>
        internal static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                return t.GetElementType();
            }
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        internal static object MakeList(Type type, Type element, List<object> items)
        {
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            var list = (IList)Activator.CreateInstance(type);
            foreach (object item in items)
            {
                list.Add(item);
            }
            return list;
        }

        internal static object New(Type type)
        {
            return type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
            {
                f.SetValue(target, Copy(f.GetValue(source), map, depth));
            }
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || (type.IsValueType && type.Assembly == typeof(Object).Assembly))
            {
                return value;
            }
            if (depth > 10)
            {
                return null;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                foreach (object item in (IList)value)
                {
                    items.Add(Copy(item, map, depth + 1));
                }
                return MakeList(type, element, items);
            }
            if (IsSerializableClass(type))
            {
                object copy = New(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }

    static class Prefabs
    {
        /// <summary>Clones a GameObject tree (or the tree of a component, giving the component's copy), or copies a plain asset.</summary>
        internal static Object Instantiate(Object original, Action<Transform> place)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Engine.BeginBuild();
            try
            {
                var map = new Dictionary<Object, Object>();
                var pairs = new List<(Component source, Component copy)>();
                GameObject root = CloneTree(source, null, map, pairs);
                root.name = source.name + "(Clone)";
                root.transform.localPosition_ = source.transform.position;
                root.transform.localRotation_ = source.transform.rotation;
                place?.Invoke(root.transform);
                foreach (var (from, to) in pairs)
                {
                    Serialization.CopyFields(from, to, map, 0);
                }
                return map[original];
            }
            finally
            {
                Engine.EndBuild();
            }
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, false);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelf_ = source.activeSelf_;
            Transform from = source.transform, to = go.transform;
            to.localPosition_ = from.localPosition_;
            to.localRotation_ = from.localRotation_;
            to.localScale_ = from.localScale_;
            if (parent != null)
            {
                to.parent_ = parent;
                parent.children_.Add(to);
            }
            map[source] = go;
            map[from] = to;
            foreach (Component c in source.components_)
            {
                if (!(c is Transform) && !c.destroyed_)
                {
                    Component copy = go.AddComponent(c.GetType());
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
            }
            foreach (Transform child in from.children_)
            {
                CloneTree(child.gameObject_, to, map, pairs);
            }
            return go;
        }
    }
}
