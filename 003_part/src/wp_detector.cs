/*
 * Turns trigger contacts on a waypoint's sphere collider into updates of the parent
 * Path_Detector's Points array, then hands control to that Path_Detector. Each contact first
 * records the touched object as the car's destination. The touched object's tag then picks a
 * branch. A boundary tag marks the move invalid, refills the earlier slots of this waypoint's
 * series and empties its own slot. The four waypoint tags mark the move valid and store this
 * waypoint in its slot. Both branches switch this collider off and end with MoveToTarget, so a
 * detector reacts to one tagged contact while its collider stays disabled.
 */
using UnityEngine;

public class wp_detector : MonoBehaviour {

    public Path_Detector _path;

	// Use this for initialization
	void Start () {
        // Runs once at startup and replaces any Inspector value. If the parent has no
        // Path_Detector, _path stays null and both hit handlers then throw.
        _path = transform.parent.GetComponent<Path_Detector>();
	}

    /// <summary>
    /// Runs for any collider entering this trigger. A contact whose tag matches no branch still
    /// replaces the destination but changes nothing else.
    /// </summary>
    void OnTriggerEnter(Collider other) {

        Debug.Log(other.gameObject.name);

        // This is set before the tag test, so every contact, valid or not, becomes the path's
        // destination waypoint.
        CarController.ins.Path.Destination_WP = other.gameObject.transform;

        //now see if this is an invalid move  
        if (other.gameObject.tag == "boundry") {

            // Only colliders tagged exactly "boundry" take the invalid-move branch.
            Boundary_Hit();

        } else if(other.gameObject.tag == "wp") {

            // The tags wp, goline, pit_f and pit_r all lead to the same handler.
            WP_Hit();

        } else if (other.gameObject.tag == "goline") {

            WP_Hit();

        } else if (other.gameObject.tag == "pit_f") {

            WP_Hit();
        } else if (other.gameObject.tag == "pit_r") {

            WP_Hit();
        }

    }

    /// <summary>
    /// Rolls the path back after a boundary contact. This waypoint's name selects a slot to clear,
    /// and every lower slot of its series is refilled from the scene by name. For example, WP_F_3
    /// writes WP_F_1 into Points[1], WP_F_2 into Points[2] and null into Points[3]. F, L and R
    /// waypoints numbered n use slot n. LF and RF waypoints numbered n use slot n + 1. Slot 0 and
    /// the slots above the cleared one keep their values.
    /// </summary>
    private void Boundary_Hit() {

        CarController.ins.IsValidMove = false;

        // Each named sibling must exist and be active. Otherwise GameObject.Find returns null and
        // reading .transform throws, which skips the collider disable and CrashRules.
        if (this.gameObject.name == "WP_F_1") {
            // A first waypoint has no predecessors in its series, so only its own slot is cleared.
            _path.Points[1] = null;
        } else if (this.gameObject.name == "WP_F_2") {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = null;
        } else if (this.gameObject.name == "WP_F_3") {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = null;
        } else if (this.gameObject.name == "WP_F_4") {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = GameObject.Find("WP_F_3").transform;
            _path.Points[4] = null;
        } else if (this.gameObject.name == "WP_F_5") {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = GameObject.Find("WP_F_3").transform;
            _path.Points[4] = GameObject.Find("WP_F_4").transform;
            _path.Points[5] = null;
        } else if (this.gameObject.name == "WP_L_1") {
            _path.Points[1] = null;
        } else if (this.gameObject.name == "WP_L_2") {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = null;
        } else if (this.gameObject.name == "WP_L_3") {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = null;
        } else if (this.gameObject.name == "WP_L_4") {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = GameObject.Find("WP_L_3").transform;
            _path.Points[4] = null;
        } else if (this.gameObject.name == "WP_L_5") {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = GameObject.Find("WP_L_3").transform;
            _path.Points[4] = GameObject.Find("WP_L_4").transform;
            _path.Points[5] = null;
        }else if (this.gameObject.name == "WP_LF_1") {
            _path.Points[2] = null;
        } else if (this.gameObject.name == "WP_LF_2") {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = null;
        } else if (this.gameObject.name == "WP_LF_3") {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = null;
        } else if (this.gameObject.name == "WP_LF_4") {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = GameObject.Find("WP_LF_3").transform;
            _path.Points[5] = null;
        } else if (this.gameObject.name == "WP_LF_5") {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = GameObject.Find("WP_LF_3").transform;
            _path.Points[5] = GameObject.Find("WP_LF_4").transform;
            _path.Points[6] = null;
        } else if (this.gameObject.name == "WP_R_1") {
            _path.Points[1] = null;
        } else if (this.gameObject.name == "WP_R_2") {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = null;
        } else if (this.gameObject.name == "WP_R_3") {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = null;
        } else if (this.gameObject.name == "WP_R_4") {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = GameObject.Find("WP_R_3").transform;
            _path.Points[4] = null;
        } else if (this.gameObject.name == "WP_R_5") {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = GameObject.Find("WP_R_3").transform;
            _path.Points[4] = GameObject.Find("WP_R_4").transform;
            _path.Points[5] = null;
        }else if (this.gameObject.name == "WP_RF_1") {
            _path.Points[2] = null;
        } else if (this.gameObject.name == "WP_RF_2") {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = null;
        } else if (this.gameObject.name == "WP_RF_3") {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = null;
        } else if (this.gameObject.name == "WP_RF_4") {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = GameObject.Find("WP_RF_3").transform;
            _path.Points[5] = null;
        } else if (this.gameObject.name == "WP_RF_5") {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = GameObject.Find("WP_RF_3").transform;
            _path.Points[5] = GameObject.Find("WP_RF_4").transform;
            _path.Points[6] = null;
        }


        // Disabling this collider stops further trigger events on this waypoint, so staying inside
        // the boundary does not repeat the rollback.
        this.GetComponent<SphereCollider>().enabled = false;

        // CrashRules runs after Points has been rewound and IsValidMove set to false, and before
        // MoveToTarget.
        CarController.ins.CrashRules();
        _path.MoveToTarget();   

    }

