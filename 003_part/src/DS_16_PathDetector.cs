/*
 * Works out a car's route between waypoint Transforms from a direction button name and a gear
 * number, and shows a destination marker at the waypoint that gear reaches. Assign_Path fills
 * Points with WP_0 followed by one to five waypoints, switches on each chosen waypoint's
 * SphereCollider, and records the last one in Last_Destination_WP. GetPathsEnumerator then walks
 * Points back and forth without end. MoveToTarget and the two coroutines first ask
 * DS_16_CarController.ins whether the move is valid, ending the game if it is not, and then call
 * Move_Car. Move_Destination_Effect waits a given time and then places Destination_Pointer at the
 * waypoint for the gear, except on some levels and laps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Points needs at least six slots, because Assign_Path writes indices 0 to 5, and PathPoints needs
/// at least five. Every waypoint that Assign_Path uses must carry a SphereCollider, or GetComponent
/// returns null and setting enabled throws.
/// </summary>
public class DS_16_PathDetector : MonoBehaviour
{
    /// <summary>
    /// Start point of every route, always written to Points[0] by Assign_Path.
    /// </summary>
    [Space(10f)]
    public Transform WP_0;
    [Header("Left WayPoints")]
    public Transform WP_L_1;
    public Transform WP_L_2, WP_L_3, WP_L_4, WP_L_5;

    [Header("Right WayPoints")]
    public Transform WP_R_1;
    public Transform WP_R_2, WP_R_3, WP_R_4, WP_R_5;

    [Header("Front WayPoints")]
    public Transform WP_F_1;
    public Transform WP_F_2, WP_F_3, WP_F_4, WP_F_5;

    /// <summary>
    /// Left-front routes begin at WP_L_1 and then switch to this chain, so LF with gear n ends at
    /// WP_LF_(n-1), or at WP_L_1 when gear is 1.
    /// </summary>
    [Header("Left Front WayPoints")]
    public Transform WP_LF_1;
    public Transform WP_LF_2, WP_LF_3, WP_LF_4;

    [Header("Right Front WayPoints")]
    public Transform WP_RF_1;
    public Transform WP_RF_2, WP_RF_3, WP_RF_4;

    /// <summary>
    /// Rear routes are always a single step from WP_0 to one of these three points, and only for
    /// gear 0 or 6.
    /// </summary>
    [Header("Rear WayPoints")]
    public Transform WP_RearF;
    public Transform WP_RearL, WP_RearR;

    /// <summary>
    /// Hidden in Start and by DeactiveDest, and shown again only at the end of MoveWait.
    /// </summary>
    public Transform Destination_Pointer;
    /// <summary>
    /// Points is the route Assign_Path builds and GetPathsEnumerator walks. PathPoints is a
    /// five-slot list that MoveWait refills with a direction's waypoints so that a gear can index
    /// into it.
    /// </summary>
    public Transform[] Points, PathPoints;

    /// <summary>
    /// Assign_Path sets Last_Destination_WP to the final waypoint of the route it builds.
    /// </summary>
    public Transform Destination_WP, Last_Destination_WP;
    public bool Is_DestFX_Available;


    /// <summary>
    /// direction (+1 or -1) and index are the cursor of GetPathsEnumerator. They live on the
    /// component, so every enumerator taken from it shares and overwrites them.
    /// </summary>
    public int direction, index,NextBoundryCount;


    void Start()
    {
        // Keeps the marker hidden until a MoveWait call has positioned it.
        Destination_Pointer.gameObject.SetActive(false);

    }//Start



    /// <summary>
    /// Clears slots 1 to 5 but keeps WP_0 in slot 0. The array length stays the same, so
    /// GetPathsEnumerator still visits six slots and yields null for each cleared one.
    /// </summary>
    public void Path_Nulled()
    {
        Points[1] = null; Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;

    }//Path_Nulled


    /// <summary>
    /// Only checks the controller's IsValidMove. When it is true this method just logs. When it is
    /// false it calls EndGame, and callers still go on to Move_Car afterwards.
    /// </summary>
    public void Finalize_Last_Dest_Point()
    {
        if(DS_16_CarController.ins.IsValidMove)
        {
            Debug.Log("Calling Finalize_Last_Dest_Point()");


        }
        else
        {
            DS_16_CarController.ins.EndGame();
        }


    }//Finalize_Last_Dest_Point



    /// <summary>
    /// Each direction and gear pair is its own if block. A button name or gear that matches none of
    /// them leaves Points and Last_Destination_WP as they were. Colliders switched on here are
    /// never switched off in this method. Example: "LF" with gear 3 gives Points = WP_0, WP_L_1,
    /// WP_LF_1, WP_LF_2, null, null, and Last_Destination_WP = WP_LF_2.
    /// </summary>
    public void Assign_Path(string ButtonName, int Gear_No)
    {
        //FRONT
        if (ButtonName == "F")
        {
            //F1 path
            if (Gear_No == 1)
            {
                // Slots past the route's end are set to null, so waypoints left over from a longer
                // earlier route do not remain in Points.
                Points[0] = WP_0; Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_F_1;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //F2 path
            if (Gear_No == 2)
            {
                Points[0] = WP_0; Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_F_2;
                Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //F3 path
            if (Gear_No == 3)
            {
                Points[0] = WP_0; Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_F_3;
                Points[4] = null; Points[5] = null;
            }


            //F4 path
            if (Gear_No == 4)
            {
                Points[0] = WP_0; Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_F_4; WP_F_4.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_F_4;
                Points[5] = null;
            }


            //F5 path
            if (Gear_No == 5)
            {
                Points[0] = WP_0; Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_F_4; WP_F_4.GetComponent<SphereCollider>().enabled = true;
                Points[5] = WP_F_5; WP_F_5.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_F_5;
            }
        }//PATH=F


        //---------------------------------------
        if (ButtonName == "L")
        {
            //L1 path
            if (Gear_No == 1)
            {
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_L_1;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //L2 path
            if (Gear_No == 2)
            {
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_L_2;
                Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //L3 path
            if (Gear_No == 3)
            {
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_L_3;
                Points[4] = null; Points[5] = null;
            }


            //L4 path
            if (Gear_No == 4)
            {
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_L_4; WP_L_4.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_L_4;
                Points[5] = null;
            }


            //L5 path
            if (Gear_No == 5)
            {
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_L_4; WP_L_4.GetComponent<SphereCollider>().enabled = true;
                Points[5] = WP_L_5; WP_L_5.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_L_5;
            }
        }//path=L


        //---------------------------------
        if (ButtonName == "LF")
        {
            //LF1 path
            if (Gear_No == 1)
            {
                // Gear 1 on LF gives exactly the same route as gear 1 on L. The left-front chain
                // only starts from the second step.
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_L_1;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //LF2 path
            if (Gear_No == 2)
            {
                // From gear 2 on, WP_L_1 stays the first step and the left-front chain is appended
                // after it.
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_LF_1;
                Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //LF3 path
            if (Gear_No == 3)
            {
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_LF_2;
                Points[4] = null; Points[5] = null;
            }


            //LF4 path
            if (Gear_No == 4)
            {
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_LF_3; WP_LF_3.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_LF_3;
                Points[5] = null;
            }


            //LF5 path
            if (Gear_No == 5)
            {
                Points[0] = WP_0; Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_LF_3; WP_LF_3.GetComponent<SphereCollider>().enabled = true;
                Points[5] = WP_LF_4; WP_LF_4.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_LF_4;
            }
        }//PATH=LF


        //----------------------------------
        if (ButtonName == "R")
        {
            //R1 path
            if (Gear_No == 1)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_R_1;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //R2 path
            if (Gear_No == 2)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_R_2;
                Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //R3 path
            if (Gear_No == 3)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_R_3;
                Points[4] = null; Points[5] = null;
            }


            //R4 path
            if (Gear_No == 4)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_R_4; WP_R_4.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_R_4;
                Points[5] = null;
            }


            //R5 path
            if (Gear_No == 5)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_R_4; WP_R_4.GetComponent<SphereCollider>().enabled = true;
                Points[5] = WP_R_5; WP_R_5.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_R_5;
            }
        }//PATH=R



        //-------------------------------
        if (ButtonName == "RF")
        {
            //RF1 path
            if (Gear_No == 1)
            {
                // Gear 1 on RF gives exactly the same route as gear 1 on R. Higher gears add
                // WP_RF_1 onward after WP_R_1.
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_R_1;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //RF2 path
            if (Gear_No == 2)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RF_1;
                Points[3] = null; Points[4] = null; Points[5] = null;
            }


            //RF3 path
            if (Gear_No == 3)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RF_2;
                Points[4] = null; Points[5] = null;
            }


            //RF4 path
            if (Gear_No == 4)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_RF_3; WP_RF_3.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RF_3;
                Points[5] = null;
            }


            //RF5 path
            if (Gear_No == 5)
            {
                Points[0] = WP_0; Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                Points[4] = WP_RF_3; WP_RF_3.GetComponent<SphereCollider>().enabled = true;
                Points[5] = WP_RF_4; WP_RF_4.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RF_4;

            }
        }//PATH=RF


        //------------------------------
        if (ButtonName == "Rear_F")
        {
            // Gears 0 and 6 build the same one-step route. Any other gear leaves the rear paths
            // unassigned.
            if (Gear_No == 0)
            {
                Points[0] = WP_0; Points[1] = WP_RearF; WP_RearF.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RearF;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }

            if (Gear_No == 6)
            {
                Points[0] = WP_0; Points[1] = WP_RearF; WP_RearF.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RearF;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }

        }//PATH=Rear front


        //--------------------------
        if (ButtonName == "Rear_L")
        {
            // Same pattern as Rear_F, ending at WP_RearL.
            if (Gear_No == 0)
            {
                Points[0] = WP_0; Points[1] = WP_RearL; WP_RearL.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RearL;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }

            if (Gear_No == 6)
            {
                Points[0] = WP_0; Points[1] = WP_RearL; WP_RearL.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RearL;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }

        }//PATH=Rear Left


        //-------------------------------
        if (ButtonName == "Rear_R")
        {
            // Same pattern as Rear_F, ending at WP_RearR.
            if (Gear_No == 0)
            {
                Points[0] = WP_0; Points[1] = WP_RearR; WP_RearR.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RearR;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }

            if (Gear_No == 6)
            {
                Points[0] = WP_0; Points[1] = WP_RearR; WP_RearR.GetComponent<SphereCollider>().enabled = true;
                Last_Destination_WP = WP_RearR;
                Points[2] = null; Points[3] = null; Points[4] = null; Points[5] = null;
            }
        }//right


    }//Assign_Path


    /// <summary>
    /// Runs the validity check and then calls Move_Car at once in the same frame. Move_Car is
    /// called whether or not EndGame was triggered.
    /// </summary>
    public void MoveToTarget()
    {
        Finalize_Last_Dest_Point();

        DS_16_CarController.ins.Move_Car();

    }//MoveToTarget



    /// <summary>
    /// Same order as MoveToTarget, but with a half-second wait between the validity check and
    /// Move_Car.
    /// </summary>
    IEnumerator Check()
    {
        Finalize_Last_Dest_Point();

        yield return new WaitForSeconds(.5f);

        DS_16_CarController.ins.Move_Car();        
        

    }//Check


    /// <summary>
    /// Switches on the target's SphereCollider for half a second around the validity check, then
    /// switches it off before moving the car. The check is reached through the controller's Path
    /// reference rather than through this instance.
    /// </summary>
    IEnumerator Check_Target(GameObject Target)
    {
        Target.GetComponent<SphereCollider>().enabled = true;

        DS_16_CarController.ins.Path.Finalize_Last_Dest_Point();

        yield return new WaitForSeconds(.5f);

        Target.GetComponent<SphereCollider>().enabled = false;

        DS_16_CarController.ins.Move_Car();


    }//Check_Target



    /// <summary>
    /// Yields the same ping-pong order for any length: with six slots the order is
    /// 0,1,2,3,4,5,4,3,2,1,0,1,… and it never ends, so the caller decides when to stop. Because
    /// iterator bodies run lazily, direction and index are reset only on the first MoveNext, not
    /// when this method is called.
    /// </summary>
    public IEnumerator<Transform> GetPathsEnumerator()
    {
        // An array that is null or empty gives an enumerator that finishes at once.
        if (Points == null || Points.Length < 1)
            yield break;

        direction = 1;

        index = 0;

        while (true)
        {
            // Null slots left by Assign_Path or Path_Nulled are yielded like any other slot.
            yield return Points[index];

            // With one element the index must stay at 0. Without this check the step below would
            // move index to 1 and the next yield would be out of range.
            if (Points.Length == 1)
                continue;

            // The bounce is decided before stepping. At index 5 of 6, direction turns to -1, so
            // the next index is 4 and never 6.
            if (index <= 0)
                direction = 1;

            else if (index >= Points.Length - 1)
                direction = -1;

            // Always stays within 0 and Length-1 once the bounce checks above have run.
            index = index + direction;
        }
    }//GetPathsEnumerator



    /// <summary>
    /// Skips the marker when DS_LVL is 1 or higher or when DS_Lap equals 2. Otherwise it starts
    /// MoveWait with Timer as a delay in seconds. Nothing cancels earlier calls, so several delayed
    /// moves can be pending at once.
    /// </summary>
    public void Move_Destination_Effect(string Path_Name, int Gear_Index,float Timer)
    {
        if (Communication.InfoControl.DS_LVL >= 1)
            return;

        if (Communication.InfoControl.DS_Lap == 2)
            return;


        StartCoroutine(MoveWait(Path_Name, Gear_Index,Timer));

    }//Move_Destination_Effect


    /// <summary>
    /// After the delay it refills PathPoints for the named direction and then picks a slot by gear.
    /// </summary>
    IEnumerator MoveWait(string PathName, int GearIndex,float timer)
    {
        yield return new WaitForSeconds(timer);

        // Rear paths and unknown names match no case, so PathPoints keeps whatever an earlier call
        // put there.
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
                // Starting at WP_R_1 mirrors Assign_Path, so for gear n the marker lands on the
                // same point as Last_Destination_WP. For example, RF with gear 3 gives
                // PathPoints[2] = WP_RF_2.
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
                // Left-front mirrors Assign_Path's LF routes in the same way, starting at WP_L_1.
                PathPoints[0] = WP_L_1;
                PathPoints[1] = WP_LF_1;
                PathPoints[2] = WP_LF_2;
                PathPoints[3] = WP_LF_3;
                PathPoints[4] = WP_LF_4;

                break;
        }

        // Gear n maps to PathPoints[n-1], which is Points[n] of the matching Assign_Path route.
        // Gears outside 1 to 5 leave the marker where it was.
        switch (GearIndex)
        {
            case 1:
                // Example: "L" with gear 1 puts the marker on WP_L_1, the only step of the L1
                // route.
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
        // The marker is shown even when neither switch matched, in which case it appears at its
        // previous position.
        Destination_Pointer.gameObject.SetActive(true);

    }//MoveWait




    /// <summary>
    /// Hides the marker at once. A MoveWait that is still waiting will show it again when its delay
    /// ends.
    /// </summary>
    public void DeactiveDest()
    {
        Destination_Pointer.gameObject.SetActive(false);

    }//DeactiveDest


}//Class
