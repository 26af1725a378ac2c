/*
 * Builds the waypoint route a car follows once a direction button and a gear are chosen, and shows
 * a destination marker where that route ends. Assign_Path fills the shared Points array with WP_0
 * followed by up to five waypoints for the chosen direction, and switches on each waypoint's
 * SphereCollider. GetPathsEnumerator then hands those entries out one at a time. Movement is
 * started by MoveToTarget for forward routes, and directly by Assign_Path for rear routes; either
 * way CarController.ins.Move_Car runs half a second later, so Assign_Path has to run first.
 * Move_Destination_Effect puts Destination_Pointer on the same waypoint Assign_Path ends on, but
 * only while DS_LVL is below 1 and DS_Lap is not 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every method writes fixed indices, so Points needs at least six slots and PathPoints at least
/// five. No waypoint field is assigned in this class, so each must be set before its route is
/// requested.
/// </summary>
public class Path_Detector : MonoBehaviour {

    /// <summary>
    /// Marker that MoveWait moves and shows. Start and DeactiveDest hide it.
    /// </summary>
    public Transform Destination_Pointer;
    /// <summary>
    /// Scratch list of the five candidate waypoints for one direction, overwritten on each
    /// MoveWait. A gear n selects slot n-1.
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
    /// Route read by GetPathsEnumerator. Slot 0 is WP_0, slots 1 to gear hold waypoints, and the
    /// remaining slots are null.
    /// </summary>
    public Transform[] Points;
    public Transform Destination_WP;
    /// <summary>
    /// Final waypoint of the most recent forward route. Rear routes leave it as it was.
    /// </summary>
    public Transform Last_Destination_WP;
    /// <summary>
    /// direction and index are the cursor of GetPathsEnumerator. They are reset to 1 and 0 when
    /// enumeration begins, and are public so other code can see how far the walk has got.
    /// </summary>
    public int direction;
    public int index = 0;
    public int NextBoundryCount;

    void Start() {

        // Level 0, lap 2 starts with the marker hidden. Move_Destination_Effect also refuses to
        // show it on lap 2.
        if(Communication.InfoControl.DS_LVL == 0 && Communication.InfoControl.DS_Lap == 2) {
            Destination_Pointer.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Clears slots 1 to 5 but keeps WP_0, so a later enumeration yields WP_0 followed only by
    /// nulls. It sets no collider and leaves Last_Destination_WP alone.
    /// </summary>
    public void Path_Nulled() {

        Points[1] = null;
        Points[2] = null;
        Points[3] = null;
        Points[4] = null;
        Points[5] = null;
    }

    public void Finalize_Last_Dest_Point() {

        if(CarController.ins.IsValidMove) {

        }

    }


    /// <summary>
    /// Example: Assign_Path("LF", 3) leaves Points as [WP_0, WP_L_1, WP_LF_1, WP_LF_2, null, null],
    /// arms the three waypoint colliders and sets Last_Destination_WP to WP_LF_2. Forward buttons
    /// only prepare the route; MoveToTarget starts it.
    /// </summary>
    public void Assign_Path(string ButtonName, int Gear_No) {

        // The button checks are separate ifs rather than else-ifs, but the names differ, so at
        // most one block runs. An unknown name, or a gear no case matches, leaves Points and
        // Last_Destination_WP unchanged.
        if(ButtonName == "F") {

            switch(Gear_No) {


                // Gear n fills slots 1 to n and nulls slots n+1 to 5. The nulling matters because
                // a shorter route would otherwise keep the tail of a longer earlier one.
                case 1:

                    Points[0] = WP_0;

                    // Enabling the SphereCollider arms this waypoint for contact. Nothing in this
                    // class switches forward waypoint colliders back off, so they stay armed after
                    // the route.
                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_F_1;

                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 2:

                    Points[0] = WP_0;

                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_F_2;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 3:

                    Points[0] = WP_0;

                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_F_3;

                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 4:

                    Points[0] = WP_0;

                    Points[1] = WP_F_1; WP_F_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_F_2; WP_F_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_F_3; WP_F_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_F_4; WP_F_4.GetComponent<SphereCollider>().enabled = true;
                    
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

        }



        // Left routes mirror the front ones, using WP_L_1 to WP_L_5 in order.
        if(ButtonName == "L") {

            switch(Gear_No) {

                case 1:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_L_1;

                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 2:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_L_2;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 3:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_L_3;

                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 4:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_L_2; WP_L_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_L_3; WP_L_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_L_4; WP_L_4.GetComponent<SphereCollider>().enabled = true;
                    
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




        // At gear 1 the left-front route is identical to the plain left route. The WP_LF_* points
        // only appear from gear 2, one gear behind their number.
        if(ButtonName == "LF") {

            switch(Gear_No) {

                case 1:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_L_1;

                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 2:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    // From here the route turns off the left line onto the left-front line after
                    // its first point.
                    Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_LF_1;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 3:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_LF_2;

                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 4:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_LF_3; WP_LF_3.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_LF_3;

                    Points[5] = null;
                    break;

                case 5:

                    Points[0] = WP_0;

                    Points[1] = WP_L_1; WP_L_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_LF_1; WP_LF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_LF_2; WP_LF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_LF_3; WP_LF_3.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_LF_4; WP_LF_4.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_LF_4;

                    break;
            }

        }



        // Right routes mirror the front ones, using WP_R_1 to WP_R_5.
        if(ButtonName == "R") {

            switch(Gear_No) {

                case 1:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_R_1;

                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 2:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_R_2;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 3:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_R_3;

                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 4:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_R_2; WP_R_2.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_R_3; WP_R_3.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_R_4; WP_R_4.GetComponent<SphereCollider>().enabled = true;
                    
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




        // Same shape as "LF": gear 1 equals the plain right route, and WP_RF_n sits at slot n+1.
        if(ButtonName == "RF") {

            switch(Gear_No) {

                case 1:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_R_1;

                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 2:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_RF_1;

                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 3:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_RF_2;

                    Points[4] = null;
                    Points[5] = null;

                    break;

                case 4:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_RF_3; WP_RF_3.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_RF_3;

                    Points[5] = null;
                    break;

                case 5:

                    Points[0] = WP_0;

                    Points[1] = WP_R_1; WP_R_1.GetComponent<SphereCollider>().enabled = true;
                    Points[2] = WP_RF_1; WP_RF_1.GetComponent<SphereCollider>().enabled = true;
                    Points[3] = WP_RF_2; WP_RF_2.GetComponent<SphereCollider>().enabled = true;
                    Points[4] = WP_RF_3; WP_RF_3.GetComponent<SphereCollider>().enabled = true;
                    Points[5] = WP_RF_4; WP_RF_4.GetComponent<SphereCollider>().enabled = true;
                    
                    Last_Destination_WP = WP_RF_4;

                    break;
            }

        }

        // Rear buttons take only gear 0 or 6, and both give the same single-point route. The
        // collider here is not enabled inline; Check_Target handles it and also starts the car, so
        // no MoveToTarget call is needed.
        if(ButtonName == "Rear_F") {

            switch(Gear_No) {
                case 0:
                    Points[0] = WP_0;

                    Points[1] = WP_RearF;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    // The car starts half a second from now, and the rear target's collider is on
                    // only during that wait.
                    StartCoroutine(Check_Target(WP_RearF.gameObject));
                break;

                case 6: 

                    Points[0] = WP_0;

                    Points[1] = WP_RearF;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    
                    StartCoroutine(Check_Target(WP_RearF.gameObject));
                break;

            }

        }

        // Same as "Rear_F", with WP_RearL as the target.
        if(ButtonName == "Rear_L") {
            switch(Gear_No) {
                case 0:
                    Points[0] = WP_0;

                    Points[1] = WP_RearL;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    StartCoroutine(Check_Target(WP_RearL.gameObject));
                break;

                case 6: 

                    Points[0] = WP_0;

                    Points[1] = WP_RearL;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;
                    
                    StartCoroutine(Check_Target(WP_RearL.gameObject));
                break;
            
            }
        }

        // Same as "Rear_F", with WP_RearR as the target.
        if(ButtonName == "Rear_R") {
            switch(Gear_No) {
                case 0:
                    Points[0] = WP_0;

                    Points[1] = WP_RearR;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    StartCoroutine(Check_Target(WP_RearR.gameObject));
                break;

                case 6: 

                    Points[0] = WP_0;

                    Points[1] = WP_RearR;
                    Points[2] = null;
                    Points[3] = null;
                    Points[4] = null;
                    Points[5] = null;

                    StartCoroutine(Check_Target(WP_RearR.gameObject));
                break;

            }
        }

    }

    /// <summary>
    /// Starter for forward routes; Assign_Path must already have filled Points.
    /// </summary>
    public void MoveToTarget() {

        Debug.Log("```````````");
        StartCoroutine(Check());
    }


    /// <summary>
    /// Runs Finalize_Last_Dest_Point first, then Move_Car half a second later rather than on the
    /// same frame.
    /// </summary>
    IEnumerator Check() {

        Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        CarController.ins.Move_Car();
    }

    /// <summary>
    /// Finalize_Last_Dest_Point is called on CarController.ins.Path, which may not be this
    /// instance. The collider is switched off before Move_Car, so the rear target is no longer
    /// armed by the time the car starts.
    /// </summary>
    IEnumerator Check_Target(GameObject Target) {
        
        Target.GetComponent<SphereCollider>().enabled = true;
        CarController.ins.Path.Finalize_Last_Dest_Point();

        yield return new WaitForSeconds(0.5f);

        Target.GetComponent<SphereCollider>().enabled = false;
        CarController.ins.Move_Car();
    }


    /// <summary>
    /// This is an iterator, so the null check and the cursor reset run on the first MoveNext, not
    /// when this method is called. It yields Points in order and keeps going after the filled
    /// slots, including null ones. Example: after Assign_Path("F", 2) it yields WP_0, WP_F_1,
    /// WP_F_2 and then null, so the caller has to stop on its own.
    /// </summary>
    public IEnumerator<Transform> GetPathsEnumerator() {

        // With no Points array, or an empty one, the enumeration ends without yielding anything.
        if (Points == null || Points.Length < 1)
            yield break;

        direction = 1;
        index = 0;

        while (true) {

            yield return Points[index];

            // A one-element array yields Points[0] over and over, without moving index.
            if (Points.Length == 1)
                continue;

            // Only index 0 resets direction to 1. Nothing in this loop makes direction negative,
            // so any other value must have been written to the public field from outside.
            if (index <= 0)
                direction = 1;

            // The public index is advanced after each yield, so it always points to the next entry
            // to be yielded.
            index = index + direction;



        }
    }


    /// <summary>
    /// Returns early on level 1 and above, and on lap 2. The marker is therefore placed only on
    /// level 0 or below, on laps other than 2. Timer is the delay before the marker moves and
    /// appears.
    /// </summary>
    public void Move_Destination_Effect(string Path_Name, int Gear_Index, float Timer) {
        
        if(Communication.InfoControl.DS_LVL >= 1) { return; }
        if(Communication.InfoControl.DS_Lap == 2) { return; }

        StartCoroutine(MoveWait(Path_Name, Gear_Index, Timer));
    }


    /// <summary>
    /// Example: ("LF", 3) fills PathPoints with WP_L_1, WP_LF_1, WP_LF_2, WP_LF_3, WP_LF_4 and puts
    /// the marker on slot 2, WP_LF_2. That is the same point Assign_Path("LF", 3) stores as
    /// Last_Destination_WP.
    /// </summary>
    IEnumerator MoveWait(string PathName, int GearIndex, float timer) {

        Debug.Log("Move Wait Calling . . .");

        yield return new WaitForSeconds(timer);

        // Path names with no case, including the Rear_* names, leave PathPoints holding whatever
        // the previous call put there.
        switch(PathName) {
            case "F":
                PathPoints[0] = WP_F_1; PathPoints[1] = WP_F_2; PathPoints[2] = WP_F_3; PathPoints[3] = WP_F_4; PathPoints[4] = WP_F_5;
            break;

            case "R":
                PathPoints[0] = WP_R_1; PathPoints[1] = WP_R_2; PathPoints[2] = WP_R_3; PathPoints[3] = WP_R_4; PathPoints[4] = WP_R_5;
            break;

            case "RF":
                PathPoints[0] = WP_R_1; PathPoints[1] = WP_RF_1; PathPoints[2] = WP_RF_2; PathPoints[3] = WP_RF_3; PathPoints[4] = WP_RF_4;
            break;
        

            case "L":
                PathPoints[0] = WP_L_1; PathPoints[1] = WP_L_2; PathPoints[2] = WP_L_3; PathPoints[3] = WP_L_4; PathPoints[4] = WP_L_5;
            break;

            case "LF":
                PathPoints[0] = WP_L_1; PathPoints[1] = WP_LF_1; PathPoints[2] = WP_LF_2; PathPoints[3] = WP_LF_3; PathPoints[4] = WP_LF_4;
            break;
        }


        // A GearIndex outside 1 to 5 leaves the marker where it was, but the line below still
        // makes it visible.
        switch(GearIndex) {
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


        // Runs after the timer and after both switches, whatever case matched.
        Destination_Pointer.gameObject.SetActive(true);

    }


    /// <summary>
    /// Hides the marker immediately. A MoveWait still waiting on its timer will show it again
    /// later.
    /// </summary>
    public void DeactiveDest() {
        Destination_Pointer.gameObject.SetActive(false);
    }


}
