/*
 * Passes mouse and touch input on a steering-panel object to DS_L2_CarController.ins: Button_Name,
 * or the top-view call for "TV", on press, and ResetMirror on release.
 */
using UnityEngine;

public class DS_L2_SteeringBtnCall : MonoBehaviour
{
    public string Button_Name;

    private void OnMouseDown()
    {
        if (Button_Name == "TV")
        {
            DS_L2_CarController.ins.TopViewButton();
        }
        else
        {
            DS_L2_CarController.ins.Steering_Btn_Call(Button_Name);
        }
    }

    void OnMouseUp()
    {
        DS_L2_CarController.ins.Steering_Btn_Call("ResetMirror");
    }

    void Update()
    {
        // Every instance checks each frame, so any first touch ending anywhere restores the normal
        // button materials and sends ResetMirror.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                DS_L2_CarController.ins.Steering_Btn_Normal_Mat();
                DS_L2_CarController.ins.Steering_Btn_Call("ResetMirror");
            }
        }
    }
}
