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
        public static Func<int, IEnumerable<Type>> SceneTable;
        public static string[] SceneNames = new string[0];
        public static float FrameTime = 1f / 60f;
        public static readonly List<Exception> Exceptions = new List<Exception>();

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
                foreach (var type in SceneTable?.Invoke(index) ?? Enumerable.Empty<Type>())
                {
                    var go = new GameObject(type.Name);
                    go.AddComponent(type);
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
                    if (type.IsArray && f.GetValue(c) == null) f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null) f.SetValue(c, Activator.CreateInstance(type));
                    else if (typeof(Object).IsAssignableFrom(type)) f.SetValue(c, Blank(type, f.Name, c.transform));
                }
        }

        static Object Blank(Type type, string name, Transform owner)
        {
            if (type == typeof(GameObject)) return Runtime.Blank(name, owner);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    var existing = Runtime.FindObjects(type, true).Cast<Component>().FirstOrDefault(o => o.gameObject.scene.isLoaded);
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