    /// <summary>
    /// Accepts a move by storing this waypoint's own transform in its slot, using the same
    /// name-to-slot mapping as Boundary_Hit. For example, WP_R_4 fills Points[4] and WP_RF_4 fills
    /// Points[5]. A name outside the listed series writes nothing but still disables the collider
    /// and calls MoveToTarget.
    /// </summary>
    private void WP_Hit() {

        // Reset on every accepted contact, which undoes a false left by an earlier boundary
        // contact.
        CarController.ins.IsValidMove = true;

        if (this.gameObject.name == "WP_F_1") {
            _path.Points[1] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_F_2") {
            _path.Points[2] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_F_3") {
            _path.Points[3] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_F_4") {
            _path.Points[4] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_F_5") {
            _path.Points[5] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_L_1") {
            _path.Points[1] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_L_2") {
            _path.Points[2] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_L_3") {
            _path.Points[3] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_L_4") {
            _path.Points[4] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_L_5") {
            _path.Points[5] = this.gameObject.transform;
        }else if (this.gameObject.name == "WP_LF_1") {
            _path.Points[2] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_LF_2") {
            _path.Points[3] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_LF_3") {
            _path.Points[4] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_LF_4") {
            _path.Points[5] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_LF_5") {
            // The LF and RF fifth waypoints land in Points[6], so Points needs at least seven
            // entries or this assignment throws.
            _path.Points[6] = this.gameObject.transform;
        }else if (this.gameObject.name == "WP_R_1") {
            _path.Points[1] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_R_2") {
            _path.Points[2] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_R_3") {
            _path.Points[3] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_R_4") {
            _path.Points[4] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_R_5") {
            _path.Points[5] = this.gameObject.transform;
        }else if (this.gameObject.name == "WP_RF_1") {
            _path.Points[2] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_RF_2") {
            _path.Points[3] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_RF_3") {
            _path.Points[4] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_RF_4") {
            _path.Points[5] = this.gameObject.transform;
        } else if (this.gameObject.name == "WP_RF_5") {
            _path.Points[6] = this.gameObject.transform;
        }

        // As in Boundary_Hit, the waypoint stops detecting once it has been reached. This branch
        // has no CrashRules call.
        this.GetComponent<SphereCollider>().enabled = false;


        _path.MoveToTarget();

    }

}
