using UnityEngine;

/// <summary>
/// Mouse-driven steering button; pressing sends its Button_Name to the car controller and releasing
/// sends "ResetMirror".
/// </summary>
public class Button_Call : MonoBehaviour
{
    public string Button_Name;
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
        // Only the first touch is checked, so whenever that touch ends, every instance resets the
        // steering, whether or not it touched this button.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                CarController.ins.Steering_Btn_Normal_Mat();
                CarController.ins.Steering_Btn_Call("ResetMirror");
            }
        }
    }


}
