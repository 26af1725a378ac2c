/*
 * Passes mouse and touch input on this object's collider to the shared CarController instance. A
 * mouse press sends Button_Name to Steering_Btn_Call, and a mouse release sends "ResetMirror". For
 * touch, Update remembers the finger whose touch began over this collider. When that same finger
 * lifts, Update restores the normal button material and sends "ResetMirror".
 */
using UnityEngine;

public class Button_Call : MonoBehaviour
{
    public string Button_Name;
    /// <summary>
    /// -1 means no finger is being tracked, since Unity finger ids start at 0.
    /// </summary>
    private int pressedFinger = -1;
    void OnMouseEnter()
    {
    }
    void OnMouseOver()
    {
    }
    void OnMouseDown()
    {
        CarController.ins.Steering_Btn_Call(this.Button_Name);
    }
    void OnMouseUp()
    {
        CarController.ins.Steering_Btn_Call("ResetMirror");
    }
    void OnMouseExit()
    {
    }
    void Update()
    {
        // The steering is reset only when the touch that began on this button ends.
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                // A touch whose Began phase is over this button replaces any finger already
                // stored, so only the newest such finger can trigger the reset.
                if (t.phase == TouchPhase.Began && HitsThis(t.position))
                {
                    pressedFinger = t.fingerId;
                }
                else if (t.phase == TouchPhase.Ended && t.fingerId == pressedFinger)
                {
                    pressedFinger = -1;
                    CarController.ins.Steering_Btn_Normal_Mat();
                    CarController.ins.Steering_Btn_Call("ResetMirror");
                }
            }
        }
    }
    private bool HitsThis(Vector2 screenPos)
    {
        Camera cam = Camera.main;
        // Returns false when there is no main camera or no Collider on this object.
        // Collider.Raycast tests only this collider, so other objects in front of it do not block
        // the hit.
        if (cam == null) return false;
        Collider col = GetComponent<Collider>();
        RaycastHit hit;
        return col != null && col.Raycast(cam.ScreenPointToRay(screenPos), out hit, Mathf.Infinity);
    }


}
