/*
 * Drives the car along the waypoints that DS_16_PathDetector supplies. Move reads the current gear
 * to set the speed, takes a fresh waypoint enumerator, snaps the car onto the first point and
 * updates the gear. After that, Update moves the car toward the current point each frame and steps
 * to the next point once it is close enough. When the path runs out, the enumerator is cleared,
 * and every later frame asks the car controller to reset the path detector until Move is called
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DS_16_CarPathFollow : MonoBehaviour
{
    public DS_16_PathDetector Path;

    public float Speed;

    public float MaxDistanceToGoal;

    /// <summary>
    /// Shared between Move and Update; null means no path is in progress.
    /// </summary>
    public IEnumerator<Transform> _currentPoint;

    public bool IsMoving;

    public bool CheckCarMovement;

    public GameObject Dest_WP;

    public void Move()
    {
        // Gear multiplier 2 gives speed 3 world units per second in Update's MoveTowards step.
        Speed = 1+ DS_16_CarController.ins.Gear_Multiplyer;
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
            return;
            
        // Teleports to the first waypoint instead of travelling to it.
        transform.position = _currentPoint.Current.position;
        DS_16_CarController.ins.UpdateGear();
    }
    public void Update()
    {
        if (_currentPoint == null || _currentPoint.Current == null)
        {
            DS_16_CarController.ins.Reset_Path_Detector();
            return;
        }


        // While CheckCarMovement is set the car is frozen and no waypoint can be reached.
        if (CheckCarMovement == false)
        {
            transform.position = Vector3.MoveTowards(transform.position,
            _currentPoint.Current.position,
            Time.deltaTime * Speed);
        }
        else
        {
            IsMoving = false;
            return;
        }
        
        

        

        // Squared distance, so MaxDistanceToGoal is in squared units: 0.25 means within 0.5 units
        // of the point.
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
                // Clearing the enumerator makes the next Update fall into the reset branch.
                _currentPoint = null;
            }
            
            // Steering button 1 comes back only while the crash count is at most 2.
            DS_16_CarController.ins.Deativate_Steering_Btn(0,true); 
            if (DS_16_CarController.ins.CrashCount <= 2)
            {
                DS_16_CarController.ins.Deativate_Steering_Btn(1,true); 
            }
        }
    }
}
