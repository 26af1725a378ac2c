/*
 * Runs on a named detector under a DS_16_PathDetector and reacts to the track objects its trigger
 * touches. Touching a waypoint (tags wp, goline, pit_f, pit_r) marks the move valid and stores
 * this detector in its Points slot. Touching a boundary marks the move invalid, puts back the
 * earlier detectors of its row and clears its own slot. In both cases the detector switches off
 * its sphere collider and tells the path detector to move on. A detector flagged IsWP0 only hands
 * the touched object to the car's DS_16_CarPathFollow.
 */
using UnityEngine;

public class DS_16_WpDetector : MonoBehaviour {

    /// <summary>
    /// Overwritten in Start from the parent, so this detector must sit directly under a
    /// DS_16_PathDetector.
    /// </summary>
    public DS_16_PathDetector _path;
    public DS_16_CarPathFollow Carmovement;
    /// <summary>
    /// Marks a detector that only passes what it touches to the car's path follower and skips all
    /// tag handling.
    /// </summary>
    public bool IsWP0;

    void Start() {
        _path = transform.parent.GetComponent<DS_16_PathDetector>();
        // Found through the controller singleton, which must already exist when this Start runs.
        Carmovement = DS_16_CarController.ins.gameObject.GetComponent<DS_16_CarPathFollow>();
    }

