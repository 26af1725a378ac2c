/*
 * Attached to a waypoint trigger, this component records in the parent path detector which
 * waypoint the car touched, then tells that detector to move the car on. Start caches the parent
 * DS_L6_PathDetector and the car's DS_L6_CarPathFollow, which it reaches through the
 * DS_L6_CarController.ins singleton, so both must exist before any trigger fires. OnTriggerEnter
 * sorts the other collider by tag and passes it to Hit_WP. Hit_WP sets the controller's
 * IsValidMove, writes this object's transform into a Points slot chosen by this object's name,
 * turns off its own SphereCollider and calls MoveToTarget. Boundary_Hit and WP_Hit use the same
 * name-to-slot mapping: the first clears the slot, refills earlier ones and schedules a crash, and
 * the second marks a valid move.
 */
using System.Collections;
using UnityEngine;

public class DS_L6_WP_Detector : MonoBehaviour
{
    public DS_L6_PathDetector _path;
    public DS_L6_CarPathFollow CarMovement;
    /// <summary>
    /// When true, this detector leaves Points alone and instead hands the car whatever collider it
    /// touches as its destination.
    /// </summary>
    public bool IsWP0;
    /// <summary>
    /// Holds the transform of the last valid track piece this detector touched; nothing in this
    /// class reads it back.
    /// </summary>
    public Transform trackPieceObj;
    private void Start()
    {
        // Requires this object to be a direct child of the path detector; if the parent has none,
        // _path is null and the MoveToTarget call in every later hit fails.
        _path = transform.parent.GetComponent<DS_L6_PathDetector>();
        // Reached through the controller singleton, so DS_L6_CarController.ins must already be set
        // when this Start runs.
        CarMovement = DS_L6_CarController.ins.gameObject.GetComponent<DS_L6_CarPathFollow>();
    }
    private void OnTriggerEnter(Collider other)
    {
        // IsWP0 detectors skip every tag check, so any collider, whatever its tag, becomes the
        // car's destination.
        if (!IsWP0)
        {
            // A boundary runs the same Hit_WP path as a valid piece, including writing this
            // waypoint into Points; only IsValidMove differs. Colliders with any tag not named
            // here are ignored.
            if (other.gameObject.tag == "boundry")
            {
                Hit_WP(false);
            }
            else if (other.gameObject.tag == "wp" || other.gameObject.tag == "goline" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
            {
                // Only valid hits update trackPieceObj, so after a boundary hit it still holds the
                // previous piece.
                trackPieceObj = other.gameObject.transform;
                Hit_WP(true);
            }
        }
        else
        {
            CarMovement.Dest_WP =  other.gameObject;
        }
    }
    void Hit_WP(bool IsValid)
    {
        // Set first so the flag is already in place when MoveToTarget runs at the end of this
        // method.
        DS_L6_CarController.ins.IsValidMove = IsValid;
        // Exceptions from the Points writes, such as an index past the array's end, are logged and
        // swallowed, so the collider is still disabled and the move still starts.
        try
        {
            // The name picks the slot: F, L and R waypoints 1 to 5 go to Points[1] to Points[5],
            // while LF and RF waypoints sit one slot later, with 1 to 5 going to Points[2] to
            // Points[6]; for example, WP_LF_3 writes Points[4]. Any other name writes nothing, and
            // the LF and RF cases need Points to hold at least 7 entries.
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
        }
        catch(System.Exception e)
        {
            Debug.Log("WP Error : " + e);
        }
        // Disabling the trigger means each waypoint registers only its first hit until something
        // re-enables it; this object must carry a SphereCollider.
        GetComponent<SphereCollider>().enabled = false;
        // Runs after the slot write, so MoveToTarget sees this waypoint in Points.
        _path.MoveToTarget();
    }
    private void Boundary_Hit()
    {
        // Rolls the path back within this waypoint's series: earlier slots are refilled with that
        // series' earlier waypoints, found by name, and this waypoint's own slot is cleared. For
        // WP_LF_3 that gives Points[2] = WP_LF_1, Points[3] = WP_LF_2 and Points[4] = null, and it
        // leaves Points[1] and Points[5] and above untouched.
        if (gameObject.name == "WP_F_1")
        {
            _path.Points[1] = null;
        }
        else if (gameObject.name == "WP_F_2")
        {
            // GameObject.Find only returns active objects, so a missing or inactive waypoint makes
            // .transform throw here, and with no catch in this method the rest of it is skipped.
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
            // LF and RF series never touch Points[1], which matches their one-slot offset in
            // Hit_WP.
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
        // Disabled before the crash check so this boundary cannot fire again while the crash is
        // pending.
        GetComponent<SphereCollider>().enabled = false;
        // Selecting the REMOVE_CURB strat part skips the crash, so the car only has its path cut
        // back here.
        if (L6_StratParts.self.selectedStratPart != StratPiece.REMOVE_CURB)
        {
            // The coroutine runs on this component, so deactivating or destroying this object
            // during the delay means the crash never happens.
            StartCoroutine(WaitForCrash());
            Debug.Log("Will crash!");
        }
        // MoveToTarget is called straight away, and the crash is applied 0.75 seconds after this
        // call.
        _path.MoveToTarget();
    }

    private IEnumerator WaitForCrash()
    {
        yield return new WaitForSeconds(0.75f);

        DS_L6_CarController.ins.CrashRules(false);
    }
    private void WP_Hit()
    {
        // Uses the same slot mapping as Hit_WP(true) but has no try/catch, so an out-of-range slot
        // throws before the collider is disabled; it also leaves trackPieceObj unchanged.
        DS_L6_CarController.ins.IsValidMove = true;
        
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
        GetComponent<SphereCollider>().enabled = false;
        _path.MoveToTarget();
    }
}
