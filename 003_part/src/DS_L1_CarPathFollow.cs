using System.Collections.Generic;
using UnityEngine;

public class DS_L1_CarPathFollow : MonoBehaviour
{
    public DS_L1_PathDetector Path;
    public float Speed;
    /// <summary>
    /// Compared against the squared distance, so a value of 0.04 means the car must come within 0.2
    /// units of the point.
    /// </summary>
    public float MaxDistanceToGoal;   // The max distance to note that the target has been reached.
    public IEnumerator<Transform> _currentPoint;   // The current point in the path the target is moving to.
    public bool IsMoving;
    public bool CheckCarMovement;

    public GameObject Dest_WP;

    /// <summary>
    /// Sets the speed from the current gear and places the car on the first point of the path.
    /// </summary>
    public void Move()
    {
        // A gear multiplier of 2 gives a speed of 3 units per second.
        Speed = 1 + DS_L1_CarController.ins.Gear_Multiplyer;

        Debug.Log("Car Speed : " + Speed);


        if (Path == null)
        {
            Debug.LogError("Path cannot be null", gameObject);
            return;
        }
        _currentPoint = Path.GetPathsEnumerator();
        // The first MoveNext is needed before Current refers to the first point.
        _currentPoint.MoveNext();
        Debug.Log("Moving");

        if (_currentPoint.Current == null)
        {
            return;
        }

        transform.position = _currentPoint.Current.position;
        DS_L1_CarController.ins.UpdateGear();
    }

    public void Update()
    {
        // Runs every frame until Move assigns a path, so the path detector is reset repeatedly
        // while idle.
        if (_currentPoint == null || _currentPoint.Current == null)
        {
            DS_L1_CarController.ins.Reset_Path_Detector();
            return;
        }

        // While movement checks are active the car holds its position and reports not moving,
        // without advancing to the next point.
        if (!CheckCarMovement)
        {
            // Move our position a step closer to the target.
            transform.position = Vector3.MoveTowards(transform.position, _currentPoint.Current.position, Time.deltaTime * Speed);
        }
        else
        {
            IsMoving = false;
            return;
        }

        // Check if the car has reached the current point.
        if ((transform.position - _currentPoint.Current.position).sqrMagnitude < MaxDistanceToGoal)
        {
            if (_currentPoint.MoveNext())
            {
                IsMoving = true;
            }
            else
            {
                IsMoving = false;
                // Clearing the enumerator makes the next Update reset the path detector instead of
                // moving.
                _currentPoint = null;
            }

            DS_L1_CarController.ins.Deativate_Steering_Btn(0, true);
            // While the crash count is at most 2, the second steering button is deactivated too
            if (DS_L1_CarController.ins.CrashCount <= 2)
            {
                DS_L1_CarController.ins.Deativate_Steering_Btn(1, true);
            }
        }
    }

}
