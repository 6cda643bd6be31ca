// Stand-in for the Unity engine: the built-in components the scripts use. Nothing is drawn or heard;
// each keeps the state it is given so the host can print it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Screen and world points are the same: the camera passes them through.
    /// </summary>
    public class Camera : Behaviour
    {
        public Camera()
        {
            main = this;
        }

        public static Camera main { get; internal set; }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }

    public class Grid : Component
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>
    /// Keeps the triggers and bools set; Changed, set by the host, hears of each one.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public static System.Action<Animator, string> Changed;

        public void SetTrigger(string name)
        {
            Changed?.Invoke(this, name);
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
            Changed?.Invoke(this, name + "=" + value.ToString().ToLower());
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }
    }

    /// <summary>
    /// A one-shot stops after its clip's length on the clock; a loop plays until stopped. Started,
    /// set by the host, hears of each Play.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        private bool playing;
        private float startTime;

        public static System.Action<AudioSource> Started;

        public float time => Time.time - startTime;
        public bool isPlaying => playing && (loop || clip == null || time < clip.length);

        public void Play()
        {
            playing = true;
            startTime = Time.time;
            Started?.Invoke(this);
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    public class LineRenderer : Component
    {
        private readonly List<Vector3> positions = new List<Vector3>();

        public int positionCount
        {
            get => positions.Count;
            set
            {
                while (positions.Count < value) positions.Add(Vector3.zero);
                positions.RemoveRange(value, positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    /// <summary>
    /// Draws nothing.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
