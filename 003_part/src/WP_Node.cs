using UnityEngine;

/// <summary>
/// Added by AIController to every waypoint of a placed track piece: the waypoint's node number and
/// the name and number of the piece it belongs to.
/// </summary>
public class WP_Node : MonoBehaviour
{
    public int NodeNumber;
    public string ParentName;
    public int ParentNumber;
}
