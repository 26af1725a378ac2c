/*
 * Builds a short waypoint route for a car from a direction button and a gear number, then hands
 * the route out one point at a time. Assign_Path fills the six-slot Points array with WP_0
 * followed by up to five waypoints from the chosen direction group. It switches on each chosen
 * waypoint's SphereCollider and pads the remaining slots with null. GetPathsEnumerator walks
 * Points from slot 0 until the first null and keeps its position in the public index and direction
 * fields. Movement starts through the static GalsaBex_CarController.ins, either at once in
 * MoveToTarget or after a half-second wait in the coroutines, and RotatePath turns this object in
 * 60-degree steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GalsaBex_PathDetector : MonoBehaviour
{
    /// <summary>
    /// Start point of every route: each case in Assign_Path puts it in Points[0], so every yielded
    /// route begins here.
    /// </summary>
    public Transform WP_0;

    /// <summary>
    /// On the L, R or F button, gear n uses the first n waypoints of that group in order. For
    /// example, gear 2 on L gives WP_L_1 then WP_L_2.
    /// </summary>
    [Header ("Left WayPoints")]
    public Transform WP_L_1;
    public Transform WP_L_2, WP_L_3, WP_L_4, WP_L_5;

    [Header ("Right WayPoints")]
    public Transform WP_R_1;
    public Transform WP_R_2, WP_R_3, WP_R_4, WP_R_5;

    [Header ("Front WayPoints")]
    public Transform WP_F_1;
    public Transform WP_F_2, WP_F_3, WP_F_4, WP_F_5;

    /// <summary>
    /// The left-front and right-front groups have four points each and always follow the side's
    /// first waypoint. On LF, gear n uses WP_L_1, then WP_LF_1 up to WP_LF_(n-1), so gear 5 ends at
    /// WP_LF_4.
    /// </summary>
    [Header ("Left Front WayPoints")]
    public Transform WP_LF_1;
    public Transform WP_LF_2, WP_LF_3, WP_LF_4;

    [Header ("Right Front WayPoints")]
    public Transform WP_RF_1;
    public Transform WP_RF_2, WP_RF_3, WP_RF_4;

    /// <summary>
    /// Each rear waypoint makes a one-step route on its own and is also stored in
    /// Last_Destination_WP when it is chosen.
    /// </summary>
    [Header ("Rear WayPoints")]
    public Transform WP_RearF;
    public Transform WP_RearL, WP_RearR;

    /// <summary>
    /// Route slots read by GetPathsEnumerator, where a null slot marks the end of the route.
    /// Path_Nulled and Assign_Path write slots 0 to 5 directly, so the array needs at least six
    /// slots. Assign_Path makes sure of this by replacing a shorter array.
    /// </summary>
    public Transform[] Points;

    [Header ("Success Path Points")]
    public List<Transform> SuccessPathPoints = new List<Transform>();

    [Space(10)]
    public Transform Last_Destination_WP;

    /// <summary>
    /// Step added to index each time GetPathsEnumerator advances. It is set to 1 when an
    /// enumeration starts, so the walk runs forward through Points.
    /// </summary>
    public int direction;
    /// <summary>
    /// Slot of Points that GetPathsEnumerator yields next. It is public, so other code can read how
    /// far the route has got, and it goes back to 0 whenever a new enumeration starts.
    /// </summary>
    public int index;

    /// <summary>
    /// Cuts the route back to its start point. Points[0] is kept and slots 1 to 5 are nulled, so
    /// GetPathsEnumerator stops after the start point. SuccessPathPoints is emptied. The five index
    /// writes need Points to have at least six slots.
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
    /// Only writes a log line, and only while the controller's IsValidMove is true. It changes no
    /// state, so callers such as MoveToTarget get no other effect from it.
    /// </summary>
    public void Finalize_Last_Dest_Point()
    {
        if (GalsaBex_CarController.ins.IsValidMove)
            Debug.Log("Calling Finalize_Last_Dest_Point()");
    }

    /// <summary>
    /// Each button string is matched exactly and case-sensitively, so at most one branch runs.
    /// Forward buttons accept gears 1 to 5; rear buttons accept 0 and 6 with the same result. Any
    /// other button or gear leaves Points as it was, apart from the resize below. Colliders of
    /// chosen waypoints are switched on here and never off, so every waypoint a case uses must
    /// carry a SphereCollider.
    /// </summary>
    public void Assign_Path(string ButtonName, int Gear_No)
    {
        // A shorter array is replaced by a new six-slot array of nulls, dropping whatever it held,
        // because every branch writes indices 0 to 5.
        if (Points.Length < 6) {
            Points = new Transform[6];
        }

        // Example: F with gear 3 gives Points = [WP_0, WP_F_1, WP_F_2, WP_F_3, null, null], and
        // GetPathsEnumerator then yields four transforms.
        if (ButtonName == "F") {
            switch (Gear_No)
            {
                case 1:
                    Points[0] = WP_0;
                    Points[1] = WP_F_1;
                    WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    // The trailing nulls clear points left by an earlier, longer route. Without
                    // them the enumerator would run on into those stale waypoints.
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
        } // F END ...............................................
        
        // Same pattern as F, drawing on the left group WP_L_1 to WP_L_5.
        if (ButtonName == "L") {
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
        } // L END ...............................................

        // LF goes first to WP_L_1, so gear 1 here gives the same route as gear 1 on L, and higher
        // gears add WP_LF_1 onward. Example: gear 3 gives [WP_0, WP_L_1, WP_LF_1, WP_LF_2, null,
        // null].
        if (ButtonName == "LF") {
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
        } // LF END ...............................................

        // Mirror of L, drawing on the right group WP_R_1 to WP_R_5.
        if (ButtonName == "R") {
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
        } // R END ...............................................

        // Mirror of LF: WP_R_1, then WP_RF_1 onward, so gear 1 here matches gear 1 on R.
        if (ButtonName == "RF") {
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
        } // RF END ...............................................

        // Rear buttons build a single-step route: the start point, then one rear waypoint, which
        // is also recorded in Last_Destination_WP.
        if (ButtonName == "Rear_F") {
            Debug.Log ("<color=red>Rear_F: Gear_No </color>" + Gear_No);
            switch (Gear_No)
            {
                // Gear 0 and gear 6 produce the same route; gears 1 to 5 match no case here and
                // change nothing.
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
        } // Rear_F END .............................

        // Same as Rear_F, using WP_RearL.
        if (ButtonName == "Rear_L") {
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
        } // Rear_L END .............................

        // Same as Rear_F, using WP_RearR.
        if (ButtonName == "Rear_R") {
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
        } // Rear_R END .............................
    } // Assign_Path END......................................

    /// <summary>
    /// Turns this object about the Y axis by 60 degrees, positive by default and negative when
    /// antiClock is true. Six turns in one direction add up to a full 360-degree circle.
    /// </summary>
    public void RotatePath (bool antiClock=false)
    {
        float _rotZ = 60;
        if (antiClock) {
            _rotZ = -60;
        }

        // The added vector has zero X and Z, so each call changes only the Y angle.
        transform.eulerAngles += new Vector3(0, _rotZ, 0);
    } // RotatePath END .....

    /// <summary>
    /// Starts the car at once. The finalize step only logs, then Move_Car runs on the controller
    /// singleton, which must already be set.
    /// </summary>
    public void MoveToTarget()
    {
        Finalize_Last_Dest_Point();
        GalsaBex_CarController.ins.Move_Car();
    } // MoveToTarget END .............

    /// <summary>
    /// Coroutine form of MoveToTarget, with a 0.5 second pause between the finalize step and
    /// Move_Car. It only does something when run through StartCoroutine, because calling it just
    /// creates the iterator.
    /// </summary>
    IEnumerator Check()
    {
        Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        GalsaBex_CarController.ins.Move_Car();
    } // Check END ....

    /// <summary>
    /// Opens a half-second window in which Target's SphereCollider is on, then turns it off before
    /// the car is moved, so Move_Car runs with that collider already disabled. The finalize call
    /// goes through the controller's Path reference rather than through this instance. Target needs
    /// a SphereCollider, or the first line fails.
    /// </summary>
    IEnumerator Check_Target(GameObject Target)
    {
        Target.GetComponent<SphereCollider>().enabled = true;

        GalsaBex_CarController.ins.Path.Finalize_Last_Dest_Point();

        yield return new WaitForSeconds(0.5f);

        Target.GetComponent<SphereCollider>().enabled = false;

        GalsaBex_CarController.ins.Move_Car();
    } // Check_Target END .............

    /// <summary>
    /// Lazy iterator: nothing in the body runs until the first MoveNext, so direction and index are
    /// reset then, not when this method is called. It yields Points from slot 0 forward and stops
    /// at the first null slot or at the end of the array.
    /// </summary>
    public IEnumerator<Transform> GetPathsEnumerator()
    {
        // A null or empty array gives an iterator that yields nothing.
        if (Points == null || Points.Length < 1) {
            yield break;
        }

        direction = 1;// Gives us direction.
        index = 0;

        // Example: Points = [WP_0, WP_F_1, WP_F_2, null, null, null] yields WP_0, WP_F_1 and
        // WP_F_2, then stops when index reaches 3 and finds null.
        while(true) {
            // Covers a route that fills every slot, such as gear 5 on F: after slot 5, index
            // becomes 6, equal to the length, and the walk ends.
            if (index >= Points.Length) {
                yield break;
            }
            else if (Points[index] == null) {
                yield break;
            }

            // index and direction are shared fields, so any other code that changes them between
            // steps changes which slot comes next.
            yield return Points[index];

            // A one-element array ends after yielding Points[0], since there is no further slot to
            // move to.
            if(Points.Length == 1) yield break;
                
            // At slot 0 the direction is forced back to 1, so a negative direction set from
            // outside turns round at the start instead of stepping out of the array.
            if (index <= 0) {
                direction = 1;
            }

            index = index + direction;
        } // while() END ....
    } // GetPathsEnumerator() END ....
} // class END ...
