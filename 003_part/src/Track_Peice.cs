/*
 * Lets the player drag this object with the mouse at its fixed screen depth, keeping the grab
 * offset taken in OnMouseDown; releasing the mouse does nothing.
 */
using UnityEngine;

public class Track_Peice : MonoBehaviour
{
    Vector3 screenPos;
    Vector3 offset;

    void OnMouseDown()
    {
        screenPos = Camera.main.WorldToScreenPoint(transform.position);
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
    }

    void OnMouseDrag()
    {
        Vector3 cursorPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);

        transform.position = Camera.main.ScreenToWorldPoint(cursorPos) + offset;
    }

    void OnMouseUp()
    {
    }
}
