// Stand-in for the Unity engine: objects and their lifecycle (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform). The engine state and the messages they send live in Engine (Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string name_ = "";
        /// <summary>True once Destroy has taken effect: the object then compares equal to null.</summary>
        internal bool destroyed_;

        public virtual string name
        {
            get { return name_; }
            set { name_ = value; }
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed_;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Engine.ScheduleDestroy(obj, 0);
        }

        /// <summary>Destroys the object at the end of the frame after <paramref name="t"/> seconds.</summary>
        public static void Destroy(Object obj, float t)
        {
            Engine.ScheduleDestroy(obj, t);
        }

        /// <summary>Keeps the object's root through non-additive level loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad_ = true;
            }
        }

        public static Object Instantiate(Object original)
        {
            return Prefabs.Instantiate(original, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Prefabs.Instantiate(original, t =>
            {
                t.position = position;
                t.rotation = rotation;
            });
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Prefabs.Instantiate(original, null);
        }

        /// <summary>The first object of type T on an active GameObject of the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>All objects of type T on active GameObjects of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.objects_)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T t)
                {
                    found.Add(t);
                }
                foreach (Component c in go.components_)
                {
                    if (c is T tc && !c.destroyed_)
                    {
                        found.Add(tc);
                    }
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components_ = new List<Component>();
        internal bool activeSelf_ = true;
        /// <summary>A loaded prefab: not in the scene and sent no messages.</summary>
        internal bool isAsset_;
        internal bool keepOnLoad_;
        readonly Transform transform_;
        string tag_ = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset_ = asset;
            transform_ = new Transform();
            transform_.gameObject_ = this;
            components_.Add(transform_);
            if (!asset)
            {
                Engine.objects_.Add(this);
            }
        }

        public Transform transform { get { return transform_; } }
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get { return tag_; } set { tag_ = value; } }
        /// <summary>
        /// Stores any number, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return activeSelf_; } }

        /// <summary>Active itself and all its parents, and in the scene.</summary>
        public bool activeInHierarchy { get { return !isAsset_ && ActiveChain; } }

        /// <summary>Active itself and all its parents (also true within a prefab asset).</summary>
        internal bool ActiveChain
        {
            get
            {
                for (Transform t = transform_; t != null; t = t.parent_)
                {
                    if (!t.gameObject_.activeSelf_)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelf_ == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            activeSelf_ = value;
            if (before != activeInHierarchy)
            {
                Engine.ActivationChanged(this, !before);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds a component; Awake and OnEnable run at once when the object is active in the scene.</summary>
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject_ = this;
            components_.Add(c);
            if (c is MonoBehaviour b && !isAsset_)
            {
                Engine.behaviours_.Add(b);
                Engine.Activate(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components_)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components_)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components_)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        /// <summary>The first T on this object or below, depth first; objects that are not active are skipped unless asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || ActiveChain)
            {
                Collect(found, includeInactive);
            }
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            foreach (Component c in components_)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            foreach (Transform child in transform_.children_)
            {
                if (includeInactive || child.gameObject_.activeSelf_)
                {
                    child.gameObject_.Collect(found, includeInactive);
                }
            }
        }

        /// <summary>The first T on this object or its parents, active objects only.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform_; t != null; t = t.parent_)
            {
                if (t.gameObject_.ActiveChain)
                {
                    T found = t.gameObject_.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        /// <summary>An active object of the scene by name, or by path "A/B" ("/A/B": A is a root).</summary>
        public static GameObject Find(string name)
        {
            bool rootOnly = name.StartsWith("/");
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in Engine.objects_)
            {
                if (go.name != first || !go.activeInHierarchy || (rootOnly && go.transform_.parent_ != null))
                {
                    continue;
                }
                if (slash < 0)
                {
                    return go;
                }
                Transform t = go.transform_.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject_.activeInHierarchy)
                {
                    return t.gameObject_;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObject_;

        public GameObject gameObject { get { return gameObject_; } }
        public Transform transform { get { return gameObject_.transform; } }
        public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }

        public override string name
        {
            get { return gameObject_.name; }
            set { gameObject_.name = value; }
        }

        public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject_.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject_.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject_.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject_.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        internal bool enabled_ = true;

        /// <summary>A disabled behaviour gets no Update, FixedUpdate, LateUpdate or OnGUI; switching fires OnEnable/OnDisable.</summary>
        public bool enabled
        {
            get { return enabled_; }
            set
            {
                if (enabled_ == value)
                {
                    return;
                }
                enabled_ = value;
                if (this is MonoBehaviour b && !gameObject_.isAsset_)
                {
                    if (value)
                    {
                        Engine.Activate(b);
                    }
                    else
                    {
                        Engine.Deactivate(b);
                    }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken_;
        internal bool enableSent_;
        internal bool started_;

        /// <summary>Runs the routine up to its first yield now, and on from there each frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }
    }

    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal readonly List<Transform> children_ = new List<Transform>();
        internal Vector3 localPosition_;
        internal Quaternion localRotation_ = Quaternion.identity;
        internal Vector3 localScale_ = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition { get { return localPosition_; } set { localPosition_ = value; } }
        public Quaternion localRotation { get { return localRotation_; } set { localRotation_ = value; } }
        public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }

        public Vector3 position
        {
            get { return parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_); }
            set { localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
            set { localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Transform parent
        {
            get { return parent_; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parent_ != null)
                {
                    t = t.parent_;
                }
                return t;
            }
        }

        /// <summary>Moves under <paramref name="parent"/> (null: a root), keeping the world position, rotation and scale if asked.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parent_)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.parent_)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make " + name + " a child of itself or of its children");
                    return;
                }
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool before = gameObject_.activeInHierarchy;
            parent_?.children_.Remove(this);
            parent_ = parent;
            parent_?.children_.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent_ == null ? Vector3.one : parent_.lossyScale;
                localScale_ = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            if (before != gameObject_.activeInHierarchy)
            {
                Engine.ActivationChanged(gameObject_, !before);
            }
        }

        public int childCount { get { return children_.Count; } }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here, while Unity
        /// throws its own exception for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children_[index];
        }

        /// <summary>A descendant by path "A/B" of child names, inactive ones included; null when missing.</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.children_)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        /// <summary>The Unity 5 name of Find.</summary>
        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public void Translate(Vector3 translation)
        {
            position += TransformDirection(translation);
        }

        public void Rotate(Vector3 eulerAngles)
        {
            localRotation_ = localRotation_ * Quaternion.Euler(eulerAngles);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localRotation_ = localRotation_ * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        }

        /// <summary>The children in order; like Unity, it walks them by index as they are at each step.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children_.Count; i++)
            {
                yield return children_[i];
            }
        }
    }
}
