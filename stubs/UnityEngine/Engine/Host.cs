// Stand-in for the Unity engine's player loop (stubs/UnityEngine): the host side the player and tests drive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>Per scene index its root objects: a name and the components that object carries.</summary>
        public static Func<int, IEnumerable<KeyValuePair<string, Type[]>>> SceneTable;
        public static string[] SceneNames = new string[0];
        public static float FrameTime = 1f / 60f;
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Sizes of the serialized arrays and lists a scene wires ("Type.field"), filled with blanks.</summary>
        public static readonly Dictionary<string, int> ArraySizes = new Dictionary<string, int>();

        public static void LoadFirstScene() => LoadScene(0);

        public static void LoadScene(int index) => SceneManager.Load(index, LoadSceneMode.Single);

        public static void RunFrames(int n)
        {
            for (var i = 0; i < n; i++) Runtime.Frame(FrameTime);
        }

        public static void RunFor(float seconds)
        {
            var end = Time.unscaledTimeValue + seconds - FrameTime / 2f;
            while (Time.unscaledTimeValue < end) Runtime.Frame(FrameTime);
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Runtime.Frame(FrameTime);
            }
            return condition();
        }

        public static void RaiseTrigger(Component target, GameObject other, bool exit)
        {
            var collider = other.GetComponent<Collider>() ?? other.AddComponent<BoxCollider>();
            Runtime.SendMessage(target.gameObject, exit ? "OnTriggerExit" : "OnTriggerEnter", collider, false);
        }

        public static void Reset()
        {
            Runtime.Reset();
            SceneManager.Reset();
            Time.timeValue = Time.unscaledTimeValue = Time.levelLoadTime = 0;
            Time.delta = Time.unscaledDelta = 0f;
            Time.frames = 0;
            Time.timeScale = 1f;
            Exceptions.Clear();
            Application.ResetPath();
            PlayerPrefs.Reload();
            Resources.Reset();
        }

        internal static void Build(int index)
        {
            var created = new List<GameObject>();
            Runtime.hold = true;
            try
            {
                foreach (var root in SceneTable?.Invoke(index) ?? Enumerable.Empty<KeyValuePair<string, Type[]>>())
                {
                    var go = new GameObject(root.Key);
                    foreach (var type in root.Value) go.AddComponent(type);
                }
                var done = new HashSet<Component>();
                for (var more = true; more;)
                {
                    more = false;
                    foreach (var c in Runtime.Live().Where(o => o.sceneIndex == index || o.transform.root.go.sceneIndex == index)
                        .SelectMany(o => o.components).ToArray())
                        if (done.Add(c)) { Fill(c); more = true; }
                }
                created.AddRange(Runtime.Live().Where(o => o.transform.parentValue == null && o.sceneIndex == index));
            }
            finally { Runtime.hold = false; }
            foreach (var go in created) if (go.activeInHierarchy) Runtime.Activate(go);
        }

        static void Fill(Component c)
        {
            if (c is Transform) return;
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(c) is Object o && o) continue;
                    var type = f.FieldType;
                    var isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
                    if (type.IsArray || isList)
                    {
                        var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                        ArraySizes.TryGetValue(t.Name + "." + f.Name, out var size);
                        if (f.GetValue(c) is System.Collections.ICollection old && old.Count > 0) continue;
                        var items = Enumerable.Range(0, size).Select(i => BlankItem(element, f.Name + i, c.transform)).ToArray();
                        var value = Array.CreateInstance(element, size);
                        Array.Copy(items, value, size);
                        f.SetValue(c, type.IsArray ? (object)value : Activator.CreateInstance(type, value));
                    }
                    else if (typeof(Object).IsAssignableFrom(type)) f.SetValue(c, Blank(type, f.Name, c.transform));
                }
        }

        static object BlankItem(Type type, string name, Transform owner)
        {
            if (typeof(Object).IsAssignableFrom(type)) return Blank(type, name, owner);
            if (type == typeof(string)) return "";
            return Activator.CreateInstance(type);
        }

        static Object Blank(Type type, string name, Transform owner)
        {
            // A real object's placeholders hang under a placeholder of their own, which hands out
            // components as a scene's parent objects would.
            if (!owner.go.placeholder)
                owner = owner.Cast<Transform>().FirstOrDefault(t => t.name == "Placeholders") ?? Runtime.Blank("Placeholders", owner).transform;
            if (type == typeof(GameObject)) return Runtime.Blank(name, owner);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    var existing = Runtime.FindObjects(type, true).Cast<Component>().FirstOrDefault(o => o.gameObject.scene.isLoaded && !o.gameObject.placeholder);
                    if (existing != null) return existing;
                }
                return Runtime.CanAdd(type) ? Runtime.Blank(name, owner).GetComponent(type) : null;
            }
            if (type.IsAbstract || type == typeof(Object)) return null;
            var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
