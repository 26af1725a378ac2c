/*
 * Builds a short waypoint route for a car from a button name and a gear number, then hands the
 * route out one Transform at a time. Assign_Path fills the six-slot Points array with WP_0, then
 * up to five waypoints of the chosen direction, and pads the remaining slots with null. It also
 * switches on each chosen waypoint's SphereCollider. GetPathsEnumerator walks Points from slot 0
 * and stops at the first null or at the end of the array, so the gear number sets how many
 * waypoints are visited. MoveToTarget and the two coroutines pass control to
 * DS_L6_CarController.ins.Move_Car, sometimes after a half-second wait, and Path_Nulled empties
 * the route slots after slot 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DS_L6_PathDetector : MonoBehaviour
{
    /// <summary>
    /// Start of every route: each matching case of Assign_Path writes it into Points[0], so the
    /// enumerator yields it first.
    /// </summary>
    public Transform WP_0;


    /// <summary>
    /// The Left, Right and Front groups hold five waypoints each, one per gear; gear N uses the
    /// first N of a group after WP_0.
    /// </summary>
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



    /// <summary>
    /// The Left Front and Right Front groups hold four waypoints each because their routes first
    /// pass WP_L_1 or WP_R_1. Gear N therefore uses that side waypoint plus the first N-1 of this
    /// group.
    /// </summary>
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



    /// <summary>
    /// Rear routes are a single waypoint after WP_0, and they are the only routes that also set
    /// Last_Destination_WP.
    /// </summary>
    [Header("Rear WayPoints")]
    public Transform WP_RearF;
    public Transform WP_RearL;
    public Transform WP_RearR;





    /// <summary>
    /// Route buffer read by GetPathsEnumerator. Assign_Path and Path_Nulled write slots 0 to 5, so
    /// it needs at least six elements, and a null slot marks the end of the route.
    /// </summary>
    public Transform[] Points;

    [Header("Success Path Points")]
    public List<Transform> SuccessPathPoints = new List<Transform>();





    [Space(10)]
    public Transform Last_Destination_WP;


    /// <summary>
    /// Cursor state of GetPathsEnumerator, kept as public fields rather than locals, so two
    /// enumerations running at the same time share and overwrite the same index and direction. The
    /// code here only ever sets direction to 1, so the walk only moves forward.
    /// </summary>
    public int direction;
    public int index = 0;







   

    /// <summary>
    /// Empties route slots 1 to 5, so a following enumeration yields only Points[0]. Slot 0 keeps
    /// its waypoint, and the SphereColliders enabled by Assign_Path stay enabled. Points must
    /// already have six elements, or these writes throw IndexOutOfRangeException.
    /// </summary>
    public void Path_Nulled()
    {



        Points[1] = null;
        Points[2] = null;
        Points[3] = null;
        Points[4] = null;
        Points[5] = null;
        SuccessPathPoints.Clear();

    }

    /// <summary>
    /// Reads IsValidMove from the car controller singleton and only writes a log line; it changes
    /// no state in this class.
    /// </summary>
    public void Finalize_Last_Dest_Point()
    {
        if (DS_L6_CarController.ins.IsValidMove)
            Debug.Log("Calling Finalize_Last_Dest_Point()");
    }


    /// <summary>
    /// Fills Points for one button and gear. Each matching case writes all six slots, so no
    /// waypoint from an earlier route survives. Buttons are compared with exact, case-sensitive
    /// string equality, and at most one block can match. An unknown name, a forward gear outside 1
    /// to 5, or a rear gear other than 0 or 6 leaves the contents of Points unchanged.
    /// </summary>
    public void Assign_Path(string ButtonName, int Gear_No)
    {
        // Makes indices 0 to 5 below valid. A new array starts with all slots null, while a longer
        // existing array is kept, and its slots beyond 5 are not touched. Reading Length requires
        // Points to be non-null.
        if (Points.Length < 6)
        {
            
            Points = new Transform[6];
        }


        // Example: F with gear 3 gives [WP_0, WP_F_1, WP_F_2, WP_F_3, null, null], so the
        // enumerator visits four points and stops at slot 4.
        if (ButtonName == "F")
        {

            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    // Enabling the collider is the only change made to a waypoint object. Nothing
                    // in this method disables it again, so colliders turned on for earlier routes
                    // stay on.
                    WP_F_1.GetComponent<SphereCollider>().enabled = true;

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

                    break;
            }

        }



        // Same gear-to-length rule as F, using the left group.
        if (ButtonName == "L")
        {

            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;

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

                    break;
            }

        }




        // LF takes WP_L_1 as its first step, like L, and then bends into the LF group, so LF gear
        // 1 is the same route as L gear 1. Gear 3 gives [WP_0, WP_L_1, WP_LF_1, WP_LF_2, null,
        // null].
        if (ButtonName == "LF")
        {

            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_L_1;
                    WP_L_1.GetComponent<SphereCollider>().enabled = true;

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

                    break;
            }

        }





        // Mirror of the L block on the right group.
        if (ButtonName == "R")
        {

            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;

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

                    break;
            }

        }




        // Mirror of LF on the right side: WP_R_1 first, then WP_RF_1 onward, so RF gear 1 equals R
        // gear 1.
        if (ButtonName == "RF")
        {

            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_R_1;
                    WP_R_1.GetComponent<SphereCollider>().enabled = true;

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

                    break;
            }

        }




        // Rear buttons respond only to gear 0 and gear 6, and both values build the same
        // one-waypoint route; any other gear number leaves Points unchanged.
        if (ButtonName == "Rear_F")
        {

            switch (Gear_No)
            {
                case 0:
                    Points[0] = WP_0;
                    Points[1] = WP_RearF;
                    WP_RearF.GetComponent<SphereCollider>().enabled = true;

                    // Set together with the route so Last_Destination_WP names the same waypoint
                    // as Points[1].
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




        // Same two-case pattern as Rear_F, targeting WP_RearL.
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




        // Same two-case pattern as Rear_F, targeting WP_RearR.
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
    /// Adds 60 degrees to this object's rotation about the Y axis, or -60 when antiClock is true,
    /// so six calls in one direction bring it back to the starting orientation. Any child
    /// transforms turn with it.
    /// </summary>
    public void RotatePath(bool antiClock = false) {

        float value = 60;

        if (antiClock) value = -60;


        transform.eulerAngles += new Vector3(0, value , 0);
        

    }





    /// <summary>
    /// Runs the logging check, then starts the car immediately, with no wait, unlike Check.
    /// </summary>
    public void MoveToTarget()
    {

        Finalize_Last_Dest_Point();
        DS_L6_CarController.ins.Move_Car();
        
    }

    /// <summary>
    /// Same sequence as MoveToTarget, but with a 0.5-second wait in scaled time before Move_Car. It
    /// runs only when started with StartCoroutine, because calling it directly just creates the
    /// iterator.
    /// </summary>
    IEnumerator Check()
    {

        Finalize_Last_Dest_Point();

        yield return new WaitForSeconds(0.5f);

        DS_L6_CarController.ins.Move_Car();


    }

    /// <summary>
    /// Turns the target's collider on for the half-second wait and off again before the car starts.
    /// Target must carry a SphereCollider, or the enabled writes throw. Finalize_Last_Dest_Point is
    /// reached through the controller's Path member, not called on this instance.
    /// </summary>
    IEnumerator Check_Target(GameObject Target)
    {


        Target.GetComponent<SphereCollider>().enabled = true;

        DS_L6_CarController.ins.Path.Finalize_Last_Dest_Point();

        yield return new WaitForSeconds(0.5f);


        Target.GetComponent<SphereCollider>().enabled = false;

        DS_L6_CarController.ins.Move_Car();


        

    }


    /// <summary>
    /// The iterator body runs lazily: nothing below, including the reset of direction and index,
    /// executes until the first MoveNext. A null or empty Points gives an empty sequence.
    /// </summary>
    public IEnumerator<Transform> GetPathsEnumerator()
    {
        if (Points == null || Points.Length < 1 )
            yield break;

        // Resets the shared cursor for each new walk, so a finished enumeration does not leave
        // index past the end.
        direction = 1;
        index = 0;
        while (true)
        {
           


                // End of the array: with gear 5 all six slots are filled, so after slot 5 is
                // yielded index becomes 6 and the walk ends here.
                if (index >= Points.Length)
                        yield break;


                   // A null slot ends the route. Assign_Path pads unused slots with null, so gear
                   // 2 yields WP_0 plus two waypoints and stops at slot 3. A null Points[0] yields
                   // nothing.
                   if (Points[index] == null)
                       yield break;



            yield return Points[index];

            // With a one-element array the index never advances, so Points[0] is yielded on every
            // MoveNext and the sequence has no end. Callers must stop on their own in that case.
            if (Points.Length != 1)
            {
                // Keeps the index from going below zero by forcing direction back to 1. Since
                // direction is never anything else here, the index only rises by one per step.
                if (index <= 0)
                    direction = 1;

                index = index + direction;
                    
            }
        }
    }
}
