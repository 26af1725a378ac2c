// Stand-in for the Unity engine's social-platform and event-system namespaces, Resources and ScreenCapture (stubs/UnityEngine): Resources hands out blank assets, as scenes do.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace UnityEngine.SocialPlatforms
{
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Texture2D));
        /// <summary>
        /// Unity loads from a Resources folder or gives null; this makes a blank 2x2 Texture2D or
        /// GameObject, cached by type and path, and null for other types.
        /// </summary>
        public static Object Load(string path, System.Type systemTypeInstance)
        {
            var key = systemTypeInstance.Name + ":" + path;
            if (loaded.TryGetValue(key, out var found) && found) return found;
            Object asset;
            if (systemTypeInstance == typeof(GameObject)) asset = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true);
            else if (typeof(Texture).IsAssignableFrom(systemTypeInstance)) asset = new Texture2D(2, 2);
            else return null;
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            return loaded[key] = asset;
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Runtime.FindObjects(typeof(T), true).Cast<T>().ToArray();
        internal static void Reset() => loaded.Clear();
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            // Unity saves the rendered frame; this saves an empty screen-sized image.
            using (var bmp = new Bitmap(Screen.width, Screen.height)) bmp.Save(filename, ImageFormat.Png);
        }
    }
}
