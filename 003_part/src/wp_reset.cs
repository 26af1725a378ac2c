/*
 * On trigger entry, logs the object, makes it the car's movement destination, and ends the game
 * for tag "robo".
 */
using UnityEngine;

public class wp_reset : MonoBehaviour {


    void OnTriggerEnter(Collider other) {

        Debug.Log(other.gameObject.name);

        CarController.ins.CarMovement.Dest_WP = other.gameObject;

        if (other.tag == "robo") {

            Game_Controller.ins.EndGame_UI("Crashed into Robot");
        }
        
    }
}
