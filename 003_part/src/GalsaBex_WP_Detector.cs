/*
 * Records where the car may travel. Each marker is a child of the object holding
 * GalsaBex_PathDetector, and each writes its own transform into one numbered slot of that object's
 * Points. When a non-WP0 marker's trigger touches a tagged collider, Hit_WP does four things: it
 * sets the validity flag on the GalsaBex_CarController.ins singleton, picks a slot from the
 * marker's own name, disables the marker's SphereCollider and calls _path.MoveToTarget. The WP0
 * marker instead hands whatever it touched to the car as Dest_WP. Boundary_Hit rebuilds a lane
 * with the earlier markers and can schedule a delayed crash, while WP_Hit always marks the move
 * valid. Start must run before any trigger, because every handler reads _path and CarMovement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marker placed around the car. On touching a track piece it writes its own transform into a
/// numbered slot of the parent's GalsaBex_PathDetector.Points, and then asks the path to move the car.
/// </summary>
public class GalsaBex_WP_Detector : MonoBehaviour
{
    #region Public Fields

    // Other objects
    public GalsaBex_PathDetector _path;
    /// <summary>
    /// Filled in Start from the controller singleton's object. Only the WP0 branch of
    /// OnTriggerEnter uses it.
    /// </summary>
    public GalsaBex_CarPathFollow CarMovement;
    /// <summary>
    /// Chooses the role for this marker. When true, the marker only passes its touched object on as
    /// the car's destination and never writes a path slot.
    /// </summary>
    public bool IsWP0;
    /// <summary>
    /// The last track piece this marker touched. It is set only for the four track tags, so a
    /// boundary hit leaves the previous value in place.
    /// </summary>
    public Transform trackPieceObj;
    #endregion

    #region Private Methods

    // Init
    private void Start()
    {
        // The marker must be a direct child of the object holding GalsaBex_PathDetector. If it is not,
        // _path stays null and every hit method fails when it reaches _path.
        _path = transform.parent.GetComponent<GalsaBex_PathDetector>();
        // GalsaBex_CarController.ins must already be assigned when this Start runs, and its object must
        // carry GalsaBex_CarPathFollow.
        CarMovement = GalsaBex_CarController.ins.gameObject.GetComponent<GalsaBex_CarPathFollow>();
    }

    /// <summary>
    /// Unity calls this when another collider enters this marker's trigger. The tag comparisons are
    /// exact and case-sensitive, and "boundry" must match the scene's tag as spelled.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // Both the boundary branch and the track branch below end in Hit_WP. The marker records
        // its slot either way, and only IsValidMove tells the two apart.
        if (!IsWP0)
        {
            if (other.gameObject.tag == "boundry")
            {
                // A boundary still writes the slot and moves the car, but the move is flagged
                // invalid.
                Hit_WP(false);
            }
            else if (other.gameObject.tag == "wp" || other.gameObject.tag == "goline" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
            {
                // Stored before Hit_WP runs. Hit_WP disables the collider, so after that this
                // marker reports no further touches.
                trackPieceObj = other.gameObject.transform;
                Hit_WP(true);
            }
        }
        else
        {
            // Any collider is accepted here whatever its tag, and each later entry overwrites the
            // one before, so the last object entered wins.
            CarMovement.Dest_WP = other.gameObject;
        }
    }

    /// <summary>
    /// Sets the validity flag, writes one slot, then disables the collider and moves the car. The
    /// collider is disabled even when no name matched or the slot write failed.
    /// </summary>
    private void Hit_WP(bool IsValid)
    {
        // Set before MoveToTarget so the path move runs with the flag for this hit.
        GalsaBex_CarController.ins.IsValidMove = IsValid;

        try
        {
            // The slot comes from the name. F, L and R marker n goes to slot n (1 to 5). LF and RF
            // marker n goes to slot n+1 (2 to 6), so WP_LF_3 writes slot 4. Slot 0 is never
            // written, and Points needs at least 7 entries for the LF_5 and RF_5 markers.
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
        catch (Exception ex)
        {
            // Logged as an ordinary message, not an error, so a failed write is easy to miss.
            Debug.Log("WP Error : " + ex);
        }

        // Turning off the SphereCollider stops further trigger events on this marker, so each
        // marker records at most once unless something enables it again. A missing SphereCollider
        // throws here, before MoveToTarget.
        GetComponent<SphereCollider>().enabled = false;
        // Called after the slot write so the path sees this marker's point.
        _path.MoveToTarget();
    }

    /// <summary>
    /// Trims the path at the boundary. The earlier markers of the same lane are put back into their
    /// slots, found by name, and this marker's own slot is nulled. For example, WP_F_3 sets slot 1
    /// to WP_F_1, slot 2 to WP_F_2 and slot 3 to null.
    /// </summary>
    void Boundary_Hit()
    {
        if (gameObject.name == "WP_F_1")
        {
            _path.Points[1] = null;
        }
        else if (gameObject.name == "WP_F_2")
        {
            // GameObject.Find returns null for a missing or inactive object, and .transform on
            // that throws. With no try here, the rest of the method would be skipped, including
            // the collider disable and the move.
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

        // left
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

        // left forward
        else if (gameObject.name == "WP_LF_1")
        {
            // The LF and RF lanes start at slot 2, so their first marker nulls slot 2 and leaves
            // slot 1 as it was.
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

        // right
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

        // right forward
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
        // The collider is disabled before the crash check, so a boundary hit fires once whether or
        // not a crash follows.
        GetComponent<SphereCollider>().enabled = false;
        // The crash is scheduled only when the selected strategy part is not REMOVE_CURB.
        // MoveToTarget runs in both cases, so the car still moves to the trimmed path.
        if(L6_StratParts.self.selectedStratPart != StratPiece.REMOVE_CURB)
        {
            // The coroutine belongs to this marker. Deactivating or destroying its GameObject
            // within the 0.75 s delay stops it, and the crash call never happens.
            StartCoroutine(WaitForCrash());
            Debug.Log("Will crash!");
        }

        _path.MoveToTarget();
    }

    /// <summary>
    /// Waits 0.75 s of scaled game time, so a time scale of 0 postpones the crash indefinitely.
    /// </summary>
    IEnumerator WaitForCrash()
    {
        yield return new WaitForSeconds(0.75f);
        // Runs after MoveToTarget has already started, so the crash rules apply while or after the
        // car moves.
        GalsaBex_CarController.ins.CrashRules(false);
    }

    /// <summary>
    /// Uses the same name-to-slot mapping as Hit_WP with the flag fixed to true. There is no try
    /// block here, so a short Points throws and skips the collider disable and MoveToTarget.
    /// </summary>
    void WP_Hit()
    {
        // Set first so any reader during the move sees a valid move.
        GalsaBex_CarController.ins.IsValidMove = true;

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
            // As in Hit_WP, LF and RF names shift up one slot, so WP_LF_1 writes slot 2 and not
            // slot 1.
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
        // Disables further triggers on this marker, then moves the car with the slot just written.
        GetComponent<SphereCollider>().enabled = false;
        _path.MoveToTarget();
    }

    #endregion
}
