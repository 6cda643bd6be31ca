// Stand-in for the Unity engine: assets, Resources, PlayerPrefs, Debug and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every clip here lasts one second, unlike Unity, where a clip's length comes from its audio
    /// data.
    /// </summary>
    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Reads Assets/Resources/&lt;path&gt;.txt under the working directory.
    /// </summary>
    public static class Resources
    {
        private const string Root = "Assets/Resources/";

        /// <summary>
        /// Only .txt files are found, and each is read as a TextAsset, so asking for another type
        /// throws an InvalidCastException here, where Unity returns null.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Root + path + ".txt";
            return File.Exists(file) ? (T)(Object)Read(file) : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (!Directory.Exists(Root + path))
            {
                return new T[0];
            }
            return Directory.GetFiles(Root + path, "*.txt").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => (T)(Object)Read(f)).ToArray();
        }

        private static TextAsset Read(string file)
        {
            return new TextAsset { name = Path.GetFileNameWithoutExtension(file), bytes = File.ReadAllBytes(file) };
        }
    }

    /// <summary>
    /// Keeps its values in PlayerPrefs.txt in the working directory, one "key value" a line.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";

        public static int GetInt(string key)
        {
            return Read().TryGetValue(key, out int value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> values = Read();
            values[key] = value;
            File.WriteAllLines(FileName, values.Select(pair => pair.Key + " " + pair.Value));
        }

        public static void DeleteAll()
        {
            File.Delete(FileName);
        }

        private static Dictionary<string, int> Read()
        {
            if (!File.Exists(FileName))
            {
                return new Dictionary<string, int>();
            }
            return File.ReadAllLines(FileName).Select(line => line.Split(' '))
                .ToDictionary(parts => parts[0], parts => int.Parse(parts[1]));
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            string at = exception.StackTrace?.Split('\n')[0].Trim();
            Console.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message + (at == null ? "" : " (" + at + ")"));
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
