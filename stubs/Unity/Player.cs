// Stand-in for Unity's player loop and what hangs on it: the frame, async continuations, coroutines,
// scene loading (SceneManager, with OnDestroy for the objects of the scene it unloads), Resources and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Plays the scenes: whatever runs the game registers a builder per scene index and calls Frame.
    public static class Player
    {
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Task<string> response, TaskCompletionSource<string> done)> requests = new List<(Task<string>, TaskCompletionSource<string>)>();
        internal static int? sceneToLoad;
        static bool sceneLoaded;
        static readonly MainThreadContext context = new MainThreadContext();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // True while a scene is loading, or a web request, coroutine or continuation is waiting.
        public static bool Waiting => sceneToLoad != null || sceneLoaded || requests.Count > 0 || coroutines.Count > 0 || context.Pending;

        // One frame of 0.02 s, kept in real time.
        public static void Frame()
        {
            Thread.Sleep(Math.Max(0, 20 - (int)clock.ElapsedMilliseconds));
            clock.Restart();
            SynchronizationContext.SetSynchronizationContext(context);
            Time.time += Time.deltaTime;
            // A web request is done at a frame's start, never during the frame it was sent in.
            foreach (var request in requests.Where(r => r.response.IsCompleted).ToList())
            {
                requests.Remove(request);
                request.done.SetResult(request.response.Result);
            }
            context.Run();
            foreach (var b in Behaviours(false))
            {
                b.started = true;
                Send(b, "Start");
            }
            sceneLoaded = false;
            // FixedUpdate runs exactly once per frame here, just before Update, whereas Unity may
            // run it zero or several times in one frame to keep its fixed timestep.
            foreach (var b in Behaviours(true))
                Send(b, "FixedUpdate");
            foreach (var b in Behaviours(true))
                Send(b, "Update");
            foreach (var c in Object.FindObjectsOfType<Component>())
                c.EngineUpdate();
            foreach (var c in coroutines.ToList())
                if (!Step(c))
                    coroutines.Remove(c);
            GUI.labels.Clear();
            foreach (var b in Behaviours(true))
                Send(b, "OnGUI");
            if (sceneToLoad is int index)
            {
                sceneToLoad = null;
                foreach (var c in objects.SelectMany(o => o.components).ToList())
                    Send(c, "OnDestroy");
                objects.Clear();
                coroutines.Clear();
                sceneLoaded = true;
                scenes[index]();
            }
        }

        static MonoBehaviour[] Behaviours(bool started) =>
            Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.started == started).ToArray();

        // Calls a script's message, such as Start or OnMouseDown, if it has one; an exception is logged.
        internal static void Send(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // Moves a coroutine on, unless it waits for a web request; false when it has ended.
        internal static bool Step(Coroutine coroutine)
        {
            // Only an unfinished WWW holds a coroutine back. Any other yielded value, such as
            // WaitForSeconds, lets it go on at the next frame, unlike Unity, which waits out the
            // given time.
            if (coroutine.routine.Current is WWW www && !www.isDone)
                return true;
            try
            {
                return coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        internal static Task<string> Fetch(string url, WWWForm form)
        {
            var done = new TaskCompletionSource<string>();
            requests.Add((Request(url, form), done));
            return done.Task;
        }

        static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

        static async Task<string> Request(string url, WWWForm form)
        {
            try
            {
                var response = form == null
                    ? await client.GetAsync(url).ConfigureAwait(false)
                    : await client.PostAsync(url, new System.Net.Http.FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Debug.LogError(url + ": " + e.Message);
                return "";
            }
        }

        // The main thread's context, as Unity installs it: a frame runs the callbacks queued before it began.
        class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public bool Pending
            {
                get { lock (queue) return queue.Count > 0; }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                    queue.Enqueue((d, state));
            }

            public void Run()
            {
                int count;
                lock (queue)
                    count = queue.Count;
                for (int i = 0; i < count; i++)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue)
                        item = queue.Dequeue();
                    try
                    {
                        item.d(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// A folder that does not exist throws here from Directory.GetFiles, unlike Unity, whose
        /// Resources.LoadAll gives an empty array.
        /// </summary>
        public static Object[] LoadAll(string path) =>
            Directory.GetFiles(Path.Combine(Root, path), "*.json").OrderBy(f => f).Select(Read).ToArray();

        /// <summary>
        /// A path with no asset file throws here when the file is read, unlike Unity, whose
        /// Resources.Load returns null.
        /// </summary>
        public static T Load<T>(string path) where T : Object => (T)Read(Path.Combine(Root, path + ".json"));

        // An asset file: "m_Script" names its ScriptableObject class, the other keys are its fields.
        static Object Read(string file)
        {
            if (assets.TryGetValue(file, out var loaded))
                return loaded;
            var json = JObject.Parse(File.ReadAllText(file));
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)json["m_Script"])).First(t => t != null);
            var asset = ScriptableObject.CreateInstance(type);
            JsonConvert.PopulateObject(json.ToString(), asset);
            asset.name = Path.GetFileNameWithoutExtension(file);
            return assets[file] = asset;
        }
    }

    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        static readonly Dictionary<string, string> prefs = File.Exists(file)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static string GetString(string key) => prefs.TryGetValue(key, out var value) ? value : "";
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void Save() => File.WriteAllText(file, JsonConvert.SerializeObject(prefs));

        public static void DeleteAll()
        {
            prefs.Clear();
            Save();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene changes at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => Player.sceneToLoad = sceneBuildIndex;
    }
}
