// Stand-in for Unity UI's Graphic, Text, Image and RawImage (stubs/UnityEngine/UI): what they show, held as data; nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>Sits on a RectTransform, as every UI element does.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        float fill = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }

        /// <summary>Sizes the rect to the sprite's own pixel size.</summary>
        public void SetNativeSize()
        {
            if (sprite != null && transform is RectTransform rect)
            {
                rect.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}
