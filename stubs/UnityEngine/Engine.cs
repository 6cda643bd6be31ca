// Stand-in for the Unity engine: the scene's lifecycle and frame loop, the clock and the input that
// the host feeds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The player loop: LoadScene wakes the active objects, each Frame runs Start, Update, the due
    /// invokes and the destroys of that frame.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> destroyed = new List<Object>();
        private static bool loaded;

        internal class Invocation
        {
            public readonly MonoBehaviour target;
            public readonly string method;
            public float time;
            public readonly float repeatRate;

            public Invocation(MonoBehaviour target, string method, float time, float repeatRate)
            {
                this.target = target;
                this.method = method;
                this.time = time;
                this.repeatRate = repeatRate;
            }
        }

        public static IEnumerable<GameObject> Roots => objects.Where(o => o.transform.parent == null).ToList();

        /// <summary>
        /// Empties the scene, the clock and the input, as a new start of the player does.
        /// </summary>
        public static void Reset()
        {
            objects.Clear();
            invokes.Clear();
            destroyed.Clear();
            loaded = false;
            Time.time = 0f;
            Camera.main = null;
            Input.EndFrame();
            Input.mousePosition = Vector3.zero;
        }

        public static void LoadScene()
        {
            loaded = true;
            foreach (GameObject root in Roots)
            {
                Enable(root);
            }
        }

        internal static void Enable(GameObject gameObject)
        {
            if (!loaded || !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    behaviour.Call("Awake");
                }
                behaviour.Call("OnEnable");
            }
            foreach (Transform child in gameObject.transform)
            {
                Enable(child.gameObject);
            }
        }

        /// <summary>
        /// Each frame advances the clock by the given step, 0.02 seconds unless the host passes
        /// another, while Unity measures the real time between frames.
        /// </summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(b => b.started))
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.Call("Update");
                }
            }

            foreach (Invocation invocation in invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).ToList())
            {
                if (!invokes.Contains(invocation))
                {
                    continue;
                }
                if (invocation.repeatRate < 0f)
                {
                    invokes.Remove(invocation);
                }
                else
                {
                    invocation.time += invocation.repeatRate;
                }
                invocation.target.Call(invocation.method);
            }

            foreach (Object obj in destroyed.ToList())
            {
                if (obj is GameObject gameObject)
                {
                    gameObject.transform.SetParent(null);
                    Remove(gameObject);
                }
                else if (obj is Component component)
                {
                    component.gameObject.components.Remove(component);
                }
            }
            destroyed.Clear();
            Input.EndFrame();
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        private static void Remove(GameObject gameObject)
        {
            objects.Remove(gameObject);
            invokes.RemoveAll(i => i.target.gameObject == gameObject);
            foreach (Transform child in gameObject.transform)
            {
                Remove(child.gameObject);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Only these keys exist here, and their numbers differ from Unity's, where Space is 32 and A
    /// is 97, so a key cast from an int does not match Unity's.
    /// </summary>
    public enum KeyCode
    {
        None,
        Space,
        A,
        D,
        F,
        P,
        S,
        W,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow
    }

    /// <summary>
    /// Keys and mouse buttons pressed or released count for one frame; the host feeds them.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly bool[] buttonsDown = new bool[3];
        private static readonly bool[] buttonsHeld = new bool[3];
        private static readonly bool[] buttonsUp = new bool[3];

        /// <summary>
        /// The host can set the mouse position here, while Unity's Input.mousePosition is
        /// read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return buttonsDown[button];
        }

        public static bool GetMouseButton(int button)
        {
            return buttonsHeld[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return buttonsUp[button];
        }

        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        public static void PressMouseButton(int button)
        {
            buttonsDown[button] = true;
            buttonsHeld[button] = true;
        }

        public static void ReleaseMouseButton(int button)
        {
            buttonsHeld[button] = false;
            buttonsUp[button] = true;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            System.Array.Clear(buttonsDown);
            System.Array.Clear(buttonsUp);
        }
    }
}
