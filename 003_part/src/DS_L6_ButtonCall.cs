/*
 * Forwards mouse presses on this object to the shared car controller instance. The name "TV" opens
 * the top view, and any other name is passed on as a steering button command, with "SP" also
 * sending a fixed tester datapoint. Releasing the mouse, or the first touch ending, resets the
 * mirror if mirror look is active and restores the normal button material.
 */
using UnityEngine;

public class DS_L6_ButtonCall : MonoBehaviour
{
    public string Button_Name;

    private void OnMouseDown()
    {
        if (Button_Name == "TV")
        {
            DS_L6_CarController.ins.TopViewButton();
        }
        else
        {
            DS_L6_CarController.ins.Steering_Btn_Call(Button_Name);

            if(Button_Name == "SP")
                Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(92);
        }
    }

    private void OnMouseUp()
    {
        if (DS_L6_CarController.ins.IsMirrorLook)
        {
            DS_L6_CarController.ins.Steering_Btn_Call("ResetMirror");
        }
        DS_L6_CarController.ins.Steering_Btn_Normal_Mat();
    }

    private void Update()
    {

        // Each object carrying this script runs this check, so one finished touch triggers the
        // same reset once per button.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);


            if (touch.phase == TouchPhase.Ended)
            {
                if (DS_L6_CarController.ins.IsMirrorLook)
                {
                    DS_L6_CarController.ins.Steering_Btn_Call("ResetMirror");
                }
                DS_L6_CarController.ins.Steering_Btn_Normal_Mat();
            }

        }
    }
}
