/*
 * Reacts to a waypoint detector's trigger contacts and records the outcome in the parent
 * DS_L2_PathDetector's Points array, which MoveToTarget then follows. Unless IsWP0 is set, the
 * touched collider becomes the controller's Destination_WP. A "boundry" tag counts as a crash, and
 * "wp", "goline", "pit_f" and "pit_r" count as a valid step. Detectors named WP_F_n, WP_L_n and
 * WP_R_n own slot n, while WP_LF_n and WP_RF_n own slot n + 1, so WP_LF_3 writes Points[4].
 */
using UnityEngine;

public class DS_L2_WpDetector : MonoBehaviour
{
    /// <summary>
    /// Taken from the parent in Start, so each detector must sit directly under an object with
    /// DS_L2_PathDetector.
    /// </summary>
    public DS_L2_PathDetector _path;
    public DS_L2_CarPathFollow Carmovement;
    /// <summary>
    /// When set, the detector only passes the touched object to the car's DS_L2_CarPathFollow and
    /// skips the crash and waypoint handling.
    /// </summary>
    public bool IsWP0;

    private void Start()
    {
        _path = gameObject.transform.parent.GetComponent<DS_L2_PathDetector>();
        // Needs DS_L2_CarController.ins to be assigned before this Start runs, with a
        // DS_L2_CarPathFollow on the same object.
        Carmovement = DS_L2_CarController.ins.gameObject.GetComponent<DS_L2_CarPathFollow>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (!IsWP0)
        {
            // Set before the tag checks, so any collider touched, whatever its tag, becomes the
            // destination.
            DS_L2_CarController.ins.Path.Destination_WP = other.gameObject.transform;
            // Tags other than these five change nothing but Destination_WP.
            if (other.gameObject.tag == "boundry")
            {
                Boundary_Hit();
            }
            else if (other.gameObject.tag == "wp")
            {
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
            Carmovement.Dest_WP = other.gameObject;
        }
    }

    /// <summary>
    /// Refills the group's slots before this detector from the earlier detectors of the same group
    /// and clears this detector's own slot, so the path ends before the failed point. For example,
    /// a crash at WP_R_3 sets Points[1] and Points[2] to WP_R_1 and WP_R_2 and sets Points[3] to
    /// null.
    /// </summary>
    void Boundary_Hit()
    {
        DS_L2_CarController.ins.IsValidMove = false;
        if (gameObject.name == "WP_F_1")
        {
            _path.Points[1] = null;
        }
        else if (gameObject.name == "WP_F_2")
        {
            // GameObject.Find returns only active objects, so the earlier detectors of the group
            // must exist and be active here, or reading transform throws.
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
            // The LF and RF groups start at slot 2 and never touch slot 1.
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
            _path.Points[6] = null;
        }
        else if (gameObject.name == "WP_R_1")
        {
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

        // With the slots set, the collider is turned off, the path detector is reset, the crash is
        // flagged and the game is ended, and then the path still moves through the refilled
        // points.
        GetComponent<SphereCollider>().enabled = false;

        DS_L2_CarController.ins.Reset_Path_Detector();

        DS_L2_CarController.ins.Crash_SFX.Play();
        DS_L2_GameController.ins.IsCrashed = true;
        DS_L2_CarController.ins.EndGame();
        _path.MoveToTarget();
    }
    /// <summary>
    /// Marks the move valid and stores this detector in its own slot, leaving the other slots as
    /// they are; WP_RF_2 writes Points[3].
    /// </summary>
    void WP_Hit()
    {
        DS_L2_CarController.ins.IsValidMove = true;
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
        // Turning off its own collider stops this detector from reacting to later contacts while
        // it stays disabled.
        GetComponent<SphereCollider>().enabled = false;
        _path.MoveToTarget();
    }
}
