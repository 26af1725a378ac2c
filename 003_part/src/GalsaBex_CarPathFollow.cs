/*
 * Drives the car along waypoints from a path detector, one point per leg. Move sets speed from the
 * controller's gear multiplier and starts the enumerator, then Update steps toward the current
 * point each frame once multiplayer is ready. Reaching a point advances the path, re-enables
 * steering buttons and records the nearest AI node.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GalsaBex_CarPathFollow : MonoBehaviour
{
  public GalsaBex_PathDetector PathDetector;
  public float Speed;
  public float MaxDistanceToGoal;
  public IEnumerator<Transform> _currentPoint;
  public bool IsMoving;
  public bool CheckCarMovement;
  public GameObject Dest_WP;

  public void Move() {
    // For example, a multiplier of 3 gives 1 + 2 = 3, while 9 gives 7, which is capped to 5.
    Speed = 1f + (GalsaBex_CarController.ins.Gear_Multiplyer / 1.5f);
    if (Speed > 5f) {
      Speed = 5;
    }
    Debug.Log("Car Speed : "+Speed);

    if (PathDetector == null)
    {
      Debug.LogError("Path cannot be null", gameObject);
      return;
    }

    _currentPoint = PathDetector.GetPathsEnumerator();
    // MoveNext must run before Current is read, and Update treats a null Current as no path.
    _currentPoint.MoveNext();
    Debug.Log("Moving");
    if (_currentPoint.Current == null)
    {
      return;
    }

    GalsaBex_CarController.ins.UpdateGear();
  }
  public void Reset_Path() {
    CheckCarMovement = true;
  }

  public void Update()
  {
    if (!MultiplayerGamePlay.isReady)
    {
      return;
    }
    if (_currentPoint == null || _currentPoint.Current == null)
    {
      // This also runs the frame after the last point is reached, because that sets the enumerator
      // to null.
      GalsaBex_CarController.ins.Reset_Path_Detector();
      return;
    }


      if (!CheckCarMovement) 
      {
        transform.position = Vector3.MoveTowards (transform.position, _currentPoint.Current.position, Time.deltaTime * Speed);
      } 
      else 
      {
        IsMoving = false;
        return;
      }


    // The distance is squared, so a MaxDistanceToGoal of 0.25 means within 0.5 units.
    var distanceSquared = (transform.position - _currentPoint.Current.position).sqrMagnitude;
    if (distanceSquared < MaxDistanceToGoal)
    {
      if (_currentPoint.MoveNext()) {
        IsMoving = true;
      } else {
        _currentPoint = null;
      }
       GalsaBex_CarController.ins.Deativate_Steering_Btn(0,true);
      if (GalsaBex_CarController.ins.CrashCount <= 2)
      {
        GalsaBex_CarController.ins.Deativate_Steering_Btn(1,true);
      }

      Send_Position();
    }
    
  }

  private void Send_Position() {
    // MyCarNodePosition only changes when a node lies within 0.2 units; otherwise it keeps its old
    // value.
    Node closestNode = GalsaBex_GameController.ins.AI.findNodeWithPosition(base.transform.position, 0.2f);
		if (closestNode != null) {

			GalsaBex_CarController.ins.MyCarNodePosition = closestNode.Number;
		}
  }

}
