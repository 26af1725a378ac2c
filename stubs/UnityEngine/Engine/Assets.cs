// Stand-in for the Unity engine's asset types (stubs/UnityEngine): Sprite, Texture, Material, Shader, AudioClip, ScriptableObject as plain data holders; Texture2D keeps real pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        internal Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }

        Color[] Pixels => pixels ?? (pixels = new Color[width * height]);
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color; }
        /// <summary>
        /// Out-of-range coordinates are always clamped here, while Unity clamps or repeats them by
        /// the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        /// <summary>
        /// Reads only the size from a PNG or JPEG header and clears the pixels, whereas Unity
        /// decodes the whole image.
        /// </summary>
        internal bool LoadImage(byte[] data)
        {
            var size = ImageSize(data);
            if (size == null) return false;
            width = size.Value.Key;
            height = size.Value.Value;
            pixels = null;
            return true;
        }

        static KeyValuePair<int, int>? ImageSize(byte[] d)
        {
            if (d == null || d.Length < 24) return null;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return new KeyValuePair<int, int>(d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]);
            if (d[0] != 0xFF || d[1] != 0xD8) return null;
            for (var i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return null;
                var marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return new KeyValuePair<int, int>(d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
                i += 2 + (d[i + 2] << 8 | d[i + 3]);
            }
            return null;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector4 border => new Vector4(0f, 0f, 0f, 0f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture.name };
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader, even for an unknown name, for which Unity returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Shader shader { get; set; }
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_Offset"] = value;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        /// <summary>
        /// Only sets a flag: nothing plays, and isPlaying stays true until Stop, whereas Unity
        /// clears it when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
    }

    [Serializable]
    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }

    public static class GUI
    {
        /// <summary>
        /// Draws nothing and never reports a click, whereas Unity returns true when the button is
        /// clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
    }
}
