// Stand-in for the Unity engine: the player loop (Host, the engine state, messages, coroutines, destroys,
// the simulated clock). Host is the stand-in's only surface beyond Unity's: the start program and tests drive
// the engine through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the start program (the host) does in Unity's place.</summary>
    public static class Host
    {
        /// <summary>The Resources folder that Resources.Load reads (default: the nearest "Resources" folder above the current or the program directory).</summary>
        public static string ResourcesPath
        {
            get { return Resources.Root; }
            set { Resources.Root = value; }
        }

        /// <summary>Application.persistentDataPath (save files).</summary>
        public static string PersistentDataPath
        {
            get { return Application.persistentDataPath_; }
            set { Application.persistentDataPath_ = value; }
        }

        /// <summary>Makes <paramref name="build"/> the level named <paramref name="name"/>: it creates the level's objects when the level loads.</summary>
        public static void RegisterLevel(string name, Action build)
        {
            if (!Engine.levels_.ContainsKey(name))
            {
                Engine.levelOrder_.Add(name);
            }
            Engine.levels_[name] = build;
        }

        /// <summary>Runs one whole frame: the level loads asked for since the last one's scripts, Starts, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end-of-frame destroys, then the clock.</summary>
        public static void Frame()
        {
            Engine.Frame();
        }

        /// <summary>True while a level load (until the frame after an async one is done), a delayed destroy, a coroutine or the Start of a live behaviour is pending.</summary>
        public static bool IsBusy
        {
            get { return Engine.loads_.Count > 0 || Engine.destroys_.Count > 0 || Engine.coroutines_.Count > 0 || Engine.asyncLoadDone_ || Engine.behaviours_.Exists(b => !b.started_ && Engine.Live(b)); }
        }

        /// <summary>Errors logged (Debug.LogError and exceptions thrown by messages) since the start or the last Reset.</summary>
        public static int ErrorCount { get { return Debug.errorCount_; } }

        /// <summary>Destroys every object and clears all engine state (levels, caches, input, clock); ResourcesPath and PersistentDataPath stay.</summary>
        public static void Reset()
        {
            Engine.Reset();
        }

        /// <summary>The buttons that OnGUI drew in the last frame: their text and rectangle in GUI coordinates (y down).</summary>
        public static IList<KeyValuePair<string, Rect>> GUIButtons
        {
            get { return GUI.buttons_; }
        }

        /// <summary>Seeds UnityEngine.Random.</summary>
        public static void Seed(int seed)
        {
            Random.Seed(seed);
        }

        /// <summary>The pointer position in screen pixels (origin bottom left), from the coming frame on.</summary>
        public static Vector2 MousePosition
        {
            get { return Input.mouse_; }
            set { Input.mouse_ = value; }
        }

        /// <summary>Holds mouse button 0, 1 or 2 down (or lets it go) from the coming frame on.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            Input.buttons_[button] = down;
        }
    }

    public static class Time
    {
        internal const float Step = 0.02f;
        /// <summary>Simulated seconds since the start (scaled by timeScale).</summary>
        internal static double time_;

        public static float deltaTime { get { return Step * timeScale; } }
        public static float fixedDeltaTime { get { return Step; } }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds_;

        public WaitForSeconds(float seconds)
        {
            seconds_ = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner_;
        internal readonly Stack<IEnumerator> stack_ = new Stack<IEnumerator>();
        internal object waitFor_;
        internal double resumeAt_;
        internal int startFrame_;
        internal bool done_;
    }

    /// <summary>Writes to standard error.</summary>
    public static class Debug
    {
        internal static int errorCount_;

        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            errorCount_++;
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            errorCount_++;
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    /// <summary>The engine state: scene objects, behaviours, pending destroys, coroutines and level loads.</summary>
    static class Engine
    {
        internal static readonly List<GameObject> objects_ = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours_ = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines_ = new List<Coroutine>();
        internal static readonly List<(Object target, double due)> destroys_ = new List<(Object, double)>();
        internal static readonly List<(string name, bool additive, AsyncOperation op)> loads_ = new List<(string, bool, AsyncOperation)>();
        internal static readonly Dictionary<string, Action> levels_ = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<string> levelOrder_ = new List<string>();
        static readonly List<MonoBehaviour> pending_ = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages_ = new Dictionary<(Type, string), MethodInfo>();
        static int deferDepth_;
        /// <summary>An async load finished in this frame; whoever waits on it sees isDone in the next.</summary>
        internal static bool asyncLoadDone_;

        // ---- messages -------------------------------------------------------------------------------------

        static MethodInfo FindMessage(Type type, string message)
        {
            if (messages_.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; found == null && t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
            {
                found = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
            }
            messages_[(type, message)] = found;
            return found;
        }

        /// <summary>Calls the parameterless method of that name, if the behaviour has one; an exception is logged, as Unity does.</summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMessage(b.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(b, null);
                if (result is IEnumerator routine)
                {
                    StartCoroutine(b, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static bool Live(MonoBehaviour b)
        {
            return !b.destroyed_ && b.enabled_ && b.awoken_ && b.gameObject_.activeInHierarchy;
        }

        /// <summary>Sends the message to every live behaviour, each one's Start first if it has not run; null sends only the Starts.</summary>
        static void SendAll(string message)
        {
            foreach (MonoBehaviour b in behaviours_.ToArray())
            {
                if (Live(b))
                {
                    EnsureStarted(b);
                    if (message != null && Live(b))
                    {
                        Send(b, message);
                    }
                }
            }
        }

        static void EnsureStarted(MonoBehaviour b)
        {
            if (!b.started_)
            {
                b.started_ = true;
                Send(b, "Start");
            }
        }

        // ---- activation -----------------------------------------------------------------------------------

        /// <summary>Awake (once) and OnEnable for a behaviour that is now enabled and active in the scene; deferred while a tree is being built.</summary>
        internal static void Activate(MonoBehaviour b)
        {
            if (b.destroyed_ || !b.gameObject_.activeInHierarchy)
            {
                return;
            }
            if (!b.awoken_)
            {
                if (deferDepth_ > 0)
                {
                    pending_.Add(b);
                    return;
                }
                b.awoken_ = true;
                Send(b, "Awake");
            }
            if (b.enabled_ && !b.enableSent_ && !b.destroyed_ && b.gameObject_.activeInHierarchy)
            {
                b.enableSent_ = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Deactivate(MonoBehaviour b)
        {
            if (b.enableSent_)
            {
                b.enableSent_ = false;
                Send(b, "OnDisable");
            }
        }

        /// <summary>Sends the messages for a subtree that became active or inactive in the hierarchy.</summary>
        internal static void ActivationChanged(GameObject root, bool active)
        {
            var list = new List<MonoBehaviour>();
            CollectActive(root, list);
            foreach (MonoBehaviour b in list)
            {
                if (active)
                {
                    Activate(b);
                }
                else
                {
                    StopCoroutines(b);
                    Deactivate(b);
                }
            }
        }

        static void CollectActive(GameObject go, List<MonoBehaviour> list)
        {
            foreach (Component c in go.components_)
            {
                if (c is MonoBehaviour b)
                {
                    list.Add(b);
                }
            }
            foreach (Transform child in go.transform.children_)
            {
                if (child.gameObject_.activeSelf_)
                {
                    CollectActive(child.gameObject_, list);
                }
            }
        }

        /// <summary>While a tree is built (Instantiate, a level), Awake and OnEnable wait until the whole tree exists.</summary>
        internal static void BeginBuild()
        {
            deferDepth_++;
        }

        internal static void EndBuild()
        {
            if (--deferDepth_ > 0)
            {
                return;
            }
            while (pending_.Count > 0)
            {
                MonoBehaviour[] list = pending_.ToArray();
                pending_.Clear();
                foreach (MonoBehaviour b in list)
                {
                    Activate(b);
                }
            }
        }

        // ---- destroy --------------------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (!ReferenceEquals(target, null))
            {
                destroys_.Add((target, Time.time_ + delay));
            }
        }

        /// <summary>Destroys at once: OnDisable and OnDestroy, then the object compares equal to null.</summary>
        internal static void DestroyNow(Object target)
        {
            if (ReferenceEquals(target, null) || target.destroyed_)
            {
                return;
            }
            if (target is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    ActivationChanged(go, false);
                }
                go.transform.parent_?.children_.Remove(go.transform);
                go.transform.parent_ = null;
                DestroyTree(go);
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the Transform of " + target.name + " is not allowed");
            }
            else if (target is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(b);
                    Deactivate(b);
                    if (b.awoken_)
                    {
                        Send(b, "OnDestroy");
                    }
                }
                c.destroyed_ = true;
                c.gameObject_.components_.Remove(c);
            }
            else
            {
                target.destroyed_ = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components_.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(b);
                    if (b.awoken_)
                    {
                        Send(b, "OnDestroy");
                    }
                }
                c.destroyed_ = true;
            }
            foreach (Transform child in go.transform.children_.ToArray())
            {
                DestroyTree(child.gameObject_);
            }
            go.destroyed_ = true;
            objects_.Remove(go);
        }

        // ---- coroutines -----------------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject_.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner_ = owner, startFrame_ = Time.frameCount };
            co.stack_.Push(routine);
            coroutines_.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines_)
            {
                if (co.owner_ == (object)owner)
                {
                    co.done_ = true;
                }
            }
            coroutines_.RemoveAll(co => co.done_);
        }

        /// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested.</summary>
        static void Step(Coroutine co)
        {
            while (!co.done_)
            {
                if (co.stack_.Count == 0)
                {
                    co.done_ = true;
                    return;
                }
                IEnumerator top = co.stack_.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done_ = true;
                    return;
                }
                if (!more)
                {
                    co.stack_.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.stack_.Push(nested);
                    continue;
                }
                co.waitFor_ = yielded;
                co.resumeAt_ = yielded is WaitForSeconds w ? Time.time_ + w.seconds_ : 0;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitFor_)
            {
                case WaitForSeconds _:
                    return Time.time_ >= co.resumeAt_ - 1E-6;
                case AsyncOperation op:
                    return op.isDone;
                case Coroutine other:
                    return other.done_;
                default:
                    return co.startFrame_ != Time.frameCount;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines_.ToArray())
            {
                if (co.done_)
                {
                    continue;
                }
                if (co.owner_.destroyed_ || !co.owner_.gameObject_.activeInHierarchy)
                {
                    co.done_ = true;
                }
                else if (Ready(co))
                {
                    Step(co);
                }
            }
            coroutines_.RemoveAll(co => co.done_);
        }

        // ---- levels ---------------------------------------------------------------------------------------

        internal static AsyncOperation QueueLoad(string name, bool additive, bool async)
        {
            AsyncOperation op = async ? new AsyncOperation() : null;
            loads_.Add((name, additive, op));
            return op;
        }

        /// <summary>Loads a level now: a non-additive load first destroys all but DontDestroyOnLoad objects.</summary>
        internal static void LoadLevel(string name, bool additive)
        {
            if (!levels_.TryGetValue(name, out Action build))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered by the host");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in objects_.ToArray())
                {
                    if (go.transform.parent_ == null && !go.keepOnLoad_)
                    {
                        DestroyNow(go);
                    }
                }
            }
            BeginBuild();
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EndBuild();
            }
        }

        static void RunLoads()
        {
            var due = new List<(string name, bool additive, AsyncOperation op)>();
            for (int i = 0; i < loads_.Count; i++)
            {
                AsyncOperation op = loads_[i].op;
                if (op == null || ++op.frames_ >= AsyncOperation.Frames)
                {
                    due.Add(loads_[i]);
                    loads_.RemoveAt(i--);
                }
                else
                {
                    op.progress = 0.9f * op.frames_ / AsyncOperation.Frames;
                }
            }
            foreach (var load in due)
            {
                LoadLevel(load.name, load.additive);
                if (load.op != null)
                {
                    load.op.progress = 1;
                    load.op.isDone = true;
                    asyncLoadDone_ = true;
                }
            }
        }

        // ---- the frame ------------------------------------------------------------------------------------

        internal static void Frame()
        {
            Input.BeginFrame();
            asyncLoadDone_ = false;
            RunLoads();
            SendAll(null);
            if (Time.timeScale > 0)
            {
                SendAll("FixedUpdate");
            }
            SendAll("Update");
            RunCoroutines();
            SendAll("LateUpdate");
            Event.current = Event.FromInput();
            GUI.buttons_.Clear();
            SendAll("OnGUI");
            Event.current = null;

            for (int i = 0; i < destroys_.Count; i++)
            {
                if (destroys_[i].due <= Time.time_ + 1E-6)
                {
                    Object target = destroys_[i].target;
                    destroys_.RemoveAt(i--);
                    DestroyNow(target);
                }
            }
            destroys_.RemoveAll(d => d.target.destroyed_);
            behaviours_.RemoveAll(b => b.destroyed_);

            Time.time_ += Time.deltaTime;
            Time.frameCount++;
            Input.EndFrame();
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects_.ToArray())
            {
                if (go.transform.parent_ == null)
                {
                    DestroyNow(go);
                }
            }
            objects_.Clear();
            behaviours_.Clear();
            coroutines_.Clear();
            destroys_.Clear();
            loads_.Clear();
            levels_.Clear();
            levelOrder_.Clear();
            pending_.Clear();
            deferDepth_ = 0;
            Resources.ClearCache();
            Time.time_ = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
            Input.Reset();
            Application.targetFrameRate = Application.DefaultFrameRate;
            Debug.errorCount_ = 0;
        }
    }
}
