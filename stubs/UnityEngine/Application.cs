// Stand-in for the Unity engine: the application and its levels (Application, AsyncOperation, RuntimePlatform).
// A level is whatever the builder that the host registered under its name creates (Host.RegisterLevel).
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        LinuxPlayer = 13
    }

    /// <summary>A level load in progress: progress rises over a few frames, then the level is loaded and isDone is true.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal const int Frames = 3;
        internal int frames_;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public static class Application
    {
        internal const int DefaultFrameRate = 50;
        internal static string persistentDataPath_ = Path.Combine(Path.GetTempPath(), "GameScripts");

        /// <summary>Where save files go (Host.PersistentDataPath); created when first asked for.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(persistentDataPath_);
                return persistentDataPath_;
            }
        }

        public static string version { get { return "1.0"; } }

        /// <summary>A desktop player, never a phone.</summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>Frames per second; the simulated player runs one FixedUpdate per frame at 1/Time.fixedDeltaTime = 50.</summary>
        public static int targetFrameRate { get; set; } = DefaultFrameRate;

        /// <summary>Replaces the scene with the level at the end of the frame (DontDestroyOnLoad objects stay).</summary>
        public static void LoadLevel(string name)
        {
            Engine.QueueLoad(name, false, false);
        }

        public static void LoadLevelAdditive(string name)
        {
            Engine.QueueLoad(name, true, false);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            return Engine.QueueLoad(name, false, true);
        }

        /// <summary>The level by its place in the order the host registered the levels.</summary>
        public static AsyncOperation LoadLevelAsync(int index)
        {
            return LoadLevelAsync(index >= 0 && index < Engine.levelOrder_.Count ? Engine.levelOrder_[index] : index.ToString());
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            return Engine.QueueLoad(name, true, true);
        }
    }
}
