// Stand-in of the engine's player loop (the engine is not available here): the scenes, the
// lifecycle messages, coroutines, the main-thread SynchronizationContext, and the host's own calls:
// Step() runs one frame, Run() runs frames and takes console commands between them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        sealed class SceneData
        {
            public string name;
            public readonly List<GameObject> roots = new List<GameObject>();
        }

        sealed class Messages
        {
            /// <summary>
            /// Only these ten messages are ever sent in this stub. Others that the engine sends,
            /// such as OnGUI, OnApplicationPause, OnValidate or the physics and collision messages,
            /// are never called here.
            /// </summary>
            public MethodInfo awake, onEnable, start, fixedUpdate, update, lateUpdate, onRenderObject, onDisable, onDestroy, onApplicationQuit;
            public bool any;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static readonly List<Component> live = new List<Component>();
        static readonly List<Component> startQueue = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static MainThreadContext context = new MainThreadContext();
        static Thread mainThread;
        static int nextScene = 1;
        static int dontDestroyScene;
        static BlockingCollection<string> consoleLines;
        internal static int activeScene;

        /// <summary>
        /// The lines drawn with GL in the current frame, in world space.
        /// </summary>
        public static readonly List<(Vector3 from, Vector3 to, Color color)> DrawnLines = new List<(Vector3, Vector3, Color)>();

        static Host()
        {
            activeScene = NewScene("Untitled");
            BindThread();
        }

        static void BindThread()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        // =========================================================================================
        // Scenes

        internal static int NewScene(string name)
        {
            int handle = nextScene++;
            scenes[handle] = new SceneData { name = name };
            return handle;
        }

        internal static string SceneName(int handle)
        {
            return scenes.TryGetValue(handle, out var scene) ? scene.name : null;
        }

        internal static int DontDestroyOnLoadScene
        {
            get
            {
                if (dontDestroyScene == 0)
                {
                    dontDestroyScene = NewScene("DontDestroyOnLoad");
                }
                return dontDestroyScene;
            }
        }

        internal static void AddRoot(GameObject go, int scene)
        {
            go.sceneHandle = scene;
            if (scenes.TryGetValue(scene, out var data) && !data.roots.Contains(go))
            {
                data.roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            if (scenes.TryGetValue(go.sceneHandle, out var data))
            {
                data.roots.Remove(go);
            }
            go.sceneHandle = 0;
        }

        internal static void MoveRoot(GameObject go, int scene)
        {
            RemoveRoot(go);
            AddRoot(go, scene);
        }

        internal static IEnumerable<GameObject> AllRoots()
        {
            return scenes.OrderBy(s => s.Key).SelectMany(s => s.Value.roots).Where(go => !go.isDestroyed).ToArray();
        }

        // =========================================================================================
        // Assets

        /// <summary>
        /// Makes an object an asset, as the engine's asset database holds it: a GameObject leaves its
        /// scene and gets no messages (build it inactive, so its components are not woken while it is
        /// built). With a path, Resources.Load finds it under that path.
        /// </summary>
        public static T RegisterAsset<T>(T asset, string resourcesPath = null) where T : Object
        {
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                if (go.transform.parent == null)
                {
                    RemoveRoot(go);
                }
                else
                {
                    go.transform.SetParentInternal(null, false);
                }
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject.isAsset = true;
                }
                go.SetActiveSilently();
            }
            if (resourcesPath != null)
            {
                Resources.assets[resourcesPath] = asset;
            }
            return asset;
        }

        // =========================================================================================
        // Lifecycle

        static Messages MessagesOf(Type type)
        {
            lock (messageCache)
            {
                if (!messageCache.TryGetValue(type, out var m))
                {
                    m = new Messages
                    {
                        awake = Find(type, "Awake"),
                        onEnable = Find(type, "OnEnable"),
                        start = Find(type, "Start"),
                        fixedUpdate = Find(type, "FixedUpdate"),
                        update = Find(type, "Update"),
                        lateUpdate = Find(type, "LateUpdate"),
                        onRenderObject = Find(type, "OnRenderObject"),
                        onDisable = Find(type, "OnDisable"),
                        onDestroy = Find(type, "OnDestroy"),
                        onApplicationQuit = Find(type, "OnApplicationQuit"),
                    };
                    m.any = m.awake != null || m.onEnable != null || m.start != null || m.fixedUpdate != null || m.update != null
                        || m.lateUpdate != null || m.onRenderObject != null || m.onDisable != null || m.onDestroy != null || m.onApplicationQuit != null;
                    messageCache[type] = m;
                }
                return m;
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                var method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        static void Call(Component c, MethodInfo method)
        {
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(c, null);
                if (result is IEnumerator routine && c is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Register(Component c)
        {
            if (MessagesOf(c.GetType()).any)
            {
                live.Add(c);
            }
        }

        static bool IsEnabled(Component c)
        {
            return !(c is Behaviour b) || b.enabled;
        }

        /// <summary>
        /// Awake once, then OnEnable when enabled; Start waits for the next Start pass.
        /// </summary>
        internal static void AwakeAndEnable(Component c)
        {
            Messages m = MessagesOf(c.GetType());
            if (!c.awakeCalled)
            {
                c.awakeCalled = true;
                Call(c, m.awake);
            }
            if (c.isDestroyed || !c.gameObject.activeInHierarchy || !IsEnabled(c) || c.enableCalled)
            {
                return;
            }
            c.enableCalled = true;
            Call(c, m.onEnable);
            if (m.any && !c.startCalled && !startQueue.Contains(c))
            {
                startQueue.Add(c);
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (!c.isDestroyed)
                {
                    AwakeAndEnable(c);
                }
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.enableCalled)
                {
                    c.enableCalled = false;
                    Call(c, MessagesOf(c.GetType()).onDisable);
                }
            }
            coroutines.RemoveAll(co => co.owner.gameObject == go);
            foreach (var child in go.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.isDestroyed || !b.gameObject.activeInHierarchy || !b.awakeCalled)
            {
                return;
            }
            if (b.enabled)
            {
                AwakeAndEnable(b);
            }
            else if (b.enableCalled)
            {
                b.enableCalled = false;
                Call(b, MessagesOf(b.GetType()).onDisable);
            }
        }

        static void RunStarts()
        {
            while (true)
            {
                bool started = false;
                foreach (var c in startQueue.ToArray())
                {
                    if (c.isDestroyed)
                    {
                        startQueue.Remove(c);
                    }
                    else if (c.enableCalled && !c.startCalled)
                    {
                        startQueue.Remove(c);
                        c.startCalled = true;
                        Call(c, MessagesOf(c.GetType()).start);
                        started = true;
                    }
                }
                if (!started)
                {
                    return;
                }
            }
        }

        static void Each(Func<Messages, MethodInfo> message)
        {
            foreach (var c in live.ToArray())
            {
                if (c.enableCalled && c.startCalled && !c.isDestroyed)
                {
                    Call(c, message(MessagesOf(c.GetType())));
                }
            }
        }

        // =========================================================================================
        // Coroutines

        internal static void StartCoroutine(Coroutine co)
        {
            if (!co.owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + co.owner.name + "' is inactive!");
                co.done = true;
                return;
            }
            coroutines.Add(co);
            Advance(co);
        }

        static void Advance(Coroutine co)
        {
            bool more = false;
            if (!co.owner.isDestroyed && co.owner.gameObject.activeInHierarchy)
            {
                try
                {
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (!more)
            {
                co.done = true;
                coroutines.Remove(co);
                return;
            }
            object current = co.routine.Current;
            co.atEndOfFrame = current is WaitForEndOfFrame;
            co.waitingFor = current as Coroutine ?? (current is IEnumerator nested ? co.owner.StartCoroutine(nested) : null);
            // A yielded value that is not a WaitForEndOfFrame, a Coroutine or an IEnumerator
            // always resumes the routine on the next frame, after Update, whatever it is. The
            // engine does this for null, but it holds a YieldInstruction until the point in the
            // loop or the time it asks for.
            co.resumeFrame = Time.frameCount + 1;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (!coroutines.Contains(co))
                {
                    continue;
                }
                bool ready = co.waitingFor != null ? co.waitingFor.done
                    : endOfFrame ? co.atEndOfFrame
                    : !co.atEndOfFrame && co.resumeFrame <= Time.frameCount;
                if (ready)
                {
                    co.atEndOfFrame = false;
                    co.waitingFor = null;
                    Advance(co);
                }
            }
        }

        // =========================================================================================
        // Destruction

        internal static void DestroyLater(Object obj)
        {
            if (!destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                    {
                        Deactivate(go);
                    }
                    DestroyTree(go);
                    if (go.transform.parent != null)
                    {
                        go.transform.parent.children.Remove(go.transform);
                    }
                    else
                    {
                        RemoveRoot(go);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c.enableCalled)
                    {
                        c.enableCalled = false;
                        Call(c, MessagesOf(c.GetType()).onDisable);
                    }
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.isDestroyed)
            {
                return;
            }
            foreach (var child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (var c in go.components.ToArray())
            {
                DestroyComponent(c);
            }
            go.isDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.isDestroyed)
            {
                return;
            }
            if (c.awakeCalled)
            {
                Call(c, MessagesOf(c.GetType()).onDestroy);
            }
            c.isDestroyed = true;
            live.Remove(c);
            startQueue.Remove(c);
            coroutines.RemoveAll(co => co.owner == c);
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj)
                {
                    DestroyNow(obj);
                }
            }
        }

        // =========================================================================================
        // Frames

        static void RunPosted()
        {
            for (int n = context.queue.Count; n > 0 && context.queue.TryDequeue(out var work); n--)
            {
                try
                {
                    work.callback(work.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Runs one frame: posted work, Start, FixedUpdate, Update, coroutines, LateUpdate,
        /// OnRenderObject, end of frame, destroys.
        /// </summary>
        public static void Step()
        {
            // A frame here has no physics, animation, rendering or OnGUI pass, unlike the engine's
            // player loop; only the steps below run.
            BindThread();
            Time.frameCount++;
            Input.BeginFrame();
            DrawnLines.Clear();
            RunPosted();
            RunStarts();
            // FixedUpdate runs exactly once a frame here, before Update. The engine runs it zero
            // or more times a frame, as many times as whole fixed time steps have passed.
            Each(m => m.fixedUpdate);
            Each(m => m.update);
            RunCoroutines(false);
            Each(m => m.lateUpdate);
            Each(m => m.onRenderObject);
            RunCoroutines(true);
            ProcessDestroys();
        }

        /// <summary>
        /// Runs frames at the target frame rate until Application.Quit, taking one command a line
        /// from standard input between frames; then quits as the engine does.
        /// </summary>
        public static void Run()
        {
            BindThread();
            var lines = new BlockingCollection<string>();
            consoleLines = lines;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();
            var clock = Stopwatch.StartNew();
            double waitUntil = 0;
            while (!Application.quitRequested)
            {
                double frameStart = clock.Elapsed.TotalSeconds;
                Step();
                if (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out string command))
                {
                    string[] parts = command.Trim().Split(' ');
                    if (parts[0] == "wait" && parts.Length > 1)
                    {
                        waitUntil = clock.Elapsed.TotalSeconds + double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // As the engine does with a script callback: a handler's exception is logged
                        // and the frames go on.
                        try
                        {
                            Command(command);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
                // A targetFrameRate of zero or less paces frames at 60 a second in this stub. In
                // the engine, the default of -1 lets desktop platforms run frames as fast as they
                // can.
                double frameTime = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double rest = frameStart + frameTime - clock.Elapsed.TotalSeconds;
                if (rest > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
            foreach (var c in live.ToArray())
            {
                if (c.awakeCalled && !c.isDestroyed)
                {
                    Call(c, MessagesOf(c.GetType()).onApplicationQuit);
                }
            }
            foreach (var root in AllRoots())
            {
                DestroyNow(root);
            }
        }

        /// <summary>
        /// The next line of standard input (the queue Run reads from); "" when there is none.
        /// </summary>
        internal static string ReadLine()
        {
            if (consoleLines == null)
            {
                return Console.In.ReadLine() ?? "";
            }
            return consoleLines.TryTake(out string line, Timeout.Infinite) ? line : "";
        }

        /// <summary>
        /// Destroys every object and clears the scenes, the assets and the host's state, so a new
        /// program can be built in this process. Work still posted to the old main-thread context
        /// never runs.
        /// </summary>
        public static void Reset()
        {
            // Objects kept across scenes go last, so the others' OnDestroy still finds them.
            foreach (var root in AllRoots().OrderBy(go => go.sceneHandle == dontDestroyScene))
            {
                DestroyNow(root);
            }
            scenes.Clear();
            live.Clear();
            startQueue.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            context = new MainThreadContext();
            BindThread();
            dontDestroyScene = 0;
            activeScene = NewScene("Untitled");
            Resources.assets.Clear();
            Application.Reset();
            Screen.SetResolution(1920, 1080, true);
            Input.Reset();
            consoleLines = null;
            Sentry.Unity.SentryUnity.Reset();
            Unity.Services.Core.UnityServices.Reset();
            Unity.Services.Analytics.AnalyticsService.Instance.Reset();
            MireVio.WELRONORDisplaySystem.Reset();
            PlayerPrefs.Reset();
        }

        // =========================================================================================
        // Commands

        /// <summary>
        /// One console command: click, set, drag, key, mouse, scroll, ui on|off, quit.
        /// </summary>
        public static void Command(string line)
        {
            string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }
            string Rest(int skipEnd) => string.Join(" ", parts.Skip(1).Take(parts.Length - 1 - skipEnd));
            float Number(int index) => float.Parse(parts[index], CultureInfo.InvariantCulture);
            switch (parts[0])
            {
                case "click":
                    Click(FindTarget(Rest(0)));
                    break;
                case "set":
                    Set(FindTarget(Rest(1)), parts[parts.Length - 1]);
                    break;
                case "drag":
                    Drag(FindTarget(Rest(2)), new Vector2(Number(parts.Length - 2), Number(parts.Length - 1)));
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1]));
                    break;
                case "mouse":
                    Input.SetMouse(new Vector3(Number(1), Number(2), 0), parts.Skip(3).Select(int.Parse));
                    break;
                case "scroll":
                    Input.Scroll(Number(1));
                    break;
                case "ui":
                    Input.pointerOverUI = parts[1] == "on";
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Debug.LogWarning("Unknown command: " + line);
                    break;
            }
        }

        static GameObject FindTarget(string name)
        {
            GameObject go = GameObject.Find(name);
            if (go == null)
            {
                Debug.LogWarning("No active object named " + name);
            }
            return go;
        }

        static void Click(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            if (go.GetComponent<Button>() is Button button && button.IsInteractable())
            {
                button.onClick.Invoke();
            }
            else if (go.GetComponent<Toggle>() is Toggle toggle && toggle.IsInteractable())
            {
                toggle.isOn = !toggle.isOn;
            }
        }

        static void Set(GameObject go, string value)
        {
            if (go == null)
            {
                return;
            }
            if (go.GetComponent<Slider>() is Slider slider && slider.IsInteractable())
            {
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (go.GetComponent<Toggle>() is Toggle toggle && toggle.IsInteractable())
            {
                toggle.isOn = bool.Parse(value);
            }
            else if (go.GetComponent<Dropdown>() is Dropdown dropdown && dropdown.IsInteractable())
            {
                dropdown.value = int.Parse(value);
            }
        }

        /// <summary>
        /// A whole drag in one command: begin, drag by the delta, end; the pointer moves with it.
        /// </summary>
        static void Drag(GameObject go, Vector2 delta)
        {
            if (go == null)
            {
                return;
            }
            var data = new PointerEventData(EventSystem.current);
            // In this stub, only handlers on this object itself get the drag, and begin, drag and
            // end all come in one call. The engine's EventSystem spreads a drag over frames, sends
            // OnInitializePotentialDrag first, and gives each event to the nearest object up the
            // hierarchy that has a handler for it.
            foreach (var handler in go.GetComponents<IBeginDragHandler>())
            {
                handler.OnBeginDrag(data);
            }
            Input.SetMouse(Input.mousePosition + (Vector3)delta, Enumerable.Empty<int>());
            data.delta = delta;
            foreach (var handler in go.GetComponents<IDragHandler>())
            {
                handler.OnDrag(data);
            }
            foreach (var handler in go.GetComponents<IEndDragHandler>())
            {
                handler.OnEndDrag(data);
            }
        }
    }
}
