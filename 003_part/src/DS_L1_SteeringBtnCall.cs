/*
 * Forwards mouse presses on this object to the car controller as a steering call named by
 * Button_Name. On mouse release, or whenever the first touch ends, it restores the normal button
 * material and sends "ResetMirror".
 */
using UnityEngine;

public class DS_L1_SteeringBtnCall : MonoBehaviour
{
    public string Button_Name;

    void OnMouseDown()
    {
        DS_L1_CarController.ins.Steering_Btn_Call(Button_Name);
    }

    private void OnMouseUp()
    {
        DS_L1_CarController.ins.Steering_Btn_Normal_Mat();
        DS_L1_CarController.ins.Steering_Btn_Call("ResetMirror");
    }

    private void Update()
    {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                DS_L1_CarController.ins.Steering_Btn_Normal_Mat();
                DS_L1_CarController.ins.Steering_Btn_Call("ResetMirror");
            }
        }
    }
}
