/*
 * Makes a clickable collider act as a car-control button. Pressing it sends Button_Name to
 * TR_CarController.ins, with "TV" routed to the top-view call instead. Releasing, by mouse or when
 * the first touch ends, resets any mirror look and restores the button material.
 */
using UnityEngine;

public class TR_ButtonCall : MonoBehaviour
{
    public string Button_Name;

    void OnMouseDown ()
    {
        if(Button_Name == "TV")
        {
            TR_CarController.ins.TopViewButton();
        }
        else
        {
            TR_CarController.ins.Steering_Btn_Call(Button_Name);
        }

    }

    void OnMouseUp() 
    {
        if (TR_CarController.ins.IsMirrorLook)
        {
            TR_CarController.ins.Steering_Btn_Call("ResetMirror");
        }

        TR_CarController.ins.Steering_Btn_Normal_Mat();
    }

    void Update()
    {
        // Runs in every instance, so a first-touch release anywhere on screen triggers the reset
        // once per button.
        if(Input.touchCount > 0)
        {
            if(Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                if (TR_CarController.ins.IsMirrorLook)
                {
                    TR_CarController.ins.Steering_Btn_Call("ResetMirror");
                }

                TR_CarController.ins.Steering_Btn_Normal_Mat();
            }
        }
    }

}
