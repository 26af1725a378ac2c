/*
 * Builds a hexagonal field of path nodes around nodePosition and uses it to let the computer place
 * track pieces. Every half second Update reads the pieces under the scene object named Track and
 * marks the nodes they occupy and the target nodes. It then moves the current movable piece onto a
 * lane-piece position and asks the MultiplayerTrackBuildingController to place it. That position
 * is a target itself, the start of the shortest path AStarFindPath finds from any lane-piece node
 * to a target, or a random lane piece. When no route or lane piece exists, UndoAt removes recent
 * pieces and passes the turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class L10_Bet_Nodes : MonoBehaviour
{
    // Create nodes
    public Transform nodePosition;
    /// <summary>
    /// Seconds since the last placement tick; Update acts once this passes 0.5 and then resets it.
    /// </summary>
    private float delayTimer;
    /// <summary>
    /// Sides of each ring; the ring angles use 360 / corners with integer division, giving 60
    /// degrees for 6.
    /// </summary>
    int corners = 6;
    /// <summary>
    /// Every grid node, center first; the lists below hold references into it, and
    /// findNodeWithPosition returns the first match in this order.
    /// </summary>
    List<Node> nodes = new List<Node>();
    /// <summary>
    /// Nodes occupied by placed track pieces plus their neighbours, rebuilt each tick; the path
    /// search walks around them.
    /// </summary>
    List<Node> trackNodes = new List<Node>();

    // A* Algorithm
    List<Node> findPath = new List<Node>();

    /// <summary>
    /// Shortest path from the last search, whose first node is the lane-piece node it started from;
    /// kept across ticks so a later tick can reuse it instead of searching again.
    /// </summary>
    List<Node> prevPath = new List<Node>();
    /// <summary>
    /// Target nodes found under the Track hierarchy, refilled each tick.
    /// </summary>
    public List<Node> targets = new List<Node>();
    MultiplayerTrackBuildingController controller;
    /// <summary>
    /// Nodes under the current lane pieces, renamed "gridNode" so the search may enter them even
    /// when they are track nodes.
    /// </summary>
    List<Node> gridObjects = new List<Node>();
    Vector3 foundTargetPos = new Vector3(0, 0, 0);
    /// <summary>
    /// Static so the result of isTrackClose can be read without an instance; reset in Start.
    /// </summary>
    public static bool isTrackCompleted = false;
    /// <summary>
    /// Consecutive placements whose piece showed its active "red" child; above 1 it forces a fresh
    /// search.
    /// </summary>
    int invalidTries = 0;
    /// <summary>
    /// Set in Start, so it refers to the instance that started last.
    /// </summary>
    public static L10_Bet_Nodes self;
    // Start is called before the first frame update
    void Start()
    {
        // Nodes must exist before createConnections links them, and both before Update looks
        // anything up.
        createTrackBuildingNodes();
        createConnections();
        controller = gameObject.GetComponent<MultiplayerTrackBuildingController>();
        self = this;
        isTrackCompleted = false;
    }
    /// <summary>
    /// Adds one center node, then 14 hexagonal rings of radius i/56 whose corners are snapped with
    /// snapPosition; each ring edge is filled with evenly spaced unsnapped nodes, walked from the
    /// previous corner toward the current one. For i = 7 the radius is 0.125, so an edge about
    /// 0.125 long gets (int)(0.125 / 0.017) = 7 nodes before snapping shifts it. Ring 0 has zero
    /// radius, so its edges add no nodes.
    /// </summary>
    void createTrackBuildingNodes()
    {
        nodes.Add(new Node(new Vector3(nodePosition.position.x, 0, nodePosition.position.z), "", "", 0, 0));

        for (int i = 0; i < 14; ++i)
        {
            float i_step = ((i) / (8f * 7f));

            Node lastNode = null;
            for (int j = 0; j < corners; ++j)
            {
                float zoffset = 0.0019f;
                float xoffset = 0.0005f;

                // Corners sit at 30, 90, ..., 330 degrees, measured from +z toward +x, offset
                // slightly from nodePosition before snapping.
                float x = xoffset + nodePosition.position.x + Mathf.Sin((30 + j * (360 / corners)) * Mathf.Deg2Rad) * i_step;
                float z = zoffset + nodePosition.position.z + Mathf.Cos((30 + j * (360 / corners)) * Mathf.Deg2Rad) * i_step;
                Node node = new Node(new Vector3(x, 0, z), "", "", 0, 0);
                Vector2 pos = snapPosition(node.Position, 0.01792f, 0.01554489f);
                node.Position = new Vector3(pos.x, node.Position.y, pos.y);

                // For the first corner, lastNode is built from the last corner (j = corners - 1),
                // so the closing edge from corner 5 to corner 0 is filled too.
                if (lastNode == null)
                {
                    float lastX = xoffset + nodePosition.position.x + Mathf.Sin((30 + (corners - 1) * (360 / corners)) * Mathf.Deg2Rad) * i_step;
                    float lastZ = zoffset + nodePosition.position.z + Mathf.Cos((30 + (corners - 1) * (360 / corners)) * Mathf.Deg2Rad) * i_step;
                    lastNode = new Node(new Vector3(lastX, 0, lastZ), "", "", 0, 0);
                    Vector2 lastPos = snapPosition(lastNode.Position, 0.01792f, 0.01554489f);
                    lastNode.Position = new Vector3(lastPos.x, lastNode.Position.y, lastPos.y);
                }

                if (lastNode != null)
                {
                    float step = 0.017f;
                    // Rounded down, so the actual spacing along the edge is slightly larger than
                    // 0.017.
                    int subNodeCount = (int)(Vector3.Distance(lastNode.Position, node.Position) / step);

                    float between = Angle(lastNode.Position, node.Position);

                    // Steps are last minus current and are subtracted, so k moves from lastNode
                    // toward node; k = 0 adds lastNode's own position, and node itself is left to
                    // start the next edge.
                    float x_Step = (lastNode.Position.x - node.Position.x) / subNodeCount;
                    float z_Step = (lastNode.Position.z - node.Position.z) / subNodeCount;
                    for (int k = 0; k < subNodeCount; ++k)
                    {
                        float xx = lastNode.Position.x - x_Step * k;
                        float zz = lastNode.Position.z - z_Step * k;
                        Node middle = new Node(new Vector3(xx, 0, zz), "", "", 0, 0);
                        nodes.Add(middle);
                    }
                }
                lastNode = node;
            }
        }
    }
    /// <summary>
    /// Links each node to every node 0.04 to 0.055 away, which excludes the node itself; distance
    /// is symmetric, so each link is added in both directions. Cost grows with the square of the
    /// node count.
    /// </summary>
    void createConnections()
    {
        foreach (Node point in nodes)
        {
            foreach (Node neighbour in nodes)
            {
                float distance = Vector3.Distance(point.Position, neighbour.Position);
                if (distance > 0.04f && distance < 0.055f)
                {
                    point.Connections.Add(neighbour);
                }
            }
        }
    }
    /// <summary>
    /// Debug view: a yellow cross on each "gridNode" and a green line, raised 0.05, for each link
    /// present in both directions that leads to a node not on the track. Debug.DrawLine lines last
    /// one frame.
    /// </summary>
    void drawNodeConnections()
    {
        for (int i = 0; i < nodes.Count; ++i)
        {
            if (nodes[i].nodeName == "gridNode")
            {
                Debug.DrawLine(nodes[i].Position + new Vector3(0, 0, 0.01f), nodes[i].Position - new Vector3(0, 0, 0.01f), Color.yellow);
                Debug.DrawLine(nodes[i].Position + new Vector3(0.01f, 0, 0), nodes[i].Position - new Vector3(0.01f, 0, 0), Color.yellow);
            }
            foreach (Node node in nodes[i].Connections)
            {
                if (node.Connections.Contains(nodes[i]) && !trackNodes.Contains(node))
                {
                    Debug.DrawLine(nodes[i].Position + new Vector3(0, 0.05f, 0), node.Position + new Vector3(0, 0.05f, 0), Color.green);
                }
            }
        }
    }
    /// <summary>
    /// Draws a small yellow cross on every node not occupied by the track; called each frame from
    /// Update.
    /// </summary>
    void drawNodes()
    {
        for (int i = 0; i < nodes.Count; ++i)
        {
            if (!trackNodes.Contains(nodes[i]))
            {
                Node node = nodes[i];

                Debug.DrawLine(node.Position + new Vector3(0.003f, 0, 0), node.Position - new Vector3(0.003f, 0, 0), Color.yellow);
                Debug.DrawLine(node.Position + new Vector3(0, 0, 0.003f), node.Position - new Vector3(0, 0, 0.003f), Color.yellow);
            }
        }
    }
    /// <summary>
    /// Compares node with the node findNodeWithPosition returns for each track node's position, so
    /// the match is by grid position rather than by the stored reference.
    /// </summary>
    bool isInTrack(Node node)
    {

        bool found = false;
        foreach (Node tNode in trackNodes)
        {
            Node newNode = findNodeWithPosition(tNode.Position);
            if (newNode.Equals(node))
            {
                found = true;
                break;
            }
        }
        return found;
    }
    // Update is called once per frame
    void Update()
    {
        drawNodes();
        AIController.drawPath(targets, 0, 1, 0);
        AIController.drawPath(prevPath, 1, 0, 0);
        // Nothing past the debug drawing happens until the controller reports ready.
        if (!controller.isReady)
        {
            return;
        }
        // On turn 1 no piece is placed; if the track is already closed, the movable piece and lane
        // pieces are removed, and exceptions from those calls are swallowed.
        if (TrackBuildingController.turn == 1)
        {
            if (isTrackCompleted)
            {
                try
                {
                    GameObject moveableObject = GameObject.FindGameObjectWithTag("Moveable");
                    if (moveableObject != null)
                    {
                        Destroy(moveableObject);
                    }
                    foreach (GameObject go in GameObject.FindGameObjectsWithTag("gridLanePiece"))
                    {
                        Destroy(go);
                    }
                }
                catch (System.Exception e)
                {

                }
            }
            return;
        }
        delayTimer += Time.deltaTime;
        // Everything below runs at most once per 0.5 seconds of accumulated frame time.
        if (delayTimer > 0.5f)
        {
            // Names are reset before clearing, so no stale "target" node lets the search pass
            // through track nodes.
            foreach (Node node in targets)
            {
                if (node != null && node.nodeName == "target")
                {
                    node.nodeName = "";
                }
            }
            targets.Clear();
            trackNodes.Clear();

            // Rebuilds targets and trackNodes from the current Track hierarchy.
            createTrackNodes(GameObject.Find("Track").transform);


            isTrackCompleted = isTrackClose(true);

            // Placement is attempted only while a target exists and the loop is not closed;
            // otherwise the else branch removes the movable piece and lane pieces.
            if (targets.Count > 0 && !isTrackCompleted)
            {
                GameObject moveableObject = GameObject.FindGameObjectWithTag("Moveable");
                if (moveableObject == null)
                {
                    Debug.Log("Not found yet!");
                    // Returning here leaves delayTimer above 0.5, so the next frame tries again.
                    return;
                }
                // A pit piece is placed where it already is, without searching.
                if (moveableObject.name == "pitPiece(Clone)")
                {
                    StartCoroutine(PlacePiece());
                    delayTimer = 0f;
                    return;
                }
                bool isSector = false;
                if (moveableObject.name == "sectorPiece2" || moveableObject.name == "sectorPiece(Clone)")
                {
                    // Random.Range(0, 3) with ints gives 0, 1 or 2, so the piece turns by 0, 60 or
                    // 120 degrees before the controller generates lane pieces.
                    moveableObject.transform.eulerAngles = new Vector3(moveableObject.transform.eulerAngles.x, moveableObject.transform.eulerAngles.y + Random.Range(0, 3) * 60, moveableObject.transform.eulerAngles.z);
                    controller.CreateGridLanePieces();
                    delayTimer = 0f;
                    isSector = true;
                }
                bool nodeFound;
                // If a lane piece lies on no node, findNodeWithPosition returns null, the
                // assignment throws, and the catch ends the scan with only the nodes gathered so
                // far.
                try
                {
                    foreach (Node node in gridObjects)
                    {
                        node.nodeName = "";
                    }
                    gridObjects.Clear();
                    foreach (GameObject gridObject in GameObject.FindGameObjectsWithTag("gridLanePiece"))
                    {
                        Debug.Log(gridObject.name);
                        Node point = findNodeWithPosition(gridObject.transform.position);
                        point.nodeName = "gridNode";
                        gridObjects.Add(point);
                    }
                }
                catch (System.Exception)
                {
                    // no lane pieces
                }
                nodeFound = false;
                // A lane piece already on a target wins: the piece moves there, is placed, and the
                // cached path is dropped.
                foreach (Node node in gridObjects)
                {
                    if (targets.Contains(node))
                    {
                        moveableObject.transform.position = new Vector3(node.Position.x, moveableObject.transform.position.y, node.Position.z);
                        StartCoroutine(PlacePiece());
                        Debug.Log("Target Found! .......");
                        nodeFound = true;
                        foundTargetPos = node.Position;
                        break;
                    }
                }
                if (nodeFound)
                {
                    delayTimer = 0f;
                    prevPath.Clear();
                    return;
                }
                if (!nodeFound && gridObjects.Count > 0)
                {
                    // A new search runs on turn 2, when findPath is shorter than 2, after more
                    // than one invalid placement in a row, or for a sector piece; otherwise
                    // prevPath from an earlier tick is reused.
                    if (TrackBuildingController.turn == 2 || findPath.Count < 2 || invalidTries > 1 || isSector)
                    {
                        int trackCount = (GameObject.Find("Track").transform.childCount);
                        bool isTrack = true;
                        prevPath.Clear();
                        // Searches from each lane-piece node and keeps the shortest non-empty path
                        // in prevPath; on equal lengths the earlier one stays.
                        for (int i = 0; i < gridObjects.Count; ++i)
                        {
                            findPath.Clear();
                            int gridIndex = (i);
                            AStarFindPath(gridObjects[gridIndex], targets, findPath);
                            if (findPath.Count > 0)
                            {
                                if (prevPath.Count == 0 || prevPath.Count > findPath.Count)
                                {
                                    prevPath = new List<Node>(findPath);
                                }
                            }
                        }
                        if (prevPath.Count > 0)
                        {
                            isTrack = false;
                        }
                        // No lane-piece node can reach a target, so recent pieces are undone and
                        // the turn passes.
                        if (isTrack)
                        {
                            UndoAt(-1);
                            isTrack = false;
                        }
                    }
                    // Random.Range(1, 10) gives 1 to 9, so 5 of 9 draws (above 4) use the path's
                    // start node and the other 4 a random lane piece.
                    int randomize = Random.Range(1, 10);
                    if (prevPath.Count > 0)
                    {
                        if (randomize > 4)
                        {
                            moveableObject.transform.position = new Vector3(prevPath[0].Position.x, moveableObject.transform.position.y, prevPath[0].Position.z);
                        }
                        else
                        {
                            int randomGridIndex = Random.Range(0, gridObjects.Count);
                            moveableObject.transform.position = new Vector3(gridObjects[randomGridIndex].Position.x, moveableObject.transform.position.y, gridObjects[randomGridIndex].Position.z);
                        }
                        StartCoroutine(PlacePiece());
                    }
                }
                else if (!nodeFound)
                {
                    // With no lane pieces at all, recent pieces are undone.
                    UndoAt(-1);
                }
            }
            else
            {
                GameObject moveableObject = GameObject.FindGameObjectWithTag("Moveable");
                if (moveableObject != null) Destroy(moveableObject);
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("gridLanePiece"))
                {
                    Destroy(go);
                }
            }
            delayTimer = 0f;
        }
    }

    /// <summary>
    /// Waits 0.1 s after the piece is moved, then reads whether its child named "red" is active and
    /// counts such placements in invalidTries. If the movable piece or that child is missing, the
    /// exception is swallowed and the placement counts as valid; the piece is placed either way.
    /// </summary>
    IEnumerator PlacePiece()
    {
        yield return new WaitForSeconds(0.1f);
        GameObject moveableObject = GameObject.FindGameObjectWithTag("Moveable");
        bool isValid = true;
        try
        {
            isValid = !moveableObject.transform.Find("red").gameObject.activeSelf;
        }
        catch (System.Exception e)
        {
        }
        if (!isValid)
        {
            invalidTries += 1;
        }
        else
            invalidTries = 0;
        controller.PlaceTrackPiece();
    }
    /// <summary>
    /// Moves moveableObject onto the lane piece at an index from Random.Range(0, count - 1) and
    /// places it through PlacePiece.
    /// </summary>
    IEnumerator PlaceSectorPiece(GameObject moveableObject)
    {
        yield return new WaitForSeconds(0);
        GameObject[] gridObjects = GameObject.FindGameObjectsWithTag("gridLanePiece");
        int randomGridIndex = Random.Range(0, gridObjects.Length - 1);
        moveableObject.transform.position = new Vector3(gridObjects[randomGridIndex].transform.position.x, moveableObject.transform.position.y, gridObjects[randomGridIndex].transform.position.z);
        StartCoroutine(PlacePiece());
    }
    /// <summary>
    /// Linear scan returning the first node within 0.01 of pos in the x-z plane, ignoring height,
    /// or null when none is that close.
    /// </summary>
    public Node findNodeWithPosition(Vector3 pos)
    {
        Node node1 = null;
        foreach (Node node in nodes)
        {
            if (Vector3.Distance(new Vector3(node.Position.x, 0, node.Position.z), new Vector3(pos.x, 0, pos.z)) < 0.01f)
            {
                node1 = node;
                break;
            }
        }
        return node1;
    }
    /// <summary>
    /// Bearing in degrees from point1 to point2, 0 toward +z and growing toward +x: a point
    /// straight along +x gives Atan2(1, 0) = 90, one along -x gives -90 + 360 = 270.
    /// </summary>
    float Angle(Vector3 point1, Vector3 point2)
    {
        float dx = (point2.x - point1.x);  // Difference in x coordinates.
        float dy = (point2.z - point1.z);  // Difference in z coordinates.
        float angle = (Mathf.Atan2(dx, dy) * 180.0f / Mathf.PI + 360.0f) % 360.0f;
        return angle;
    }
    /// <summary>
    /// Searches along node connections from start until any node in goal is taken from the open
    /// set. Each open node's value is only its straight-line distance to goal[0], so the node
    /// nearest that goal is expanded next with no accumulated path cost, and a node's parent is
    /// fixed when first seen. Track nodes are skipped unless named "target" or "gridNode".
    /// foundPath ends up ordered start to goal, or empty when start is already a goal or no goal is
    /// reachable.
    /// </summary>
    public void AStarFindPath(Node start, List<Node> goal, List<Node> foundPath)
    {
        foundPath.Clear();
        List<Node> closedset = new List<Node>();
        Dictionary<Node, float> openset = new Dictionary<Node, float>();
        openset.Add(start, 0);
        Dictionary<Node, Node> came_from = new Dictionary<Node, Node>();
        while (openset.Count > 0)
        {
            Node p_current = NearestNode(openset);
            if (goal.Contains(p_current))
            {
                reconstruct_path(came_from, p_current, foundPath);
                return;
            }
            openset.Remove(p_current);
            closedset.Add(p_current);

            foreach (Node node in p_current.Connections)
            {
                if (closedset.Contains(node) || (trackNodes.Contains(node) && node.nodeName != "target" && node.nodeName != "gridNode"))
                {
                    continue;
                }
                // heuristic
                if (!openset.ContainsKey(node))
                {
                    came_from.Add(node, p_current);
                    openset.Add(node, Vector3.Distance(node.Position, goal[0].Position));
                }
            }
        }
    }
    /// <summary>
    /// Returns the key with the smallest value; on equal values the first one enumerated is kept.
    /// </summary>
    Node NearestNode(Dictionary<Node, float> openset)
    {
        float key = float.MaxValue;
        Node node1 = null;
        foreach (KeyValuePair<Node, float> node in openset)
        {
            if (node.Value < key)
            {
                node1 = node.Key;
                key = node.Value;
            }
        }
        return node1;
    }
    /// <summary>
    /// Recurses back to the start through came_from and adds nodes while unwinding: for the chain
    /// goal -&gt; a -&gt; start it adds start (the returned output while foundPath is empty), then
    /// a, then goal. A node with no parent adds nothing.
    /// </summary>
    Node reconstruct_path(Dictionary<Node, Node> came_from, Node current_node, List<Node> foundPath)
    {
        if (came_from.ContainsKey(current_node))
        {
            Node output = reconstruct_path(came_from, came_from[current_node], foundPath);
            if (foundPath.Count == 0)
                foundPath.Add(output);
            foundPath.Add(current_node);
            return current_node;
        }
        else
            return current_node;
    }

    /// <summary>
    /// Adds to closedSet every node whose grid position matches a track node, via isInTrack.
    /// </summary>
    public void ignoreNodes(List<Node> closedSet)
    {
        foreach (Node node in nodes)
        {
            if (isInTrack(node))
            {
                closedSet.Add(node);
            }
        }
    }


    // Create nodes for Track
    void createTrackNodes(Transform trans, bool isTarget = false)
    {
        // Depth-first walk of trans: the movable piece is skipped, children named "target" become
        // targets, parents are recursed into, and tagged leaf markers mark their node and all its
        // connected neighbours as track, leaving a one-link margin around placed pieces. A
        // "target" is not recursed into; markers on no node are ignored, and a node can be added
        // more than once.
        foreach(Transform t in trans)
        {
            if (t.tag == "Moveable")
            {
                continue;
            }
            if (t.name == "target")
            {
                Node node = findNodeWithPosition(t.position);
                if (node != null)
                {
                    node.nodeName = "target";
                    targets.Add(node);
                }
            }
            else if (t.childCount > 0) // For children
            {
                createTrackNodes(t, false);
            }
            else if (t.tag == "wp" || t.tag == "goline" || t.tag == "pit_f" || t.tag == "pit_r")
            {
                Node node = findNodeWithPosition(t.position);
                if (node != null)
                {
                    trackNodes.Add(node);
                    foreach (Node node1 in node.Connections)
                    {
                        trackNodes.Add(node1);
                    }
                }
            }
        }
    }

    void Shuffle (List<Node> list, int iterations = 10)
    {
        for (int i = 0; i < iterations; ++i)
        {
            for (int j = 0; j < list.Count; ++j)
            {
                Swap(list[0], list[Random.Range(0, list.Count - 1)]);
            }
        }
    }

    void ReArrangeGrids(List<Node> list, List<Node> goals)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            MinDist(list[i], goals);
            for (int j = i; j < list.Count; ++j)
            {
                int randomGridIndex = Random.Range(0, list.Count - 1);
                Node searchfromNode = list[randomGridIndex];
                list.RemoveAt(randomGridIndex);
                list.Add(searchfromNode);
            }
        }
    }

    void Swap(Node n1, Node n2)
    {
        Node n3 = n1;
        n1 = n2;
        n2 = n3;
    }

    /// <summary>
    /// Smallest distance from fromNode to any node in inNode; float.MaxValue when inNode is empty.
    /// </summary>
    float MinDist(Node fromNode, List<Node> inNode)
    {
        float dist = float.MaxValue;
        foreach (Node node in inNode)
        {
            float curDist = Vector3.Distance(fromNode.Position, node.Position);
            if (curDist < dist)
            {
                dist = curDist;
            }
        }
        return dist;
    }

    /// <summary>
    /// Snaps to a staggered grid: x and z are floored to multiples of their steps, and rows with an
    /// even z index are shifted by half an x step. For (0.05, 0.04) the z index is floor(0.04 /
    /// 0.01554489) = 2, so z = 0.0310898; x floors to 2 * 0.01792 = 0.03584, plus 0.00896 for the
    /// even row, giving 0.0448.
    /// </summary>
    Vector2 snapPosition(Vector3 position, float xStep, float zStep)
    {
        float newX = Mathf.Floor(position.x / xStep) * xStep;
        float newZ = Mathf.Floor(position.z / zStep) * zStep;
        if (Mathf.Round(newZ / zStep) % 2 == 0)
        {
            newX = newX + xStep / 2;
        }
        return new Vector2(newX, newZ);
    }

    /// <summary>
    /// True once Track holds at least 7 children and any object tagged trackEnd overlaps the sphere
    /// collider of the object tagged Fixed. Each trackEnd gets a SphereCollider of radius 0.01 for
    /// the test, and every trackEnd's SphereCollider is destroyed afterwards, including one it
    /// already had.
    /// </summary>
    public static bool isTrackClose(bool before = false)
    {

        bool near = false;

        if (GameObject.Find("Track").transform.childCount < 7)
        {
            return false;
        }
        GameObject[] trackEnds = GameObject.FindGameObjectsWithTag("trackEnd");

        foreach (GameObject end in trackEnds)
        {
            if (end.GetComponent<SphereCollider>() == null)
            {
                end.AddComponent<SphereCollider>();
            }
            end.GetComponent<SphereCollider>().radius = 0.01f;
        }

        GameObject fixedPiece = GameObject.FindGameObjectWithTag("Fixed");
        if (fixedPiece != null)
        {
            SphereCollider sphere = fixedPiece.GetComponent<SphereCollider>();
            Collider[] colliders = Physics.OverlapSphere(fixedPiece.transform.position, sphere.radius);

            foreach (Collider collider in colliders)
            {
                if (collider.tag == "trackEnd")
                {
                    near = true;
                    break;
                }
            }
        }

        foreach (GameObject end in trackEnds)
        {
            Destroy(end.gameObject.GetComponent("SphereCollider"));
        }
        return near;
    }

    /// <summary>
    /// With trackNum -1, undoNumber comes from Random.Range(c - 4, c) when there are c &gt; 4
    /// children, else from Random.Range(2, c). Pieces numbered undoNumber or higher are destroyed,
    /// but never numbers 1 and 2, and the piece numbered max(undoNumber, 3) - 1 is tagged Fixed.
    /// For c = 10, undoNumber is 6 to 9; with 7, pieces numbered 7 and up go and piece 6 becomes
    /// Fixed.
    /// </summary>
    void UndoAt(int trackNum = -1)
    {
        Debug.LogWarning("Going for Undo");
        GameObject track = GameObject.Find("Track");
        int undoNumber = trackNum;
        if (undoNumber == -1)
        {
            undoNumber = Random.Range(track.transform.childCount - (track.transform.childCount > 4 ? 4 : (track.transform.childCount - 2)), track.transform.childCount);
        }
        foreach (Transform child in track.transform)
        {
            if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber >= undoNumber && child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber > 2)
            {
                child.gameObject.GetComponent<TrackPieceSettings>().destroyMe();
                Destroy(child.gameObject);
            }
            if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber == Mathf.Max(undoNumber, 3) - 1)
            {
                child.tag = "Fixed";
            }
        }
        // After the removal, unfixed pieces are cleared, the turn passes and a new lane piece is
        // requested.
        TrackBuildingController.RemoveUnFixedPieces();
        TrackBuildingController.PassTurn();
        Debug.Log("PassTurn : L10_Bet_Nodes");

        GetComponent<TrackBuildingController>().NewLanePiece();
    }

    /// <summary>
    /// Clears both path caches, so the next tick's findPath.Count &lt; 2 check forces a fresh
    /// search.
    /// </summary>
    public void RestVars ()
    {
        prevPath.Clear();
        findPath.Clear();
    }
}
