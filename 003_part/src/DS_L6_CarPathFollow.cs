/// <summary>
/// Drives a car along waypoints from the path detector. Move sets the speed and starts the
/// enumerator. Update then steps the car toward the current waypoint each frame, advances on
/// arrival and reports the nearest node to the car controller. Setting CheckCarMovement through
/// Reset_Path halts the movement.
/// </summary>
public class DS_L6_CarPathFollow : UnityEngine.MonoBehaviour
{
    public DS_L6_PathDetector PathDetector;

    public void Move()
    {
        // Speed grows with gear: a multiplier of 3 gives 1 + 3/1.5 = 3, and 9 gives 7, which is
        // clamped to 5 below.
        Speed = 1f + DS_L6_CarController.ins.Gear_Multiplyer / 1.5f;

        if (Speed > 5f)
        {
            Speed = 5;
        }

        UnityEngine.Debug.Log("Car Speed : " + Speed.ToString());

        if (PathDetector == null)
        {
            UnityEngine.Debug.LogError("Path cannot be null", gameObject);
            return;
        }

        _currentPoint = PathDetector.GetPathsEnumerator();
        // The first MoveNext puts Current on the first waypoint, which Update then moves toward.
        _currentPoint.MoveNext();
        UnityEngine.Debug.Log("Moving");

        if (_currentPoint.Current == null)
        {
            return;
        }

        DS_L6_CarController.ins.UpdateGear();
    }

    public void Reset_Path()
    {
        CheckCarMovement = true;
    }

    public void Update()
    {
        if (_currentPoint == null || _currentPoint.Current == null)
        {
            // This runs every frame while there is no waypoint, including after the last one is
            // reached.
            DS_L6_CarController.ins.Reset_Path_Detector();
            return;
        }
        if (!CheckCarMovement)
        {
            transform.position = UnityEngine.Vector3.MoveTowards(transform.position, _currentPoint.Current.position,
        UnityEngine.Time.deltaTime * Speed);
        }
        else
        {
            IsMoving = false;
            return;
        }

        // The squared distance is compared, so MaxDistanceToGoal acts as the square of the arrival
        // radius.
        if ((transform.position - _currentPoint.Current.position).sqrMagnitude < MaxDistanceToGoal)
        {
            if (_currentPoint.MoveNext())
                IsMoving = true;
            else
                _currentPoint = null;

            DS_L6_CarController.ins.Deativate_Steering_Btn(0, true);
            if (DS_L6_CarController.ins.CrashCount <= 2)
            {
                DS_L6_CarController.ins.Deativate_Steering_Btn(1, true);
            }

            Send_Position();
        }
    }

    private void Send_Position()
    {
        // The car's node is recorded only when one lies within 0.2 of its position; otherwise the
        // earlier value stays.
        Node Target_Node = DS_L6_GameController.ins.AI.findNodeWithPosition(transform.position, 0.2f);
        if (Target_Node != null)
        {
            DS_L6_CarController.ins.MyCarNodePosition = Target_Node.Number;
        }
    }

    public float Speed;
    public float MaxDistanceToGoal;
    public System.Collections.Generic.IEnumerator<UnityEngine.Transform> _currentPoint;
    public bool IsMoving;
    public bool CheckCarMovement;
    public UnityEngine.GameObject Dest_WP;
}
