/*
 * Moves the car along a sequence of path points. Move starts a fresh enumerator from Path and
 * snaps the car onto the first point; Update then steps the car toward the current point each
 * frame and advances once it is close enough. Whenever the enumerator is null or has no current
 * point, Update asks the shared car controller to reset the path detector, and does so every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class DS_L2_CarPathFollow : MonoBehaviour
{
    public DS_L2_PathDetector Path;
    public float Speed;
    public float MaxDistanceToGoal;
    public IEnumerator<Transform> _currentPoint;

    public bool IsMoving;
    public bool CheckCarMovement;
    public GameObject Dest_WP;

    public void Move()
    {
        // Speed is one more than the gear multiplier: multiplier 0 gives 1 unit per second in
        // Update, multiplier 2 gives 3.
        Speed = 1 + DS_L2_CarController.ins.Gear_Multiplyer;
        Debug.Log("Car Speed : " + Speed);

        if (Path == null)
        {
            Debug.LogError("Path cannot be null", gameObject);
            return;
        }

        _currentPoint = Path.GetPathsEnumerator();
        _currentPoint.MoveNext();
        Debug.Log("Moving");
        if (_currentPoint.Current == null)
        {
            return;
        }

        transform.position = _currentPoint.Current.position;
        DS_L2_CarController.ins.UpdateGear();

    }

    public void Update()
    {
        if (_currentPoint == null || _currentPoint.Current == null)
        {          
            DS_L2_CarController.ins.Reset_Path_Detector();
            return;
        }     

        if (!CheckCarMovement)
        {
            transform.position = Vector3.MoveTowards(transform.position, _currentPoint.Current.position, Time.deltaTime * Speed);
        }
        else
        {
            IsMoving = false;
            return;
        }

        // The squared distance is compared directly, so MaxDistanceToGoal acts as a squared
        // threshold: 0.25 means within 0.5 units.
        var distanceSquared = (transform.position - _currentPoint.Current.position).sqrMagnitude;
        if (distanceSquared < MaxDistanceToGoal)
        {
            if (_currentPoint.MoveNext())
            {
                IsMoving = true;
            }
            else
            {
                IsMoving = false;
                // Clearing the enumerator makes the next Update take the reset branch at its top.
                _currentPoint = null;
            }
            DS_L2_CarController.ins.Deativate_Steering_Btn(0,true);
            if (DS_L2_CarController.ins.CrashCount <= 2)
            {
                DS_L2_CarController.ins.Deativate_Steering_Btn(1, true);
            }
            
        }
    }
}
