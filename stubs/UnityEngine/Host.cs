// Stand-in for UnityEngine (Unity engine): the player loop, object lifecycle, cloning and the host's control of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        static Host()
        {
            Engine.EnsureContext();
        }

        public static event Action NetworkTick;

        public static void Reset()
        {
            Engine.EnsureContext();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.transform.parentT == null)
                {
                    Engine.Kill(go);
                }
            }
            Engine.objects.Clear();
            Engine.coroutines.Clear();
            Engine.destroyQueue.Clear();
            Engine.pendingWake.Clear();
            Engine.buildDepth = 0;
            Engine.assetDepth = 0;
            lock (Engine.posted)
            {
                Engine.posted.Clear();
            }
            DG.Tweening.TweenRunner.tweens.Clear();
            Input.Clear();
            Resources.assets.Clear();
            Engine.ignored.Clear();
            Engine.contacts.Clear();
            Engine.time = 0;
            Engine.frameCount = 0;
            Random.InitState(0);
        }

        public static void RegisterScene(Action build) => SceneManagement.SceneManager.scenes.Add(build);

        public static void Build(Action build)
        {
            Engine.EnsureContext();
            Engine.buildDepth++;
            try
            {
                build();
            }
            finally
            {
                Engine.EndBuild();
            }
            if (Engine.buildDepth == 0)
            {
                Engine.Pump();
            }
        }

        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            Engine.assetDepth++;
            try
            {
                GameObject root = new GameObject(name);
                build?.Invoke(root);
                return root;
            }
            finally
            {
                Engine.assetDepth--;
            }
        }

        public static void Frame()
        {
            Engine.EnsureContext();
            Engine.frameCount++;
            Engine.time += Time.deltaTime;
            foreach (MonoBehaviour mb in Engine.LiveBehaviours())
            {
                if (mb.enabledCalled && !mb.started && !mb.destroyed && !Engine.Dying(mb))
                {
                    mb.started = true;
                    if (Engine.Call(mb, "Start") is IEnumerator routine)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
            try
            {
                NetworkTick?.Invoke();
            }
            catch (Exception e)
            {
                Engine.LogException(e);
            }
            Engine.PhysicsStep();
            foreach (MonoBehaviour mb in Engine.LiveBehaviours())
            {
                if (mb.started && mb.enabledCalled && !mb.destroyed && !Engine.Dying(mb))
                {
                    Engine.Call(mb, "Update");
                }
            }
            Engine.RunCoroutines();
            Engine.Pump();
            DG.Tweening.TweenRunner.Step();
            Engine.ProcessDestroys();
        }
    }

    internal static partial class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> pendingWake = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, double time)> destroyQueue = new List<(Object, double)>();
        internal static readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();
        internal static int buildDepth;
        internal static int assetDepth;
        internal static double time;
        internal static int frameCount;
        static readonly EngineContext context = new EngineContext();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        sealed class EngineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted)
                {
                    posted.Enqueue((d, state));
                }
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;
        }

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != context)
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        internal static void Pump()
        {
            EnsureContext();
            int n;
            lock (posted)
            {
                n = posted.Count;
            }
            for (int i = 0; i < n; i++)
            {
                (SendOrPostCallback d, object state) item;
                lock (posted)
                {
                    if (posted.Count == 0)
                    {
                        return;
                    }
                    item = posted.Dequeue();
                }
                try
                {
                    item.d(item.state);
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }
        }

        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            string trace = e.StackTrace ?? "";
            int nl = trace.IndexOf('\n');
            // Only the first line of the stack trace is kept and logged through Debug.LogError,
            // where Unity logs an uncaught exception from a script callback with its whole trace.
            Debug.LogError(e.GetType().Name + ": " + e.Message + " (" + (nl > 0 ? trace.Substring(0, nl) : trace).Trim() + ")");
        }

        // Lifecycle messages, found by reflection on the runtime type and its bases (private too).
        internal static MethodInfo FindMethod(Type type, string name, Type arg)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            Type[] args = arg == null ? Type.EmptyTypes : new[] { arg };
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (found != null)
                {
                    break;
                }
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static object Call(Component c, string name, object arg = null)
        {
            if (!(c is MonoBehaviour))
            {
                return null;
            }
            // The only argument type looked up is Collider, so a message that takes a Collision or
            // Collider2D is never found here, whereas Unity matches each message by its own
            // parameter type.
            MethodInfo m = FindMethod(c.GetType(), name, arg == null ? null : typeof(Collider));
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(c, arg == null ? null : new[] { arg });
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
            {
                if (!go.isAsset)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is MonoBehaviour mb)
                        {
                            list.Add(mb);
                        }
                    }
                }
            }
            return list;
        }

        internal static T[] Find<T>(bool includeInactive) where T : Object
        {
            List<T> list = new List<T>();
            foreach (GameObject go in objects)
            {
                if (go.isAsset || go.destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (go is T g)
                {
                    list.Add(g);
                }
                foreach (Component c in go.components)
                {
                    if (c is T t)
                    {
                        list.Add(t);
                    }
                }
            }
            return list.ToArray();
        }

        // Waking: Awake once, OnEnable/OnDisable on each change of active-and-enabled.
        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (go.isAsset)
            {
                return;
            }
            if (buildDepth > 0)
            {
                c.pending = true;
                pendingWake.Add(c);
                return;
            }
            if (go.activeInHierarchy)
            {
                Wake(c);
                if (go.activeInHierarchy)
                {
                    Enable(c);
                }
            }
        }

        internal static void EndBuild()
        {
            buildDepth--;
            if (buildDepth > 0)
            {
                return;
            }
            List<Component> list = new List<Component>(pendingWake);
            pendingWake.Clear();
            foreach (Component c in list)
            {
                c.pending = false;
            }
            foreach (Component c in list)
            {
                if (!c.destroyed && c.go.activeInHierarchy)
                {
                    Wake(c);
                    if (c.go.activeInHierarchy)
                    {
                        Enable(c);
                    }
                }
            }
        }

        static void Wake(Component c)
        {
            if (c.awake || c.pending || c.destroyed || c.go.isAsset)
            {
                return;
            }
            c.awake = true;
            Call(c, "Awake");
        }

        static void Enable(Component c)
        {
            if (c is Behaviour b && b.enabled && c.awake && !c.enabledCalled && !c.destroyed)
            {
                c.enabledCalled = true;
                Call(c, "OnEnable");
            }
        }

        static void Disable(Component c)
        {
            if (c.enabledCalled)
            {
                c.enabledCalled = false;
                Call(c, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || b.go == null || !b.awake || !b.go.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Enable(b);
            }
            else
            {
                Disable(b);
            }
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || go.destroyed)
            {
                return;
            }
            if (now)
            {
                Activate(go);
            }
            else
            {
                Deactivate(go);
            }
        }

        static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Wake(c);
                if (go.activeInHierarchy)
                {
                    Enable(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Disable(c);
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        // Destruction: deferred to the frame's end, or at once for scene loads and Reset.
        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add((obj, time + t));
            obj.dying |= t <= 0;
        }

        // Start and Update skip what is about to be destroyed at this frame's end.
        internal static bool Dying(Component c)
        {
            if (c.dying)
            {
                return true;
            }
            for (Transform t = c.transform; t != null; t = t.parentT)
            {
                if (t.gameObject.dying)
                {
                    return true;
                }
            }
            return false;
        }

        internal static void ProcessDestroys()
        {
            while (true)
            {
                int i = destroyQueue.FindIndex(e => e.time <= time + 1e-6);
                if (i < 0)
                {
                    return;
                }
                Object obj = destroyQueue[i].obj;
                destroyQueue.RemoveAt(i);
                Kill(obj);
            }
        }

        internal static void Kill(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                Subtree(go, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Disable(c);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c.awake && !c.destroyed)
                        {
                            Call(c, "OnDestroy");
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                    }
                    objects.Remove(g);
                }
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored here; Unity refuses it too, but logs
                // an error.
                if (c is Transform)
                {
                    return;
                }
                Disable(c);
                if (c.awake)
                {
                    Call(c, "OnDestroy");
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Subtree(child.gameObject, list);
            }
        }

        // Instantiate: fresh components, serialized fields copied, references inside the hierarchy remapped.
        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return original.ShallowCopy();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            // Inside an enclosing Host.Build, buildDepth stays above zero after this EndBuild, so
            // the copies get Awake and OnEnable only when that outer build ends, whereas Unity's
            // Instantiate runs them before it returns.
            buildDepth++;
            try
            {
                GameObject root = CopyTree(source, map, pairs);
                root.name = source.name + "(Clone)";
                foreach ((Component from, Component to) in pairs)
                {
                    foreach (FieldInfo f in SerializedFields(from.GetType()))
                    {
                        f.SetValue(to, CloneValue(f.GetValue(from), map));
                    }
                }
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                }
            }
            finally
            {
                EndBuild();
            }
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(source.name);
            go.activeFlag = source.activeFlag;
            go.layer = source.layer;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (!(c is Transform))
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    Attach(go, copy);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map, pairs);
                cc.transform.parentT = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> list))
            {
                return list;
            }
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            fieldCache[type] = list;
            return list;
        }

        // Plain values, references to objects and the engine's own structs; the prefabs hold no collections.
        static bool Serializable(Type t)
        {
            // Fields of other types, such as arrays, lists, [Serializable] classes or the game's
            // own structs, keep their default value in the clone, while Unity's Instantiate copies
            // them.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType && t.Assembly == typeof(Object).Assembly;
        }

        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            return value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value;
        }

        // Coroutines.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner.go == null || !owner.go.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner == (object)owner)
                {
                    StopCoroutine(co);
                }
            }
        }

        static void Step(Coroutine co)
        {
            while (true)
            {
                bool more;
                try
                {
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    more = false;
                }
                if (!more || co.done)
                {
                    StopCoroutine(co);
                    Coroutine waiter = co.waiter;
                    if (waiter != null && !waiter.done && !waiter.owner.destroyed && waiter.owner.go.activeInHierarchy)
                    {
                        Step(waiter);
                    }
                    return;
                }
                object wait = co.routine.Current;
                if (wait is IEnumerator nested)
                {
                    wait = co.owner.StartCoroutine(nested);
                }
                if (wait is Coroutine child)
                {
                    if (child.done)
                    {
                        continue;
                    }
                    child.waiter = co;
                }
                co.wait = wait;
                co.resumeFrame = frameCount + 1;
                // Time is never scaled, so real time and game time are the same.
                if (wait is WaitForSeconds ws)
                {
                    co.until = time + ws.seconds;
                }
                else if (wait is WaitForSecondsRealtime wr)
                {
                    co.until = time + wr.seconds;
                }
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _:
                case WaitForSecondsRealtime _:
                    return time >= co.until - 1e-4;
                case Coroutine c:
                    return c.done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    // Any other yielded value resumes one Frame later, so a WaitForEndOfFrame, if
                    // yielded, also waits a whole frame, unlike in Unity, which resumes it at the
                    // end of the current frame.
                    return frameCount >= co.resumeFrame;
            }
        }

        internal static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy)
                {
                    StopCoroutine(co);
                }
                else if (Ready(co))
                {
                    Step(co);
                }
            }
        }
    }
}
