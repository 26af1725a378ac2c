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
        /// <summary>Sets the values a scene's file gives its objects (and their blanks); called with the scene index before Awake.</summary>
        public static Action<int> Wire;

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
            // The message goes only to the target's object, carrying the other's collider (a
            // BoxCollider is added when it has none); Unity sends trigger messages to both objects
            // and needs a Rigidbody on one of them, which is not checked here.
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
            Input.Reset();
        }

        /// <summary>The objects the scene table made ("Parent/Child" makes a child); a GameObject field takes the one of its name.</summary>
        static readonly List<GameObject> built = new List<GameObject>();

        internal static void Build(int index)
        {
            var created = new List<GameObject>();
            built.RemoveAll(o => o == null);
            Runtime.hold = true;
            try
            {
                foreach (var root in SceneTable?.Invoke(index) ?? Enumerable.Empty<KeyValuePair<string, Type[]>>())
                {
                    var named = root.Key.Split('#');
                    var path = named[0].Split('/');
                    var go = new GameObject(path[path.Length - 1]);
                    if (path.Length > 1) go.transform.SetParent(built.Last(o => o.name == path[path.Length - 2] && o.sceneIndex == index).transform, false);
                    built.Add(go);
                    if (named.Length > 1) go.tag = named[1];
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
                Wire?.Invoke(index);
                created.AddRange(Runtime.Live().Where(o => o.transform.parentValue == null && o.sceneIndex == index));
            }
            finally { Runtime.hold = false; }
            foreach (var go in created) if (go.activeInHierarchy) Runtime.Activate(go);
        }

        /// <summary>
        /// Unity's serializer leaves an unwired object reference null, but here a public or
        /// [SerializeField] reference that is null or destroyed gets filled: a GameObject field
        /// takes the last built object of its name in a loaded scene, and other types get what
        /// Blank hands out, which can be the scene's first real object of that script type.
        /// </summary>
        internal static void Fill(Component c)
        {
            if (c is Transform) return;
            if (c is Video.VideoPlayer vp && vp.clip == null) vp.clip = new Video.VideoClip { name = "clip" };
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(c) is Object o && o) continue;
                    var type = f.FieldType;
                    // A scene's UnityEvent field always holds an event, empty when nothing is wired.
                    if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type))
                    {
                        if (f.GetValue(c) == null && !type.IsAbstract) f.SetValue(c, Activator.CreateInstance(type));
                        continue;
                    }
                    var isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
                    if (type.IsArray || isList)
                    {
                        var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                        ArraySizes.TryGetValue(t.Name + "." + f.Name, out var size);
                        if (f.GetValue(c) is System.Collections.ICollection old && old.Count > 0) continue;
                        // With no ArraySizes entry the size is 0, giving the empty array or list
                        // Unity also gives; a listed size fills the slots with placeholders, "" or
                        // new instances, where Unity would leave object slots null.
                        var items = Enumerable.Range(0, size).Select(i => BlankItem(element, f.Name + i, c.transform)).ToArray();
                        var value = Array.CreateInstance(element, size);
                        Array.Copy(items, value, size);
                        f.SetValue(c, type.IsArray ? (object)value : Activator.CreateInstance(type, value));
                    }
                    // The engine's serializer always holds an instance of a game's [Serializable] class.
                    else if (!typeof(Object).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract && !type.IsGenericType && type.Assembly == c.GetType().Assembly
                        && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null && f.GetValue(c) == null)
                        f.SetValue(c, Activator.CreateInstance(type));
                    else if (typeof(Object).IsAssignableFrom(type))
                        f.SetValue(c, type == typeof(GameObject) ? built.LastOrDefault(o => o != null && o.name == f.Name && o.scene.isLoaded) ?? Blank(type, f.Name, c.transform) : Blank(type, f.Name, c.transform));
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
                    // The scene's own object of a script's type; engine parts (Text, AudioSource…) are
                    // each wired to one of their own.
                    var existing = type.Assembly == typeof(Engine).Assembly ? null : Runtime.FindObjects(type, true).Cast<Component>().FirstOrDefault(o => o.gameObject.scene.isLoaded && !o.gameObject.placeholder);
                    if (existing != null) return existing;
                    // Components of one object that name the same field share the one placeholder.
                    var sibling = owner.Cast<Transform>().FirstOrDefault(t => t.name == name && t.go.components.Any(type.IsInstanceOfType));
                    if (sibling != null) return sibling.GetComponent(type);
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
