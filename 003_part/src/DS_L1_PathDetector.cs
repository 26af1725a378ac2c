/*
 * Builds the waypoint route that a car in a Unity driving level follows, and places a destination
 * marker ahead of it. Assign_Path fills Points from a button name and a gear number, enables each
 * chosen waypoint's SphereCollider, and records the final one in Last_Destination_WP.
 * GetPathsEnumerator then walks Points back and forth. MoveToTarget and the coroutines call
 * Finalize_Last_Dest_Point, which ends the game through the shared DS_L1_CarController.ins when
 * IsValidMove is false, and then ask that controller to Move_Car. Move_Destination_Effect returns
 * early when InfoControl.DS_LVL is 1 or more or DS_Lap is 2; otherwise it waits half a second and
 * moves Destination_Pointer onto the waypoint for the chosen gear.
 */
using static Communication;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DS_L1_PathDetector : MonoBehaviour
{
    /// <summary>
    /// Marker that MoveWait repositions and shows. Start hides it on level 0, lap 2, and
    /// DeactiveDest hides it on request.
    /// </summary>
    public Transform Destination_Pointer;
    /// <summary>
    /// Scratch array that MoveWait fills with five waypoints per direction, so it needs a length of
    /// at least 5 or the writes throw.
    /// </summary>
    public Transform[] PathPoints;
    public bool Is_DestFX_Available;

    [Space(10)]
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
    /// Route array. Assign_Path writes indices 0 to 5, so it must hold at least six slots, and
    /// unused slots are set to null rather than removed.
    /// </summary>
    public Transform[] Points;
    public Transform Destination_WP;
    /// <summary>
    /// Final waypoint of the route most recently built by Assign_Path. It is left unchanged when
    /// the button or gear matches no case.
    /// </summary>
    public Transform Last_Destination_WP;
    /// <summary>
    /// Cursor state of GetPathsEnumerator. It is public and reset to direction 1, index 0 whenever
    /// an enumerator starts running, so two live enumerators would overwrite each other's position.
    /// </summary>
    public int direction;
    public int index;
    public int NextBoundryCount;

    /// <summary>
    /// On level 0, lap 2, the marker starts hidden, which matches Move_Destination_Effect refusing
    /// to show it on lap 2.
    /// </summary>
    private void Start()
    {
        if(InfoControl.DS_LVL == 0)
        {
            if(InfoControl.DS_Lap == 2)
            {
                Destination_Pointer.gameObject.SetActive(false);
            }
        }    
    }

    /// <summary>
    /// Clears route slots 1 to 5 but keeps Points[0], so the route is reduced to the start point.
    /// Colliders enabled by Assign_Path stay enabled.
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
    /// A valid move only logs. An invalid one ends the game, yet callers still go on to call
    /// Move_Car afterwards.
    /// </summary>
    public void Finalize_Last_Dest_Point()
    {
        if (DS_L1_CarController.ins.IsValidMove)
        {
            Debug.Log("Calling Finalize_Last_Dest_Point()");

        }
        else
        {
            DS_L1_CarController.ins.EndGame();
        }
    }

    /// <summary>
    /// For directions F, L and R with gear n from 1 to 5, slots 1..n get the first n waypoints of
    /// that direction, each with its SphereCollider enabled, and the remaining slots become null.
    /// For example, "R" with gear 3 gives WP_0, WP_R_1, WP_R_2, WP_R_3, null, null, with
    /// Last_Destination_WP set to WP_R_3. An unmatched name or gear changes neither Points nor
    /// Last_Destination_WP. The button names are distinct, so at most one block runs even though
    /// the checks are separate ifs.
    /// </summary>
    public void Assign_Path(string ButtonName,int Gear_No)
    {        
        // Straight ahead: gear n takes WP_F_1 through WP_F_n.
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

                    Points[1] = WP_F_1;
                    WP_F_1.GetComponent<SphereCollider>().enabled = true;

                    Points[2] = WP_F_2;
                    WP_F_2.GetComponent<SphereCollider>().enabled = true;

                    Points[3] = WP_F_3;
                    WP_F_3.GetComponent<SphereCollider>().enabled = true;

                    Points[4] = WP_F_4;
                    WP_F_4.GetComponent<SphereCollider>().enabled = true;

                    Points[5] = WP_F_5;
                    WP_F_5.GetComponent<SphereCollider>().enabled = true;

                    Last_Destination_WP = WP_F_5;
                    break;
            }

            // Records a straight-driving stat for the current lap on every "F" press, including a
            // gear that matched no case. No other direction records a stat here.
            InfoControl.gameStats.AddDrivingStraight(InfoControl.DS_Lap);
        }

        // Left: gear n takes WP_L_1 through WP_L_n.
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

                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;

                    Points[2] = WP_L_2;
                    WP_L_2.GetComponent<SphereCollider>().enabled = true;

                    Points[3] = WP_L_3;
                    WP_L_3.GetComponent<SphereCollider>().enabled = true;

                    Points[4] = WP_L_4;
                    WP_L_4.GetComponent<SphereCollider>().enabled = true;

                    Points[5] = WP_L_5;
                    WP_L_5.GetComponent<SphereCollider>().enabled = true;

                    Last_Destination_WP = WP_L_5;
                    break;
            }
        }

        // Left-front: gear 1 is the same as "L" gear 1. For example, gear 3 gives WP_0, WP_L_1,
        // WP_LF_1, WP_LF_2, and Last_Destination_WP becomes WP_LF_2.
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

        // Right: gear n takes WP_R_1 through WP_R_n.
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

                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;

                    Points[2] = WP_R_2;
                    WP_R_2.GetComponent<SphereCollider>().enabled = true;

                    Points[3] = WP_R_3;
                    WP_R_3.GetComponent<SphereCollider>().enabled = true;

                    Points[4] = WP_R_4;
                    WP_R_4.GetComponent<SphereCollider>().enabled = true;

                    Points[5] = WP_R_5;
                    WP_R_5.GetComponent<SphereCollider>().enabled = true;

                    Last_Destination_WP = WP_R_5;
                    break;
            }
        }

        // Right-front: mirrors "LF", so gear 4 gives WP_0, WP_R_1, WP_RF_1, WP_RF_2, WP_RF_3.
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

        // Rear routes accept gear 0 or gear 6 and build the same single-point route for both.
        // Gears 1 to 5 leave the route unchanged.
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

        // Same single-point route, to WP_RearL.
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

        // Same single-point route, to WP_RearR.
        if (ButtonName == "Rear_R")
        {
            switch (Gear_No)
            {
                case 0:
                    // Assign Waypoint Paths
                    Points[0] = WP_0;

                    Points[1] = WP_RearR;
                    WP_RearR.GetComponent<SphereCollider>().enabled = true;

                    // Assign Last Destination Track
                    Last_Destination_WP = WP_RearR;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 6:
                    // Assign Waypoint Paths
                    Points[0] = WP_0;

                    Points[1] = WP_RearR;
                    WP_RearR.GetComponent<SphereCollider>().enabled = true;

                    // Assign Last Destination Track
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
    /// Finalizes and moves in the same frame, with no delay between the two calls.
    /// </summary>
    public void MoveToTarget()
    {
        // Finalize the last destination point
        Finalize_Last_Dest_Point();

        // Move car to the target point
        DS_L1_CarController.ins.Move_Car();
        
    }

    /// <summary>
    /// Same sequence as MoveToTarget, but with a half-second wait between finalizing and moving.
    /// </summary>
    IEnumerator Check()
    {
        Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        DS_L1_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Keeps the target's collider enabled only for the half-second window before moving.
    /// Finalization goes through the controller's Path reference rather than through this instance
    /// directly.
    /// </summary>
    IEnumerator Check_Target(GameObject Target)
    {
        Target.GetComponent<SphereCollider>().enabled = true;
        DS_L1_CarController.ins.Path.Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        Target.GetComponent<SphereCollider>().enabled = false;
        DS_L1_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Endless ping-pong walk over Points that reads the array on every step, so edits made by
    /// Assign_Path during the walk take effect at once. With six slots it yields indices
    /// 0,1,2,3,4,5,4,3,2,1,0,1 and so on. Null slots are yielded like any other slot.
    /// </summary>
    public IEnumerator<Transform> GetPathsEnumerator()
    {
        // A null or empty array produces an enumerator that ends at once.
        if (Points == null || Points.Length < 1)
        {
            yield break;
        }

        direction = 1;
        index = 0;
        while (true)
        {
            yield return Points[index];
            // With a single slot the index never changes, so Points[0] repeats forever.
            if (Points.Length == 1)
                continue;

            // Direction flips only at the two ends. Checking after the yield means index 5 is
            // yielded once before the walk turns back to 4.
            if (index <= 0)
                direction = 1;
            else if (index >= Points.Length - 1)
                direction = -1;


            index = index + direction;
        }
    }


    /// <summary>
    /// The marker effect is skipped on levels 1 and above and on lap 2 of any level.
    /// </summary>
    public void Move_Destination_Effect(string Path_Name, int Gear_Index)
    {
        if (InfoControl.DS_LVL >= 1)
        {
            return;
        }

        if(InfoControl.DS_Lap == 2)
        {
            return;
        }

        // Runs as a coroutine on this component, so disabling or destroying the object before the
        // wait ends drops the move.
        StartCoroutine(MoveWait(Path_Name, Gear_Index));
    }

    /// <summary>
    /// Rear names and unknown names skip the first switch, leaving PathPoints as set by the
    /// previous call, so the marker can land on an older route's waypoint.
    /// </summary>
    IEnumerator MoveWait(string PathName,int GearIndex)
    {
        yield return new WaitForSeconds(0.5f);
        switch (PathName)
        {
            case "F":
                PathPoints[0] = WP_F_1;
                PathPoints[1] = WP_F_2;
                PathPoints[2] = WP_F_3;
                PathPoints[3] = WP_F_4;
                PathPoints[4] = WP_F_5;
                break;

            case "R":
                PathPoints[0] = WP_R_1;
                PathPoints[1] = WP_R_2;
                PathPoints[2] = WP_R_3;
                PathPoints[3] = WP_R_4;
                PathPoints[4] = WP_R_5;
                break;

            case "RF":
                PathPoints[0] = WP_R_1;
                PathPoints[1] = WP_RF_1;
                PathPoints[2] = WP_RF_2;
                PathPoints[3] = WP_RF_3;
                PathPoints[4] = WP_RF_4;
                break;

            case "L":
                PathPoints[0] = WP_L_1;
                PathPoints[1] = WP_L_2;
                PathPoints[2] = WP_L_3;
                PathPoints[3] = WP_L_4;
                PathPoints[4] = WP_L_5;
                break;

            case "LF":
                PathPoints[0] = WP_L_1;
                PathPoints[1] = WP_LF_1;
                PathPoints[2] = WP_LF_2;
                PathPoints[3] = WP_LF_3;
                PathPoints[4] = WP_LF_4;
                break;
        }

        // Gear n selects PathPoints[n-1]. For example, "LF" gear 3 gives WP_LF_2, the same
        // waypoint Assign_Path stores as Last_Destination_WP for that input.
        switch (GearIndex)
        {
            case 1:
                Destination_Pointer.position = PathPoints[0].position;
                break;

            case 2:
                Destination_Pointer.position = PathPoints[1].position;
                break;

            case 3:
                Destination_Pointer.position = PathPoints[2].position;
                break;

            case 4:
                Destination_Pointer.position = PathPoints[3].position;
                break;

            case 5:
                Destination_Pointer.position = PathPoints[4].position;
                break;
        }

        // Runs for every gear, so a gear outside 1 to 5 shows the marker at its previous position.
        Destination_Pointer.gameObject.SetActive(true);
    }

    /// <summary>
    /// A MoveWait already waiting will show the marker again when its half second ends.
    /// </summary>
    public void DeactiveDest()
    {
        Destination_Pointer.gameObject.SetActive(false);
    }
}
