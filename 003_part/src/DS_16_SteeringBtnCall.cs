/*
 * Turns mouse presses on a steering button into car controller calls, routing TV to the top view
 * and other names to Steering_Btn_Call; mouse release or touch end restores the normal material
 * and sends ResetMirror.
 */
using UnityEngine;

public class DS_16_SteeringBtnCall : MonoBehaviour {

    public string Button_Name;

    void OnMouseDown() {

        // Presses are ignored while time is slowed, as during tutorial narration.
        if (Time.timeScale < 1f)
        {
            return;
        }

        if (Button_Name == "TV")
        {
            DS_16_CarController.ins.TopViewButton();
        }
        else
        {
            DS_16_CarController.ins.Steering_Btn_Call(Button_Name);
        }
    }
    
    void OnMouseUp() {
        DS_16_CarController.ins.Steering_Btn_Normal_Mat();
        DS_16_CarController.ins.Steering_Btn_Call("ResetMirror");
    }

    void Update() {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                DS_16_CarController.ins.Steering_Btn_Normal_Mat();
                DS_16_CarController.ins.Steering_Btn_Call("ResetMirror");
            }
        }
    }
}
