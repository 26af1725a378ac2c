/*
 * Forwards presses on this object to the GalsaBex_CarController singleton: a press sends either
 * the top-view call or a steering call named by Button_Name, and a release (mouse up, or the first
 * touch ending) resets the mirror view if it is active and then restores the steering button
 * material.
 */
using UnityEngine;

public class GalsaBex_ButtonCall : MonoBehaviour
{
    /// <summary>
    /// Set per object; "TV" selects the top view, and any other value is passed through unchanged
    /// as the steering command.
    /// </summary>
    public string Button_Name;

    private void OnMouseDown()
    {
        {
            if (Button_Name == "TV")
            {
                GalsaBex_CarController.ins.TopViewButton();
            }
            else
            {
                GalsaBex_CarController.ins.Steering_Btn_Call(Button_Name);  
            }
        }
    }

    private void OnMouseUp()
    {
        if (GalsaBex_CarController.ins.IsMirrorLook == true)
        {
            GalsaBex_CarController.ins.Steering_Btn_Call("ResetMirror");
        }
        GalsaBex_CarController.ins.Steering_Btn_Normal_Mat();
    }




    // Update is called once per frame
    void Update()
    {
        // Polls touch 0 every frame, so a touch release does the same reset as OnMouseUp; every
        // instance of this component runs it, whichever object was touched.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                if (GalsaBex_CarController.ins.IsMirrorLook == true)
                {
                    GalsaBex_CarController.ins.Steering_Btn_Call("ResetMirror");
                }
                GalsaBex_CarController.ins.Steering_Btn_Normal_Mat();
            }
        }
    }
}
