// Stand-ins for UnityEngine's small engine services: Time, Screen (1920 x 1080), Application,
// Debug (to standard output), Random, JsonUtility, ScriptableObject, CanvasGroup, CircleCollider2D,
// Camera, Sprite and the attributes. Nothing here renders.
using System;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// No time scale exists here, so scaled and unscaled delta time are the same.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        private static string _persistentDataPath;

        /// <summary>The host or a test may say that the machine has no network.</summary>
        public static bool NetworkDisabled { get; set; }

        public static string persistentDataPath
        {
            get => _persistentDataPath ??= Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), "BraviLor", "Program");
            set => _persistentDataPath = value;
        }

        public static NetworkReachability internetReachability =>
            NetworkDisabled ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class Debug
    {
        private static readonly object Lock = new();

        public static void Log(object message) => Write(message);
        public static void LogWarning(object message) => Write($"Warning: {message}");
        public static void LogException(Exception exception) => Write($"Exception: {exception}");

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        private static void Write(object message)
        {
            lock (Lock)
                Console.WriteLine(message);
        }
    }

    public static class Random
    {
        private static readonly System.Random Source = new();

        /// <summary>
        /// NextDouble stays below 1, so 1 never comes out here, while Unity's range includes 1.
        /// </summary>
        public static float value => (float)Source.NextDouble();
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also writes public properties and ignores SerializeField on private fields,
        /// unlike Unity, which writes only public and SerializeField fields.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here; Unity also sends Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main => null;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public sealed class CircleCollider2D : Behaviour
    {
        public float radius = 0.5f;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height = 8f)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
