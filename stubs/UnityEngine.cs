// Stand-in for the Unity engine (UnityEngine), which can't be had here: only the members that the
// scripts call, and UnityStandIn, the host's part that Unity plays (scene, coroutines, frames).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // There is one scene and nothing unloads it
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Unlike Unity, which skips components on inactive GameObjects, this stub returns the
        /// first matching component in the order added, whether its GameObject is active or not.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            UnityStandIn.Components.OfType<T>().FirstOrDefault();
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// Unity refuses to start a coroutine on an inactive GameObject and stops a GameObject's
        /// coroutines when it is deactivated; this stub does neither.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => UnityStandIn.StartCoroutine(routine);
    }

    public class GameObject : Object
    {
        readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            UnityStandIn.Add(component);
            // Unity calls Awake as well as OnEnable when a component is added to an active
            // GameObject; this stub never calls Awake.
            if (activeSelf)
                UnityStandIn.Call(component, "OnEnable");
            return component;
        }

        /// <summary>
        /// Unity calls OnDisable on deactivation; this stub calls nothing then, and only OnEnable
        /// on reactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            bool enabling = value && !activeSelf;
            activeSelf = value;
            if (enabling)
                foreach (MonoBehaviour component in components)
                    UnityStandIn.Call(component, "OnEnable");
        }
    }

    public class Sprite : Object { }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        readonly Task task;

        internal AsyncOperation(Task task) { this.task = task; }

        public bool isDone => task.IsCompleted;
    }

    public sealed class Coroutine
    {
        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        Func<bool> ready;

        internal Coroutine(IEnumerator routine) { routines.Push(routine); }

        internal bool Done => routines.Count == 0;

        internal bool Ready => ready();

        // Runs on to the next yield that waits, and keeps what it waits for; a yielded
        // IEnumerator runs to its end first. As in Unity, an exception is logged and ends the coroutine.
        internal void Step()
        {
            while (routines.Count > 0)
            {
                IEnumerator routine = routines.Peek();
                bool moved;
                try
                {
                    moved = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    routines.Clear();
                    return;
                }
                if (!moved)
                {
                    routines.Pop();
                    continue;
                }
                object current = routine.Current;
                if (current is IEnumerator nested)
                {
                    routines.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                {
                    float until = Time.time + wait.seconds;
                    ready = () => Time.time >= until;
                }
                else if (current is AsyncOperation operation)
                    ready = () => operation.isDone;
                else
                {
                    int frame = UnityStandIn.frame;
                    ready = () => UnityStandIn.frame > frame;
                }
                return;
            }
        }
    }

    /// <summary>
    /// Not Unity's API: the host's part that the engine plays. It keeps the scene's components
    /// and running coroutines, and plays frames.
    /// </summary>
    public static class UnityStandIn
    {
        internal static readonly List<MonoBehaviour> Components = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        internal static int frame;

        internal static void Add(MonoBehaviour component)
        {
            Components.Add(component);
            starting.Add(component);
        }

        // The engine finds its messages (Start, OnEnable) by name, private ones too
        internal static void Call(MonoBehaviour component, string message) =>
            component.GetType()
                .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);

        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutine.Step();
            if (!coroutine.Done)
                running.Add(coroutine);
            return coroutine;
        }

        /// <summary>Plays frames of about 1/60 s: Start for new active components, then a step of each coroutine that is ready.</summary>
        public static void PlayFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Thread.Sleep(16);
                frame++;
                foreach (MonoBehaviour component in starting.Where(c => c.gameObject.activeSelf).ToList())
                {
                    starting.Remove(component);
                    Call(component, "Start");
                }
                foreach (Coroutine coroutine in running.ToList())
                    if (coroutine.Ready)
                        coroutine.Step();
                running.RemoveAll(c => c.Done);
            }
        }

        /// <summary>Empties the scene: its components and all coroutines go.</summary>
        public static void Clear()
        {
            Components.Clear();
            starting.Clear();
            running.Clear();
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Unity's Time.time is scaled game time, fixed for a whole frame; this stub reads the wall
        /// clock on each call, so it moves within a frame and a WaitForSeconds ends by real
        /// seconds.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
    }

    public enum RuntimePlatform { WindowsEditor, Android }

    public static class Application
    {
        // A player, never the editor
        public static RuntimePlatform platform => RuntimePlatform.Android;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only, so unlike Unity's PlayerPrefs nothing survives the process.
        /// </summary>
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static bool HasKey(string key) => prefs.ContainsKey(key);

        public static int GetInt(string key) => prefs.TryGetValue(key, out object value) && value is int i ? i : 0;

        public static void SetInt(string key, int value) => prefs[key] = value;

        public static void SetString(string key, string value) => prefs[key] = value;

        public static void DeleteAll() => prefs.Clear();
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Unity's JsonUtility uses fields only; System.Text.Json here also writes and reads public
        /// properties.
        /// </summary>
        static readonly JsonSerializerOptions publicFields = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), publicFields);

        // As Unity's, it throws ArgumentException for what isn't JSON
        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, publicFields);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        /// <summary>
        /// Unity's float Range can return max itself; NextDouble stays below 1, so this stub never
        /// does.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

        // max is excluded
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Animator
    {
        public static int StringToHash(string name)
        {
            int hash = 0;
            foreach (char c in name)
                hash = hash * 31 + c;
            return hash;
        }
    }

    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        /// <summary>
        /// Unity falls back to its local social platform when none is active; here a null Active
        /// throws NullReferenceException.
        /// </summary>
        public static ILocalUser localUser => Active.localUser;

        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) =>
            Active.LoadAchievementDescriptions(callback);
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
    }

    public interface ILocalUser
    {
        string userName { get; }
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
    }

    public interface IAchievementDescription
    {
        string title { get; }
    }
}

// Only imported by the scripts: VR, and Purchasing, the billing plug-in, of which nothing is
// written. A namespace reaches another assembly only through a type in it.
namespace UnityEngine.VR { internal static class Imported { } }
namespace UnityEngine.Purchasing { internal static class Imported { } }
