// Stand-in for the Unity engine's player loop: it runs the scripts the way Unity does.
// Scene loading (Awake and OnEnable once the scene is built), Start before the first Update, Update,
// FixedUpdate with the physics step, coroutines, Destroy at the end of the frame, Instantiate with
// references remapped into the clone, and simulated time. The host program (player/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        static List<GameObject> objects = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static int loadingDepth;
        static float fixedAccum;
        static List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();

        /// <summary>Seconds of game time one frame lasts.</summary>
        public static float FrameSeconds = 1f / 30f;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;
        /// <summary>Called once per fixed step after FixedUpdate (the physics stand-in hooks in here).</summary>
        public static event Action PhysicsStep;

        /// <summary>Forgets every object, coroutine and timer: a fresh start of the program.</summary>
        public static void Reset()
        {
            // The old scene's objects are gone, so references kept to them compare equal to null.
            foreach (var go in objects) go.OnDestroyedByEngine();
            objects = new List<GameObject>();
            coroutines = new List<Coroutine>();
            destroyQueue = new List<KeyValuePair<Object, float>>();
            timers = new List<KeyValuePair<float, Action>>();
            loadingDepth = 0;
            fixedAccum = 0;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            PhysicsStep = null;
            Physics2D.Unhook();
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        public static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed).ToList(); }

        /// <summary>Makes a UI object (with a RectTransform), as Unity's UI menu does.</summary>
        public static GameObject NewUiObject(string name, Transform parent, params Type[] types)
        {
            var go = new GameObject(name, true, null);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var t in types) go.AddComponent(t);
            return go;
        }

        /// <summary>While a scene loads, no lifecycle call runs; EndScene then wakes every active object.</summary>
        public static void BeginScene() { loadingDepth++; }
        public static void EndScene()
        {
            if (--loadingDepth > 0) return;
            foreach (var go in objects.ToList())
            {
                if (go.transform.parent == null) RefreshActivation(go, true);
            }
        }

        // ---- lifecycle ----
        internal static void OnComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || loadingDepth > 0 || !c.gameObject.activeInHierarchy) return;
            wake(mb);
        }

        static void wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                CallMessage(mb, "Awake");
            }
            if (mb.enabled && !mb.enableCalled && mb.gameObject.activeInHierarchy && !mb.destroyed)
            {
                mb.enableCalled = true;
                CallMessage(mb, "OnEnable");
            }
        }

        static void sleep(MonoBehaviour mb)
        {
            if (mb.enableCalled)
            {
                mb.enableCalled = false;
                CallMessage(mb, "OnDisable");
            }
        }

        internal static void RefreshActivation(GameObject go) { RefreshActivation(go, false); }
        static void RefreshActivation(GameObject go, bool force)
        {
            if (loadingDepth > 0 || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now != go.wasActiveInHierarchy || (force && now))
            {
                go.wasActiveInHierarchy = now;
                foreach (var c in go.components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (now) wake(mb);
                    else { sleep(mb); StopAll(mb); }
                }
            }
            foreach (var ch in go.transform.children.ToList()) RefreshActivation(ch.gameObject, force);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || loadingDepth > 0 || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) wake(mb); else sleep(mb);
        }

        static MethodInfo findMethod(Type t, string name)
        {
            MethodInfo m;
            if (methodCache.TryGetValue((t, name), out m)) return m;
            for (var ty = t; ty != null && ty != typeof(MonoBehaviour); ty = ty.BaseType)
            {
                m = ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name);
                if (m != null) break;
            }
            methodCache[(t, name)] = m;
            return m;
        }

        public static bool HasMessage(MonoBehaviour mb, string name) { return findMethod(mb.GetType(), name) != null; }

        /// <summary>Calls a message by name as Unity does: an exception is logged and the frame goes on.
        /// An IEnumerator result is started as a coroutine.</summary>
        public static object CallMessage(MonoBehaviour mb, string name, params object[] args)
        {
            var m = findMethod(mb.GetType(), name);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                var res = m.Invoke(mb, ps.Length == 0 ? null : args.Take(ps.Length).ToArray());
                if (res is IEnumerator e) return mb.StartCoroutine(e);
                return res;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
                return null;
            }
        }

        /// <summary>Sends a message to every active, enabled script on a GameObject.</summary>
        public static void SendMessage(GameObject go, string name, params object[] args)
        {
            foreach (var c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled && !mb.destroyed) CallMessage(mb, name, args);
            }
        }

        /// <summary>Collision and trigger messages reach disabled scripts too, as in Unity.</summary>
        internal static void SendPhysicsMessage(GameObject go, string name, object arg)
        {
            foreach (var c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && mb.awoken && go.activeInHierarchy && !mb.destroyed) CallMessage(mb, name, arg);
            }
        }

        static List<MonoBehaviour> liveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components) if (c is MonoBehaviour mb && mb.enabled && mb.awoken && !mb.destroyed) list.Add(mb);
            }
            return list;
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            // A network answer takes real time: while one is awaited, game time keeps pace with it.
            if (WWW.Pending > 0) System.Threading.Thread.Sleep((int)(FrameSeconds * 1000));
            Time.Advance(FrameSeconds);
            foreach (var mb in liveBehaviours())
            {
                if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed) { mb.started = true; CallMessage(mb, "Start"); }
            }
            fixedAccum += FrameSeconds * Time.timeScale;
            while (fixedAccum >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccum -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                foreach (var mb in liveBehaviours()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) CallMessage(mb, "FixedUpdate");
                PhysicsStep?.Invoke();
                Time.inFixedStep = false;
            }
            foreach (var mb in liveBehaviours()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) CallMessage(mb, "Update");
            runCoroutines();
            runTimers();
            foreach (var mb in liveBehaviours()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) CallMessage(mb, "LateUpdate");
            processDestroyQueue();
            Input.EndFrame();
        }

        /// <summary>Runs frames for the given seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        /// <summary>Runs an action after the given unscaled seconds (how the service stand-ins answer later).</summary>
        public static void Later(float seconds, Action a) { timers.Add(new KeyValuePair<float, Action>(Time.realtimeSinceStartup + seconds, a)); }
        static void runTimers()
        {
            var due = timers.Where(t => t.Key <= Time.realtimeSinceStartup).ToList();
            timers.RemoveAll(t => t.Key <= Time.realtimeSinceStartup);
            foreach (var t in due)
            {
                try { t.Value(); } catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c) { if (c != null) { c.done = true; coroutines.Remove(c); } }
        internal static void StopCoroutine(MonoBehaviour mb, IEnumerator e)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)mb && c.stack.Contains(e)).ToList()) StopCoroutine(c);
        }
        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (var c in coroutines.Where(c => ReferenceEquals(c.owner, mb)).ToList()) StopCoroutine(c);
        }

        static bool ready(Coroutine c)
        {
            var w = c.waitingOn;
            if (w == null) return true;
            if (w is WaitForSeconds ws) return Time.time >= ws.until;
            if (w is Coroutine co) return co.done;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            return true;
        }

        static void runCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { StopCoroutine(c); continue; }
                if (c.startedFrame == Time.frameCount && c.waitingOn == null) continue;
                if (ready(c)) step(c);
            }
        }

        static void step(Coroutine c)
        {
            c.startedFrame = Time.frameCount;
            while (c.stack.Count > 0 && !c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    more = false;
                    c.stack.Clear();
                    break;
                }
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds ws) ws.until = Time.time + ws.seconds;
                c.waitingOn = y;
                return;
            }
            c.done = true;
            coroutines.Remove(c);
        }

        // ---- destruction ----
        internal static void Destroy(Object o, float t)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }

        static void processDestroyQueue()
        {
            var due = destroyQueue.Where(p => p.Value <= Time.time).ToList();
            destroyQueue.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var ch in go.transform.children.ToList()) DestroyNow(ch.gameObject);
                foreach (var c in go.components.ToList()) if (c is MonoBehaviour mb) endBehaviour(mb);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.OnDestroyedByEngine();
                objects.Remove(go);
            }
            else if (o is Component comp)
            {
                if (comp is MonoBehaviour mb) endBehaviour(mb);
                comp.gameObject.components.Remove(comp);
                comp.OnDestroyedByEngine();
            }
            else o.OnDestroyedByEngine();
        }

        static void endBehaviour(MonoBehaviour mb)
        {
            sleep(mb);
            StopAll(mb);
            if (mb.awoken) CallMessage(mb, "OnDestroy");
            mb.destroyed = true;
        }

        // ---- Instantiate ----
        internal static Transform TransformOf(Object o)
        {
            return o is GameObject g ? g.transform : o is Component c ? c.transform : null;
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays)
        {
            // Anything that is neither a GameObject nor a Component comes back as the very same
            // instance here. Unity's Instantiate would return a new copy of any Object.
            if (!(original is GameObject) && !(original is Component)) return original;
            var srcGo = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            BeginScene();
            var copy = cloneTree(srcGo, map);
            copy.name = srcGo.name + "(Clone)";
            copy.transform.SetParent(parent, worldStays);
            foreach (var pair in map.ToList()) if (pair.Key is Component sc) copyFields(sc, (Component)pair.Value, map);
            loadingDepth--;
            copy.wasActiveInHierarchy = false;
            RefreshActivation(copy, true);
            return map[original];
        }

        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform, null);
            dst.activeSelfFlag = src.activeSelfFlag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = dst;
                dst.components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in src.transform.children)
            {
                var cc = cloneTree(ch.gameObject, map);
                cc.transform.SetParent(dst.transform, false);
            }
            return dst;
        }

        static readonly HashSet<string> engineFields = new HashSet<string> { "parentT", "children", "go", "awoken", "started", "enableCalled", "destroyed", "destroyPending", "instanceId" };

        static void copyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(EngineHost).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineFields.Contains(f.Name) || f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engineType && !serializable(f.FieldType)) continue;
                    f.SetValue(dst, remap(f.GetValue(src), map));
                }
            }
        }

        static bool serializable(Type t)
        {
            // Any struct counts as copyable here. Unity serializes a custom struct only when it
            // carries the Serializable attribute, so such fields would not be carried into a Unity
            // clone.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType) return true;
            if (t.IsArray) return serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0]);
            return t.GetCustomAttribute<SerializableAttribute>() != null;
        }

        /// <summary>
        /// Only Object references, arrays of them and generic lists are rebuilt. Any other
        /// reference, such as an instance of a Serializable class, is returned as is, so the clone
        /// shares it with the original. Unity's Instantiate gives the clone its own copy of such a
        /// field.
        /// </summary>
        static object remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) { Object n; return map.TryGetValue(o, out n) ? n : o; }
            if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(remap(na.GetValue(i), map), i);
                return na;
            }
            // This is a shallow copy, so class instances held in the array stay shared between
            // original and clone, unlike Unity, where they are copied.
            if (v is Array pa) return pa.Clone();
            if (v is IList l && v.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) nl.Add(remap(e, map));
                return nl;
            }
            return v;
        }
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal bool done;
        internal int startedFrame;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
