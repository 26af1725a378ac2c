/*
 * Each frame, casts a ray from the mouse and stores the name of a hit collider, keeping the last
 * one in RaycastAll's result order.
 */
using UnityEngine;


public class Check_Button_Hit : MonoBehaviour
{

    public string ButtonName;
    public Vector3 MousePos;

    void Update()
    {
        MousePos = Input.mousePosition;
        RaycastHit[] hit = Physics.RaycastAll(Camera.main.ScreenPointToRay(MousePos));
        foreach (var item in hit)
        {
           
            // With no hits the previous name is kept.
            ButtonName = item.collider.name;
           


        }
    }


}
