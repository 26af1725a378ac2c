/*
 * Lets a UI Image accept pointer raycasts only where its sprite's pixel is not fully transparent.
 * For each query, IsRaycastLocationValid moves the screen point into the rect's local space and
 * shifts it to a bottom-left origin. It maps that point to a texel in the sprite's texture,
 * handling nine-slice borders for Sliced images and scaling proportionally otherwise, then tests
 * the texel's alpha. Start must have cached the Image before queries arrive.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Raycast Mask for UI Image Components
/// Pick Alpha Dependent Raycasting
/// </summary>
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter
{
    Image _image;
    Sprite _sprite;

    void Start()
    {
        _image = GetComponent<Image>();
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {

        _sprite = _image.sprite;

        RectTransform _rectT = (RectTransform)transform;

        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, sp, eventCamera, out localPos);

        // localPos is measured from the pivot, and adding pivot times size moves the origin to the
        // bottom-left corner. For example, a width of 200 with pivot 0.5 turns localPos.x -30 into
        // 70.
        Vector2 pivotPos = new Vector2(localPos.x + _rectT.pivot.x * _rectT.rect.width,
            localPos.y + _rectT.pivot.y * _rectT.rect.height);

        // textureRect places the sprite inside its texture, as in an atlas, so texel coordinates
        // are offset by its x and y.
        Rect spriteRect = _sprite.textureRect;

        Rect r = _rectT.rect;

        int x = 0;
        int y = 0;

        switch(_image.type)
        {
            case Image.Type.Sliced:

            Vector4 b = _sprite.border;

            // Points inside the left or bottom border map one to one onto texels, and points in
            // the right or top border are counted back from the far edge. The middle band is
            // stretched. For example, a 64-wide sprite with 10-texel side borders in a 200-wide
            // rect maps x 105 to 10 + 95/180*44, which floors to 33.
            if(pivotPos.x < b.x)
            {
                x = Mathf.FloorToInt(spriteRect.x + pivotPos.x);
            }
            else if(pivotPos.x > r.width - b.z)
            {
                x = Mathf.FloorToInt(spriteRect.x + spriteRect.width - (r.width - pivotPos.x));
            }
            else
            {
                x = Mathf.FloorToInt(spriteRect.x + b.x + (pivotPos.x - b.x) / (r.width - b.x - b.z) * (spriteRect.width - b.x - b.z));
            }

            if (pivotPos.y < b.y)
            {
                y = Mathf.FloorToInt(spriteRect.y + pivotPos.y);
            }
            else if (pivotPos.y > r.height - b.w)
            {
                y = Mathf.FloorToInt(spriteRect.y + spriteRect.height - (r.height - pivotPos.y));
            }
            else
            {
                y = Mathf.FloorToInt(spriteRect.y + b.y + (pivotPos.y - b.y) / (r.height - b.y - b.w) * (spriteRect.height - b.y - b.w));
            }

            break;

            default:
            // Other image types scale proportionally; for example, x 50 in a 200-wide rect on a
            // 64-wide sprite gives texel 16.
            x = Mathf.FloorToInt(spriteRect.x + spriteRect.width * pivotPos.x / r.width);
            y = Mathf.FloorToInt(spriteRect.y + spriteRect.height * pivotPos.y / r.height);
            break;
        }

        try
        {
            // Any alpha above zero counts as a hit, so even faint semi-transparent pixels catch
            // clicks.
            return _sprite.texture.GetPixel(x, y).a > 0;
        }
        catch (UnityException)
        {
            Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
            // GetPixel throws UnityException on a texture without read access; this query then
            // returns false and the component destroys itself.
            Destroy(this);
            return false;
        }
    }   
}
