/*
 * Builds a short chain of waypoint Transforms for a chosen direction button and gear, stores it in
 * Points, and hands it out one element at a time through GetPathsEnumerator. Assign_Path fills
 * Points starting with WP_0 and switches on the SphereCollider of each waypoint it adds, while
 * Path_Nulled cuts the chain back to the start point. MoveToTarget and the two coroutines call
 * Finalize_Last_Dest_Point and then ask TR_CarController.ins to Move_Car, so a path should be
 * assigned before any of them runs. RotatePath turns the object about its vertical axis in 60
 * degree steps.
 */
using System.Collections;
using UnityEngine;

public class TR_PathDetector : MonoBehaviour
{
    /// <summary>
    /// Start waypoint: every matched branch of Assign_Path puts it in Points[0], so once a path is
    /// assigned the enumerator yields it first.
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
    public Transform WP_RearF; //reverse+front
    public Transform WP_RearL; //reverse+left 
    public Transform WP_RearR; //reverse+right

    /// <summary>
    /// Path slots read by GetPathsEnumerator; slot 0 is the start and the first null slot ends the
    /// path. Assign_Path and Path_Nulled write indices up to 5, so the array needs six slots.
    /// </summary>
    public Transform[] Points;

    [Space(10f)]
    public Transform Last_Destination_WP;


    /// <summary>
    /// Cuts the path back to the start point alone: Points[0] is kept, so a following enumeration
    /// yields just that one element, and the success list is emptied. Points must already have at
    /// least six slots, or the writes below throw IndexOutOfRangeException.
    /// </summary>
    public void Path_Nulled ()
    {
        Points[1] = null;
        Points[2] = null;
        Points[3] = null;
        Points[4] = null;
        Points[5] = null;

        SuccessPathPoints.Clear();
    }

    /// <summary>
    /// Does no more than write a log line, and only while TR_CarController.ins reports IsValidMove;
    /// it changes no state here, yet MoveToTarget and both coroutines call it before moving the
    /// car.
    /// </summary>
    public void Finalize_Last_Dest_Point()
    {
        if(TR_CarController.ins.IsValidMove)
        {
            Debug.Log("Calling Finalize_Last_Dest_Point()");
        }
    }


    /// <summary>
    /// Rebuilds Points from a button name and gear: for the forward and side buttons the gear is
    /// how many waypoints follow WP_0, and the slots after them are set to null so the enumerator
    /// stops there. For example "LF" with gear 3 gives WP_0, WP_L_1, WP_LF_1, WP_LF_2, null, null.
    /// Each waypoint placed gets its SphereCollider enabled, and nothing here disables colliders
    /// again. A name or gear that matches no case leaves Points as it was, apart from the resize
    /// below.
    /// </summary>
    public void Assign_Path(string ButtonName, int Gear_No)
    {
        // A shorter array is replaced by a fresh six-slot one, which drops its old contents; a
        // longer array is kept and its slots beyond 5 are never written.
        if (Points.Length < 6)
        {
            Points = new Transform[6];
        }

        // Forward and side buttons accept gears 1 to 5; gear 0, 6 or any other value falls to
        // default and changes nothing.
        if (ButtonName == "F")
        {
            switch (Gear_No)
            {
                case 1: //G1F P
                    Points[0] = WP_0;
                    // Each waypoint placed in the path needs a SphereCollider on it, otherwise
                    // setting enabled fails at this point and the rest of the path is not written.
                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2: //G2F PP
                    Points[0] = WP_0;
                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3: //G3F PPP
                    Points[0] = WP_0;
                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4: //G4F PPPP
                    Points[0] = WP_0;
                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_F_4; WP_F_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_F_4; WP_F_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_F_5; WP_F_5.GetComponent<SphereCollider>().enabled = true;
                    break;
                default:
                    break;
            }
        }

        // Same pattern as "F" but along the left chain, WP_L_1 to WP_L_5.
        if (ButtonName == "L")
        {
            switch (Gear_No)
            {
                case 1: //G1F P
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2: //G2F PP
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3: //G3F PPP
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4: //G4F PPPP
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_L_4; WP_L_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_L_4; WP_L_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_L_5; WP_L_5.GetComponent<SphereCollider>().enabled = true;

                    break;
                default:
                    break;
            }
        }

        // "LF" takes the same first step as "L" (WP_L_1) and then follows the LF chain, so gear 1
        // here gives the same path as gear 1 of "L".
        if (ButtonName == "LF")
        {
            switch (Gear_No)
            {
                case 1: //G1F P
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2: //G2F PP
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3: //G3F PPP
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4: //G4F PPPP
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_LF_3; WP_LF_3.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_LF_3; WP_LF_3.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_LF_4; WP_LF_4.GetComponent<SphereCollider>().enabled = true;

                    break;
                default:
                    break;
            }
        }

        // Same pattern as "F" along the right chain, WP_R_1 to WP_R_5.
        if (ButtonName == "R")
        {
            switch (Gear_No)
            {
                case 1: //G1F P
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2: //G2F PP
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3: //G3F PPP
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4: //G4F PPPP
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_R_4; WP_R_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_R_4; WP_R_4.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_R_5; WP_R_5.GetComponent<SphereCollider>().enabled = true;

                    break;
                default:
                    break;
            }
        }

        // "RF" mirrors "LF" on the right side: gear 1 matches gear 1 of "R", and from gear 2 on
        // the RF chain follows WP_R_1.
        if (ButtonName == "RF")
        {
            switch (Gear_No)
            {
                case 1: //G1F P
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 2: //G2F PP
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 3: //G3F PPP
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 4: //G4F PPPP
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_RF_3; WP_RF_3.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = null;
                    break;
                case 5:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_RF_3; WP_RF_3.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_RF_4; WP_RF_4.GetComponent<SphereCollider>().enabled = true;

                    break;
                default:
                    break;
            }
        }


        // Rear buttons take gear 0 or 6 instead of 1 to 5, and both give the same one-step path;
        // any other gear changes nothing, including Last_Destination_WP.
        if (ButtonName == "Rear_F")
        {
            switch (Gear_No)
            {
                case 0: //G1 P
                    Points[0] = WP_0;
                    Points[1] = WP_RearF; WP_RearF.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearF;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                // Gear 6 repeats the gear 0 branch exactly.
                case 6: //G1 P
					Points[0] = WP_0;
                    Points[1] = WP_RearF; WP_RearF.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearF;
					Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                default:
                    break;
            }
        }

        if (ButtonName == "Rear_L")
        {
            switch (Gear_No)
            {
                case 0: //G1 P
					Points[0] = WP_0;
                    Points[1] = WP_RearL; WP_RearL.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearL;
					Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 6: //G1 P
                    Points[0] = WP_0;
                    Points[1] = WP_RearL; WP_RearL.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearL;
					
					Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                default:
                    break;
            }
        }

        if (ButtonName == "Rear_R")
        {
            switch (Gear_No)
            {
                case 0: //G1 P
                    Points[0] = WP_0;
                    Points[1] = WP_RearR; WP_RearR.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearR;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                case 6: //G1 P
                    Points[0] = WP_0;
                    Points[1] = WP_RearR; WP_RearR.GetComponent<SphereCollider>().enabled = true;
                    Last_Destination_WP = WP_RearR;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    break;
                default:
                    break;
            }
        }

    }


