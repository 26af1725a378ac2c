/*
 * Builds a short route of up to six Transforms in Points from a button string and a gear number,
 * then hands the route out one element at a time. Assign_Path puts WP_0 in slot 0 and then as many
 * points of the chosen group as the gear number, turns on each chosen point's SphereCollider, and
 * nulls the unused slots. GetPathsEnumerator walks Points from slot 0 and stops at the first null,
 * so the null tail marks where the route ends. MoveToTarget and the two coroutines call
 * Finalize_Last_Dest_Point and then DS_L3_CarController.ins.Move_Car, so the controller singleton
 * must be set before any of them runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DS_L3_PathDetector : MonoBehaviour
{
    /// <summary>
    /// WP_0 goes into slot 0 of every route Assign_Path builds, so each walk starts from it.
    /// </summary>
    public Transform WP_0;

    /// <summary>
    /// Within the L, R and F groups the numbered fields are taken in order by gear: gear n puts the
    /// first n fields of the group into slots 1 to n.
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
    /// The LF and RF groups have four fields because their routes put WP_L_1 or WP_R_1 in slot 1,
    /// which leaves slots 2 to 5 for these. Gear 1 for LF or RF therefore gives the same route as
    /// gear 1 for L or R.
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
    /// These fields give one-point routes, chosen only with gear 0 or 6. They are also the only
    /// fields Assign_Path stores in Last_Destination_WP.
    /// </summary>
    [Header("Rear WayPoints")]
    public Transform WP_RearF;
    public Transform WP_RearL;
    public Transform WP_RearR;

    /// <summary>
    /// In this class the list is only emptied, in Path_Nulled, and nothing here adds to it.
    /// </summary>
    [Header("Success Path Points")]
    public List<Transform> SuccessPathPoints = new List<Transform>();

    /// <summary>
    /// GetPathsEnumerator reads the route from this array. Assign_Path grows it to six slots when
    /// it is shorter, and the slots after the last used point are null so the enumerator knows
    /// where to stop.
    /// </summary>
    public Transform[] Points;

    [Space(10f)]
    public Transform Last_Destination_WP;

    /// <summary>
    /// direction and index form the enumerator's cursor and are public, so other code can read how
    /// far the walk has got. Both are reset when a new enumerator first advances.
    /// </summary>
    public  int direction;
    public   int index;

    public int NextBoundryCount;
  
    /// <summary>
    /// Clears slots 1 to 5 but keeps slot 0, so afterwards the enumerator yields Points[0] and then
    /// stops at the null in slot 1. It needs Points to have at least six slots, which Assign_Path
    /// guarantees once it has run.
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
    /// Reads IsValidMove from the controller singleton and writes a log line only when it is true.
    /// It changes no state in this class.
    /// </summary>
    public void Finalize_Last_Dest_Point()
    {
        if (DS_L3_CarController.ins.IsValidMove)
        {
            Debug.Log("Calling Finalize_Last_Dest_Point()");
        }
    }
    
    public void Assign_Path(string ButtonName,int Gear_No)
    {
        // A shorter array is replaced, not extended, so anything it held is lost. An array of six
        // or more slots keeps its length and contents, and slots past index 5 are never written
        // here.
        if (Points.Length < 6)
        {
            Points = new Transform[6];
        }


        // Each ButtonName block is tested on its own, but the strings all differ, so at most one
        // matches. An unknown name, or a gear with no case in the matching block, leaves Points as
        // it was, including any route from an earlier call.
        if (ButtonName == "F")
        {
           

            // Worked example: "F" with gear 3 gives Points = [WP_0, WP_F_1, WP_F_2, WP_F_3, null,
            // null] and enables the colliders of those three F fields.
            switch (Gear_No)
            {
                case 1:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_F_1;
                        // Colliders are switched on here but never off. In this class only
                        // Check_Target disables one, so colliders enabled for earlier routes stay
                        // on.
                        WP_F_1.GetComponent<SphereCollider>().enabled = true;

                        // Nulling the later slots is what ends the route for GetPathsEnumerator.
                        // Without it, the tail of a longer previous route would still be walked.
                        Points[2] =  null;
                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 2:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_F_1;
                        WP_F_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = WP_F_2;
                        WP_F_2.GetComponent<SphereCollider>().enabled = true;

                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 3:
                    {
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
                    }
                case 4:
                    {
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
                    }
                case 5:
                    {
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
        }

        // Same layout as the F block but with the L group, so gear n fills slots 1 to n with
        // WP_L_1 onward.
        if(ButtonName == "L")
        {
            switch (Gear_No)
            {
                case 1:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_L_1;
                        WP_L_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = null;
                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 2:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_L_1;
                        WP_L_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = WP_L_2;
                        WP_L_2.GetComponent<SphereCollider>().enabled = true;

                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 3:
                    {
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
                    }
                case 4:

                    {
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
                    }
                case 5:
                    {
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
        }

        // LF routes go through WP_L_1 first and then take LF points. For example, gear 4 gives
        // [WP_0, WP_L_1, WP_LF_1, WP_LF_2, WP_LF_3, null].
        if(ButtonName == "LF")
        {
            switch (Gear_No)
            {
                case 1:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_L_1;
                        WP_L_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = null;
                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 2:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_L_1;
                        WP_L_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = WP_LF_1;
                        WP_LF_1.GetComponent<SphereCollider>().enabled = true;

                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 3:
                    {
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
                    }
                case 4:
                    {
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
                    }
                case 5:
                    {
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
        }

        // Same layout as the F block but with the R group, so gear 5 fills every slot from WP_R_1
        // to WP_R_5.
        if(ButtonName=="R")
        {
            switch (Gear_No)
            {
                case 1:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_R_1;
                        WP_R_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = null;
                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 2:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_R_1;
                        WP_R_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = WP_R_2;
                        WP_R_2.GetComponent<SphereCollider>().enabled = true;

                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 3:
                    {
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
                    }
                case 4:
                    {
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
                    }
                case 5:
                    {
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

           

        }
        // RF routes go through WP_R_1 first and then take RF points. For example, gear 2 gives
        // [WP_0, WP_R_1, WP_RF_1, null, null, null].
        if (ButtonName == "RF")
        {
            switch (Gear_No)
            {
                case 1:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_R_1;
                        WP_R_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = null;
                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 2:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_R_1;
                        WP_R_1.GetComponent<SphereCollider>().enabled = true;

                        Points[2] = WP_RF_1;
                        WP_RF_1.GetComponent<SphereCollider>().enabled = true;

                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 3:
                    {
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
                    }
                case 4:
                    {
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
                    }
                case 5:
                    {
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

        }
        // Rear routes respond only to gears 0 and 6, and both cases build the same one-point
        // route. Gears 1 to 5 leave Points unchanged for the three rear buttons.
        if(ButtonName=="Rear_F")
        {
            switch (Gear_No)
            {
                case 0:
                    {
                        Points[0] = WP_0;

                        Points[1] = WP_RearF;
                        WP_RearF.GetComponent<SphereCollider>().enabled = true;

                        // Recording the end point happens only in the rear cases, so
                        // Last_Destination_WP still names the last rear target after any later
                        // forward or side route.
                        Last_Destination_WP = WP_RearF;

                        Points[2] = null;
                        Points[3] = null;
                        Points[4] = null;
                        Points[5] = null;

                        break;
                    }
                case 6:
                    {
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
        }
        if(ButtonName=="Rear_L")
        {
            switch (Gear_No)
            {
                case 0:
                    {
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
                case 6:
                    {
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
        }
        if(ButtonName=="Rear_R")
        {
            switch (Gear_No)
            {
                case 0:
                    {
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
                case 6:
                    {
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
    }

    /// <summary>
    /// Runs the log check and the controller move back to back in the same frame. Move_Car is
    /// called whether or not IsValidMove is true, since the check only affects logging.
    /// </summary>
    public void MoveToTarget()
    {
        Finalize_Last_Dest_Point();
        DS_L3_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Does the same as MoveToTarget but waits half a second of scaled game time between the check
    /// and Move_Car. It must be started with StartCoroutine for the wait to take effect.
    /// </summary>
    IEnumerator Check()
    {
        Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
       
        
        DS_L3_CarController.ins.Move_Car();
    }

    /// <summary>
    /// Keeps Target's SphereCollider enabled only for the 0.5 second wait, then disables it before
    /// moving the car. Target must carry a SphereCollider for the first and last steps to work.
    /// </summary>
    IEnumerator Check_Target(GameObject Target)
    {

        Target.GetComponent<SphereCollider>().enabled = true;
        // Goes through the controller's Path reference rather than this instance, so the log
        // depends on whichever object that field points to.
        DS_L3_CarController.ins.Path.Finalize_Last_Dest_Point();
        yield return new WaitForSeconds(0.5f);
        Target.GetComponent<SphereCollider>().enabled = false;
        DS_L3_CarController.ins.Move_Car();

    }



    /// <summary>
    /// The iterator body runs lazily, so nothing happens until the first MoveNext, including the
    /// reset of direction and index. Trace for [WP_0, WP_R_1, WP_R_2, null, null, null]: it yields
    /// WP_0, WP_R_1 and WP_R_2, then stops when index reaches 3.
    /// </summary>
    public IEnumerator<Transform> GetPathsEnumerator()
    {
        // A null or empty array ends the walk at once and leaves direction and index untouched.
        if (Points == null || Points.Length < 1)
            yield break;

        direction = 1;

        index = 0;
        while (true)
        {
            // This ends the walk after the last slot when the array holds no null, so a full
            // gear-5 route yields all six points.
            if(index >= Points.Length)
            {
                yield break;
            }

            // The first null ends the walk, so points placed after a null are never reached.
            if (Points[index] == null)
            {
                yield break;
            }
            // The caller reads this Transform through Current. index moves on only when the next
            // MoveNext resumes here.
            yield return Points[index];
            

            // With a one-slot array index never advances, so Points[0] is yielded again on every
            // MoveNext and the walk has no end of its own.
            if(Points.Length != 1)
            {
                // This method only ever sets direction to 1, so index steps forward by one each
                // time. If other code makes direction negative mid-walk, index moves back until it
                // reaches 0, where direction is forced to 1 again.
                if (index <= 0)
                {
                    direction = 1;
                }
                index += direction;
            }

        }
    }
}
