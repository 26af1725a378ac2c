using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One point of the AI's and the track builder's node graph. Connections are one-way links;
/// Number is the waypoint's tile number and ParentNumber the number of its track piece.
/// </summary>
public class Node
{
    public Vector3 Position { get; set; }
    public string nodeName { get; set; }
    public string nodeParent { get; private set; }
    public int Number { get; private set; }
    public int ParentNumber { get; private set; }
    public List<Node> Connections { get; private set; }

    public Node(Vector3 position, string nodeName, string nodeParent, int number, int parentNumber)
    {
        Position = position;
        this.nodeName = nodeName;
        this.nodeParent = nodeParent;
        Number = number;
        ParentNumber = parentNumber;
        Connections = new List<Node>();
    }
}