    /// <summary>
    /// Adds 60 degrees of yaw to the object's Euler angles, or subtracts 60 when antiClock is true;
    /// six calls in the same direction bring it back to where it started. The X and Z angles get
    /// zero added, so only the Y angle changes.
    /// </summary>
    public void RotatePath(bool antiClock = false)
    {
        float angle = 60;
        if (antiClock) angle = -60;
        transform.eulerAngles += new Vector3(0f, angle, 0f);
    }

    /// <summary>
    /// Moves at once: the log check runs first, then TR_CarController.ins.Move_Car with no wait.
    /// </summary>
    public void MoveToTarget()
    {
        Finalize_Last_Dest_Point();
        TR_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Same steps as MoveToTarget but with half a second of scaled game time between them; as an
    /// IEnumerator it does nothing unless run with StartCoroutine.
    /// </summary>
    IEnumerator Check()
    {
        Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        TR_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Keeps Target's SphereCollider enabled for a 0.5 second window, then switches it off before
    /// Move_Car runs, so the car is sent on only after the collider is disabled again. Target must
    /// carry a SphereCollider. The log check here goes through TR_CarController.ins.Path rather
    /// than straight to this object.
    /// </summary>
    IEnumerator Check_Target(GameObject Target)
    {
        Target.GetComponent<SphereCollider>().enabled = true;
        TR_CarController.ins.Path.Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        Target.GetComponent<SphereCollider>().enabled = false;
        TR_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Step and position of the latest GetPathsEnumerator walk, left public so other code can read
    /// how far it got.
    /// </summary>
    public int direction;
    public int index;

    /// <summary>
    /// Yields Points in order from slot 0 and stops at the end of the array or at the first null
    /// slot; with WP_0, WP_F_1, WP_F_2, null, null, null it yields three Transforms. A null or
    /// empty array yields nothing. As an iterator, none of the body runs until the first MoveNext,
    /// so direction and index are reset only then, and Points is read live, so changes made to it
    /// during the walk are seen by later steps.
    /// </summary>
    public System.Collections.Generic.IEnumerator<Transform> GetPathsEnumerator()
    {
        if (Points == null || Points.Length < 1)
        {
            yield break;
        }

        direction = 1;
        //Index should start from zero because array starts with zero index number as 0,1,2,3,4,5
        index = 0;

        while (true)
        {
            if (index >= Points.Length) yield break;

            // A null slot marks the end of the path Assign_Path built, so later slots are not read
            // even if they still hold waypoints.
            if (Points[index] == null) yield break;
            yield return Points[index];

            // The index moves on by direction each step; the check resets direction to 1 whenever
            // index is at 0, and since index starts at 0 and only grows here, the walk goes
            // forward one slot at a time.
            if (Points.Length != 1)
            {
                if (index <= 0)
                    direction = 1;

                index = index + direction;
            }
        }
    }


    /// <summary>
    /// Cleared by Path_Nulled together with the path; nothing in this class adds to it.
    /// </summary>
    [Header("Success Path Points")]
    public System.Collections.Generic.List<Transform> SuccessPathPoints = new System.Collections.Generic.List<Transform>();

}
