// Stand-in for the Unity engine's player loop (not the engine): one global world of
// GameObjects, the scene load, the lifecycle messages (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy; Reset is an editor message and is never sent),
// coroutines, Destroy at the end of the frame and Instantiate's copy of serialised fields.
// Engine.LoadScene, Step and Run are the stand-in's own: the host calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        /// <summary>Exceptions the game's code threw in a message or coroutine (logged, as Unity does).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static int suspended;
        static float fixedAccumulator;

        internal static void Register(GameObject go) => objects.Add(go);

        /// <summary>Clears the world, runs build with the lifecycle held back, then wakes the scene
        /// as Unity loads one: every Awake and OnEnable, then every Start.</summary>
        public static void LoadScene(Action build)
        {
            foreach (GameObject go in objects.ToList()) Kill(go);
            objects.Clear();
            pendingDestroy.Clear();
            Errors.Clear();
            Rewired.ReInput.players.Reset();
            Time.timeScale = 1f;
            Time.time = Time.unscaledTime = 0f;
            Time.frameCount = 0;
            fixedAccumulator = 0f;
            suspended++;
            try { build(); }
            finally { suspended--; }
            List<GameObject> scene = objects.Where(o => o.InScene && o.activeInHierarchy).ToList();
            foreach (GameObject go in scene) Wake(go);
            foreach (GameObject go in scene) foreach (MonoBehaviour mb in Behaviours(go)) TryStart(mb);
        }

        /// <summary>Runs one frame of 1/60 s of unscaled time.</summary>
        public static void Step()
        {
            Input.NextFrame();
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (MonoBehaviour mb in Live()) TryStart(mb);

            fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.timeScale > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Live()) if (mb.started) Call(mb, "FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;

            foreach (MonoBehaviour mb in Live()) if (mb.started) Call(mb, "Update");
            ResumeCoroutines(false);
            foreach (MonoBehaviour mb in Live()) if (mb.started) Call(mb, "LateUpdate");
            foreach (GameObject go in SceneObjects())
                foreach (Component c in go.components.ToList())
                    if (!c.destroyed && (!(c is Behaviour b) || b.enabled) && go.activeInHierarchy) c.EngineFrame();
            ResumeCoroutines(true);

            // Pending destroys run here, after the coroutines waiting for WaitForEndOfFrame have
            // resumed, so those coroutines still see objects destroyed earlier in the frame. Unity
            // removes destroyed objects before rendering, which comes ahead of WaitForEndOfFrame.
            foreach (var (obj, at) in pendingDestroy.ToList())
            {
                if (at > Time.time) continue;
                pendingDestroy.Remove((obj, at));
                DestroyNow(obj);
            }
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds / FrameTime); i < n; i++) Step();
        }

        static IEnumerable<GameObject> SceneObjects() => objects.ToList().Where(o => o.InScene && o.activeInHierarchy);

        static IEnumerable<MonoBehaviour> Behaviours(GameObject go) => go.components.OfType<MonoBehaviour>().ToList();

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (GameObject go in SceneObjects())
                foreach (MonoBehaviour mb in Behaviours(go))
                    if (!mb.destroyed && mb.enabledValue && go.activeInHierarchy && !go.destroyed) yield return mb;
        }

        internal static IEnumerable<T> FindAll<T>() =>
            SceneObjects().SelectMany(o => o.components).Where(c => !c.destroyed).OfType<T>();

        // ---- lifecycle -------------------------------------------------------------------

        static void Wake(GameObject go)
        {
            foreach (MonoBehaviour mb in Behaviours(go))
                if (!mb.destroyed && go.activeInHierarchy) WakeBehaviour(mb);
        }

        /// <summary>Awake once, then OnEnable if enabled; the object is active in the scene.</summary>
        static void WakeBehaviour(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabledValue && !mb.onEnableCalled && mb.gameObject.activeInHierarchy) { mb.onEnableCalled = true; Call(mb, "OnEnable"); }
        }

        static void TryStart(MonoBehaviour mb)
        {
            if (mb.started || !mb.awoken || !mb.enabledValue || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            mb.started = true;
            if (Call(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
        }

        static void Sleep(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
                }
                c.EngineDeactivated();
            }
        }

        static List<GameObject> Subtree(GameObject root, bool pruneInactive)
        {
            var list = new List<GameObject>();
            void Visit(Transform t)
            {
                if (pruneInactive && t != root.transform && !t.gameObject.activeSelf) return;
                list.Add(t.gameObject);
                foreach (Transform child in t.children.ToList()) Visit(child);
            }
            Visit(root.transform);
            return list;
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (suspended > 0) return;
            if (nowActive)
            {
                if (!go.InScene || !go.activeInHierarchy) return;
                foreach (GameObject o in Subtree(go, true)) Wake(o);
            }
            else
            {
                foreach (GameObject o in Subtree(go, true)) Sleep(o);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (suspended > 0 || !(c is MonoBehaviour mb) || !c.gameObject.InScene || !c.gameObject.activeInHierarchy) return;
            WakeBehaviour(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (suspended > 0 || !(b is MonoBehaviour mb) || !b.gameObject.InScene || !b.gameObject.activeInHierarchy) return;
            if (mb.enabledValue && !mb.onEnableCalled) { mb.onEnableCalled = true; Call(mb, "OnEnable"); }
            else if (!mb.enabledValue && mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
        }

        // ---- destroy ---------------------------------------------------------------------

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            // While a scene is being built or an object is being cloned, Destroy removes the
            // object at once in this stub. Unity's Object.Destroy always waits until after the
            // current Update loop, even when it is called from Awake.
            if (suspended > 0) { DestroyNow(obj); return; }
            pendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy && c.gameObject.InScene)
                {
                    mb.StopAllCoroutines();
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            if (obj is GameObject go)
            {
                if (go.InScene && go.activeInHierarchy) foreach (GameObject o in Subtree(go, true)) Sleep(o);
                foreach (GameObject o in Subtree(go, false))
                    foreach (MonoBehaviour mb in Behaviours(o))
                        if (mb.awoken && go.InScene) Call(mb, "OnDestroy");
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
                foreach (GameObject o in Subtree(go, false)) Kill(o);
                return;
            }
            obj.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            objects.Remove(go);
        }

        // ---- messages --------------------------------------------------------------------

        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        static MethodInfo Find(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (withArg ? 1 : 0));
            return methods[(type, name, withArg)] = found;
        }

        /// <summary>Sends a message; with a value, a method taking one argument is preferred.</summary>
        internal static object Call(Component target, string name, object value = null)
        {
            MethodInfo m = value != null ? Find(target.GetType(), name, true) ?? Find(target.GetType(), name, false)
                                         : Find(target.GetType(), name, false) ?? Find(target.GetType(), name, true);
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? null
                : new[] { value ?? (m.GetParameters()[0].ParameterType.IsValueType ? Activator.CreateInstance(m.GetParameters()[0].ParameterType) : null) };
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
        }

        static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        // ---- coroutines ------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy || !owner.gameObject.InScene)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            owner.coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.waitingFor = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); co.Stop(); return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.Stop(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (current is Coroutine other && other.done) continue;
                co.waitingFor = current;
                co.resumeAt = current is WaitForSeconds w ? Time.time + w.seconds
                            : current is WaitForSecondsRealtime r ? Time.unscaledTime + r.seconds
                            : Time.frameCount;
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (GameObject go in SceneObjects())
                foreach (MonoBehaviour mb in Behaviours(go))
                    foreach (Coroutine co in mb.coroutines.ToList())
                    {
                        if (co.done || mb.destroyed || !go.activeInHierarchy) continue;
                        object w = co.waitingFor;
                        bool ready = endOfFrame
                            ? w is WaitForEndOfFrame
                            : w is WaitForSeconds ? Time.time >= co.resumeAt
                            : w is WaitForSecondsRealtime ? Time.unscaledTime >= co.resumeAt
                            : w is Coroutine other ? other.done
                            : !(w is WaitForEndOfFrame) && co.resumeAt < Time.frameCount;
                        if (ready) Advance(co);
                    }
        }

        // ---- Instantiate -----------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, bool worldPose, Vector3 position, Quaternion rotation)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            suspended++;
            try
            {
                root = CloneTree(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
                root.name = source.name + "(Clone)";
                root.isPrefabRoot = false;
                if (parent != null)
                {
                    root.transform.parentValue = parent;
                    parent.children.Add(root.transform);
                }
                if (worldPose) root.transform.SetPositionAndRotation(position, rotation);
            }
            finally { suspended--; }
            if (suspended == 0 && root.InScene && root.activeInHierarchy)
                foreach (GameObject o in Subtree(root, true)) Wake(o);
            return original is Component c ? (Object)map[c] : root;
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform)
            {
                tag = source.tag, layer = source.layer, activeSelfValue = source.activeSelfValue
            };
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.parentValue = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        static readonly Assembly StubAssembly = typeof(Engine).Assembly;
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledValue = b.enabledValue;
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(MonoBehaviour)
                 && t != typeof(Behaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                    if (Serialised(f)) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        /// <summary>Whether Unity's serialiser keeps the field (for stand-in types: every field not marked [NonSerialized]).</summary>
        internal static bool Serialised(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (f.DeclaringType.Assembly == StubAssembly) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && SerialisableType(f.FieldType);
        }

        static bool SerialisableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && SerialisableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerialisableElement(t.GetGenericArguments()[0]);
            return SerialisableElement(t);
        }

        static bool SerialisableElement(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (!t.IsInterface && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.IsSerializable && (!t.IsGenericType || t.Assembly == StubAssembly));

        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out object mapped) ? mapped : uo;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(Copy(item, map));
                return list;
            }
            if (t.IsSerializable && (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null || t.Assembly != StubAssembly))
            {
                object copy = t.IsValueType ? value : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    copy = Activator.CreateInstance(t, true);
                for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(FieldFlags))
                        if (Serialised(f)) f.SetValue(copy, Copy(f.GetValue(value), map));
                return copy;
            }
            return value;
        }
    }
}
