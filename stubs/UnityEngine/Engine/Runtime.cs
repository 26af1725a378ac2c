// Stand-in for the Unity engine's native object runtime (stubs/UnityEngine): object registry, life cycle, coroutines, Invoke, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class Invocation
    {
        internal MonoBehaviour owner;
        internal string method;
        internal double at;
        internal float repeat;
    }

    internal static class Runtime
    {
        internal const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        [ThreadStatic] internal static GameObject constructing;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<double, Object>> timedDestroy = new List<KeyValuePair<double, Object>>();
        internal static bool hold;
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal static IEnumerable<GameObject> Live() => objects.Where(o => !o.destroyed).ToArray();

        internal static IEnumerable<MonoBehaviour> Behaviours() =>
            Live().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();

        internal static MethodInfo Method(Type type, string name, bool oneArg)
        {
            var key = type.AssemblyQualifiedName + "|" + name + "|" + oneArg;
            if (methods.TryGetValue(key, out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(All | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= (oneArg ? 1 : 0))
                    .OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
            return methods[key] = found;
        }

        internal static object Call(Component c, string name) => Invoke(c, Method(c.GetType(), name, false), null);

        internal static object CallMethod(Component c, string name, object arg, bool warn)
        {
            var m = Method(c.GetType(), name, true);
            if (m == null)
            {
                if (warn) Debug.LogError($"Method {name} not found on {c.GetType().Name}");
                return null;
            }
            return Invoke(c, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
        }

        static object Invoke(Component c, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (hold) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy) Wake(mb);
            foreach (var child in go.transform.children.ToArray())
                if (child.go.activeSelfValue && go.activeInHierarchy) Activate(child.go);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
                if (child.go.activeSelfValue) Deactivate(child.go);
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, co => true);
                    if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
                }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.go == null || !b.go.activeInHierarchy) return;
            if (b.enabled) Wake(mb);
            else if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
        }

        internal static bool CanAdd(Type t) => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters;

        internal static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));

        // Types whose blank is being wired: a blank that needs one of its own type is left unwired, which ends a cycle.
        static readonly HashSet<Type> filling = new HashSet<Type>();

        internal static Component AddComponent(GameObject go, Type t, bool wired = false)
        {
            // A placeholder keeps the Transform it may have handed out already (a RectTransform only when asked for one).
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (!go.components.Exists(r.m_Type0.IsInstanceOfType) && CanAdd(r.m_Type0) && !(go.placeholder && typeof(Transform).IsAssignableFrom(r.m_Type0))) AddComponent(go, r.m_Type0, wired);
            var c = Create(go, t);
            if (wired && filling.Add(t))
                try { StandIn.Engine.Fill(c); }
                finally { filling.Remove(t); }
            if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
            return c;
        }

        static Component Create(GameObject go, Type t)
        {
            if (!CanAdd(t)) throw new ArgumentException($"{t.Name} is not a component type that can be added");
            if (typeof(Transform).IsAssignableFrom(t) && go.components.Count > 0)
            {
                var old = (Transform)go.components[0];
                if (t.IsInstanceOfType(old)) return old;
            }
            var prev = constructing;
            constructing = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            finally { constructing = prev; }
            c.go = go;
            if (c is Transform nt && go.components.Count > 0)
            {
                var old = (Transform)go.components[0];
                nt.CopyLocal(old);
                nt.parentValue = old.parentValue;
                if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = nt;
                nt.children.AddRange(old.children);
                foreach (var ch in old.children) ch.parentValue = nt;
                old.destroyed = true;
                go.components[0] = nt;
            }
            else go.components.Add(c);
            return c;
        }

        internal static IEnumerable<Component> InChildren(GameObject go, Type t, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            foreach (var c in go.components.ToArray()) if (t.IsInstanceOfType(c)) yield return c;
            foreach (var child in go.transform.children.ToArray())
            foreach (var c in InChildren(child.go, t, includeInactive)) yield return c;
        }

        internal static IEnumerable<Component> InParents(GameObject go, Type t)
        {
            for (var tr = go.transform; tr != null; tr = tr.parentValue)
                foreach (var c in tr.go.components.ToArray()) if (t.IsInstanceOfType(c)) yield return c;
        }

        internal static IEnumerable<Object> FindObjects(Type t, bool includeInactive)
        {
            var live = Live().Where(o => includeInactive || o.activeInHierarchy);
            return t == typeof(GameObject) ? live.Cast<Object>() : live.SelectMany(o => o.components.Where(t.IsInstanceOfType)).Cast<Object>().ToArray();
        }

        internal static void SendMessage(GameObject go, string name, object value, bool broadcast)
        {
            var targets = broadcast ? InChildren(go, typeof(MonoBehaviour), false) : go.components.OfType<MonoBehaviour>().ToArray();
            foreach (var c in targets) if (!c.destroyed) CallMethod(c, name, value, false);
        }

        internal static GameObject Blank(string name, Transform parent)
        {
            var go = new GameObject(name) { placeholder = true };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            if (go == null) return;
            if (go.transform.parentValue != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.sceneIndex = SceneManager.DontDestroyIndex;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            if (t > 0f) timedDestroy.Add(new KeyValuePair<double, Object>(Time.timeValue + t, obj));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    go.transform.parentValue?.children.Remove(go.transform);
                    DestroyTree(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb, co => true);
                        if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
                    }
                    Finish(c);
                    c.go.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.go);
            foreach (var c in go.components.ToArray()) Finish(c);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void Finish(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, co => true);
                invokes.RemoveAll(i => i.owner == mb);
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position = null, Quaternion? rotation = null)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                // Assets are cloned with every writable field, NonSerialized ones included, while
                // Unity's Instantiate copies only serialized data.
                var asset = (Object)CloneMembers(original, new Dictionary<object, object>(), 0, true);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var src = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<object, object>(new RefEq());
            var copy = CloneTree(src, map);
            copy.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from) CopyFields(from, pair.Value, from.GetType(), map);
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            copy.activeSelfValue = src.activeSelfValue;
            if (copy.activeInHierarchy) Activate(copy);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name) { placeholder = src.placeholder, layer = src.layer, tag = src.tag };
            dst.activeSelfValue = false;
            map[src] = dst;
            foreach (var c in src.components) map[c] = Create(dst, c.GetType());
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.go, map);
                cc.transform.SetParent(dst.transform, false);
                cc.activeSelfValue = child.go.activeSelfValue;
            }
            return dst;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            // Copies every writable field, including private and NonSerialized ones. Unity's
            // Instantiate carries over only serialized data, so its other fields keep their
            // initial values.
            for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !(from is Transform && (f.Name == nameof(Transform.parentValue) || f.Name == nameof(Transform.children))))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (var i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return arr;
            }
            var t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CopyValue(e, map, depth + 1));
                return list;
            }
            return t.IsClass && t.IsSerializable && !(v is Delegate) && depth < 8 ? CloneMembers(v, map, depth + 1, false) : v;
        }

        static object CloneMembers(object v, Dictionary<object, object> map, int depth, bool all)
        {
            var copy = RuntimeHelpers.GetObjectValue(typeof(object).GetMethod("MemberwiseClone", All).Invoke(v, null));
            for (var t = v.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly)
                        f.SetValue(copy, f.IsNotSerialized && !all ? null : CopyValue(f.GetValue(v), map, depth));
            return copy;
        }

        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, routine = routine, methodName = methodName, steppedFrame = Time.frames };
            co.stack.Push(routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(c => c.owner == mb && which(c)).ToArray())
            {
                co.finished = true;
                coroutines.Remove(co);
            }
        }

        internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat) =>
            invokes.Add(new Invocation { owner = mb, method = method, at = Time.timeValue + time, repeat = repeat });

        static void Broadcast(string name)
        {
            foreach (var mb in Behaviours())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled && Method(mb.GetType(), name, false) != null) Call(mb, name);
        }

        /// <summary>
        /// dt is used as given, with no cap like Unity's Time.maximumDeltaTime, so one long frame
        /// can run many FixedUpdate steps.
        /// </summary>
        internal static void Frame(float dt)
        {
            Time.frames++;
            Time.unscaledDelta = dt;
            Time.delta = dt * Time.timeScale;
            Time.timeValue += Time.delta;
            Time.unscaledTimeValue += dt;
            AsyncOperation.PollAll();
            for (fixedAccum += Time.delta; Time.fixedDeltaTime > 0f && fixedAccum >= Time.fixedDeltaTime; fixedAccum -= Time.fixedDeltaTime)
                Broadcast("FixedUpdate");
            foreach (var mb in Behaviours())
                if (!mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator e && mb.go.activeInHierarchy) StartCoroutine(mb, e, "Start");
                }
            Broadcast("Update");
            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.timeValue || !invokes.Contains(inv)) continue;
                if (!inv.owner) { invokes.Remove(inv); continue; }
                if (inv.repeat > 0f) inv.at += inv.repeat;
                else invokes.Remove(inv);
                CallMethod(inv.owner, inv.method, null, true);
            }
            foreach (var co in coroutines.ToArray())
            {
                if (co.finished || !co.owner) { coroutines.Remove(co); continue; }
                if (co.steppedFrame == Time.frames) continue;
                co.steppedFrame = Time.frames;
                co.Step();
                if (co.finished) coroutines.Remove(co);
            }
            Broadcast("LateUpdate");
            EndOfFrame();
        }

        static double fixedAccum;

        internal static void EndOfFrame()
        {
            foreach (var d in timedDestroy.Where(d => d.Key <= Time.timeValue).ToArray())
            {
                timedDestroy.Remove(d);
                Destroy(d.Value, 0f);
            }
            while (pendingDestroy.Count > 0)
            {
                var o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            SceneManager.ProcessPending();
        }

        internal static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parentValue == null) DestroyNow(go);
            objects.Clear();
            invokes.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            timedDestroy.Clear();
            AsyncOperation.pending.Clear();
            fixedAccum = 0;
            hold = false;
        }
    }
}
