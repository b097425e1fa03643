// Stand-in for the Unity engine's player loop: the host calls Engine.Step once a frame. It runs Start on new
// components, Update on every live one, then the coroutines that are due, then the work posted to the main
// thread's context (continuations scheduled on it, and answers of downloads). Not a Unity API.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public float resumeAt;
        }

        /// <summary>The main thread's context, as Unity's: what is posted to it runs at the end of a frame.</summary>
        private class MainThread : SynchronizationContext
        {
            private readonly Queue<Action> queue = new Queue<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                lock (queue)
                {
                    queue.Enqueue(() => callback(state));
                }
            }

            public void RunQueued()
            {
                while (true)
                {
                    Action action;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                        {
                            return;
                        }
                        action = queue.Dequeue();
                    }
                    Run(action);
                }
            }
        }

        private static MainThread main = new MainThread();
        private static Thread mainThread;
        private static List<Component> components = new List<Component>();
        private static List<Component> started = new List<Component>();
        private static List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Forgets every object, coroutine and queued call, as a new launch of the game does.</summary>
        public static void Reset()
        {
            main = new MainThread();
            components = new List<Component>();
            started = new List<Component>();
            coroutines = new List<Coroutine>();
            Time.time = 0;
            Time.timeScale = 1;
            SceneManagement.SceneManager.active = "";
        }

        public static void Step(float deltaTime)
        {
            Time.time += deltaTime * Time.timeScale;
            foreach (Component component in components.Where(c => c && !started.Contains(c)).ToList())
            {
                started.Add(component);
                Call(component, "Start");
            }
            foreach (Component component in components.ToList())
            {
                if (component)
                {
                    Call(component, "Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.owner)
                {
                    coroutines.Remove(coroutine);
                }
                else if (Time.time > coroutine.resumeAt)
                {
                    Resume(coroutine);
                }
            }
            main.RunQueued();
        }

        internal static void Add(Component component)
        {
            components.Add(component);
            Call(component, "Awake");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Resume(coroutine);
        }

        /// <summary>Runs an action on the main thread at the end of the next frame.</summary>
        internal static void Post(Action action) => main.Post(state => action(), null);

        /// <summary>Throws off the main thread, as Unity's own calls do.</summary>
        internal static void CheckMainThread(string call)
        {
            if (Thread.CurrentThread != mainThread)
            {
                throw new InvalidOperationException(call + " can only be called from the main thread");
            }
        }

        private static void Resume(Coroutine coroutine)
        {
            bool running = false;
            Run(() => running = coroutine.routine.MoveNext());
            if (!running)
            {
                coroutines.Remove(coroutine);
                return;
            }
            WaitForSeconds wait = coroutine.routine.Current as WaitForSeconds;
            coroutine.resumeAt = wait != null ? wait.until : Time.time;
        }

        private static void Call(Component component, string method)
        {
            MethodInfo info = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
            {
                Run(() => info.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null));
            }
        }

        // Game code runs on the main thread with its context, as in Unity; the thread that calls the engine is the main thread.
        private static void Run(Action action)
        {
            SynchronizationContext host = SynchronizationContext.Current;
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(main);
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(host);
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float until;

        public WaitForSeconds(float seconds)
        {
            until = Time.time + seconds;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float timeScale = 1;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public static class Application
    {
        private static readonly string advertisingId = Guid.NewGuid().ToString();

        public static bool RequestAdvertisingIdentifierAsync(Action<string, bool, string> callback)
        {
            // The stub calls back before it returns, with an id made anew at each launch. Unity
            // answers later and returns false where the platform has no advertising id.
            callback(advertisingId, true, "");
            return true;
        }

        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    /// <summary>Kept in the JSON file named by PLAYER_PREFS when it is set, so the next launch sees it; in memory otherwise.</summary>
    public static class PlayerPrefs
    {
        private static readonly string file = Environment.GetEnvironmentVariable("PLAYER_PREFS");
        private static readonly Dictionary<string, string> values = file != null && File.Exists(file)
            ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        /// <summary>
        /// Any stored string that parses as an integer reads as one here, so SetString then GetInt
        /// with "5" gives 5. Unity keeps each key's type and returns the default instead.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(GetString(key, null), out int value) ? value : defaultValue;

        public static string GetString(string key, string defaultValue = "")
        {
            lock (values)
            {
                return values.TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (values)
            {
                values.Clear();
                Save();
            }
        }

        private static void Save()
        {
            if (file != null)
            {
                // The stub writes the whole file on every change, whereas Unity writes on
                // PlayerPrefs.Save or when the application quits.
                File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(values));
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        internal static string active = "";

        public static void LoadScene(string sceneName)
        {
            // The name changes at once and no object is destroyed. Unity switches scenes in the
            // next frame and destroys the old scene's objects.
            active = sceneName;
            Console.WriteLine("Loading scene " + sceneName);
        }

        public static Scene GetActiveScene() => new Scene { name = active };
    }
}
