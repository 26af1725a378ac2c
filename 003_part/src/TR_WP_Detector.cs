/*
 * Turns trigger contacts of a waypoint probe into updates to a parent path's point list and to the
 * car's movement state. Each probe caches its parent TR_PathDetector and the singleton car's
 * TR_CarPathFollow in Start, so Start must run before any contact is handled. A probe flagged
 * IsWP0 only passes the object it entered to the car as its destination. Every other probe filters
 * contacts by tag, stores its own transform in a Points slot chosen from its GameObject name,
 * disables its SphereCollider and asks the path to move. Boundary_Hit and WP_Hit are alternate
 * handlers over the same name-to-slot table; Boundary_Hit also rebuilds earlier slots, clears its
 * own and schedules a delayed crash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TR_WP_Detector : MonoBehaviour
{
    /// <summary>
    /// Filled in Start from the parent transform's TR_PathDetector, replacing any value set in the
    /// Inspector. Every handler writes its Points list and ends with its MoveToTarget, so the
    /// parent must carry that component or those final MoveToTarget calls throw.
    /// </summary>
    public TR_PathDetector _path;
    /// <summary>
    /// Taken from the GameObject of the TR_CarController singleton, so that singleton must be
    /// assigned before this Start runs; only the IsWP0 branch of OnTriggerEnter uses it.
    /// </summary>
    public TR_CarPathFollow CarMovement;
    /// <summary>
    /// Selects the mode of OnTriggerEnter: when true the probe only forwards what it touched as the
    /// car's destination, and never edits the path or disables its collider.
    /// </summary>
    public bool IsWP0 = false;

    /// <summary>
    /// Transform of the last track piece entered with one of the accepted tags; boundary contacts
    /// leave the previous value in place.
    /// </summary>
    public Transform trackPieceObj;

    void Start()
    {
        _path = this.transform.parent.GetComponent<TR_PathDetector>();
        CarMovement = TR_CarController.ins.gameObject.GetComponent<TR_CarPathFollow>();
    }

    void OnTriggerEnter(Collider other)
    {
        // Tags are compared exactly; a contact whose tag is not one of the five listed here is
        // ignored with no side effects.
        if (IsWP0 == false)
        {
            if (other.gameObject.tag == "boundry")
            {
                // A boundary contact still runs the full Hit_WP path, so the slot is written and
                // the path moves even though the move is marked invalid.
                Hit_WP(false);
            }
            else if (other.gameObject.tag == "wp" || other.gameObject.tag == "goline" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
            {
                // Stored before Hit_WP runs; only contacts with a valid tag update it.
                trackPieceObj = other.gameObject.transform;
                Hit_WP(true);
            }
        }
        else
        {
            // No tag filter applies here, so a boundary or any other collider becomes the
            // destination, and each later contact overwrites the previous one.
            CarMovement.Dest_WP = other.gameObject;
        }

    }


    /// <summary>
    /// Flags the car move as valid or not, then writes this probe's transform into the parent's
    /// Points slot picked by its name. F, L and R waypoints n go to index n (1 to 5), while LF and
    /// RF waypoints n go to n+1 (2 to 6); for example, WP_LF_3 fills Points[4]. A name outside the
    /// table writes nothing but still disables the collider and moves the path.
    /// </summary>
    void Hit_WP(bool IsValid)
    {

        TR_CarController.ins.IsValidMove = IsValid;

        // Errors such as an out-of-range index are caught and logged here, for example a Points
        // collection with fewer than seven entries when an LF or RF name maps to index 6. The
        // collider is then still disabled and MoveToTarget still runs.
        try
        {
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

                // The LF series is shifted one slot from F and L: WP_LF_1 fills index 2, leaving
                // index 1 untouched.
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

                // RF mirrors LF, starting at index 2 and reaching index 6 for WP_RF_5.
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
        }
        catch (System.Exception e)
        {
            Debug.Log("WP Error : " + e);
        }


        // Turning off this probe's SphereCollider stops further trigger events through that
        // collider, so the same waypoint is not recorded twice; nothing in this class turns it
        // back on.
        GetComponent<SphereCollider>().enabled = false;
        // Called after the slot is written, so the path acts on the updated point list.
        _path.MoveToTarget();
    }


    /// <summary>
    /// Rewinds the parent path to the waypoints before this one. For waypoint n, it refills the
    /// earlier slots of its series with scene objects found by name and sets its own slot to null.
    /// For WP_R_3 that gives Points[1] = WP_R_1, Points[2] = WP_R_2 and Points[3] = null. Slots
    /// after its own are left as they were.
    /// </summary>
    void Boundary_Hit()
    {

        if (gameObject.name == "WP_F_1")
        {
            _path.Points[1] = null;
        }
        else if (gameObject.name == "WP_F_2")
        {
            // GameObject.Find returns only active objects and yields null otherwise, so each
            // earlier waypoint of the series must exist and be active or .transform throws;
            // nothing in this method catches that. If several objects share a name, any one of
            // them may be returned.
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
            // As in Hit_WP, the LF series starts at index 2, so WP_LF_1 clears Points[2] and
            // rebuilds nothing.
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


        // Disabled before the crash check, so this probe raises no further trigger events through
        // it while the crash delay runs.
        GetComponent<SphereCollider>().enabled = false;
        // Every strat piece except REMOVE_CURB schedules a crash; with REMOVE_CURB the boundary
        // contact only rewinds the path.
        if (L6_StratParts.self.selectedStratPart != StratPiece.REMOVE_CURB)
        {
            // The coroutine runs on this component, so deactivating or destroying this GameObject
            // within the delay cancels the crash.
            StartCoroutine(WaitForCrash());
            Debug.Log("Will crash!");
        }
        // MoveToTarget runs at once with the rewound points, about 0.75 seconds before CrashRules
        // is called.
        _path.MoveToTarget();
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so a Time.timeScale of zero holds the crash until time
    /// resumes.
    /// </summary>
    IEnumerator WaitForCrash()
    {
        yield return new WaitForSeconds(0.75f);
        TR_CarController.ins.CrashRules(false);
    }

    /// <summary>
    /// Applies the same name-to-slot table as Hit_WP with a valid move, but without the try block
    /// and without updating trackPieceObj. An out-of-range index here therefore throws and skips
    /// both the collider disable and MoveToTarget.
    /// </summary>
    void WP_Hit()
    {

        TR_CarController.ins.IsValidMove = true;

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

            // WP_LF_1 fills Points[2], one slot past WP_L_1, matching the offset used in Hit_WP
            // and Boundary_Hit.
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

        // Same order as Hit_WP: write the slot, disable the probe, then move the path on the
        // updated points.
        GetComponent<SphereCollider>().enabled = false;
        _path.MoveToTarget();
    }
}
