// Stand-in for the Unity player itself: the host side that loads a scene, runs frames and calls the scripts' messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause) as Unity does. Plain: no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        private static List<GameObject> objects = new List<GameObject>();
        private static List<Component> components = new List<Component>();
        private static List<Coroutine> coroutines = new List<Coroutine>();
        private static List<KeyValuePair<int, Action>> scheduled = new List<KeyValuePair<int, Action>>();
        private static List<Object> pendingDestroy = new List<Object>();
        private static bool loading = false;
        private static Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Register(Component c) { components.Add(c); }

        public static IEnumerable<GameObject> AllGameObjects()
        {
            return objects.ToArray();
        }

        /// <summary>Builds a scene: nothing wakes while build runs; then every active object wakes in creation order,
        /// and the remote settings are loaded (RemoteSettings.Updated), before the first frame's Start.</summary>
        public static void LoadScene(Action build)
        {
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (Component c in components.ToArray()) Wake(c);
            RemoteSettings.LoadAndRaise();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Run(float seconds)
        {
            RunFrames(FramesFor(seconds));
        }

        /// <summary>How many frames last that many seconds.</summary>
        public static int FramesFor(float seconds)
        {
            return Mathf.CeilToInt(seconds / Time.FrameSeconds - 0.001f);
        }

        /// <summary>Calls the action that many frames from now, after that frame's Updates.</summary>
        public static void AfterFrames(int frames, Action action)
        {
            scheduled.Add(new KeyValuePair<int, Action>(Time.frames + Math.Max(1, frames), action));
        }

        public static void Frame()
        {
            foreach (Component c in components.ToArray())
            {
                if (c.started || !c.awoken || !IsRunning(c)) continue;
                c.started = true;
                object r = Call(c, "Start", null, false);
                if (r is IEnumerator) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
            }
            foreach (Component c in components.ToArray())
                if (c.started && IsRunning(c)) Call(c, "Update", null, false);
            foreach (KeyValuePair<int, Action> s in scheduled.ToArray())
            {
                if (s.Key > Time.frames) continue;
                scheduled.Remove(s);
                try { s.Value(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.resumeFrame > Time.frames || co.resumeTime > Time.gameTime) continue;
                if (co.waitingOn != null && !co.waitingOn.done) continue;
                Step(co);
            }
            coroutines.RemoveAll(co => co.done);
            foreach (Component c in components.ToArray())
                if (c.started && IsRunning(c)) Call(c, "LateUpdate", null, false);
            foreach (Object o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
            Canvas.ForceUpdateCanvases();
            Time.frames++;
            Time.gameTime += Time.deltaTime;
            Time.realTime += Time.unscaledDeltaTime;
        }

        public static void Pause(bool paused)
        {
            foreach (Component c in components.ToArray())
                if (c.awoken && !c.destroyed) Call(c, "OnApplicationPause", paused, true);
        }

        /// <summary>As a domain reload does: drops every object and clears the static fields of the stand-ins and of the
        /// given assemblies, re-running their static initializers.</summary>
        public static void Reset(params Assembly[] game)
        {
            List<Type> types = new List<Type>();
            List<Assembly> assemblies = new List<Assembly>(game);
            assemblies.Insert(0, typeof(Engine).Assembly);
            foreach (Assembly a in assemblies)
                foreach (Type t in a.GetTypes())
                    if (!t.ContainsGenericParameters && !t.IsInterface && !types.Contains(t)) types.Add(t);
            foreach (Type t in types)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            foreach (Type t in types)
            {
                if (t.TypeInitializer == null) continue;
                // Reflection's Invoke skips an initializer that has already run, so it is called through a small method.
                DynamicMethod rerun = new DynamicMethod("rerun", null, Type.EmptyTypes, t.Module, true);
                ILGenerator il = rerun.GetILGenerator();
                il.Emit(OpCodes.Call, t.TypeInitializer);
                il.Emit(OpCodes.Ret);
                ((Action)rerun.CreateDelegate(typeof(Action)))();
            }
        }

        internal static bool IsRunning(Component c)
        {
            if (c.destroyed || !c.go.activeInHierarchy) return false;
            Behaviour b = c as Behaviour;
            return b != null && b.enabled;
        }

        internal static void Added(Component c)
        {
            Register(c);
            Wake(c);
        }

        private static void Wake(Component c)
        {
            if (loading || c.destroyed || !(c is Behaviour) || !c.go.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake", null, false);
            }
            if (!c.enabledState && IsRunning(c))
            {
                c.enabledState = true;
                Call(c, "OnEnable", null, false);
            }
        }

        private static void Sleep(Component c)
        {
            if (!c.enabledState) return;
            c.enabledState = false;
            Call(c, "OnDisable", null, false);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled) Wake(b);
            else Sleep(b);
        }

        /// <summary>After an object's active state or parent changed: wakes or disables what turned on or off below it.</summary>
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || loading) return;
            List<GameObject> subtree = new List<GameObject>();
            CollectSubtree(go, subtree);
            foreach (GameObject o in subtree)
                foreach (Component c in o.components.ToArray())
                {
                    if (now) Wake(c);
                    else
                    {
                        Sleep(c);
                        StopCoroutines(c as MonoBehaviour);
                    }
                }
        }

        private static void CollectSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform t in go.transform.children.ToArray())
                if (t.gameObject.activeSelf) CollectSubtree(t.gameObject, list);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (ReferenceEquals(owner, null)) return;
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        private static void Step(Coroutine co)
        {
            co.waitingOn = null;
            co.resumeTime = 0;
            while (!co.done)
            {
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; return; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    co.done = true;
                    Debug.LogException(e);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                co.resumeFrame = Time.frames + 1;
                if (y is WaitForSeconds)
                {
                    co.resumeTime = Time.gameTime + ((WaitForSeconds)y).seconds;
                    return;
                }
                if (y is Coroutine)
                {
                    co.waitingOn = (Coroutine)y;
                    return;
                }
                if (y is IEnumerator && !(y is CustomYieldInstruction))
                {
                    co.stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is CustomYieldInstruction)
                {
                    co.stack.Push(new WaitWhile(() => ((CustomYieldInstruction)y).keepWaiting));
                    return;
                }
                PropertyInfo isDone = y == null ? null : y.GetType().GetProperty("isDone");
                if (isDone != null && isDone.PropertyType == typeof(bool))
                    co.stack.Push(new WaitWhile(() => !(bool)isDone.GetValue(y)));
                return;
            }
        }

        private class WaitWhile : IEnumerator
        {
            private readonly Func<bool> condition;
            public WaitWhile(Func<bool> condition) { this.condition = condition; }
            public object Current { get { return null; } }
            public bool MoveNext() { return condition(); }
            public void Reset() { }
        }

        /// <summary>Calls a message method by name, as Unity finds them (any access level, declared on the script or its bases).</summary>
        internal static object Call(Component c, string method, object arg, bool withArg)
        {
            MethodInfo m = FindMessage(c.GetType(), method, withArg ? 1 : 0);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, withArg ? new object[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static bool CallMessage(Component c, string method, object arg, bool withArg)
        {
            MethodInfo m = FindMessage(c.GetType(), method, withArg ? 1 : 0) ?? (withArg ? null : FindMessage(c.GetType(), method, 1));
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        private static MethodInfo FindMessage(Type type, string name, int argc)
        {
            (Type, string, int) key = (type, name, argc);
            MethodInfo found;
            if (messageCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argc && !m.ContainsGenericParameters) { found = m; break; }
                if (found != null) break;
            }
            messageCache[key] = found;
            return found;
        }

        internal static void Destroy(Object obj, bool now)
        {
            if (Object.IsNull(obj)) return;
            // Unity delays destroying every kind of object until after the current Update loop.
            // Here anything other than a GameObject or a component, such as an asset, is marked
            // destroyed at once.
            if (now || !(obj is GameObject || obj is Component)) DestroyNow(obj);
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                List<GameObject> subtree = new List<GameObject>();
                CollectAll(go, subtree);
                foreach (GameObject o in subtree)
                    foreach (Component c in o.components.ToArray()) DestroyComponent(c);
                foreach (GameObject o in subtree)
                {
                    o.destroyed = true;
                    objects.Remove(o);
                }
                Transform p = go.transform.parentT;
                if (!ReferenceEquals(p, null)) p.children.Remove(go.transform);
            }
            else if (comp != null)
            {
                // Unity refuses to destroy a Transform and logs an error. Here the request is
                // dropped with no message.
                if (comp is Transform) return;
                DestroyComponent(comp);
                comp.go.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Sleep(c);
            if (c.awoken) Call(c, "OnDestroy", null, false);
            StopCoroutines(c as MonoBehaviour);
            c.destroyed = true;
            components.Remove(c);
        }

        private static void CollectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform t in go.transform.children.ToArray()) CollectAll(t.gameObject, list);
        }

        /// <summary>Copies an object. A GameObject (or a component's GameObject) is copied with all its children; each component
        /// gets a fresh instance whose inspector fields (public or [SerializeField]) are copied, with references into the copied
        /// hierarchy pointed at the copies. Then the copy wakes, if active.</summary>
        internal static Object Instantiate(Object original, Transform parent)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (source == null)
            {
                Object asset = original.Clone();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> created = new List<Component>();
            GameObject copy = CopyTree(source, map, created);
            copy.name = source.name + "(Clone)";
            Func<object, object> remap = null;
            remap = v => Remap(v, map, remap);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, remap);
            if (!Object.IsNull(parent)) copy.transform.SetParent(parent, false);
            else copy.transform.localPosition = source.transform.position;
            if (!loading && copy.activeInHierarchy)
                foreach (Component c in created) Wake(c);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<Component> created)
        {
            GameObject copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            copy.activeSelfFlag = source.activeSelfFlag;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                if (c is Transform)
                {
                    map[c] = copy.transform;
                    continue;
                }
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = copy;
                copy.components.Add(n);
                components.Add(n);
                created.Add(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map, created);
                childCopy.transform.parentT = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Func<object, object> remap)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Any public or [SerializeField] field counts here, whatever its type. So
                    // fields of types Unity never serializes, such as a dictionary, are carried
                    // over to the clone, where Unity would leave them as the new instance's
                    // initializers set them.
                    bool serialized = (f.IsPublic && (f.Attributes & FieldAttributes.NotSerialized) == 0) || f.IsDefined(typeof(SerializeField), false);
                    if (!serialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, remap(f.GetValue(from)));
                }
        }

        private static object Remap(object value, Dictionary<Object, Object> map, Func<object, object> remap)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is UnityEventBase) return ((UnityEventBase)value).CopyPersistent(remap);
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(remap(array.GetValue(i)), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(remap(item));
                return list;
            }
            // Any other reference value is shared as it is, so an instance of a serializable class
            // that Unity would copy field by field ends up as the same object in the original and
            // the clone.
            return value;
        }
    }
}
