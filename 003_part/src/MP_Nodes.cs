/*
 * Builds a fixed graph of points in hexagonal rings around nodePosition and uses it to place track
 * pieces automatically while TrackBuildingController.turn is not 1. At most once per 0.5 s, Update
 * maps the children of "Track" onto graph nodes, split into blocked track nodes and "target"
 * nodes, and maps the "gridLanePiece" objects onto candidate nodes. It then moves the "Moveable"
 * piece onto a candidate that is a target, onto the start of the shortest path found by
 * AStarFindPath, or onto a random candidate, and places it through PlacePiece. When no candidate
 * or path exists, UndoAt removes recent pieces and passes the turn. isTrackClose reports whether
 * the "Fixed" piece touches a "trackEnd"; once it does, leftover moveable and grid objects are
 * destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class MP_Nodes : MonoBehaviour
{
    /// <summary>
    /// Centre of the node graph; only its x and z are used, and every node is created at height 0.
    /// </summary>
    public Transform nodePosition;
    /// <summary>
    /// Seconds accumulated while turn is not 1; Update acts once this passes 0.5 and then resets
    /// it.
    /// </summary>
    float delayTimer = 0;
    /// <summary>
    /// Corners per ring; 360 / corners is integer division, so 6 gives 60° steps.
    /// </summary>
    private int corners = 6;
    /// <summary>
    /// Every graph node, built once in Start; position lookups scan this list in order, so the
    /// earliest close node wins.
    /// </summary>
    List<Node> nodes = new List<Node>();
    MultiplayerTrackBuildingController controller;
    /// <summary>
    /// Set by isTrackClose on each Update step and reset in Start; while true and turn is 1,
    /// leftover pieces are removed every frame.
    /// </summary>
    public static bool isTrackCompleted;

    /// <summary>
    /// Nodes under placed track pieces plus all their linked nodes, rebuilt each step and possibly
    /// holding duplicates; pathfinding treats them as walls unless named "target" or "gridNode".
    /// </summary>
    List<Node> trackNodes = new List<Node>();
    /// <summary>
    /// Consecutive placements whose "red" child was active; any valid placement resets it to 0, and
    /// above 1 it forces a new path search.
    /// </summary>
    int invalidTries;
    /// <summary>
    /// Scratch list for each search; after the search loop it holds the result for the last
    /// candidate, which the next step checks with Count &lt; 2.
    /// </summary>
    List<Node> findPath = new List<Node>();
    /// <summary>
    /// Shortest path found among all candidates, kept across steps until a target is hit or
    /// RestVars runs.
    /// </summary>
    List<Node> prevPath = new List<Node>();
    /// <summary>
    /// Nodes under "target" children of the track; they are named "target" while listed and renamed
    /// back before the next rebuild.
    /// </summary>
    public List<Node> targets = new List<Node>();
    /// <summary>
    /// Nodes under current "gridLanePiece" objects, named "gridNode"; these are the spots a piece
    /// can be dropped on.
    /// </summary>
    List<Node> gridObjects = new List<Node>();
    Vector3 foundTargetPos = new Vector3(0,0,0);

    /// <summary>
    /// Last started instance, assigned in Start for static access.
    /// </summary>
    public static MP_Nodes self;

    void Start()
    {
        // Nodes must exist before createConnections links them by distance.
        createTrackBuildingNodes();
        createConnections();
        controller = this.gameObject.GetComponent<MultiplayerTrackBuildingController>();
        self = this;
        isTrackCompleted = false;
    }

    /// <summary>
    /// Adds a centre node, then 14 hexagonal rings whose corners are snapped to the staggered grid
    /// and whose sides are filled with evenly spaced points.
    /// </summary>
    void createTrackBuildingNodes()
    {
        // The centre node is not snapped, unlike the ring corners.
        nodes.Add(new Node(new Vector3(nodePosition.position.x, 0, nodePosition.position.z), "", "", 0, 0));

        for (int i = 0; i < 14; i++)
        {
            // Ring 0 has radius 0, so all its corners coincide and it adds no nodes; the outermost
            // ring has radius 13/56, about 0.232.
            float radius = (float)i / (float)56;
            Node prev = null;
            for (int x = 0; x < corners; x++)
            {
                float yOffset = 0.0019f;
                float xOffset = 0.0005f;

                // Corners sit at 30°, 90°, … 330°, measured from +Z towards +X; the small offsets
                // shift every corner before snapping.
                float posX = xOffset + nodePosition.position.x + Mathf.Sin(((30 + (x * (360 / corners))) * 0.017453292f)) * radius;
                float posZ = yOffset + nodePosition.position.z + Mathf.Cos(((30 + (x * (360 / corners))) * 0.017453292f)) * radius;
                Node node = new Node(new Vector3(posX, 0, posZ), "", "", 0, 0);
                // Only corners are snapped; fill points are interpolated between snapped corners
                // and stay unsnapped.
                Vector2 snappedPosition = snapPosition(node.Position, 0.01792f, 0.01554489f);
                node.Position = new Vector3(snappedPosition.x,  node.Position.y, snappedPosition.y);

                if (prev == null)
                {
                    // The first edge of each ring starts from the last corner (330°), so the
                    // hexagon closes. This start point is snapped like the other corners.
                    float prevx = xOffset + nodePosition.position.x + Mathf.Sin(((30 + ((corners - 1) * (360 / corners))) * 0.017453292f)) * radius;
                    float prevz = yOffset + nodePosition.position.z + Mathf.Cos(((30 + ((corners - 1) * (360 / corners))) * 0.017453292f)) * radius;

                    prev = new Node(new Vector3(prevx, 0, prevz), "", "", 0, 0);
                    Vector2 snappedPrev = snapPosition(prev.Position, 0.01792f, 0.01554489f);
                    prev.Position = new Vector3(snappedPrev.x, prev.Position.y, snappedPrev.y);
                }
                if (prev != null)
                {
                    float fillDist = 0.017f;
                    // Points per side at about 0.017 spacing, rounded down: a side of 0.0357 gives
                    // (int)2.1 = 2 points. When this is 0 the loop below does not run, so the NaN
                    // or infinite steps are never used.
                    int maxPoints = (int)(Vector3.Distance(prev.Position, node.Position) / fillDist);
                    float angle = Angle(prev.Position, node.Position);

                    // The steps point from node back to prev, so subtracting them walks from prev
                    // towards node.
                    float xstep = (prev.Position.x - node.Position.x) / maxPoints;
                    float zstep = (prev.Position.z - node.Position.z) / maxPoints;

                    // j runs from 0 to maxPoints - 1, so each side adds its start corner but not
                    // its end; the end is added as the start of the next side, and the closing
                    // side's end was already added by the first side, which starts at 330°.
                    for (int j = 0; j < maxPoints; j++)
                    {
                        float fillX = prev.Position.x - (xstep * j);
                        float fillZ = prev.Position.z - (zstep * j);
                        Node n = new Node(new Vector3(fillX, 0, fillZ), "", "", 0, 0);
                        nodes.Add(n);
                    }
                }
                prev = node;
            }
        }
    }

    /// <summary>
    /// Links every pair whose distance lies strictly between 0.04 and 0.055. Distance is symmetric,
    /// so each link is stored in both nodes' lists, and a node never links to itself or to a node
    /// at the same spot. All pairs are compared, so the cost grows with the square of the node
    /// count.
    /// </summary>
    void createConnections()
    {
        foreach(Node node1 in nodes)
        {
            foreach(Node node2 in nodes)
            {
                float dist = Vector3.Distance(node1.Position, node2.Position);
                if (dist > 0.04f && dist < 0.055f)
                {
                    node1.Connections.Add(node2);
                }
            }
        }
    }
    
    /// <summary>
    /// Debug lines: a cross on each "gridNode", and a green line for each link present in both
    /// directions whose far end is not a track node.
    /// </summary>
    void drawNodeConnections()
    {
        for(int i =0; i < nodes.Count; i++)
        {
            if (nodes[i].nodeName == "gridNode")
            {
                Debug.DrawLine(nodes[i].Position + new Vector3(0, 0, 0.01f), nodes[i].Position - new Vector3(0, 0, 0.01f), Color.yellow);
                Debug.DrawLine(nodes[i].Position + new Vector3(0.01f, 0, 0), nodes[i].Position - new Vector3(0.01f, 0, 0), Color.yellow);
            }
            foreach (Node n in nodes[i].Connections)
            {
                if (n.Connections.Contains(nodes[i])  && !trackNodes.Contains(n))
                    Debug.DrawLine(nodes[i].Position + new Vector3(0, 0.05f, 0), n.Position + new Vector3(0, 0.05f, 0), Color.green);
            }
        }
    }

    /// <summary>
    /// Draws a small yellow cross at every node not covered by track; Update calls it every frame.
    /// </summary>
    void drawNodes()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (!trackNodes.Contains(nodes[i]))
            {
                Node node = nodes[i];
                Debug.DrawLine(node.Position + new Vector3(0.0030f, 0, 0), node.Position - new Vector3(0.0030f, 0, 0), Color.yellow);
                Debug.DrawLine(node.Position + new Vector3(0, 0, 0.0030f), node.Position - new Vector3(0, 0, 0.0030f), Color.yellow);
            }
        }
    }

    /// <summary>
    /// True when any track node resolves by position to the given node. Each track node came from
    /// nodes, so the lookup of its own position never returns null, though it can return an earlier
    /// node within 0.01.
    /// </summary>
    bool isInTrack(Node node)
    {
        bool isIn = false;
        foreach(Node n1 in trackNodes)
        {
            Node n2 = findNodeWithPosition(n1.Position);
            if (n2.Equals(node))
            {
                isIn = true;
                break;
            }
        }
        return isIn;
    }

    void Update()
    {
        // Drawing happens every frame, even before the controller is ready.
        drawNodes();

        AIController.drawPath(targets, 0, 1, 0);
        AIController.drawPath(prevPath, 1, 0, 0);

        if (!controller.isReady)
            return;

        // All building logic below runs only while turn is not 1, at most once per 0.5 s.
        if(TrackBuildingController.turn != 1)
        {
            delayTimer += Time.deltaTime;
            if(delayTimer > 0.5f)
            {
                // Clears the names of the previous step's targets before the lists are rebuilt, so
                // stale targets do not survive.
                foreach (Node node in targets)
                {
                    if (node != null && node.nodeName == "target")
                    {
                        node.nodeName = "";
                    }
                }
                targets.Clear();
                trackNodes.Clear();
                // Rebuilds targets and trackNodes from the current children of "Track".
                createTrackNodes(GameObject.Find("Track").transform, false);
                isTrackCompleted = isTrackClose(true);

                if(targets.Count > 0 && !isTrackCompleted)
                {
                    GameObject moveableObject = GameObject.FindGameObjectWithTag("Moveable");
                    if (moveableObject == null)
                    {
                        Debug.Log("Not found yet!");
                        // Returns without resetting delayTimer, so the step is retried on the next
                        // frame.
                        return;
                    }
                    else
                    {
                        if (moveableObject.name == "pitPiece(Clone)")
                        {
                            // A pit piece is placed where it already stands, with no grid or path
                            // search.
                            StartCoroutine(PlacePiece());
                            delayTimer = 0;
                            return; // To Avoid Unwanted Checks
                        } 
                        else if (moveableObject.name == "sectorPiece2" || moveableObject.name == "sectorPiece(Clone)")
                        {
                            // Random.Range(0, 3) returns 0, 1 or 2, so the piece turns by 0°, 60°
                            // or 120° before new grid lane pieces are made for it.
                            moveableObject.transform.eulerAngles = new Vector3(moveableObject.transform.eulerAngles.x, moveableObject.transform.eulerAngles.y + Random.Range(0, 3) * 60, moveableObject.transform.eulerAngles.z);
                            controller.CreateGridLanePieces();
                            delayTimer = 0;// Create New Grids.
                        }

                        try
                        {
                            // Unmarks last step's grid nodes, then maps each current
                            // "gridLanePiece" to a node. If one has no node within 0.01, node is
                            // null, the assignment throws and the empty catch ends the rebuild, so
                            // gridObjects keeps only the pieces mapped before it.
                            foreach (Node node in gridObjects)
                            {
                                node.nodeName = "";
                            }
                            gridObjects.Clear();
                            GameObject[] gridObjectsGo = GameObject.FindGameObjectsWithTag("gridLanePiece");
                            foreach (GameObject go in gridObjectsGo)
                            {
                                Debug.Log(go.name);
                                Node node = findNodeWithPosition(go.transform.position);
                                node.nodeName = "gridNode";
                                gridObjects.Add(node);
                            }
                        }
                        catch(System.Exception ex)
                        {

                        }
                        bool targetFound = false;
                        // The first candidate already on a target wins; the piece moves there,
                        // keeping its height, and is placed, which ends this step.
                        foreach (Node go in gridObjects)
                        {
                            if (targets.Contains(go))
                            {
                                moveableObject.transform.position = new Vector3(go.Position.x, moveableObject.transform.position.y, go.Position.z);
                                StartCoroutine(PlacePiece());
                                Debug.Log("Target Found! .......");

                                targetFound = true;
                                foundTargetPos = go.Position; 
                                break;
                            }
                        }

                        if (targetFound)
                        {
                            delayTimer = 0;
                            prevPath.Clear(); //Clear on success
                            return;
                        }
                        else if (!targetFound && gridObjects.Count > 0)
                        {
                            // A new search runs on turn 2, when findPath from the previous search
                            // has fewer than two nodes, after more than one invalid placement in a
                            // row, or for sector pieces; otherwise prevPath from an earlier step
                            // is reused.
                            if ((TrackBuildingController.turn == 2 || findPath.Count < 2 || invalidTries > 1) || moveableObject.name == "sectorPiece2" || moveableObject.name == "sectorPiece(Clone)")
                            {
                                int nodesCount = GameObject.Find("Track").transform.childCount;

                                bool path = true;
                                prevPath.Clear();

                                // Searches from every candidate and keeps the path with the fewest
                                // nodes; on a tie the earlier candidate's path stays.
                                for (int i = 0; i < gridObjects.Count; i++)
                                {
                                    findPath.Clear();
                                    int index = i;
                                    AStarFindPath(gridObjects[index], targets, findPath);
                                    if (findPath.Count > 0)
                                    {
                                        if (prevPath.Count == 0 || prevPath.Count > findPath.Count)
                                            prevPath = new List<Node>(findPath);
                                    }
                                }

                                if (prevPath.Count > 0)
                                    path = false;

                                // No candidate can reach any target, so recent pieces are undone
                                // and the turn passes; prevPath is empty, so nothing is placed
                                // below.
                                if (path)
                                {
                                    Debug.Log("<color=red> UndoAt(); </color>" + TrackBuildingController.turn);
                                    UndoAt(-1);

                                    path = false;
                                }
                                
                            }

                            // Integer Range excludes 10, giving 1 to 9; values 5 to 9 (5 of 9)
                            // move the piece to the path's first node, which is its start
                            // candidate, and 1 to 4 pick a random candidate.
                            int randPos = Random.Range(1, 10);
                            if (prevPath.Count > 0)
                            {
                                if (randPos > 4)
                                {
                                    moveableObject.transform.position = new Vector3(prevPath[0].Position.x, moveableObject.transform.position.y, prevPath[0].Position.z);
                                }
                                else
                                {
                                    int randomPosition = Random.Range(0, gridObjects.Count);
                                    moveableObject.transform.position = new Vector3(gridObjects[randomPosition].Position.x, moveableObject.transform.position.y, gridObjects[randomPosition].Position.z);
                                }
                                
                                StartCoroutine(PlacePiece());
                            }
                        }
                        else if (!targetFound)
                        {
                            // No grid lane pieces exist, so nothing can be placed and recent
                            // pieces are undone.
                            UndoAt(-1);
                        }
                    }
                }
                else
                {
                    // No targets remain or the track is closed, so the moveable piece and all grid
                    // lane pieces are removed.
                    GameObject go = GameObject.FindGameObjectWithTag("Moveable");
                    if (go != null)
                        Destroy(go);
                    GameObject[] gridObjectsGo = GameObject.FindGameObjectsWithTag("gridLanePiece");
                    foreach(GameObject target in  gridObjectsGo)
                        Destroy(target);
                }
                delayTimer = 0;    
            }  
        }
        else
        {
            // On turn 1, a completed track has its leftover pieces cleared every frame.
            if (isTrackCompleted)
            {
                try
                {
                    GameObject go = GameObject.FindGameObjectWithTag("Moveable");
                    if (go != null)
                        Destroy(go);
                    GameObject[] gridObjectsGo = GameObject.FindGameObjectsWithTag("gridLanePiece");
                    foreach (GameObject target in gridObjectsGo)
                        Destroy(target);
                }
                catch(System.Exception ex)
                {

                }
            }
        }

    }

    /// <summary>
    /// Waits 0.1 s, then reads whether the moveable piece's "red" child is active to count invalid
    /// tries, and places the piece either way. If the piece or its "red" child is missing, the
    /// exception is swallowed and the placement counts as valid.
    /// </summary>
    IEnumerator PlacePiece()
    {
        yield return new WaitForSeconds(0.1f);
        GameObject moveableObject = GameObject.FindGameObjectWithTag("Moveable");

        bool isValid = true;
        try
        {
            bool isInvalidTrigger = moveableObject.transform.Find("red").gameObject.activeSelf;
            isValid = !isInvalidTrigger;
        }
        catch(System.Exception ex)
        {

        }

        if (!isValid)
            invalidTries++;
        else
            invalidTries = 0;

        controller.PlaceTrackPiece();
    }

    /// <summary>
    /// Moves the piece onto a random "gridLanePiece" and places it; integer Range excludes its
    /// maximum, so the index runs from 0 to Length - 2.
    /// </summary>
    IEnumerator PlaceSectorPiece(GameObject moveableObject)
    {
        yield return new WaitForSeconds(0f);
        GameObject[] gridGo = GameObject.FindGameObjectsWithTag("gridLanePiece");
        int randPos = Random.Range(0, gridGo.Length - 1);
        moveableObject.transform.position = new Vector3(gridGo[randPos].transform.position.x, moveableObject.transform.position.y, gridGo[randPos].transform.position.z);
        StartCoroutine(PlacePiece());
    }

    /// <summary>
    /// Linear scan returning the first node within 0.01 of pos on the XZ plane, ignoring height;
    /// null when none is that close.
    /// </summary>
    public Node findNodeWithPosition(Vector3 pos)
    {
        Node node = null;
        foreach (Node n in nodes)
        {
            if (Vector3.Distance(new Vector3(n.Position.x, 0, n.Position.z), new Vector3(pos.x, 0, pos.z)) < 0.01f)
            {
                node = n;
                break;
            }
        }
        return node;
    }

    /// <summary>
    /// Bearing in degrees from point1 to point2, measured from +Z towards +X and mapped to 0–360.
    /// For example, a point straight along -X gives Atan2(-1, 0) = -90°, then plus 360 and mod 360
    /// gives 270°.
    /// </summary>
    private float Angle(Vector3 point1, Vector3 point2)
    {
        float x = (float)(point2.x - point1.x), y = (float)(point2.z - point1.z);
        return (Mathf.Atan2(x, y) * 180 / Mathf.PI + 360) % 360;
    }
    
    /// <summary>
    /// Best-first search from start to any node in goal. Open nodes are ranked only by
    /// straight-line distance to goal[0], with no cost so far, so the path is not guaranteed
    /// shortest, and goal must be non-empty. Track nodes are skipped unless named "target" or
    /// "gridNode". foundPath ends empty when no goal is reachable or when start is itself a goal.
    /// </summary>
    public void AStarFindPath(Node start, List<Node> goal, List<Node> foundPath)
    {
        foundPath.Clear();
        List<Node> closedSet = new List<Node>();
        Dictionary<Node, float> openSet = new Dictionary<Node, float>();
        openSet.Add(start, 0);
        Dictionary<Node, Node> came_from = new Dictionary<Node, Node>();

        while (openSet.Count > 0)
        {
            Node current_node = NearestNode(openSet);
            if (goal.Contains(current_node))
            {
                reconstruct_path(came_from, current_node, foundPath);
                return;
            }
            openSet.Remove(current_node);
            closedSet.Add(current_node);

            foreach (Node neighbor in current_node.Connections)
            {
                if (closedSet.Contains(neighbor))
                    continue;

                if(trackNodes.Contains(neighbor) && neighbor.nodeName != "target" && neighbor.nodeName != "gridNode")
                    continue;

                // Each node is queued once; the node that first reaches it stays its predecessor.
                if (!openSet.ContainsKey(neighbor))
                {
                    came_from.Add(neighbor, current_node);
                    openSet.Add(neighbor, Vector3.Distance(neighbor.Position , goal[0].Position));
                }
            }
        }
    }

    /// <summary>
    /// Linear scan for the lowest score; ties keep the first in enumeration order, and an empty set
    /// gives null.
    /// </summary>
    Node NearestNode(Dictionary<Node, float> openset)
    {
        float dist = float.MaxValue;
        Node currNode = null;
        foreach(KeyValuePair<Node, float> kvp in openset)
        {
            if (kvp.Value < dist)
            {
                currNode = kvp.Key;
                dist = kvp.Value;
            }
        }
        return currNode;
    }

    /// <summary>
    /// Walks predecessors back to the start and adds nodes on the way out. For S→A→B, the call for
    /// A adds S, since the path is still empty, then A; the call for B adds B, giving [S, A, B].
    /// Recursion depth equals the path length.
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
        return current_node;
    }

    /// <summary>
    /// Adds to closedSet every node that isInTrack reports; each check scans all track nodes, each
    /// with its own position scan.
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

    /// <summary>
    /// A child named "target" is recorded as a target and its children are not visited. Other
    /// children with children are searched deeper, and leaves tagged wp, goline, pit_f or pit_r
    /// block their node and all its linked nodes. Children tagged Moveable, and positions with no
    /// node within 0.01, are ignored.
    /// </summary>
    void createTrackNodes(Transform trans, bool isTarget = false)
    {
        foreach (Transform child in trans)
        {
            if (child.tag == "Moveable") continue;
            if (child.name == "target")
            {
                Node node = findNodeWithPosition(child.position);
                if (node != null)
                {
                    node.nodeName = "target";
                    targets.Add(node);
                }
            }
            else if (child.childCount > 0)
            {
                createTrackNodes(child, false);
            }
            else if (child.tag == "wp" || child.tag == "goline" || child.tag == "pit_f" || child.tag == "pit_r")
            {
                Node newNode = findNodeWithPosition(child.position);
                if (newNode != null)
                {
                    trackNodes.Add(newNode);
                    foreach (Node ntNode in newNode.Connections)
                    {
                        trackNodes.Add(ntNode);
                    }
                }
            }
        }
    }

    void Shuffle(List<Node> list, int iterations = 10)
    {
        for (int i = 0; i < iterations; i++)
        {
            for (int n = 0; n < list.Count; n++)
            {
                Swap(list[0], list[Random.Range(0, list.Count - 1)]);
            }
        }
    }

    /// <summary>
    /// For each index i, moves a random element to the end Count - i times; Range(0, Count - 1)
    /// never picks the current last element.
    /// </summary>
    void ReArrangeGrids(List<Node> list, List<Node> goals)
    {
        for (int i = 0; i < list.Count; i++)
        {
            float minDist = MinDist(list[i], goals);
            for (int j = i; j < list.Count; j++)
            {
                int rand = Random.Range(0, list.Count - 1);
                Node temp = list[rand];
                list.RemoveAt(rand);
                list.Add(temp);
            }
        }
    }

    void Swap(Node n1, Node n2)
    {
        Node temp = n1;
        n1 = n2;
        n2 = temp;
    }

    /// <summary>
    /// Smallest distance from fromNode to any node in inNode; float.MaxValue when inNode is empty.
    /// </summary>
    float MinDist(Node fromNode, List<Node> inNode)
    {
        float dist = float.MaxValue;
        foreach (Node node in inNode)
        {
            float dis = Vector3.Distance(fromNode.Position, node.Position);
            if (dis < dist)
                dist = dis;
        }
        return dist;
    }


    /// <summary>
    /// Snaps to a staggered lattice: x and z round down to multiples of their steps, and even rows
    /// shift x by half a step. For example, z = 0.031 gives floor(1.994) = row 1, which is odd, so
    /// x = 0.02 stays at floor(1.116) * 0.01792 = 0.01792. Negative even rows also give remainder 0
    /// and shift; negative odd rows give -1 and do not.
    /// </summary>
    Vector2 snapPosition(Vector3 position, float xStep,float zStep)
    {
        float x = Mathf.Floor(position.x / xStep) * xStep;
        float z = Mathf.Floor(position.z / zStep) * zStep;
        int comparePart = (int)Mathf.Round(z / zStep);

        if ((comparePart % 2) == 0)
        {
            x += (xStep / 2);
        }
        return new Vector2(x, z);
    }

    /// <summary>
    /// True when a collider within the "Fixed" object's sphere radius is tagged "trackEnd"; a track
    /// with fewer than 7 children never counts as closed. Temporary 0.01 sphere colliders are put
    /// on every trackEnd for the test and destroyed afterwards. The cleanup sits inside the try, so
    /// if an exception occurs first, for example when the Fixed object has no SphereCollider, the
    /// colliders stay.
    /// </summary>
    public static bool isTrackClose(bool before = false)
    {
        bool btnClose = false;

        if (GameObject.Find("Track").transform.childCount <7)
        {
            return false;
        }

        GameObject[] trackEnds = GameObject.FindGameObjectsWithTag("trackEnd");

        foreach (GameObject trackEnd in trackEnds)
        {
            if (trackEnd.GetComponent<SphereCollider>() == null)
            {
                trackEnd.AddComponent<SphereCollider>();
            }
            trackEnd.GetComponent<SphereCollider>().radius = 0.01f;
        }

        GameObject movePiece = null;

        movePiece = GameObject.FindGameObjectWithTag("Fixed");

        try
        {
            if (movePiece != null)
            {
                SphereCollider sp = movePiece.GetComponent<SphereCollider>();
                Collider[] hitColliders = Physics.OverlapSphere(movePiece.transform.position, sp.radius);
                for (int i = 0; i < hitColliders.Length; i++)
                {
                    if (hitColliders[i].tag.Equals("trackEnd"))
                    {
                        btnClose = true;
                        break;
                    }
                }
            }

            foreach (GameObject trackEnd in trackEnds)
            {
                Destroy(trackEnd.gameObject.GetComponent("SphereCollider"));
            }

        }
        catch (System.Exception ex)
        {

        }

        return btnClose;
    }
    
    /// <summary>
    /// Removes the newest pieces and passes the turn. With -1, x is drawn near the piece count: for
    /// 10 children, Range(6, 10) gives 6 to 9; for 4 children, Range(2, 4) gives 2 or 3.
    /// </summary>
    private void UndoAt(int trackNum = -1)
    {
        Debug.LogWarning("Going for Undo");
        GameObject track = GameObject.Find("Track");

        int x = trackNum;

        if (x == -1)
            x = Random.Range(track.transform.childCount - (track
                .transform.childCount > 4 ? 4 : track.transform.childCount - 2), track.transform.childCount);

        foreach (Transform t in track.transform)
        {
            // Pieces numbered 2 or less are never removed: x = 7 destroys pieces 7 and up and tags
            // piece 6, while x = 2 destroys 3 and up and tags piece 2. Destroy takes effect at the
            // end of the frame, so the check below still sees removed pieces.
            if (t.gameObject.GetComponent<TrackPieceSettings>().pieceNumber >= x && t.gameObject.GetComponent<TrackPieceSettings>().pieceNumber > 2)
            {

                t.gameObject.GetComponent<TrackPieceSettings>().destroyMe();
                Destroy(t.gameObject);
            }

            // The last piece kept becomes the new fixed end that building continues from.
            if (t.gameObject.GetComponent<TrackPieceSettings>().pieceNumber == Mathf.Max(x, 3) - 1)
            {
                t.tag = "Fixed";
            }
        }

        TrackBuildingController.RemoveUnFixedPieces();

        TrackBuildingController.PassTurn();
        Debug.Log("PassTurn : MP Nodes");

        base.gameObject.GetComponent<TrackBuildingController>().NewLanePiece();
    }

    /// <summary>
    /// Forgets the cached paths; with findPath empty, the next step that reaches the search check
    /// runs a fresh search.
    /// </summary>
    public void RestVars()
    {
        prevPath.Clear();
        findPath.Clear();
    }
}
