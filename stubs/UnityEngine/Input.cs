// Stand-in for the Unity engine: input, the immediate-mode GUI event, the screen and cameras (Input, Touch,
// KeyCode, Event, EventType, GUI, Screen, Camera). Input is what the host set for the frame (Host.Set*).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A = 97,
        C = 99,
        D = 100,
        Q = 113,
        S = 115,
        W = 119,
        X = 120,
        Z = 122,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        internal static Vector2 mouse_;
        internal static readonly bool[] buttons_ = new bool[3];
        static readonly bool[] frame_ = new bool[3];
        static readonly bool[] previous_ = new bool[3];
        static readonly Touch[] touches_ = new Touch[0];

        internal static void BeginFrame()
        {
            buttons_.CopyTo(frame_, 0);
        }

        internal static void EndFrame()
        {
            frame_.CopyTo(previous_, 0);
        }

        internal static void Reset()
        {
            mouse_ = new Vector2();
            System.Array.Clear(buttons_);
            System.Array.Clear(frame_);
            System.Array.Clear(previous_);
        }

        /// <summary>Screen pixels, origin bottom left.</summary>
        public static Vector3 mousePosition { get { return mouse_; } }

        public static bool GetMouseButton(int button) { return frame_[button]; }
        public static bool GetMouseButtonDown(int button) { return frame_[button] && !previous_[button]; }
        public static bool GetMouseButtonUp(int button) { return !frame_[button] && previous_[button]; }
        // The console host has the mouse only: no touches, keys or axes.
        public static int touchCount { get { return touches_.Length; } }
        public static Touch[] touches { get { return (Touch[])touches_.Clone(); } }
        public static Touch GetTouch(int index) { return touches_[index]; }
        public static bool GetKey(KeyCode key) { return false; }
        public static float GetAxis(string axisName) { return 0; }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseDrag = 3,
        Repaint = 7
    }

    /// <summary>The GUI event that OnGUI handles, from the host's mouse: GUI coordinates, y down.</summary>
    public sealed class Event
    {
        public EventType type { get; set; }
        public int button { get; set; }
        public Vector2 mousePosition { get; set; }

        /// <summary>The event being handled in OnGUI; null outside OnGUI.</summary>
        public static Event current { get; internal set; }

        internal static Event FromInput()
        {
            var e = new Event { type = EventType.Repaint, mousePosition = new Vector2(Input.mouse_.x, Screen.height - Input.mouse_.y) };
            for (int b = 0; b < 3; b++)
            {
                if (Input.GetMouseButtonDown(b) || Input.GetMouseButtonUp(b))
                {
                    e.type = Input.GetMouseButtonDown(b) ? EventType.MouseDown : EventType.MouseUp;
                    e.button = b;
                    break;
                }
                if (Input.GetMouseButton(b))
                {
                    e.type = EventType.MouseDrag;
                    e.button = b;
                }
            }
            return e;
        }
    }

    public static class GUI
    {
        /// <summary>The buttons OnGUI drew in the last frame (their text and place), for the host to show and click.</summary>
        internal static List<KeyValuePair<string, Rect>> buttons_ = new List<KeyValuePair<string, Rect>>();

        /// <summary>True when the left button is released inside the button in this frame; nothing is drawn.</summary>
        public static bool Button(Rect position, string text)
        {
            buttons_.Add(new KeyValuePair<string, Rect>(text, position));
            Event e = Event.current;
            return e != null && e.type == EventType.MouseUp && e.button == 0 && position.Contains(e.mousePosition);
        }
    }

    public static class Screen
    {
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
        public static float dpi { get { return 160; } }
    }

    /// <summary>A camera looking along its transform's forward (z): perspective by default, or orthographic.</summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> all_ = new List<Camera>();

        public float fieldOfView = 60;
        public bool orthographic;
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;

        public Camera()
        {
            all_.Add(this);
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                all_.RemoveAll(c => c.destroyed_);
                foreach (Camera c in all_)
                {
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        /// <summary>Half the height of the view at this distance in front of the camera.</summary>
        float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
        }

        /// <summary>(0,0) bottom left to (1,1) top right; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            return new Vector3(0.5f + local.x / (2 * h * aspect), 0.5f + local.y / (2 * h), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var local = new Vector3((position.x - 0.5f) * 2 * h * aspect, (position.y - 0.5f) * 2 * h, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>Screen pixels, origin bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        /// <summary>The ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }
}
