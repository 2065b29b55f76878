// Stand-in for the Unity player's loop: [RuntimeInitializeOnLoadMethod] by load type, the first scene's load,
// MonoBehaviour messages in Unity's order (with [DefaultExecutionOrder]), coroutines, deferred Destroy,
// and Application.Quit(code) ending the run after Application.wantsToQuit. A fixed ~60 fps real-time loop;
// UNITY_PLAYER_FAST=1 runs frames back to back (for tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal float ResumeAt = -1;
        internal int SteppedFrame;
        internal bool EndOfFrame, Done;
        internal Coroutine WaitFor;
        internal AsyncOperation WaitOp;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { Owner = owner; Root = root; m_Stack.Push(root); }
        internal void Stop() { Done = true; Owner?.m_Coroutines.Remove(this); }
        internal bool Ready => !Done && SteppedFrame < Time.frameCount && !EndOfFrame && (WaitFor == null || WaitFor.Done) && (WaitOp == null || WaitOp.isDone) && (ResumeAt < 0 || Time.time >= ResumeAt);
        internal void Step()
        {
            ResumeAt = -1; EndOfFrame = false; WaitFor = null; WaitOp = null; SteppedFrame = Time.frameCount;
            while (!Done)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: ResumeAt = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: EndOfFrame = true; return;
                    case Coroutine c: if (!c.Done) WaitFor = c; return;
                    case AsyncOperation op: WaitOp = op; return;
                    case IEnumerator nested: m_Stack.Push(nested); continue;
                    default: return;
                }
            }
        }
    }

    public static partial class PlayerLoop
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> s_Orders = new Dictionary<Type, int>();
        static bool s_Running;
        static float s_FixedTime;

        internal static IEnumerable<GameObject> Objects => s_Objects.Where(g => !g.m_Destroyed).ToArray();

        internal static void Register(GameObject g) => s_Objects.Add(g);
        internal static void Unregister(GameObject g) => s_Objects.Remove(g);

        internal static IEnumerable<Object> Live(Type type, bool includeInactive)
        {
            var objs = s_Objects.Where(g => !g.m_Destroyed && (includeInactive || g.activeInHierarchy)).ToArray();
            if (typeof(GameObject).IsAssignableFrom(type)) return objs.Where(type.IsInstanceOfType);
            return objs.SelectMany(g => g.m_Components.ToArray()).Where(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        }

        internal static MethodInfo Find(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                return s_Methods[(type, name)] = m;
            }
        }

        /// <summary>Calls a message method by name (Unity's SendMessage rules); exceptions are logged like Unity's.</summary>
        internal static object Send(Object target, string name, object arg)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                var result = m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
                if (result is IEnumerator e && target is MonoBehaviour mb && mb.gameObject != null && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            return null;
        }

        static int OrderOf(Type t)
        {
            if (!s_Orders.TryGetValue(t, out var o)) s_Orders[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Canvas canvas) canvas.SyncScreen();
            if (c is MonoBehaviour mb)
            {
                mb.m_Order = OrderOf(mb.GetType());
                int i = s_Behaviours.Count;
                while (i > 0 && s_Behaviours[i - 1].m_Order > mb.m_Order) i--;
                s_Behaviours.Insert(i, mb);
                Sync(mb);
            }
        }

        internal static void EnabledChanged(Behaviour b) { if (b is MonoBehaviour mb) Sync(mb); }

        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            foreach (var t in g.transform.Walk().ToArray())
                foreach (var c in t.gameObject.m_Components.ToArray())
                    if (c is MonoBehaviour mb) Sync(mb);
        }

        /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's activity.</summary>
        static void Sync(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.gameObject == null || !s_Behaviours.Contains(mb)) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.m_Awoken) { mb.m_Awoken = true; Send(mb, "Awake", null); if (mb.m_Destroyed) return; }
            bool want = active && mb.enabled && !mb.m_Destroyed;
            if (want && !mb.m_OnEnabled) { mb.m_OnEnabled = true; Send(mb, "OnEnable", null); }
            else if (!want && mb.m_OnEnabled) { mb.m_OnEnabled = false; Send(mb, "OnDisable", null); }
            if (!active) mb.StopAllCoroutines();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            owner.m_Coroutines.Add(c);
            s_Coroutines.Add(c);
            c.Step();
            return c;
        }


        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!s_Running && delay <= 0) { DestroyNow(obj); return; }
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject g)
            {
                var tree = g.transform.Walk().ToArray();
                var behaviours = tree.SelectMany(t => t.gameObject.m_Components.OfType<MonoBehaviour>().ToArray()).ToArray();
                foreach (var mb in behaviours) if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Send(mb, "OnDisable", null); }
                foreach (var mb in behaviours) if (mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnDestroy", null);
                g.transform.parent?.Children.Remove(g.transform);
                foreach (var t in tree)
                {
                    foreach (var c in t.gameObject.m_Components) Forget(c);
                    t.gameObject.m_Destroyed = true;
                    s_Objects.Remove(t.gameObject);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Send(mb, "OnDisable", null); }
                    if (mb.m_Awoken) Send(mb, "OnDestroy", null);
                }
                c.gameObject?.m_Components.Remove(c);
                Forget(c);
            }
            else
            {
                if (obj is ScriptableObject) { Send(obj, "OnDisable", null); Send(obj, "OnDestroy", null); }
                obj.m_Destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); s_Behaviours.Remove(mb); }
        }

        static IEnumerable<MonoBehaviour> Running() => s_Behaviours.ToArray().Where(b => b.isActiveAndEnabled);

        /// <summary>Runs the player over the game scripts assembly until Application.Quit; returns the quit code.</summary>
        public static int Run(Assembly game)
        {
            s_Running = true;
            Application.s_QuitCode = null;
            Time.Begin();
            var inits = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToArray();
            void RunInits(RuntimeInitializeLoadType type)
            {
                foreach (var (m, a) in inits.Where(x => x.a.loadType == type))
                {
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
            }
            RunInits(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInits(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInits(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInits(RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManagement.SceneManager.LoadFirstScene();
            RunInits(RuntimeInitializeLoadType.AfterSceneLoad);

            bool fast = Environment.GetEnvironmentVariable("UNITY_PLAYER_FAST") == "1";
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double next = 0;
            while (true)
            {
                Frame();
                if (Application.s_QuitCode.HasValue && Application.ConfirmQuit()) break;
                if (fast) continue;
                next += 1.0 / 60.0;
                var wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
                else if (wait < -0.25) next = clock.Elapsed.TotalSeconds;
            }
            int code = Application.s_QuitCode.Value;
            foreach (var mb in s_Behaviours.ToArray()) if (!mb.m_Destroyed && mb.m_Awoken) Send(mb, "OnApplicationQuit", null);
            Application.RaiseQuitting();
            foreach (var g in s_Objects.Where(o => o.transform.parent == null).ToArray()) DestroyNow(g);
            try { PlayerPrefs.Save(); } catch (Exception e) { Debug.LogException(e); }
            s_Running = false;
            return code;
        }

        /// <summary>One frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, deferred Destroy.</summary>
        internal static void Frame()
        {
            Time.NextFrame();
            foreach (Canvas c in Live(typeof(Canvas), false).ToArray()) c.SyncScreen();
            foreach (var mb in Running().Where(b => !b.m_Started).ToArray())
                if (mb.isActiveAndEnabled && !mb.m_Started) { mb.m_Started = true; Send(mb, "Start", null); }
            while (s_FixedTime + Time.fixedDeltaTime <= Time.time)
            {
                s_FixedTime += Time.fixedDeltaTime;
                foreach (var mb in Running()) if (mb.m_Started && mb.isActiveAndEnabled) Send(mb, "FixedUpdate", null);
            }
            foreach (var mb in Running()) if (mb.m_Started && mb.isActiveAndEnabled) Send(mb, "Update", null);
            StepCoroutines(false);
            foreach (var mb in Running()) if (mb.m_Started && mb.isActiveAndEnabled) Send(mb, "LateUpdate", null);
            Event.s_Current = new Event { type = EventType.Layout };
            foreach (var mb in Running()) if (mb.m_Started && mb.isActiveAndEnabled && Find(mb.GetType(), "OnGUI") != null) { GUI.Reset(); Send(mb, "OnGUI", null); }
            Event.s_Current = new Event { type = EventType.Repaint };
            foreach (var mb in Running()) if (mb.m_Started && mb.isActiveAndEnabled && Find(mb.GetType(), "OnGUI") != null) { GUI.Reset(); Send(mb, "OnGUI", null); }
            StepCoroutines(true);
            foreach (var d in s_PendingDestroy.ToArray())
                if (d.Value <= Time.time) { s_PendingDestroy.Remove(d); DestroyNow(d.Key); }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.Done || c.Owner == null || c.Owner.m_Destroyed) { s_Coroutines.Remove(c); continue; }
                if (endOfFrame ? c.EndOfFrame : c.Ready) c.Step();
                if (c.Done) s_Coroutines.Remove(c);
            }
        }
    }
}
