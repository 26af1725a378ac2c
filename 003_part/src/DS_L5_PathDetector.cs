/*
 * Builds a short route of waypoint Transforms from a pressed direction button and a gear number,
 * and lets the car controller act on that route. Assign_Path writes the start point WP_0 and then
 * one waypoint per gear step into the shared Points array, enabling each chosen waypoint's
 * SphereCollider. The rear buttons instead pick a single waypoint and also record it in
 * Last_Destination_WP. GetPathsEnumerator hands out the stored points in order until it meets a
 * null slot or the array end, and MoveToTarget or the delayed coroutines run
 * Finalize_Last_Dest_Point before asking the DS_L5_CarController singleton to move the car.
 * Path_Nulled clears the route back to its start point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Every waypoint field used by a branch of Assign_Path must be assigned in the Inspector and carry
/// a SphereCollider, since the branches dereference them without checks.
/// </summary>
public class DS_L5_PathDetector : MonoBehaviour
{



    /// <summary>
    /// Start point of the route: each matched case in Assign_Path puts it in Points[0], and
    /// Path_Nulled leaves that slot in place.
    /// </summary>
    public Transform WP_0;

    /// <summary>
    /// Left chain, used in order: gear n takes WP_L_1 up to WP_L_n. WP_L_1 is also the first step
    /// of every left-front route.
    /// </summary>
    [Header("Left WayPoints")]
    public Transform WP_L_1;
    public Transform WP_L_2;
    public Transform WP_L_3;
    public Transform WP_L_4;
    public Transform WP_L_5;

    /// <summary>
    /// Right chain, mirroring the left one. WP_R_1 is also the first step of every right-front
    /// route.
    /// </summary>
    [Header("Right WayPoints")]
    public Transform WP_R_1;
    public Transform WP_R_2;
    public Transform WP_R_3;
    public Transform WP_R_4;
    public Transform WP_R_5;

    /// <summary>
    /// Forward chain: gear n takes WP_F_1 up to WP_F_n.
    /// </summary>
    [Header("Front WayPoints")]
    public Transform WP_F_1;
    public Transform WP_F_2;
    public Transform WP_F_3;
    public Transform WP_F_4;
    public Transform WP_F_5;

    /// <summary>
    /// Only four points are needed because slot 1 of a left-front route is WP_L_1, so gear 5 ends
    /// at WP_LF_4.
    /// </summary>
    [Header("Left Front WayPoints")]
    public Transform WP_LF_1;
    public Transform WP_LF_2;
    public Transform WP_LF_3;
    public Transform WP_LF_4;

    /// <summary>
    /// Same layout as the left-front chain, following WP_R_1.
    /// </summary>
    [Header("Right Front WayPoints")]
    public Transform WP_RF_1;
    public Transform WP_RF_2;
    public Transform WP_RF_3;
    public Transform WP_RF_4;

    /// <summary>
    /// Single-step targets, chosen only with gear 0 or 6.
    /// </summary>
    [Header("Rear WayPoints")]
    public Transform WP_RearF;
    public Transform WP_RearL;
    public Transform WP_RearR;


    //Path Points
    public Transform[] Points;

    /// <summary>
    /// This class only ever clears this list, in Path_Nulled.
    /// </summary>
    [Header("Success Path Points")]
    public List<Transform> SuccessPathPoints = new List<Transform>();


    // Last Destination WayPoint for validating CarController.cs
    [Space(10)]
    public Transform Last_Destination_WP;

    /// <summary>
    /// Step added to index by GetPathsEnumerator. The enumerator only ever sets it to 1, so the
    /// walk always runs forward.
    /// </summary>
    public int direction;
    /// <summary>
    /// Slot of Points the enumerator is at. It is public and is reset to 0 on the first MoveNext of
    /// each new enumerator, so two walks running at once would share it.
    /// </summary>
    public int index;

    public int NextBoundryCount;

    /// <summary>
    /// Drops every waypoint after the start but keeps Points[0]. It writes slots 1-5 directly, so
    /// Points needs at least six slots, which holds once Assign_Path has run. Colliders enabled
    /// earlier are left as they are.
    /// </summary>
    public void Path_Nulled()
    {
        Points[1] = null;
        Points[2] = null;
        Points[3] = null;
        Points[4] = null;
        Points[5] = null;

        // Emptied together with the points, so nothing from the previous route is left in it.
        SuccessPathPoints.Clear();
    }

    /// <summary>
    /// Reads IsValidMove from the controller singleton and only logs when it is true. It changes no
    /// field, so Last_Destination_WP stays as Assign_Path left it.
    /// </summary>
    public void Finalize_Last_Dest_Point()
    {
        
        if (DS_L5_CarController.ins.IsValidMove)
        {
            Debug.Log("Calling Finalize_Last_Dest_Point()");
        }
    }
    /// <summary>
    /// Builds the route for one button press: ButtonName picks the chain and Gear_No picks how many
    /// of its waypoints follow WP_0. At most one ButtonName branch matches. A name or gear with no
    /// case leaves the existing slots untouched, and each chosen waypoint gets its SphereCollider
    /// enabled.
    /// </summary>
    public void Assign_Path(string ButtonName,int Gear_No)
    {
        // An array shorter than six is replaced by a new six-slot array, which drops its contents.
        // A longer one is kept, and slots from index 6 on are never written here.
        if (Points.Length < 6)
        {
            Points = new Transform[6];
        }



       

        #region WayPoints Selector



        //FORWARD
        if (ButtonName == "F")
        {
            // Gear n fills slots 1..n and nulls the rest. For example, gear 3 gives [WP_0, WP_F_1,
            // WP_F_2, WP_F_3, null, null], which the enumerator walks as four points. Gears
            // outside 1-5 match no case.
            switch (Gear_No)
            {

                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;


                    // These nulls end the route for GetPathsEnumerator and erase waypoints left
                    // from a longer earlier route.
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;

                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_F_4;
                    Points[4].GetComponent<SphereCollider>().enabled = true;

                    Points[5] = null;
                    break;

                // Gear 5 fills all six slots, so no null ends the route. If Points is longer than
                // six, the enumerator carries on into the later, untouched slots until it reaches
                // a null or the end.
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_F_4;
                    Points[4].GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_F_5;
                    Points[5].GetComponent<SphereCollider>().enabled = true;
                    break;
            }
        }



        //LEFT
        if (ButtonName == "L")
        {
            // Same pattern as forward, using the left chain: gear n gives WP_0 followed by
            // WP_L_1..WP_L_n.
            switch (Gear_No)
            {

                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;

                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_L_4;
                    Points[4].GetComponent<SphereCollider>().enabled = true;

                    Points[5] = null;
                    break;

                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_L_4;
                    Points[4].GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_L_5;
                    Points[5].GetComponent<SphereCollider>().enabled = true;
                    break;
            }
        }



        //LEFT FRONT
        if (ButtonName == "LF")
        {
            // Left-front shares its first step with left: slot 1 is always WP_L_1 and the
            // front-left chain starts at slot 2, so gear n ends at WP_LF_(n-1). Gear 1 gives the
            // same route as left with gear 1.
            switch (Gear_No)
            {

                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1;
                    Points[2].GetComponent<SphereCollider>().enabled = true;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                // Gear 3 gives [WP_0, WP_L_1, WP_LF_1, WP_LF_2, null, null].
                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2;
                    Points[3].GetComponent<SphereCollider>().enabled = true;

                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_LF_3;
                    Points[4].GetComponent<SphereCollider>().enabled = true;

                    Points[5] = null;
                    break;

                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_LF_3;
                    Points[4].GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_LF_4;
                    Points[5].GetComponent<SphereCollider>().enabled = true;
                    break;
            }
        }



        //RIGHT
        if (ButtonName == "R")
        {
            // Mirrors the left branch: gear n gives WP_0 followed by WP_R_1..WP_R_n.
            switch (Gear_No)
            {

                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;

                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_R_4;
                    Points[4].GetComponent<SphereCollider>().enabled = true;

                    Points[5] = null;
                    break;

                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_R_4;
                    Points[4].GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_R_5;
                    Points[5].GetComponent<SphereCollider>().enabled = true;
                    break;
            }
        }



        //RIGHT FRONT
        if (ButtonName == "RF")
        {
            // Right-front starts with WP_R_1 and then follows the RF chain. For example, gear 4
            // gives WP_0, WP_R_1, WP_RF_1, WP_RF_2, WP_RF_3 and a null in slot 5.
            switch (Gear_No)
            {

                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 2:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; 
                    Points[2].GetComponent<SphereCollider>().enabled = true;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 3:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2;
                    Points[3].GetComponent<SphereCollider>().enabled = true;

                    Points[4] = null;
                    Points[5] = null;
                    break;

                case 4:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_RF_3;
                    Points[4].GetComponent<SphereCollider>().enabled = true;

                    Points[5] = null;
                    break;

                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1;
                    Points[2].GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2;
                    Points[3].GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_RF_3;
                    Points[4].GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_RF_4;
                    Points[5].GetComponent<SphereCollider>().enabled = true;
                    break;
            }
        }



        //REAR F
        if (ButtonName == "Rear_F")
        {
            // Rear buttons accept only gear 0 or 6, and both give the same one-step route. Gears
            // 1-5 leave Points unchanged for these buttons.
            switch (Gear_No)
            {
                case 0:
                    Points[0] = WP_0;
                    Points[1] = WP_RearF;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    // Only the rear branches set Last_Destination_WP; the other branches keep
                    // whatever value it had. Calling .transform on a Transform returns that same
                    // Transform.
                    Last_Destination_WP = WP_RearF.transform;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;


                case 6:
                    Points[0] = WP_0;
                    Points[1] = WP_RearF;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearF.transform;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;
            }
        }


        //REAR L
        if (ButtonName == "Rear_L")
        {
            // Same as the rear-forward branch, with WP_RearL as the single step and the recorded
            // destination.
            switch (Gear_No)
            {
                case 0:
                    Points[0] = WP_0;
                    Points[1] = WP_RearL;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearL.transform;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;


                case 6:
                    Points[0] = WP_0;
                    Points[1] = WP_RearL;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearL.transform;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;


            }
        }



        //REAR R
        if (ButtonName == "Rear_R")
        {
            // Same again with WP_RearR.
            switch (Gear_No)
            {
                case 0:
                    Points[0] = WP_0;
                    Points[1] = WP_RearR;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearR.transform;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;


                case 6:
                    Points[0] = WP_0;
                    Points[1] = WP_RearR;
                    Points[1].GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearR.transform;


                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;


            }
        }

        #endregion

    }

    /// <summary>
    /// Runs at once: Finalize_Last_Dest_Point and then Move_Car, both through
    /// DS_L5_CarController.ins. That static instance must be set, or the first call throws.
    /// </summary>
    public void MoveToTarget()
    {
        Finalize_Last_Dest_Point();
         DS_L5_CarController.ins.Move_Car();
    }


    /// <summary>
    /// Same sequence as MoveToTarget but with a half-second wait between the check and the move.
    /// Being an iterator, it only runs when started as a coroutine.
    /// </summary>
    IEnumerator Check()
    {
        Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
         DS_L5_CarController.ins.Move_Car();
    }


    /// <summary>
    /// Keeps Target's SphereCollider enabled for half a second around the check and disables it
    /// again just before the car moves. The check is reached through the controller's Path
    /// reference, so it runs on whichever detector the controller holds, not necessarily this one.
    /// Target must have a SphereCollider.
    /// </summary>
    IEnumerator Check_Target(GameObject Target)
    {
        Target.GetComponent<SphereCollider>().enabled = true;
         DS_L5_CarController.ins.Path.Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        Target.GetComponent<SphereCollider>().enabled = false;
         DS_L5_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Yields the route in slot order from Points[0] and stops at the first null slot or the array
    /// end, so the route is the leading run of non-null slots. With [WP_0, WP_R_1, WP_R_2, null,
    /// null, null] it yields three points and finishes when index reaches 3. Points is read as each
    /// MoveNext runs, so calling Assign_Path or Path_Nulled during a walk changes what comes next.
    /// </summary>
    public IEnumerator<Transform> GetPathsEnumerator()
    {
        // A missing or empty array gives an empty sequence instead of an exception.
        if (Points == null || Points.Length < 1)
            yield break;

        // Reset inside the iterator so each new enumerator starts at slot 0, even though these
        // fields outlive any single walk.
        direction = 1;
        index = 0;


        while (true)
        {
            if (index < Points.Length)
            {
                if (Points[index] != null)
                {
                    yield return Points[index];
                    if (Points.Length != 1)
                    {
                        // index only grows from 0 in this loop, so this keeps direction at 1 and
                        // the walk forward.
                        if (index <= 0)
                            direction = 1;

                        // Advancing after the yield means the next MoveNext tests the following
                        // slot.
                        index = index + direction;
                    }
                }
                else
                {
                    // A null slot is the end marker written by Assign_Path and Path_Nulled.
                    yield break;
                }
            }
            else
            {
                // Reached after a fully filled array, such as a gear-5 route in a six-slot Points.
                yield break;
            }
        }
    }
}
