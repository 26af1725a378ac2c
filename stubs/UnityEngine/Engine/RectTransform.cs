// Stand-in for the Unity engine's RectTransform, Canvas and RectTransformUtility (stubs/UnityEngine): rect data on a Transform; no layout.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public sealed class Canvas : Behaviour { }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var world = cam == null
                ? (Vector3)screenPoint
                : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.WorldToScreenPoint(rect.position).z));
            localPoint = rect.InverseTransformPoint(world);
            // Always true here, while Unity returns false when the screen point's ray cannot reach
            // the rectangle's plane.
            return true;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { }
}
