/*
 * Reacts to trigger contacts of a waypoint detector that sits under a DS_L1_PathDetector. It
 * rewrites that detector's Points list according to whether the car's probe hit a boundary or a
 * valid waypoint. OnTriggerEnter reports each touched object to the DS_L1_CarController singleton,
 * then sends boundary tags to Boundary_Hit and waypoint-like tags to WP_Hit. Both handlers use
 * this object's own name to pick a slot in Points, disable this object's SphereCollider so it
 * fires only once, and finish by calling MoveToTarget on the path detector. Detectors flagged
 * IsWP0 skip all of that and only hand the touched object to DS_L1_CarPathFollow as Dest_WP.
 */
using UnityEngine;

public class DS_L1_WpDetector : MonoBehaviour
{
    /// <summary>
    /// Start overwrites this with the parent's component, so any value set in the Inspector is
    /// replaced. Its Points list is what both hit handlers rewrite.
    /// </summary>
    public DS_L1_PathDetector _path;
    public DS_L1_CarPathFollow Carmovement;
    /// <summary>
    /// When true, entering a trigger only sets Carmovement.Dest_WP. The tag checks, the Points
    /// edits and the collider disabling are all skipped.
    /// </summary>
    public bool IsWP0;
    private void Start()
    {
        // Both lookups run once, so the parent must carry a DS_L1_PathDetector and
        // DS_L1_CarController.ins must already be assigned when Start runs.
        _path = transform.parent.GetComponent<DS_L1_PathDetector>();
        Carmovement = DS_L1_CarController.ins.gameObject.GetComponent<DS_L1_CarPathFollow>();
    }
    private void OnTriggerEnter(Collider other)
    {


        if (this.IsWP0 == false)
        {
            // Destination_WP is set for every collider entered, whatever its tag, including tags
            // that match none of the branches below.
            DS_L1_CarController.ins.Path.Destination_WP=other.gameObject.transform;
            // Tags are compared as exact strings, so the scene tags must match these literals
            // character for character. Any other tag leaves only the Destination_WP assignment
            // above.
            if(other.gameObject.tag == "boundry")
            {
                Boundary_Hit();
            }
            else if(other.gameObject.tag == "wp")
            {
                // The wp, goline, pit_f and pit_r tags all take this same WP_Hit path.
                WP_Hit();
            }
            else if (other.gameObject.tag == "goline")
            {
                WP_Hit();
            }

            else if (other.gameObject.tag == "pit_f")
            {
                WP_Hit();
            }
            else if (other.gameObject.tag == "pit_r")
            {
                WP_Hit();
            }
        }
        else
        {
            this.Carmovement.Dest_WP = other.gameObject;
        }

    }
    /// <summary>
    /// Marks the move invalid, clears this detector's slot in Points, and refills the earlier slots
    /// of the same family with the detectors looked up by name. For the F, L and R families, WP_X_n
    /// maps to index n. For LF and RF, WP_X_n maps to index n+1, so index 1 is left alone for them.
    /// Index 0 is never written.
    /// </summary>
    void Boundary_Hit()
    {
        DS_L1_CarController.ins.IsValidMove = false;
        if (gameObject.name == "WP_F_1")
        {
            // Only slots up to this detector's own index change. For example, WP_F_3 sets
            // Points[1] to WP_F_1, Points[2] to WP_F_2 and Points[3] to null, while Points[4] and
            // above keep their values.
            _path.Points[1] = null;
        }
        else if (gameObject.name == "WP_F_2")
        {
            // GameObject.Find searches the scene by name on every call and returns only active
            // objects. The lower-numbered detectors must therefore exist and be active, or reading
            // .transform on a null result throws.
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = null;
        }
        else if (gameObject.name == "WP_F_3")
        {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = null;
        }
        else if (gameObject.name == "WP_F_4")
        {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = GameObject.Find("WP_F_3").transform;
            _path.Points[4] = null;
        }
        else if (gameObject.name == "WP_F_5")
        {
            _path.Points[1] = GameObject.Find("WP_F_1").transform;
            _path.Points[2] = GameObject.Find("WP_F_2").transform;
            _path.Points[3] = GameObject.Find("WP_F_3").transform;
            _path.Points[4] = GameObject.Find("WP_F_4").transform;
            _path.Points[5] = null;
        }




        else if (gameObject.name == "WP_L_1")
        {
            _path.Points[1] = null;
        }
        else if (gameObject.name == "WP_L_2")
        {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = null;
        }
        else if (gameObject.name == "WP_L_3")
        {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = null;
        }
        else if (gameObject.name == "WP_L_4")
        {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = GameObject.Find("WP_L_3").transform;
            _path.Points[4] = null;
        }
        else if (gameObject.name == "WP_L_5")
        {
            _path.Points[1] = GameObject.Find("WP_L_1").transform;
            _path.Points[2] = GameObject.Find("WP_L_2").transform;
            _path.Points[3] = GameObject.Find("WP_L_3").transform;
            _path.Points[4] = GameObject.Find("WP_L_4").transform;
            _path.Points[5] = null;
        }




        else if (gameObject.name == "WP_LF_1")
        {
            // In the LF family the first detector owns index 2, so WP_LF_1 clears Points[2] and
            // leaves Points[1] as it was.
            _path.Points[2] = null;
        }
        else if (gameObject.name == "WP_LF_2")
        {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = null;
        }
        else if (gameObject.name == "WP_LF_3")
        {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = null;
        }
        else if (gameObject.name == "WP_LF_4")
        {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = GameObject.Find("WP_LF_3").transform;
            _path.Points[5] = null;
        }
        else if (gameObject.name == "WP_LF_5")
        {
            _path.Points[2] = GameObject.Find("WP_LF_1").transform;
            _path.Points[3] = GameObject.Find("WP_LF_2").transform;
            _path.Points[4] = GameObject.Find("WP_LF_3").transform;
            _path.Points[5] = GameObject.Find("WP_LF_4").transform;
            // WP_LF_5 and WP_RF_5 reach Points[6], so Points must hold at least seven entries.
            _path.Points[6] = null;
        }




        else if (gameObject.name == "WP_R_1")
        {
            // The R family uses the same indices as F and L. Which family is active depends only
            // on which detector object entered the trigger.
            _path.Points[1] = null;
        }
        else if (gameObject.name == "WP_R_2")
        {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = null;
        }
        else if (gameObject.name == "WP_R_3")
        {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = null;
        }
        else if (gameObject.name == "WP_R_4")
        {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = GameObject.Find("WP_R_3").transform;
            _path.Points[4] = null;
        }
        else if (gameObject.name == "WP_R_5")
        {
            _path.Points[1] = GameObject.Find("WP_R_1").transform;
            _path.Points[2] = GameObject.Find("WP_R_2").transform;
            _path.Points[3] = GameObject.Find("WP_R_3").transform;
            _path.Points[4] = GameObject.Find("WP_R_4").transform;
            _path.Points[5] = null;
        }




        else if (gameObject.name == "WP_RF_1")
        {
            _path.Points[2] = null;
        }
        else if (gameObject.name == "WP_RF_2")
        {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = null;
        }
        else if (gameObject.name == "WP_RF_3")
        {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = null;
        }
        else if (gameObject.name == "WP_RF_4")
        {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = GameObject.Find("WP_RF_3").transform;
            _path.Points[5] = null;
        }
        else if (gameObject.name == "WP_RF_5")
        {
            _path.Points[2] = GameObject.Find("WP_RF_1").transform;
            _path.Points[3] = GameObject.Find("WP_RF_2").transform;
            _path.Points[4] = GameObject.Find("WP_RF_3").transform;
            _path.Points[5] = GameObject.Find("WP_RF_4").transform;
            _path.Points[6] = null;
        }

        // Requires a SphereCollider on this object. Disabling it stops this detector from firing
        // OnTriggerEnter again. Points is fully rewritten before Reset_Path_Detector and then
        // MoveToTarget are called.
        GetComponent<SphereCollider>().enabled = false;
        DS_L1_CarController.ins.Reset_Path_Detector();
        _path.MoveToTarget();

    }
    /// <summary>
    /// Marks the move valid and stores this detector's own transform in its slot, using the same
    /// name-to-index mapping as Boundary_Hit. For example, WP_R_4 goes to index 4 and WP_RF_4 to
    /// index 5. Only that one slot changes, and no other slot is cleared or refilled.
    /// </summary>
    void WP_Hit()
    {
        DS_L1_CarController.ins.IsValidMove = true;
        // A name that matches none of the branches still sets IsValidMove, disables the collider
        // and calls MoveToTarget, with Points unchanged.
        if (gameObject.name == "WP_F_1")
        {
            _path.Points[1] = gameObject.transform;
        }
        else if (gameObject.name == "WP_F_2")
        {
            _path.Points[2] = gameObject.transform;
        }
        else if (gameObject.name == "WP_F_3")
        {
            _path.Points[3] = gameObject.transform;
        }
        else if (gameObject.name == "WP_F_4")
        {
            _path.Points[4] = gameObject.transform;
        }
        else if (gameObject.name == "WP_F_5")
        {
            _path.Points[5] = gameObject.transform;
        }




        else if (gameObject.name == "WP_L_1")
        {
            _path.Points[1] = gameObject.transform;
        }
        else if (gameObject.name == "WP_L_2")
        {
            _path.Points[2] = gameObject.transform;
        }
        else if (gameObject.name == "WP_L_3")
        {
            _path.Points[3] = gameObject.transform;
        }
        else if (gameObject.name == "WP_L_4")
        {
            _path.Points[4] = gameObject.transform;
        }
        else if (gameObject.name == "WP_L_5")
        {
            _path.Points[5] = gameObject.transform;
        }




        else if (gameObject.name == "WP_LF_1")
        {
            // LF entries sit one index higher than F, L and R entries with the same number.
            _path.Points[2] = gameObject.transform;
        }
        else if (gameObject.name == "WP_LF_2")
        {
            _path.Points[3] = gameObject.transform;
        }
        else if (gameObject.name == "WP_LF_3")
        {
            _path.Points[4] = gameObject.transform;
        }
        else if (gameObject.name == "WP_LF_4")
        {
            _path.Points[5] = gameObject.transform;
        }
        else if (gameObject.name == "WP_LF_5")
        {
            _path.Points[6] = gameObject.transform;
        }




        else if (gameObject.name == "WP_R_1")
        {
            _path.Points[1] = gameObject.transform;
        }
        else if (gameObject.name == "WP_R_2")
        {
            _path.Points[2] = gameObject.transform;
        }
        else if (gameObject.name == "WP_R_3")
        {
            _path.Points[3] = gameObject.transform;
        }
        else if (gameObject.name == "WP_R_4")
        {
            _path.Points[4] = gameObject.transform;
        }
        else if (gameObject.name == "WP_R_5")
        {
            _path.Points[5] = gameObject.transform;
        }




        else if (gameObject.name == "WP_RF_1")
        {
            // RF entries are offset by one index in the same way as LF.
            _path.Points[2] = gameObject.transform;
        }
        else if (gameObject.name == "WP_RF_2")
        {
            _path.Points[3] = gameObject.transform;
        }
        else if (gameObject.name == "WP_RF_3")
        {
            _path.Points[4] = gameObject.transform;
        }
        else if (gameObject.name == "WP_RF_4")
        {
            _path.Points[5] = gameObject.transform;
        }
        else if (gameObject.name == "WP_RF_5")
        {
            _path.Points[6] = gameObject.transform;
        }

        // Unlike Boundary_Hit, no Reset_Path_Detector call comes before MoveToTarget here.
        GetComponent<SphereCollider>().enabled = false;
        _path.MoveToTarget();
    }
}
