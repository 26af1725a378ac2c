// Stand-in for the Unity engine's rendering components (stubs/UnityEngine): Camera with real projection math; renderers, lights, text meshes, animators and particles as plain data holders.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        /// <summary>
        /// Always the full screen size here, while Unity's pixelWidth and pixelHeight follow the
        /// camera's viewport rect.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// When no enabled camera is tagged MainCamera, this stub creates one and returns it, while
        /// Unity's Camera.main returns null.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                var blank = Runtime.Blank("Main Camera", null);
                blank.tag = "MainCamera";
                return blank.AddComponent<Camera>();
            }
        }

        Vector2 Half(float z) => orthographic
            ? new Vector2(orthographicSize * aspect, orthographicSize)
            : new Vector2(z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * aspect, z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = Half(local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f * pixelWidth, (local.y / half.y + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var half = Half(position.z);
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * half.x, (position.y / pixelHeight * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled { get; set; } = true;
        public Material material
        {
            get { if (mats.Length == 0) mats = new[] { new Material { name = name } }; return mats[0]; }
            set { if (mats.Length == 0) mats = new[] { value }; else mats[0] = value; }
        }
        /// <summary>
        /// Gives the same object as material here, while Unity's material getter makes and assigns
        /// a copy for this renderer and leaves sharedMaterial unchanged.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get { if (mats.Length == 0) _ = material; return mats; } set => mats = value ?? new Material[0]; }
        /// <summary>
        /// Centered on the position and sized by lossyScale, while Unity derives a renderer's
        /// bounds from its mesh or sprite.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class Animator : Behaviour
    {
        readonly System.Collections.Generic.Dictionary<string, bool> bools = new System.Collections.Generic.Dictionary<string, bool>();
        public float speed { get; set; } = 1f;
        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public class Font : Object { }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        public static int level { get; private set; }
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void Encapsulate(Bounds bounds)
        {
            Vector3 lo = Vector3.Min(min, bounds.min), hi = Vector3.Max(max, bounds.max);
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }
}