    /// <summary>
    /// For a detector without IsWP0, any touched object becomes the path's Destination_WP before
    /// its tag is checked, including boundaries and objects with other tags. Tags are compared
    /// exactly as written, including boundry, and only the listed tags reach a hit handler.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if (IsWP0 == false) {
            DS_16_CarController.ins.Path.Destination_WP = other.gameObject.transform;
            if (other.gameObject.tag == "boundry") {
                Boundary_Hit();
            }
            else if (other.gameObject.tag == "wp") {
                WP_Hit();
            }
            else if (other.gameObject.tag == "goline") {
                WP_Hit();
            }
            else if (other.gameObject.tag == "pit_f") {
                WP_Hit();
            }
            else if(other.gameObject.tag == "pit_r") {
                WP_Hit();
            }
        }
        else {
            // The IsWP0 detector makes no validity or slot update.
            Carmovement.Dest_WP = other.gameObject;
        }

    }

    /// <summary>
    /// Handles touching a track boundary. The detector's own name gives its row (F, L, R, LF, RF)
    /// and number. The earlier detectors of that row go back into their slots, and this detector's
    /// slot is set to null. Example: WP_F_3 sets Points[1] and Points[2] to WP_F_1 and WP_F_2, and
    /// sets Points[3] to null.
    /// </summary>
    private void Boundary_Hit()
    {
        // crash car
        DS_16_CarController.ins.IsValidMove = false;

        // Rows F, L and R use slots 1 to 5 for numbers 1 to 5; rows LF and RF use slots 2 to 6, so
        // WP_LF_1 clears Points[2]. Slots after the cleared one keep their values, and a name
        // outside these rows changes no slot.
        if (this.gameObject.name == "WP_F_1") {
            _path.Points[1] = null;
        }
        else if (this.gameObject.name == "WP_F_2") {
            // GameObject.Find searches the whole scene by name and sees only active objects, so
            // the earlier detectors must be active and uniquely named, or .transform fails on a
            // null result.
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = null;
        }
        else if (this.gameObject.name == "WP_F_3") {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = null;
        }
        else if (this.gameObject.name == "WP_F_4") {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = GameObject.Find("WP_F_3").transform;
            _path.Points[4] = null;
        }
        else if (this.gameObject.name == "WP_F_5") {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = GameObject.Find("WP_F_3").transform;
            _path.Points[4] = GameObject.Find("WP_F_4").transform;
            _path.Points[5] = null;
        }

        //------------------------------left ---------------
        else if (this.gameObject.name == "WP_L_1") {
            _path.Points[1] = null;
        }
        else if (this.gameObject.name == "WP_L_2") {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = null;
        }
        else if (this.gameObject.name == "WP_L_3") {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = null;
        }
        else if (this.gameObject.name == "WP_L_4") {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = GameObject.Find("WP_L_3").transform;
            _path.Points[4] = null;
        }
        else if (this.gameObject.name == "WP_L_5") {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = GameObject.Find("WP_L_3").transform;
            _path.Points[4] = GameObject.Find("WP_L_4").transform;
            _path.Points[5] = null;
        }

        //------------------------------Left Forword ---------------
        else if (this.gameObject.name == "WP_LF_1") {
            _path.Points[2] = null;
        }
        else if (this.gameObject.name == "WP_LF_2") {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = null;
        }
        else if (this.gameObject.name == "WP_LF_3") {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = null;
        }
        else if (this.gameObject.name == "WP_LF_4") {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = GameObject.Find("WP_LF_3").transform;
            _path.Points[5] = null;
        }
        else if (this.gameObject.name == "WP_LF_5") {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = GameObject.Find("WP_LF_3").transform;
            _path.Points[5] = GameObject.Find("WP_LF_4").transform;
            _path.Points[6] = null;
        }

        //------------------------------Right ---------------
        else if (this.gameObject.name == "WP_R_1") {
            _path.Points[1] = null;
        }
        else if (this.gameObject.name == "WP_R_2") {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = null;
        }
        else if (this.gameObject.name == "WP_R_3") {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = null;
        }
        else if (this.gameObject.name == "WP_R_4") {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = GameObject.Find("WP_R_3").transform;
            _path.Points[4] = null;
        }
        else if (this.gameObject.name == "WP_R_5") {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = GameObject.Find("WP_R_3").transform;
            _path.Points[4] = GameObject.Find("WP_R_4").transform;
            _path.Points[5] = null;
        }


        //------------------------------Right Forword ---------------
        else if (this.gameObject.name == "WP_RF_1") {
            _path.Points[2] = null;
        }
        else if (this.gameObject.name == "WP_RF_2") {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = null;
        }
        else if (this.gameObject.name == "WP_RF_3") {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = null;
        }
        else if (this.gameObject.name == "WP_RF_4") {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = GameObject.Find("WP_RF_3").transform;
            _path.Points[5] = null;
        }
        else if (this.gameObject.name == "WP_RF_5") {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = GameObject.Find("WP_RF_3").transform;
            _path.Points[5] = GameObject.Find("WP_RF_4").transform;
            _path.Points[6] = null;
        }

        // Turning off its own trigger keeps this detector from reporting again while it stays
        // disabled.
        GetComponent<SphereCollider>().enabled = false;
        
        // Only a boundary hit resets the car's path detector before MoveToTarget; WP_Hit calls
        // MoveToTarget alone.
        DS_16_CarController.ins.Reset_Path_Detector();
        _path.MoveToTarget();
        
    }

    /// <summary>
    /// Handles reaching a waypoint: marks the move valid and stores this detector's own transform
    /// in its slot, with the same name-to-slot mapping as Boundary_Hit. Example: WP_RF_2 fills
    /// Points[3]. Earlier slots are not restored here, and a name outside the rows still disables
    /// the collider and calls MoveToTarget.
    /// </summary>
    private void WP_Hit() {
        DS_16_CarController.ins.IsValidMove = true;
        if (this.gameObject.name == "WP_F_1") {
            _path.Points[1] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_F_2") {
            _path.Points[2] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_F_3") {
            _path.Points[3] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_F_4") {
            _path.Points[4] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_F_5") {
            _path.Points[5] = this.gameObject.transform;
        }
        //------------------------Left--------------------
        else if (this.gameObject.name == "WP_L_1") {
            _path.Points[1] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_L_2") {
            _path.Points[2] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_L_3") {
            _path.Points[3] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_L_4") {
            _path.Points[4] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_L_5") {
            _path.Points[5] = this.gameObject.transform;
        }

        //------------------------Left Forword--------------------
        else if (this.gameObject.name == "WP_LF_1") {
            _path.Points[2] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_LF_2") {
            _path.Points[3] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_LF_3") {
            _path.Points[4] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_LF_4") {
            _path.Points[5] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_LF_5") {
            _path.Points[6] = this.gameObject.transform;
        }

        //------------------------Right--------------------
        else if (this.gameObject.name == "WP_R_1") {
            _path.Points[1] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_R_2") {
            _path.Points[2] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_R_3") {
            _path.Points[3] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_R_4") {
            _path.Points[4] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_R_5") {
            _path.Points[5] = this.gameObject.transform;
        }

        //------------------------Right Forword--------------------
        else if (this.gameObject.name == "WP_RF_1") {
            _path.Points[2] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_RF_2") {
            _path.Points[3] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_RF_3") {
            _path.Points[4] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_RF_4") {
            _path.Points[5] = this.gameObject.transform;
        }
        else if (this.gameObject.name == "WP_RF_5") {
            _path.Points[6] = this.gameObject.transform;
        }

        GetComponent<SphereCollider>().enabled = false;

        _path.MoveToTarget();

     }
}
