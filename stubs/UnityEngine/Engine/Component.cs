// Stand-in for the Unity engine's Component/Behaviour/MonoBehaviour (stubs/UnityEngine): the life cycle, coroutines and Invoke run in Runtime.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go = Runtime.constructing;
        internal bool awoken, started, enableCalled;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public Component GetComponent(string type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => go.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public Component GetComponentInParent(Type type) => go.GetComponentInParent(type);

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        /// <summary>
        /// The options argument is ignored in this stub, unlike Unity, where DontRequireReceiver
        /// stops the error that is otherwise logged when no method of that name receives the
        /// message.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName);
        public void BroadcastMessage(string methodName) => go.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => go.BroadcastMessage(methodName, parameter);
        /// <summary>
        /// As with SendMessage, the options argument is dropped here, unlike Unity, which honours
        /// DontRequireReceiver for a broadcast.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => go.BroadcastMessage(methodName, parameter);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Runtime.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => enabledValue && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var result = Runtime.CallMethod(this, methodName, value, true);
            return result is IEnumerator e ? Runtime.StartCoroutine(this, e, methodName) : null;
        }
        public void StopCoroutine(Coroutine routine) => Runtime.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Runtime.StopCoroutines(this, c => c.routine == routine);
        public void StopCoroutine(string methodName) => Runtime.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => Runtime.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => Runtime.Invoke(this, methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Runtime.Invoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Runtime.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => Runtime.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking() => Runtime.invokes.Exists(i => i.owner == this);
        public bool IsInvoking(string methodName) => Runtime.invokes.Exists(i => i.owner == this && i.method == methodName);
    }
}
