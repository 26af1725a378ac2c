/*
 * Turns a chosen direction and gear into a waypoint route for the car, and provides ways to start
 * the move. Assign_Path fills the shared Points array with WP_0 followed by up to five waypoints.
 * It turns on each used waypoint's SphereCollider and records the final one in
 * Last_Destination_WP. MoveToTarget and the two coroutines then call Finalize_Last_Dest_Point
 * before asking DS_L2_CarController.ins to Move_Car, so Assign_Path is expected to run first.
 * GetPathsEnumerator reads the same Points array and walks it back and forth, keeping its position
 * in the public index and direction fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DS_L2_PathDetector : MonoBehaviour
{
    /// <summary>
    /// Start of every route. Assign_Path writes it into Points[0] whenever a button and gear pair
    /// matches a case.
    /// </summary>
    public Transform WP_0;

    [Header("Left WayPoints")]
    public Transform WP_L_1;
    public Transform WP_L_2;
    public Transform WP_L_3;
    public Transform WP_L_4;
    public Transform WP_L_5;

    [Header("Right WayPoints")]
    public Transform WP_R_1;
    public Transform WP_R_2;
    public Transform WP_R_3;
    public Transform WP_R_4;
    public Transform WP_R_5;

    [Header("Front WayPoints")]
    public Transform WP_F_1;
    public Transform WP_F_2;
    public Transform WP_F_3;
    public Transform WP_F_4;
    public Transform WP_F_5;

    [Header("Left Front WayPoints")]
    public Transform WP_LF_1;
    public Transform WP_LF_2;
    public Transform WP_LF_3;
    public Transform WP_LF_4;

    [Header("Right Front WayPoints")]
    public Transform WP_RF_1;
    public Transform WP_RF_2;
    public Transform WP_RF_3;
    public Transform WP_RF_4;

    [Header("Rear WayPoints")]
    public Transform WP_RearF;
    public Transform WP_RearL;
    public Transform WP_RearR;

    /// <summary>
    /// Route slots filled by Assign_Path. Slot 0 is the start, and slots 1 to 5 hold waypoints or
    /// null. Assign_Path and Path_Nulled write up to index 5, so the array assigned in the
    /// Inspector needs at least six elements or those writes throw IndexOutOfRangeException.
    /// </summary>
    public Transform[] Points;
    public Transform Destination_WP;
    /// <summary>
    /// Final waypoint of the route most recently built by Assign_Path. It is left unchanged when
    /// the button and gear pair matches no case.
    /// </summary>
    public Transform Last_Destination_WP;
    /// <summary>
    /// direction and index hold the walk state of GetPathsEnumerator: index is the next slot to
    /// yield, and direction is +1 or -1. Both are fields on the component rather than locals, so
    /// two enumerations running at once write to the same position.
    /// </summary>
    public int direction;
    public int index;
    public int NextBoundryCount;

    /// <summary>
    /// Clears waypoint slots 1 to 5 but keeps slot 0, so the route collapses to its start point. It
    /// does not touch Last_Destination_WP or any collider.
    /// </summary>
    public void Path_Nulled()
    {
        Points[1] = null;
        Points[2] = null;
        Points[3] = null;
        Points[4] = null;
        Points[5] = null;
    }

    /// <summary>
    /// Writes a log line when the controller reports IsValidMove and does nothing else. It changes
    /// no state, so calling it before Move_Car affects only the log.
    /// </summary>
    public void Finalize_Last_Dest_Point()
    {
        if (DS_L2_CarController.ins.IsValidMove)
        {
            Debug.Log("Calling Finalize_Last_Dest_Point()");
        }
    }


    /// <summary>
    /// Builds the route for one button name and gear. For a direction, gear N puts WP_0 and then N
    /// waypoints in slots 0 to N and nulls the slots above N. It enables each placed waypoint's
    /// SphereCollider and stores the Nth as Last_Destination_WP. Names are matched exactly and
    /// case-sensitively. A name or gear with no case leaves Points and Last_Destination_WP as they
    /// were. Colliders enabled for an earlier route are not switched off here.
    /// </summary>
    public void Assign_Path(string ButtonName, int Gear_No)
    {
        // Straight ahead uses only the F chain. For example, gear 3 gives Points = WP_0, WP_F_1,
        // WP_F_2, WP_F_3, null, null, with WP_F_3 as the last destination.
        if (ButtonName == "F")
        {
            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_F_1;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2;
                    WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_F_2;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2;
                    WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3;
                    WP_F_3.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_F_3;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2;
                    WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3;
                    WP_F_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_F_4;
                    WP_F_4.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_F_4;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_F_4; WP_F_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_F_5; WP_F_5.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_F_5;
                    break;
            }

            // Runs for any gear value on F, including gears with no case that leave the route
            // unchanged. It passes the current DS_Lap to gameStats.
            Communication.InfoControl.gameStats.AddDrivingStraight(Communication.InfoControl.DS_Lap);
        }

        // Left follows WP_L_1 up to WP_L_N for gear N. Gears above 5 or below 1 change nothing.
        if (ButtonName == "L")
        {
            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_L_1;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2;
                    WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_L_2;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2;
                    WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3;
                    WP_L_3.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_L_3;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2;
                    WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3;
                    WP_L_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_L_4;
                    WP_L_4.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_L_4;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_L_4; WP_L_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_L_5; WP_L_5.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_L_5;
                    break;
            }
        }

        // LF is a turn. Gear 1 builds the same route as plain L gear 1, and each higher gear adds
        // left-front waypoints after WP_L_1. Gear N therefore ends at WP_LF_(N-1), so gear 5 ends
        // at WP_LF_4, the last of the four LF points.
        if (ButtonName == "LF")
        {
            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_L_1;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1;
                    WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_LF_1;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1;
                    WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2;
                    WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_LF_2;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1;
                    WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2;
                    WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_LF_3;
                    WP_LF_3.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_LF_3;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1;
                    WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2;
                    WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_LF_3;
                    WP_LF_3.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_LF_4;
                    WP_LF_4.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_LF_4;
                    break;
            }
        }

        // Right mirrors Left using the R chain, with gear N ending at WP_R_N.
        if (ButtonName == "R")
        {
            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_R_1;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2;
                    WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_R_2;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2;
                    WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3;
                    WP_R_3.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_R_3;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2;
                    WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3;
                    WP_R_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_R_4;
                    WP_R_4.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_R_4;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_R_4; WP_R_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_R_5; WP_R_5.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_R_5;
                    break;
            }
        }

        // RF mirrors LF: WP_R_1 comes first, then WP_RF_1 onwards. Gear 1 gives the same route as
        // R gear 1, and gear 4 ends at WP_RF_3.
        if (ButtonName == "RF")
        {
            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_R_1;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1;
                    WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RF_1;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1;
                    WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2;
                    WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RF_2;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1;
                    WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2;
                    WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_RF_3;
                    WP_RF_3.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RF_3;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1;
                    WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2;
                    WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_RF_3;
                    WP_RF_3.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_RF_4;
                    WP_RF_4.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RF_4;
                    break;
            }
        }

        // Reverse routes are one hop from WP_0 to a single rear waypoint. They accept only gear 0
        // or 6, and both build identical routes. Gears 1 to 5 leave Points untouched.
        if (ButtonName == "Rear_F")
        {
            switch (Gear_No)
            {
                case 0:
                    Points[0] = WP_0;
                    Points[1] = WP_RearF;
                    WP_RearF.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearF;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 6:
                    Points[0] = WP_0;
                    Points[1] = WP_RearF;
                    WP_RearF.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearF;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
            }

        }
        // Same one-hop shape as Rear_F, ending at WP_RearL.
        if (ButtonName == "Rear_L")
        {
            switch (Gear_No)
            {
                case 0:
                    Points[0] = WP_0;
                    Points[1] = WP_RearL;
                    WP_RearL.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearL;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 6:
                    Points[0] = WP_0;
                    Points[1] = WP_RearL;
                    WP_RearL.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearL;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
            }

        }
        // Same one-hop shape, ending at WP_RearR.
        if (ButtonName == "Rear_R")
        {
            switch (Gear_No)
            {
                case 0:
                    Points[0] = WP_0;
                    Points[1] = WP_RearR;
                    WP_RearR.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearR;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 6:
                    Points[0] = WP_0;
                    Points[1] = WP_RearR;
                    WP_RearR.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearR;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
            }
        }
    }

    /// <summary>
    /// Starts the move on the controller immediately, after the finalize log check.
    /// </summary>
    public void MoveToTarget()
    {
        Finalize_Last_Dest_Point();
        DS_L2_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Same sequence as MoveToTarget, but Move_Car runs half a second later. Like any Unity
    /// coroutine, it must be started with StartCoroutine for its body to run.
    /// </summary>
    IEnumerator Check()
    {
        Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        DS_L2_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Opens Target's SphereCollider for half a second and closes it again before moving the car.
    /// Finalize_Last_Dest_Point is reached through the controller's Path reference, which may point
    /// to a different detector than this one. Target must carry a SphereCollider, or enabling it
    /// fails.
    /// </summary>
    IEnumerator Check_Target(GameObject Target)
    {
        Target.GetComponent<SphereCollider>().enabled = true;
        DS_L2_CarController.ins.Path.Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        Target.GetComponent<SphereCollider>().enabled = false;
        DS_L2_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Yields Points in a ping-pong walk that never ends on its own. With six slots the order is
    /// 0,1,2,3,4,5,4,3,2,1,0,1 and so on. Null slots are yielded as they are, so after a gear 2
    /// route the walk returns three live waypoints and then three nulls. Callers must stop after as
    /// many items as they need.
    /// </summary>
    public IEnumerator<Transform> GetPathsEnumerator()
    {
        // A null or empty array ends the sequence before any item and leaves index and direction
        // untouched.
        if (Points == null || Points.Length < 1)
            yield break;

        // This reset happens on the first MoveNext, not when the method is called, because
        // iterator bodies run lazily.
        direction = 1;
        index = 0;
        while (true)
        {
            yield return Points[index];
            // Without this check, a single slot would move index to 1 and the next yield would
            // read past the end. Instead, Points[0] is yielded forever.
            if (Points.Length == 1)
                continue;

            // Direction flips only at the ends, and only after yielding, so each end slot is
            // yielded once per pass. For example, at index 5 of 6, direction becomes -1 and the
            // next item is slot 4.
            if (index <= 0)
                direction = 1;
            else if (index >= Points.Length - 1)
                direction = -1;

            index = index + direction;
        }
    }
}
