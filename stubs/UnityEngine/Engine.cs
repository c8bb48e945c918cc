// Stand-in for the engine's player loop (UnityEngine): the host (the example or a test) calls
// Engine.Step to run one frame in the engine's order, with lifecycle messages found by name,
// coroutines, delayed destruction and Instantiate. Time, Screen, Debug and Application live
// here too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_messages = new Dictionary<string, MethodInfo>();
        static bool s_inEndOfFrame;

        /// <summary>Destroys every object and starts time, input and physics afresh.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray()) if (go.m_transform.parent == null) DestroyNow(go);
            s_objects.Clear(); s_coroutines.Clear(); s_toDestroy.Clear();
            Time.time = 0; Time.deltaTime = 0; Time.timeScale = 1; Time.frameCount = 0;
            Input.Reset(); Physics.Reset(); Application.loadedLevel = -1;
            Screen.dpi = 0;
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.deltaTime = dt * Time.timeScale;
            Time.fixedDeltaTime = Time.deltaTime;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            Input.NextFrame();

            foreach (MonoBehaviour mb in Live()) EnsureStarted(mb);
            foreach (MonoBehaviour mb in Live()) if (IsLive(mb)) Send(mb, "FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            foreach (MonoBehaviour mb in Live()) if (IsLive(mb)) { EnsureStarted(mb); Send(mb, "Update"); }
            RunCoroutines(false);
            foreach (Animator a in AllComponents().OfType<Animator>()) a.Advance(Time.deltaTime);
            foreach (NavMeshAgent a in AllComponents().OfType<NavMeshAgent>()) a.Advance(Time.deltaTime);
            foreach (MonoBehaviour mb in Live()) if (IsLive(mb)) Send(mb, "LateUpdate");
            foreach (Camera cam in AllComponents().OfType<Camera>().Where(c => c.enabled).ToArray())
            {
                foreach (MonoBehaviour mb in cam.gameObject.GetComponents<MonoBehaviour>()) if (IsLive(mb)) Send(mb, "OnPreRender");
                foreach (MonoBehaviour mb in cam.gameObject.GetComponents<MonoBehaviour>()) if (IsLive(mb)) Send(mb, "OnPostRender");
            }
            RunCoroutines(true);
            foreach (var d in s_toDestroy.ToArray())
                if (d.Value <= Time.time) { s_toDestroy.Remove(d); DestroyNow(d.Key); }
        }

        /// <summary>Runs frames of dt until the given game time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            float end = Time.time + seconds - dt * 0.5f;
            while (Time.time < end) Step(dt);
        }

        /// <summary>Runs frames until the condition holds; false when it did not within maxSeconds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float dt = 1f / 60f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Step(dt);
            }
            return true;
        }

        internal static void Register(GameObject go) { s_objects.Add(go); }
        internal static IEnumerable<GameObject> AllGameObjects() { return s_objects.Where(g => !g.m_destroyed).ToArray(); }
        internal static Component[] AllComponents()
        {
            return s_objects.Where(g => g.activeInHierarchy).SelectMany(g => g.m_components).Where(c => !c.m_destroyed).ToArray();
        }
        static MonoBehaviour[] Live() { return AllComponents().OfType<MonoBehaviour>().Where(IsLive).ToArray(); }
        static bool IsLive(MonoBehaviour mb) { return !mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.m_started || !IsLive(mb)) return;
            mb.m_started = true;
            Send(mb, "Start");
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (s_messages.TryGetValue(key, out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(mi => mi.Name == name);
            return s_messages[key] = m;
        }

        /// <summary>Calls the script's message by name; an IEnumerator result runs as a coroutine.</summary>
        static void Send(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMessage(mb.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
                if (r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Physics messages reach disabled scripts too, as in the engine.</summary>
        internal static void SendToObject(GameObject go, string name, params object[] args)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) if (!mb.m_destroyed && go.activeInHierarchy) Send(mb, name, args);
        }

        internal static void ComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || !c.gameObject.activeInHierarchy) return;
            mb.m_awoken = true;
            Send(mb, "Awake");
            if (IsLive(mb)) Send(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                if (nowActive)
                {
                    if (!mb.m_awoken) { mb.m_awoken = true; Send(mb, "Awake"); }
                    if (IsLive(mb)) Send(mb, "OnEnable");
                }
                else
                {
                    if (mb.enabled) Send(mb, "OnDisable");
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
                if (child.gameObject.m_activeSelf) ActiveChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            var mb = b as MonoBehaviour;
            if (mb != null) Send(mb, enabled ? "OnEnable" : "OnDisable");
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            owner.m_coroutines.Add(c);
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; c.m_stack.Clear(); }
                if (c.m_done) break;
                if (!moved)
                {
                    if (c.m_stack.Count > 0) c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                c.m_waitFor = y;
                if (y is IEnumerator) { c.m_stack.Push((IEnumerator)y); continue; }
                var child = y as Coroutine;
                if (child != null)
                {
                    if (child.m_done) continue;
                    child.m_waitingParent = c;
                    return;
                }
                if (y is WaitForSeconds) c.m_resumeAt = Time.time + ((WaitForSeconds)y).m_seconds;
                c.m_resumeFrame = Time.frameCount + (y is WaitForEndOfFrame && !s_inEndOfFrame ? 0 : 1);
                return;
            }
            Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            c.m_owner.m_coroutines.Remove(c);
            s_coroutines.Remove(c);
            Coroutine parent = c.m_waitingParent;
            c.m_waitingParent = null;
            if (parent != null && !parent.m_done) Advance(parent);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            s_inEndOfFrame = endOfFrame;
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done) { Finish(c); continue; }
                if (c.m_waitFor is Coroutine || (c.m_waitFor is WaitForEndOfFrame) != endOfFrame) continue;
                if (c.m_resumeFrame > Time.frameCount) continue;
                if (c.m_waitFor is WaitForSeconds && Time.time < c.m_resumeAt) continue;
                if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy) { c.m_done = true; Finish(c); continue; }
                Advance(c);
            }
            s_inEndOfFrame = false;
        }

        // ---- destruction and copies ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            s_toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.m_transform.m_children.ToArray()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.m_components.ToArray()) DestroyComponent(c, active);
                if (go.m_transform.parent != null) go.m_transform.parent.m_children.Remove(go.m_transform);
                go.m_destroyed = true;
                s_objects.Remove(go);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                DestroyComponent(comp, comp.gameObject.activeInHierarchy);
                comp.gameObject.m_components.Remove(comp);
                return;
            }
            obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (active && mb.enabled) Send(mb, "OnDisable");
                if (mb.m_awoken) Send(mb, "OnDestroy");
                mb.StopAllCoroutines();
            }
            c.m_destroyed = true;
        }

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var srcGo = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            root.transform.position = position ?? srcGo.transform.position;
            root.transform.rotation = rotation ?? srcGo.transform.rotation;
            foreach (Object o in map.Values) Remap(o, map);
            if (srcGo.m_activeSelf) { root.m_activeSelf = true; ActiveChanged(root, true); }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.m_activeSelf = false;
            map[src] = go;
            map[src.m_transform] = go.m_transform;
            go.m_transform.localPosition = src.m_transform.localPosition;
            go.m_transform.localRotation = src.m_transform.localRotation;
            go.m_transform.localScale = src.m_transform.localScale;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)c.CloneShallow();
                copy.Attach(go);
                copy.CopyState(c);
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.m_transform.m_children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.m_transform.SetParent(go.m_transform, false);
                cc.m_activeSelf = child.gameObject.m_activeSelf;
            }
            return go;
        }

        static void Remap(Object o, Dictionary<Object, Object> map)
        {
            if (!(o is Component) || o is Transform) return;
            for (Type t = o.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(o) as Object;
                    Object mapped;
                    if (!ReferenceEquals(v, null) && map.TryGetValue(v, out mapped)) f.SetValue(o, mapped);
                }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>Set by the host; 0 when the screen reports none.</summary>
        public static float dpi { get; set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string message)
        {
            Console.WriteLine("[" + type + "] " + message);
            Application.Raise(message, type);
        }
        public static void Log(object message) { Write(LogType.Log, message + ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, message + ""); }
        public static void LogError(object message) { Write(LogType.Error, message + ""); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.ToString()); }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string message, LogType type) { var h = logMessageReceived; if (h != null) h(message, "", type); }

        /// <summary>The level last asked for, or -1.</summary>
        public static int loadedLevel { get; internal set; } = -1;
        public static void LoadLevel(int index) { loadedLevel = index; }
    }
}
