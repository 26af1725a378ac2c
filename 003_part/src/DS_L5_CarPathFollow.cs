/*
 * Drives the car along waypoint transforms from the path detector. Move sets Speed from the gear
 * multiplier and primes the enumerator. Update then steps the car toward the current waypoint each
 * frame, advances when close, re-enables steering buttons and reports the nearest AI node. When no
 * waypoint remains, Update asks the car controller to reset the path detector, every frame until
 * Move runs again.
 */
using UnityEngine;

public class DS_L5_CarPathFollow : MonoBehaviour
{
    public DS_L5_PathDetector PathDetector;
    public float Speed;

    public float MaxDistanceToGoal;
    public System.Collections.Generic.IEnumerator<Transform> _currentPoint;

    public bool IsMoving;
    public bool CheckCarMovement;
    public GameObject Dest_WP;

    public void Move()
    {
        // Speed rises with gear: a multiplier of 3 gives 1 + 3 / 1.5 = 3 units per second.
        Speed =  1.0f + DS_L5_CarController.ins.Gear_Multiplyer / 1.5f;

        Debug.Log("Car Speed : " + Speed.ToString());


        if (PathDetector == null)
        {
            Debug.LogError("Path cannot be null", gameObject);
            return;
        }

        _currentPoint = PathDetector.GetPathsEnumerator();
        // The first MoveNext is needed because Current means nothing until the enumerator has been
        // advanced once.
        _currentPoint.MoveNext();

        Debug.Log("Moving");
        if (_currentPoint.Current == null)
            return;


        DS_L5_CarController.ins.UpdateGear();
    }

    public void Reset_Path()
    {
        CheckCarMovement = true;
    }

    public void Update()
    {
        if (_currentPoint == null || _currentPoint.Current == null)
        {
            DS_L5_CarController.ins.Reset_Path_Detector();
            return;
        }

        // While CheckCarMovement is true the car holds still and IsMoving reads false, and nothing
        // in this class clears the flag.
        if (CheckCarMovement == false)
        {
            transform.position = Vector3.MoveTowards(transform.position, _currentPoint.Current.position, Time.deltaTime * Speed);

        }
        else
        {
            IsMoving = false;
            return;
        }



        // The threshold is compared with the squared distance, so 0.25 means within 0.5 units of
        // the waypoint.
        if ((transform.position - _currentPoint.Current.position).sqrMagnitude < MaxDistanceToGoal)
        {
            if (_currentPoint.MoveNext())
            {
                IsMoving = true;
            }
            else
            {
                _currentPoint = null;
            }

            DS_L5_CarController.ins.Deativate_Steering_Btn(0, true);
            
            if (DS_L5_CarController.ins.CrashCount <= 2)
            {
                DS_L5_CarController.ins.Deativate_Steering_Btn(1, true);
            }              

            Send_Position();
        }
    }



    private void Send_Position()
    {
        Node BotNode = DS_L5_GameController.ins.AI.findNodeWithPosition(transform.position, 0.2f);
            
        if (BotNode !=  null)
            DS_L5_CarController.ins.MyCarNodePosition = BotNode.Number;
        
    }
}
