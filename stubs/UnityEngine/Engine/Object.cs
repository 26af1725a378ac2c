// Stand-in for the Unity engine's UnityEngine.Object (stubs/UnityEngine): names, destroyed-equals-null, Destroy, Instantiate, FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public string name { get => GetName(); set => SetName(value); }
        /// <summary>
        /// The name is still returned after Destroy, whereas Unity throws when the name of a
        /// destroyed object is read.
        /// </summary>
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;
        public int GetInstanceID() => id;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Runtime.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Runtime.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object target) => Runtime.DontDestroyOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Runtime.Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Runtime.Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Runtime.Instantiate(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Runtime.Instantiate(original, null, false, position, rotation);
        public static T Instantiate<T>(T Original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Runtime.Instantiate(Original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Runtime.Instantiate(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Runtime.Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Runtime.Instantiate(original, null, false, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Runtime.FindObjects(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Runtime.FindObjects(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Runtime.FindObjects(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Runtime.FindObjects(type, false).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }
}
