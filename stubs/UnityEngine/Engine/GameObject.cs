// Stand-in for the Unity engine's GameObject (stubs/UnityEngine): components, activity, tags, lookups; placeholders hand out components on demand.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool placeholder, asset;
        internal int sceneIndex;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneIndex = SceneManager.activeIndex;
            Runtime.objects.Add(this);
            AddComponent(typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = placeholder = asset;
            AddComponent(typeof(Transform));
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.sceneIndex);
        /// <summary>
        /// Any int is stored as the layer in this stub, unlike Unity, which only accepts layers 0
        /// to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as a tag in this stub, unlike Unity, where a tag that is not defined
        /// in the Tag Manager gives an error.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value; }
        public bool CompareTag(string tag) => tagValue == tag;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && !asset && activeSelfValue && (transform.parentValue == null || transform.parentValue.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed) return;
            var was = activeInHierarchy;
            activeSelfValue = value;
            var now = activeInHierarchy;
            if (was != now)
            {
                if (now) Runtime.Activate(this);
                else Runtime.Deactivate(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Runtime.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        /// <summary>
        /// On a placeholder object a missing component of an addable type is added and returned,
        /// unlike Unity, which returns null when the object has no such component.
        /// </summary>
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return Placeholder(type);
        }
        public Component GetComponent(string type) =>
            components.FirstOrDefault(c => c.GetType().Name == type) ?? (placeholder ? AddByName(type) : null);
        Component AddByName(string type)
        {
            var t = Runtime.FindType(type);
            return t != null ? Placeholder(t) : null;
        }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type)
        {
            var found = components.Where(type.IsInstanceOfType).ToArray();
            return found.Length == 0 && placeholder && Runtime.CanAdd(type) ? new[] { Placeholder(type) } : found;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            Runtime.InChildren(this, type, includeInactive).FirstOrDefault() ?? Placeholder(type);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Runtime.InChildren(this, typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        /// <summary>
        /// The includeInactive argument is ignored in this stub, unlike Unity, where true also
        /// searches inactive parents.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type) => Runtime.InParents(this, type).FirstOrDefault() ?? Placeholder(type);
        /// <summary>A component handed out by a placeholder is wired like a scene's component.</summary>
        Component Placeholder(Type type) => placeholder && Runtime.CanAdd(type) ? Runtime.AddComponent(this, type, true) : null;

        public void SendMessage(string methodName) => Runtime.SendMessage(this, methodName, null, false);
        public void SendMessage(string methodName, object value) => Runtime.SendMessage(this, methodName, value, false);
        /// <summary>
        /// The options argument is dropped here as well, unlike Unity, where DontRequireReceiver
        /// suppresses the missing-receiver error.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Runtime.SendMessage(this, methodName, value, false);
        public void SendMessage(string methodName, SendMessageOptions options) => Runtime.SendMessage(this, methodName, null, false);
        public void BroadcastMessage(string methodName) => Runtime.SendMessage(this, methodName, null, true);
        public void BroadcastMessage(string methodName, object parameter) => Runtime.SendMessage(this, methodName, parameter, true);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Runtime.SendMessage(this, methodName, parameter, true);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => Runtime.SendMessage(this, methodName, null, true);

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var r in Runtime.Live().Where(o => o.transform.parentValue == null && o.activeInHierarchy && o.name == parts[0]))
                {
                    var t = parts.Length == 1 ? r.transform : r.transform.FindExisting(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Runtime.Live().FirstOrDefault(o => o.activeInHierarchy && o.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        // Every scene has its main camera: when none is live, Camera.main's blank one answers.
        public static GameObject FindGameObjectWithTag(string tag) =>
            Runtime.Live().FirstOrDefault(o => o.activeInHierarchy && o.tagValue == tag) ?? (tag == "MainCamera" ? Camera.main.gameObject : null);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Runtime.Live().Where(o => o.activeInHierarchy && o.tagValue == tag).ToArray();
    }
}
