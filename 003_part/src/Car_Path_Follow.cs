/*
 * Moves the car along a path point by point: Move reads the path's enumerator, places the car on
 * the first point and sets speed from the current gear, then Update steps it toward each point
 * every frame. The car advances to the next point once it is close enough. Update halts motion
 * while CheckCarMovement is set. While there is no current point, Update calls
 * Reset_Path_Detector.
 */
using UnityEngine;

public class Car_Path_Follow : MonoBehaviour
{
    //------
    //Path Variables
    public Path_Detector Path;
    public float Speed;
    /// <summary>
    /// Compared against a squared distance, so 0.25 means the car must come within 0.5 units of a
    /// point.
    /// </summary>
    public float MaxDistanceToGoal;
    public System.Collections.Generic.IEnumerator<Transform> _currentPoint;

    //-----
    //checked variables
    public bool IsMoving;
    public bool CheckCarMovement; // This variable is used to check car Collaidion in 

    //wp
    public GameObject Dest_WP;
    //-----------

    public void Move()
    {
        // A gear multiplier of 2 gives Speed 3, that is 3 units per second in Update.
        Speed = (1 + CarController.ins.Gear_Multiplyer);
        Debug.Log("Car Speed : " + Speed);

        if (Path == null )
        {
            Debug.LogError("Path cannot be null", gameObject);
            return;
        }

        _currentPoint = Path.GetPathsEnumerator();

        // Must run before reading Current, because a fresh enumerator has no current item.
        _currentPoint.MoveNext();

        Debug.Log("Moving");


        if (_currentPoint.Current == null)   //Destination
        {

            return;

        }
        // The car jumps to the first point; later points are reached by Update's MoveTowards.
        transform.position = _currentPoint.Current.position;
        CarController.ins.UpdateGear();
    }

    public void Update()
    {

        // This check repeats every frame, so Reset_Path_Detector is called each frame until Move
        // supplies a point.
        if (_currentPoint == null || _currentPoint.Current == null)
        {

            CarController.ins.Reset_Path_Detector();
            return;
        }
        if(CheckCarMovement == false)
        {
            transform.position = Vector3.MoveTowards(transform.position, _currentPoint.Current.position, Time.deltaTime * Speed);
        }
        else
        {
            IsMoving = false;
            return;
        }

        // We want to check the squared magnitude for performance reason
        if ((transform.position - _currentPoint.Current.position).sqrMagnitude < MaxDistanceToGoal)
        {
            // Advancing re-targets the next frame's MoveTowards, and it re-enables the steering
            // buttons on every point reached.
            _currentPoint.MoveNext();
            IsMoving = true;
            CarController.ins.Deativate_Steering_Btn(0, true);

            // Button 1 is re-enabled only while the crash count is 2 or less.
            if(CarController.ins.CrashCount <= 2)
            {
                CarController.ins.Deativate_Steering_Btn(1, true);
            }
        }
    }
}
