// Stand-in for the Unity engine's scene management (stubs/UnityEngine): scenes are built by the host's scene table; loads happen at the end of a frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int handleValue;
        internal Scene(int buildIndex) { handleValue = buildIndex + 2; }
        public int buildIndex => handleValue - 2;
        public string name => buildIndex == SceneManager.DontDestroyIndex ? "DontDestroyOnLoad" : SceneManager.NameOf(buildIndex);
        public string path => SceneUtility.GetScenePathByBuildIndex(buildIndex);
        public bool isLoaded => IsValid() && (SceneManager.loaded.Contains(buildIndex) || buildIndex == SceneManager.DontDestroyIndex);
        public bool IsValid() => handleValue != 0;
        public GameObject[] GetRootGameObjects()
        {
            var index = buildIndex;
            return Runtime.Live().Where(o => o.transform.parentValue == null && o.sceneIndex == index).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => handleValue;
    }

    public static class SceneManager
    {
        internal const int DontDestroyIndex = -1;
        internal static int activeIndex;
        internal static readonly List<int> loaded = new List<int>();
        static readonly List<SceneOperation> queue = new List<SceneOperation>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => Engine.SceneNames.Length;
        public static Scene GetActiveScene() => new Scene(activeIndex);
        public static Scene GetSceneByBuildIndex(int buildIndex) => loaded.Contains(buildIndex) ? new Scene(buildIndex) : default;

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);
        public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName), LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(IndexOf(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(IndexOf(sceneName), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(IndexOf(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || Engine.SceneNames.Length > 0 && sceneBuildIndex >= Engine.SceneNames.Length)
            {
                Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new SceneOperation { index = sceneBuildIndex, mode = mode, load = true };
            queue.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            if (!loaded.Contains(sceneBuildIndex) || loaded.Count < 2) return null;
            var op = new SceneOperation { index = sceneBuildIndex };
            queue.Add(op);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(IndexOf(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.buildIndex);

        internal static string NameOf(int index) => index >= 0 && index < Engine.SceneNames.Length ? Engine.SceneNames[index] : "Scene" + index;
        static int IndexOf(string name)
        {
            var i = System.Array.IndexOf(Engine.SceneNames, name);
            if (i < 0 && name.StartsWith("Scene") && int.TryParse(name.Substring(5), out var n)) i = n;
            return i;
        }

        internal static void ProcessPending()
        {
            while (queue.Count > 0)
            {
                var op = queue[0];
                if (op.load && !op.allowSceneActivation) { op.waiting = true; return; }
                queue.RemoveAt(0);
                if (op.load) Load(op.index, op.mode);
                else Unload(op.index);
                op.Complete();
            }
        }

        internal static void Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Runtime.Live().Where(o => o.transform.parentValue == null && o.sceneIndex != DontDestroyIndex)) Runtime.DestroyNow(go);
                loaded.Clear();
                Time.levelLoadTime = Time.timeValue;
            }
            loaded.Add(index);
            var previous = activeIndex;
            activeIndex = index;
            Engine.Build(index);
            if (mode == LoadSceneMode.Additive) activeIndex = previous;
            sceneLoaded?.Invoke(new Scene(index), mode);
        }

        static void Unload(int index)
        {
            if (!loaded.Contains(index)) return;
            foreach (var go in new Scene(index).GetRootGameObjects()) Runtime.DestroyNow(go);
            loaded.Remove(index);
            if (activeIndex == index && loaded.Count > 0) activeIndex = loaded[0];
        }

        internal static void Reset()
        {
            queue.Clear();
            loaded.Clear();
            activeIndex = 0;
            sceneLoaded = null;
        }

        sealed class SceneOperation : AsyncOperation
        {
            internal int index;
            internal LoadSceneMode mode;
            internal bool load, waiting;
            public override float progress => done ? 1f : waiting ? 0.9f : 0f;
        }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// The path is always built from the scene's name under Assets/Scenes, even for an index
        /// outside the table. Unity gives the path stored in the build settings, or an empty string
        /// for an invalid index.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex) => "Assets/Scenes/" + SceneManager.NameOf(buildIndex) + ".unity";
    }
}
