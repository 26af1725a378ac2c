/*
 * Moves the car along the waypoints of a path, one point at a time, at a speed set from the
 * current gear. Move() fetches a fresh enumerator from the path detector and puts it on the first
 * point. Update() then steps the car toward the current point each frame and advances when close
 * enough. When the points run out, the enumerator is cleared, and each following frame asks the
 * car controller to reset the path detector. Setting CheckCarMovement through Reset_Path() holds
 * the car in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class DS_L3_CarPathFollow : MonoBehaviour
{
    public DS_L3_PathDetector PathDetector;
    public float Speed;
    public float MaxDistanceToGoal;
  
    /// <summary>
    /// Shared between Move() and Update(). Null or a null Current means no active path.
    /// </summary>
    public IEnumerator<Transform> _currentPoint;

    public bool IsMoving;
    public bool CheckCarMovement;
    public GameObject Dest_WP;

    public void Move()
    {
        // The multiplier is divided by 1.5, so a multiplier of 3 gives a speed of 1 + 2 = 3 units
        // per second.
        Speed = 1f + DS_L3_CarController.ins.Gear_Multiplyer/1.5f;
        Debug.Log("Car Speed : "+Speed);
        if (PathDetector == null)
        {
            Debug.LogError("Path cannot be null", gameObject);
            return;
        }
        _currentPoint = PathDetector.GetPathsEnumerator();
        // A new enumerator sits before its first item, so this MoveNext is needed before Current
        // points at the first waypoint. The gear update below is skipped when the path is empty.
        _currentPoint.MoveNext();
        Debug.Log("Moving");
        if (_currentPoint.Current == null)
        {
            return;
        }
       
        DS_L3_CarController.ins.UpdateGear();

    }

    public void Reset_Path()
    {
        CheckCarMovement = true;
    }

    public void Update()
    {
        if (_currentPoint == null|| _currentPoint.Current == null)
        {
            DS_L3_CarController.ins.Reset_Path_Detector();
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
        // This compares squared distance, so the threshold is also squared: 0.25 means within 0.5
        // units of the point.
        if ((transform.position - _currentPoint.Current.position).sqrMagnitude < MaxDistanceToGoal)
        {
            if (_currentPoint.MoveNext())
                IsMoving = true;
            else
            {
                _currentPoint = null;
            }
            DS_L3_CarController.ins.Deativate_Steering_Btn(0, true);
            if (DS_L3_CarController.ins.CrashCount <= 2)
            {
                DS_L3_CarController.ins.Deativate_Steering_Btn(1, true);
            }
            Send_Position();
        }
    }

    private void Send_Position()
    {
     // Records the car's node number only when a node lies within 0.2 of the car's position;
     // otherwise the previous number stays.
     Node x=   DS_L3_GameController.ins.AI.findNodeWithPosition(transform.position,0.2f);
        if (x!=null)
        {
            DS_L3_CarController.ins.MyCarNodePosition = x.Number;
        }
    }
}
