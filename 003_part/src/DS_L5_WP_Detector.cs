using UnityEngine;

/// <summary>
/// Trigger on one waypoint sphere of a candidate path. When the car's probe reaches it, it records
/// this waypoint into the parent path detector's Points and asks that detector to move the car.
/// </summary>
public class DS_L5_WP_Detector : MonoBehaviour
{
    public DS_L5_PathDetector _path;
    public DS_L5_CarPathFollow CarMovement;
    public bool IsWP0;
    public Transform trackPieceObj;

    private void Start()
    {
        _path = transform.parent.GetComponent<DS_L5_PathDetector>();
        CarMovement = DS_L5_CarController.ins.gameObject.GetComponent<DS_L5_CarPathFollow>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsWP0)
        {
            // A track edge makes the move invalid, but the waypoint is still recorded and the car
            // still moves, so the crash happens along the way.
            if (other.gameObject.tag == "boundry")
            {
                Hit_WP(false);
            }
            else if (other.gameObject.tag == "wp" || other.gameObject.tag == "goline" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
            {
                trackPieceObj = other.gameObject.transform;
                Hit_WP(true);
            }
        }
        else
        {
            CarMovement.Dest_WP = other.gameObject;
        }
    }

    private void Hit_WP(bool IsValid)
    {
        DS_L5_CarController.ins.IsValidMove = IsValid;
        int slot = PointSlot(gameObject.name);
        if (slot > 0 && slot < _path.Points.Length)
        {
            _path.Points[slot] = transform;
        }
        // Off so the same waypoint cannot fire twice during this move.
        GetComponent<SphereCollider>().enabled = false;
        _path.MoveToTarget();
    }

    /// <summary>
    /// WP_F_n, WP_L_n and WP_R_n fill slot n; WP_LF_n and WP_RF_n fill slot n + 1, keeping slot 1
    /// for the lane change. Any other name gives 0 and leaves Points alone.
    /// </summary>
    private static int PointSlot(string wpName)
    {
        string[] parts = wpName.Split('_');
        int n;
        if (parts.Length != 3 || parts[0] != "WP" || !int.TryParse(parts[2], out n) || n < 1 || n > 5)
        {
            return 0;
        }
        switch (parts[1])
        {
            case "F":
            case "L":
            case "R":
                return n;
            case "LF":
            case "RF":
                return n + 1;
            default:
                return 0;
        }
    }
}
