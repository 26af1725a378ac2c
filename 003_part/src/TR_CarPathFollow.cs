using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TR_CarPathFollow : MonoBehaviour
{
    public TR_PathDetector PathDetector;    // The Path we want to drive on.
    public float Speed;                     // How fast we are driving.

    public IEnumerator<Transform> _currentPoint;  // The point we're driving towards right now.
    public bool IsMoving;           // Are we moving right now?
    /// <summary>
    /// Compared against squared distance, so a value of 0.25 means within 0.5 units.
    /// </summary>
    public float MaxDistanceToGoal;           // How close we have to be to a node to consider it 'reached'.
    public bool CheckCarMovement;
    public GameObject Dest_WP;

    // Simple function to start driving.
    public void Move()
    {
        // Speed grows by two thirds per gear unit and is capped at 5 units per second, e.g. a
        // multiplier of 3 gives 1 + 2 = 3.
        Speed = 1 + TR_CarController.ins.Gear_Multiplyer/1.5f;
        if (Speed > 5)
            Speed = 5;

        Debug.Log("Car Speed : " + Speed);


        // If no path is defined, log an error.
        if (PathDetector == null)
        {
            Debug.LogError("Path cannot be null", gameObject);
            return;
        }

        _currentPoint = PathDetector.GetPathsEnumerator();
        // The enumerator starts before its first element, so one MoveNext is needed before Current
        // refers to a node.
        _currentPoint.MoveNext();
        Debug.Log("Moving");

        // If there is no node to drive to, stop here.
        if (_currentPoint.Current == null)
            return;

        TR_CarController.ins.UpdateGear();
    }

    public void Reset_Path()
    {
        CheckCarMovement = true;
    }

    public void Update()
    {
        if (!TR_MultiplayerGameplay.isReady)
            return;

        // With no node left, including after the last waypoint, the path detector is reset every
        // frame until a new path starts.
        if(_currentPoint == null || _currentPoint.Current == null)
        {
            TR_CarController.ins.Reset_Path_Detector();

            return;
        }

        // While CheckCarMovement is set the car stays still and IsMoving is cleared; only code
        // that clears the flag lets it drive again.
        if(!CheckCarMovement)
            transform.position = Vector3.MoveTowards(transform.position, _currentPoint.Current.position, Time.deltaTime * Speed);
        
        else
        {
            IsMoving = false;
            return;
        }

        // If we are close enough to the current node, proceed to the next node.
        if ((transform.position- _currentPoint.Current.position).sqrMagnitude < MaxDistanceToGoal)
        {
            // If there are elements left, just move on to the next element.
            if (_currentPoint.MoveNext()) IsMoving = true;
            // Otherwise, stop.
            else _currentPoint = null;
            TR_CarController.ins.Deativate_Steering_Btn(0, true);
            if (TR_CarController.ins.CrashCount <= 2)
                TR_CarController.ins.Deativate_Steering_Btn(1, true);
            Send_Position();
        }
    }
    void Send_Position()
    {
        // Within 0.2 units of a node, the position is recorded; otherwise the last recorded node
        // is kept.
        Node _Node = TR_GameController.ins.AI.findNodeWithPosition(transform.position, .2f);

        if (_Node != null)
            TR_CarController.ins.MyCarNodePosition = _Node.Number;
    }
}
