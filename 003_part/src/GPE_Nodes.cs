/*
 * Builds a lattice of path nodes around nodePosition and uses it to place track pieces
 * automatically whenever the turn is not 1. Start creates the nodes and links each pair lying 0.04
 * to 0.055 apart. Every half second Update rebuilds the track and target node sets from the Track
 * hierarchy and maps the grid lane pieces to nodes. It then drops the moveable piece on a target,
 * moves it along the shortest A* path toward the targets, or calls UndoAt. PlacePiece commits each
 * placement through the controller and counts consecutive invalid placements, which Update uses to
 * force a new path search.
 */
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GPE_Nodes : MonoBehaviour
{
    /// <summary>
    /// Corners per ring; each ring is a hexagon with corners at 30, 90, ..., 330 degrees.
    /// </summary>
    int corners = 6;
    /// <summary>
    /// Every lattice node, centre first; Start fills it once and findNodeWithPosition searches it
    /// in this order.
    /// </summary>
    List<Node> nodes = new List<Node>();

    /// <summary>
    /// Nodes under or linked to placed pieces, rebuilt each tick; A* treats them as walls unless
    /// they are named target or gridNode.
    /// </summary>
    List<Node> trackNodes = new List<Node>();

    public Transform nodePosition;

    float delayTimer = 0;
    GPE_MultiplayerTrackBuildingController controller;

    /// <summary>
    /// Set each tick from isTrackClose; on turn 1 it triggers removal of the leftover moveable and
    /// lane pieces.
    /// </summary>
    public static bool isTrackCompleted = false;

    /// <summary>
    /// Scratch list for each A* run; after a search pass it holds the result for the last grid node
    /// tried, and a count under 2 forces a new search on the next tick.
    /// </summary>
    List<Node> findPath = new List<Node>();
    /// <summary>
    /// Shortest path from the last search pass; its first node is the grid node the piece is moved
    /// to, and it is reused on later ticks while no new search is forced.
    /// </summary>
    private List<Node> prevPath = new List<Node>();
    /// <summary>
    /// Nodes under children named target, rebuilt each tick; they are the goals of every search.
    /// </summary>
    public List<Node> targets = new List<Node>();


    /// <summary>
    /// Nodes under the current grid lane pieces, marked gridNode so A* may pass through them even
    /// where they are track nodes.
    /// </summary>
    private List<Node> gridObjects = new List<Node>();

    /// <summary>
    /// Consecutive placements that PlacePiece read as invalid; above 1 it forces a new search.
    /// </summary>
    private int invalidTries = 0;

    Vector3 foundTargetPos = new Vector3(0, 0, 0);

    /// <summary>
    /// Set in Start to the most recently started instance.
    /// </summary>
    public static GPE_Nodes self;

    // Start is called before the first frame update
    void Start()
    {
        // Connections are measured between existing nodes, so the lattice must be complete before
        // createConnections runs.
        createTrackBuildingNodes();
        createConnections();
        controller = gameObject.GetComponent<GPE_MultiplayerTrackBuildingController>();

        self = this;

        isTrackCompleted = false;
      
    }

    /// <summary>
    /// Ring i has radius i/56 and is traced edge by edge from the previous corner to the next,
    /// dropping evenly spaced nodes about 0.017 apart; only corners are snapped, and the nodes
    /// between them are interpolated from the snapped corners. For ring 4 (radius about 0.071) an
    /// edge of roughly that length gives count 4, so four nodes at about 0.018 spacing.
    /// </summary>
    void createTrackBuildingNodes()
    {
  
        nodes.Add(new Node(new Vector3(nodePosition.position.x, 0, nodePosition.position.z), "", "", 0, 0));
        for (int i = 0; i < 14; i++)
        {
            // Ring 0 has radius 0, so its edges have zero length, count is 0 and it adds nothing
            // beyond the centre node.
            float radius = i / (float)56;
            Node previousNode = null;
            for (int j = 0; j < corners; j++)
            {
                float yoffset = 0.0019f;
                float xoffset = 0.0005f;

                Vector3 nodePos = new Vector3(xoffset+nodePosition.position.x + Mathf.Sin((30 + j * (360 / (float)corners)) * Mathf.PI / (float)180) * radius, 0, yoffset+nodePosition.position.z + Mathf.Cos((30 + j * (360 / (float)corners)) * Mathf.PI / (float)180) * radius);
                Node newNode = new Node(nodePos, "", "", 0, 0);
                Vector2 snapPos = snapPosition(newNode.Position, 0.01792f, 0.01554489f);
                newNode.Position = new Vector3(snapPos.x, newNode.Position.y, snapPos.y);

                // The first corner of a ring has no previous corner, so the last corner is built
                // and snapped here to form the closing edge.
                if (previousNode == null)
                {
                    Vector3 nodePos2 = new Vector3(xoffset + nodePosition.position.x + Mathf.Sin((30 + (corners - 1) * (360 / (float)corners)) * Mathf.PI / (float)180) * radius, 0, yoffset +nodePosition.position.z + Mathf.Cos((30 + (corners-1) * (360 / (float)corners)) * Mathf.PI / (float)180) * radius);
                    previousNode = new Node(nodePos2, "", "", 0, 0);
                    Vector2 snapPos2 = snapPosition(previousNode.Position, 0.01792f, 0.01554489f);
                    previousNode.Position = new Vector3(snapPos2.x, previousNode.Position.y, snapPos2.y);
                }


                if (previousNode != null)
                {
                    float gap = 0.017f;
                    int count = (int)(Vector3.Distance(previousNode.Position, newNode.Position) / gap);
                    float offsetX = (previousNode.Position.x - newNode.Position.x) / count;
                    float offsetZ = (previousNode.Position.z - newNode.Position.z) / count;
                    // l starts at 0, so the start corner is added and the end corner is left to be
                    // added as the start of the next edge; each corner therefore appears once.
                    for (int l = 0; l < count; l++)
                    {

                        float posX = previousNode.Position.x - offsetX * l;
                        float posZ = previousNode.Position.z - offsetZ * l;
                        Node newMiddleNode = new Node(new Vector3(posX, 0, posZ), "", "", 0, 0);
                        nodes.Add(newMiddleNode);
                    }
                }


                previousNode = newNode;
            }
        }
    }

    /// <summary>
    /// Checks every ordered pair, so the cost is quadratic in the node count. Distance is
    /// symmetric, so each qualifying pair is linked both ways, and a node never links to itself
    /// because its distance is 0. The 0.04 to 0.055 band leaves out the closest nodes about 0.017
    /// apart.
    /// </summary>
    void createConnections()
    {
        foreach (Node n in nodes)
        {
            foreach (Node n2 in nodes)
            {
                float distance = Vector3.Distance(n.Position, n2.Position);
                if (distance > 0.04f && distance < 0.055f)
                {
                    n.Connections.Add(n2);
                }
            }
        }
    }

    /// <summary>
    /// Scene-view debug drawing: a yellow cross on each gridNode and a green line for each link
    /// that runs both ways and whose far end is not a track node.
    /// </summary>
    void drawNodeConnections()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].nodeName == "gridNode")
            {
                Debug.DrawLine(nodes[i].Position + new Vector3(0, 0, 0.01f), nodes[i].Position - new Vector3(0, 0, 0.01f), Color.yellow);
                Debug.DrawLine(nodes[i].Position + new Vector3(0.01f, 0, 0), nodes[i].Position - new Vector3(0.01f, 0, 0), Color.yellow);
            }
            foreach (Node n in nodes[i].Connections)
            {
                if (n.Connections.Contains(nodes[i]))
                {
                    if (!trackNodes.Contains(n))
                        Debug.DrawLine(nodes[i].Position + new Vector3(0, 0.05f, 0), n.Position + new Vector3(0, 0.05f, 0), Color.green);
                }
            }
        }
    }
    /// <summary>
    /// Yellow cross on every node not in trackNodes, redrawn every frame from Update.
    /// </summary>
    void drawNodes()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (!trackNodes.Contains(nodes[i]))
            {
                Node n = nodes[i];
                Debug.DrawLine(n.Position + new Vector3(0.003f, 0, 0), n.Position - new Vector3(0.003f, 0, 0), Color.yellow);
                Debug.DrawLine(n.Position + new Vector3(0, 0, 0.003f), n.Position - new Vector3(0, 0, 0.003f), Color.yellow);
            }
        }
    }
    /// <summary>
    /// Matches by position rather than identity: true when the first node found within 0.01 of some
    /// track node's position is node.
    /// </summary>
    bool isInTrack(Node node)
    {
        bool isIn = false;
        foreach (Node n in trackNodes)
        {
            if (findNodeWithPosition(n.Position).Equals(node))
            {
                isIn = true;
                break;
            }
        }
        return isIn;
    }

    void Update()
    {
        // Debug drawing runs before the readiness check, so it shows even while the controller is
        // not ready.
        drawNodes();

        AIController.drawPath(targets, 0, 1, 0);
        AIController.drawPath(prevPath, 1, 0, 0);
        if (!controller.isReady)
            return;

        // On turn 1 nothing is placed; once the track has closed, the moveable piece and lane
        // pieces are removed, and any exception from that is ignored.
        if (TrackBuildingController.turn == 1)
        {
            if (isTrackCompleted)
            {
                try
                {
                    GameObject movingObj = GameObject.FindGameObjectWithTag("Moveable");
                    if (movingObj != null)
                        Destroy(movingObj);

                    foreach (GameObject g in GameObject.FindGameObjectsWithTag("gridLanePiece"))
                    {
                        Destroy(g);
                    }
                }
                catch
                {

                }
            }
            return;
        }


        // The work below runs once the accumulated time passes 0.5 s. The timer resets at the end
        // of a tick, but not on the early return that waits for the moveable piece.
        delayTimer += Time.deltaTime;

        if (delayTimer > 0.5f)
        {
            // Target marks from the previous tick are cleared before the sets are rebuilt, so a
            // node whose target child is gone stops counting as a goal.
            foreach (Node node in targets)
            {
                if (node != null && node.nodeName == "target")
                {
                    node.nodeName = "";
                }
            }
            targets.Clear();
            trackNodes.Clear();
            // Both sets are rebuilt from the current Track hierarchy, so the search sees pieces
            // placed since the last tick.
            createTrackNodes(GameObject.Find("Track").transform, false);
            isTrackCompleted = isTrackClose();
            if (targets.Count > 0 && !isTrackCompleted)
            {
                GameObject placePiece = GameObject.FindGameObjectWithTag("Moveable");
                // No moveable piece yet: return without resetting delayTimer, so the next frame
                // tries again.
                if (placePiece == null)
                {
                    Debug.Log("Not found yet!");
                    return;
                }
                // A pit piece is placed where it stands, with no search.
                if (placePiece.name == "pitPiece(Clone)")
                {
                    StartCoroutine(PlacePiece());
                    delayTimer = 0;
                    return;
                }

                bool forceSectorPiece = false;
                // Sector pieces get an extra rotation of 0, 60 or 120 degrees (integer
                // Random.Range excludes 3), new grid lane pieces are created, and a new search is
                // forced.
                if (placePiece.name == "sectorPiece2" || placePiece.name == "sectorPiece(Clone)")
                {
                    //randomRotation
                    placePiece.transform.eulerAngles = new Vector3(placePiece.transform.eulerAngles.x, placePiece.transform.eulerAngles.y + UnityEngine.Random.Range(0, 3) * 60, placePiece.transform.eulerAngles.z);
                    controller.CreateGridLanePieces();
                    delayTimer = 0;
                    forceSectorPiece = true;
                }

                try
                {
                    // gridNode marks from the last tick are cleared so only current lane pieces
                    // count. A lane piece with no node within 0.01 yields a null node; the
                    // exception ends the loop, and gridObjects keeps the pieces mapped so far.
                    foreach (Node n in gridObjects)
                    {
                        n.nodeName = "";
                    }
                    gridObjects.Clear();

                    foreach (GameObject g in GameObject.FindGameObjectsWithTag("gridLanePiece"))
                    {
                        Debug.Log(g.name);
                        Node n = findNodeWithPosition(g.transform.position);
                        n.nodeName = "gridNode";
                        gridObjects.Add(n);

                    }
                }
                catch
                { }

                bool targetFound = false;
                // A lane piece already on a target wins outright: the piece goes there and the
                // stored path is dropped.
                foreach (Node n in gridObjects)
                {
                    if (targets.Contains(n))
                    {
                        placePiece.transform.position = new Vector3(n.Position.x, placePiece.transform.position.y, n.Position.z);
                        StartCoroutine(PlacePiece());
                        Debug.Log("Target Found! .......");
                        targetFound = true;
                        foundTargetPos = n.Position;
                        break;
                    }
                }

                if (targetFound)
                {
                    delayTimer = 0;
                    prevPath.Clear();

                }
                else if (!targetFound && gridObjects.Count > 0)
                {
                    // A new search runs on turn 2, when the last search left fewer than two nodes
                    // in findPath, after two or more invalid placements in a row, or for a sector
                    // piece; otherwise prevPath from an earlier tick is reused.
                    if (TrackBuildingController.turn == 2 || findPath.Count < 2 || invalidTries > 1 || forceSectorPiece)
                    {
                        int trackChildCount = GameObject.Find("Track").transform.childCount;
                        bool uNDOCALL = true;
                        //Next Lane Piece Decision
                        prevPath.Clear();
                        // A* runs from every grid node and the path with the fewest nodes is kept,
                        // the first found on ties. Each path starts at its grid node, so
                        // prevPath[0] is where the piece goes. If no grid node reaches a target,
                        // UndoAt rolls the track back and passes the turn.
                        for (int i = 0; i < gridObjects.Count; i++)
                        {
                            findPath.Clear();
                            int index = i;
                            AStarFindPath(gridObjects[index], targets, findPath);
                            if (findPath.Count > 0)
                            {
                                if (prevPath.Count == 0 || prevPath.Count > findPath.Count)
                                {
                                    prevPath = new List<Node>(findPath);
                                }
                            }
                        }
                        if (prevPath.Count > 0)
                            uNDOCALL = false;

                        if (uNDOCALL)
                        {
                            Debug.Log("<color=red> UndoAt(); </color>" + TrackBuildingController.turn);
                            UndoAt();
                            uNDOCALL = false;
                        }
                    }

                    // rand is 1 to 9, so 5 to 9 (5 in 9) follow the path and the rest try a random
                    // grid node. After UndoAt prevPath is empty and nothing is placed.
                    int rand = UnityEngine.Random.Range(1, 10);
                    if (prevPath.Count > 0)
                    {
                        if (rand > 4)
                            placePiece.transform.position = new Vector3(prevPath[0].Position.x, placePiece.transform.position.y, prevPath[0].Position.z);
                        else
                        {
                            int randNode = UnityEngine.Random.Range(0, gridObjects.Count);
                            placePiece.transform.position = new Vector3(gridObjects[randNode].Position.x, placePiece.transform.position.y, gridObjects[randNode].Position.z);
                        }
                        StartCoroutine(PlacePiece());

                    }

                }
                else if (!targetFound)
                {
                    // No lane piece maps to a node, so the track is rolled back.
                    UndoAt();
                }

            }
            else
            {
                // No targets were found or the track has closed: the moveable piece and lane
                // pieces are removed.
                GameObject movingObj = GameObject.FindGameObjectWithTag("Moveable");
                if (movingObj != null)
                    Destroy(movingObj);

                foreach (GameObject g in GameObject.FindGameObjectsWithTag("gridLanePiece"))
                {
                    Destroy(g);
                }
            }
            delayTimer = 0;
        }
    }
    /// <summary>
    /// The 0.1 s wait lets the moved piece's red child update before it is read; an active red
    /// child counts as invalid. If the piece or its red child can't be found, the placement counts
    /// as valid. PlaceTrackPiece is called whatever the result.
    /// </summary>
    IEnumerator PlacePiece()
    {
        yield return new WaitForSeconds(0.1f);
        GameObject PlacedObj = GameObject.FindGameObjectWithTag("Moveable");
        bool checkvalidloc = true;
        try
        {

            checkvalidloc = !PlacedObj.transform.Find("red").gameObject.activeSelf;
        }
        catch
        {
        }
        if (!checkvalidloc)
        {
            invalidTries++;
        }

        else
        {
            invalidTries = 0;
        }

        controller.PlaceTrackPiece();
    }

    /// <summary>
    /// After a zero-second wait, moves the piece onto a randomly chosen grid lane piece and starts
    /// PlacePiece.
    /// </summary>
    IEnumerator PlaceSectorPiece(GameObject moveableObject)
    {
        yield return new WaitForSeconds(0);

        GameObject[] g = GameObject.FindGameObjectsWithTag("gridLanePiece");
        int rand = UnityEngine.Random.Range(0, g.Length - 1);
        moveableObject.transform.position = new Vector3(g[rand].transform.position.x, moveableObject.transform.position.y, g[rand].transform.position.z);
        StartCoroutine(PlacePiece());
    }
    /// <summary>
    /// Linear search that ignores height: returns the first node in list order within 0.01 of pos
    /// on the XZ plane, or null when none is that close.
    /// </summary>
    public Node findNodeWithPosition(Vector3 pos)
    {
        Node returnNode = null;
        foreach (Node node in nodes)
        {
            if (Vector3.Distance(new Vector3(node.Position.x, 0, node.Position.z), new Vector3(pos.x, 0, pos.z)) < 0.01f)
            {
                returnNode = node;
                break;
            }
        }
        return returnNode;
    }


    /// <summary>
    /// Bearing from point1 to point2 in degrees, 0 to 360, measured from +z toward +x: a point
    /// along +x gives Atan2(1, 0) = 90, one along -x gives -90 + 360 = 270.
    /// </summary>
    float Angle(Vector3 point1, Vector3 point2)
    {
        float yDiff = point2.x - point1.x;
        float xDiff = point2.z - point1.z;
        return (Mathf.Atan2(yDiff, xDiff) * 180 / Mathf.PI + 360) % 360;
    }

    /// <summary>
    /// Open nodes are scored only by straight-line distance to goal[0], with no accumulated path
    /// cost, so each step expands the open node nearest that first target. A node's parent is fixed
    /// when it is first discovered, and any node in goal ends the search. goal[0] is read whenever
    /// a neighbour is added, so goal must not be empty. If start is itself a goal, or no goal is
    /// reachable, foundPath stays empty.
    /// </summary>
    public void AStarFindPath(Node start, List<Node> goal, List<Node> foundPath)
    {
        foundPath.Clear();

        /* A* algorithm implementation
         The foundPath list will contain the Nodes that lead from the
         start to the end*/


        // list of already searched Nodes
        List<Node> closedSet = new List<Node>();

        // Dictionary with open Nodes and heuristic score
        Dictionary<Node, float> openSet = new Dictionary<Node, float>();
        openSet.Add(start, 0);

        // This dictionary will hold the key value pair with the key being the Node
        // and value being the key for the Node that is key's parent
        Dictionary<Node, Node> came_from = new Dictionary<Node, Node>();

        while (openSet.Count > 0)
        {

            // Find the Node with the lowest score in the openSet
            Node current = NearestNode(openSet);

            // Return the path if the goal has been reached
            if (goal.Contains(current))
            {
                // reconstruct_path fills foundPath in order from start to current.
                reconstruct_path(came_from, current, foundPath);
                return;
            }
            else
            {

                // Remove the current node from the openSet
                // and add it to the closedSet
                openSet.Remove(current);
                // In the neighbour loop below, track nodes act as walls unless they are named
                // target or gridNode, so a path can pass through lane pieces and end on targets
                // that overlap the track.
                closedSet.Add(current);

                // Loop through each of the neighbors of the current node
                foreach (Node neighbor in current.Connections)
                {
                    // Ignore any neighbors that are already in the closedSet
                    if (!closedSet.Contains(neighbor) && (!trackNodes.Contains(neighbor) || neighbor.nodeName == "target" || neighbor.nodeName == "gridNode"))
                    {

                        /* If the neighbor hasn't been discovered yet,
                         add it to the openSet, and add current node
                         as its parent */
                        if (!openSet.ContainsKey(neighbor))
                        {
                            came_from.Add(neighbor, current);
                            openSet.Add(neighbor, Vector3.Distance(neighbor.Position, goal[0].Position));
                        }

                    }

                }

            }

        }

    }
    // Function to locate the node in list of nodes that has the lowest score


    Node NearestNode(Dictionary<Node, float> openset)
    {
        // Returns the entry with the lowest score, the first one seen on ties, or null for an
        // empty set.
        float f_score = System.Single.MaxValue;
        Node nearest = null;

        foreach (KeyValuePair<Node, float> node in openset)
        {
            if (node.Value < f_score)
            {
                nearest = node.Key;
                f_score = node.Value;
            }
        }

        return nearest;
    }

    Node reconstruct_path(Dictionary<Node, Node> came_from, Node current_node, List<Node> foundPath)
    {
        // With came_from {B: A, C: B} and current C, the deepest call returns A, the B level adds
        // A then B, and the C level adds C, giving [A, B, C]. A node with no parent adds nothing.
        if (came_from.ContainsKey(current_node))
        {

            // The recursive call has already appended its own node, so only the start node it
            // returns at the deepest level is added here.
            Node output = reconstruct_path(came_from, came_from[current_node], foundPath);
            if (foundPath.Count == 0)
                foundPath.Add(output);
            foundPath.Add(current_node);

            return current_node;
        }

        else
        {
            return current_node;
        }


    }
    /// <summary>
    /// Adds to closedSet each lattice node that matches a track node by position; nothing is
    /// deduplicated.
    /// </summary>
    public void ignoreNodes(List<Node> closedSet)
    {
        foreach (Node n in nodes)
        {
            if (isInTrack(n))
            {
                closedSet.Add(n);
            }
        }
    }

    /// <summary>
    /// Walks the Track hierarchy depth first. A child named target marks its node as a goal. Any
    /// other child with children is searched in turn, and a leaf tagged wp, goline, pit_f or pit_r
    /// blocks its node and every node linked to it. Moveable children are skipped at every level,
    /// so the piece being placed is not counted. A node can enter trackNodes more than once.
    /// </summary>
    void createTrackNodes(Transform trans, bool isTarget = false)
    {
        foreach (Transform child in trans)
        {
            if (child.tag == "Moveable")
            {
                continue;
            }
            if (child.name == "target")
            {
                Node n = findNodeWithPosition(child.position);
                if (n != null)
                {
                    n.nodeName = "target";
                    targets.Add(n);
                }
            }
            else if (child.childCount > 0)
            {
                createTrackNodes(child);
            }
            else if (child.tag == "wp" || child.tag == "goline" || child.tag == "pit_f" || child.tag == "pit_r")
            {
                Node n = findNodeWithPosition(child.position);
                if (n != null)
                {
                    trackNodes.Add(n);
                    foreach (Node n2 in n.Connections)
                    {
                        trackNodes.Add(n2);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Clearing findPath leaves its count at 0, which forces a new search on the next tick that
    /// reaches the path step.
    /// </summary>
    public void RestVars()
    {
        prevPath.Clear();
        findPath.Clear();
    }

    void Shuffle(List<Node> list, int iterations = 10)
    {
        for (int i = 0; i < iterations; i++)
        {
            for (int j = 0; j < list.Count; j++)
            {
                Swap(list[0], list[(UnityEngine.Random.Range(0, list.Count - 1))]);
            }
        }
    }

    void ReArrangeGrids(List<Node> list, List<Node> goals)
    {
        for (int i = 0; i < list.Count; i++)
        {
            float dist = MinDist(list[i], goals);
            for (int j = i; j < list.Count; j++)
            {
                int rand = UnityEngine.Random.Range(0, list.Count - 1);
                Node tempNode = list[rand];
                list.RemoveAt(rand);
                list.Add(tempNode);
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
    /// Smallest distance from fromNode to any node in inNode, or float.MaxValue when inNode is
    /// empty.
    /// </summary>
    float MinDist(Node fromNode, List<Node> inNode)
    {
        float returnDist = System.Single.MaxValue;

        foreach (Node node in inNode)
        {
            float dist = Vector3.Distance(fromNode.Position, node.Position);
            if (dist < returnDist)
            {
                returnDist = dist;
            }
        }

        return returnDist;
    }

    /// <summary>
    /// Floors x and z onto a grid of xStep by zStep and shifts rows with an even index half a step
    /// in x, giving a staggered layout. For z = 0.032 and zStep 0.01554489, z becomes 2 ×
    /// 0.01554489 ≈ 0.03109; row 2 is even, so x gains 0.00896.
    /// </summary>
    private Vector2 snapPosition(Vector3 position, float xStep, float zStep)
    {
        float x = Mathf.Floor(position.x / xStep) * xStep;
        float z = Mathf.Floor(position.z / zStep) * zStep;
        if (Mathf.RoundToInt(z / zStep) % 2 == 0)
            x += xStep / 2;

        Vector2 snappedPos = new Vector2(x, z);
        return snappedPos;
    }

    /// <summary>
    /// Fewer than 7 pieces under Track never counts as closed. Otherwise each trackEnd object gets
    /// a sphere collider of radius 0.01, and the result is true if any of them lies in the sphere
    /// around the piece tagged Fixed, using that piece's own collider radius. The colliders are
    /// then removed, which also removes any a trackEnd already had; Destroy takes effect at the end
    /// of the frame.
    /// </summary>
    public static bool isTrackClose(bool before = false)
    {
        bool isTrackClose = false;

        if (GameObject.Find("Track").transform.childCount < 7)
        {
            return false;
        }
        GameObject[] trackEnds = GameObject.FindGameObjectsWithTag("trackEnd");
        foreach (GameObject g in trackEnds)
        {
            if (g.GetComponent<SphereCollider>() == null)
                g.AddComponent<SphereCollider>();
            g.GetComponent<SphereCollider>().radius = 0.01f;

        }
        GameObject trackPiece = GameObject.FindGameObjectWithTag("Fixed");
        if (trackPiece != null)
        {
            SphereCollider sC = trackPiece.GetComponent<SphereCollider>();
            Collider[] colliders = Physics.OverlapSphere(trackPiece.transform.position, sC.radius);
            foreach (Collider co in colliders)
            {
                if (co.tag == "trackEnd")
                {
                    isTrackClose = true;
                    break;
                }
            }

        }

        foreach (GameObject g in trackEnds)
        {
            Destroy(g.gameObject.GetComponent("SphereCollider"));
        }
        return isTrackClose;

    }
    /// <summary>
    /// Removes pieces numbered num or higher, but never pieces 1 and 2. The last piece kept
    /// becomes the new fixed end, and the turn passes.
    /// </summary>
    private void UndoAt(int trackNum = -1)
    {
        Debug.LogWarning("Going for Undo");
        GameObject track = GameObject.Find("Track");
        int num = trackNum;
        // With no number given, num is random near the end: 10 pieces gives Range(6, 10), so num
        // is 6 to 9 and up to four pieces go; 4 pieces gives Range(2, 4).
        if (num == -1)
        {
            //remove last 4 or lessthan 4
            num = UnityEngine.Random.Range(track.transform.childCount - (track.transform.childCount > 4 ? 4 : track.transform.childCount - 2), track.transform.childCount);
        }
        foreach (Transform child in track.transform)
        {
            // destroyMe runs on the piece's settings before the object is destroyed; Destroy is
            // deferred, so the loop over the children continues normally.
            if (child.gameObject.GetComponent<GPE_TrackPieceSettings>().pieceNumber >= num && child.gameObject.GetComponent<GPE_TrackPieceSettings>().pieceNumber > 2)
            {
                child.gameObject.GetComponent<GPE_TrackPieceSettings>().destroyMe();
                Destroy(child.gameObject);
            }
            // Max(num, 3) stops at piece 2, so num 2 or 3 both make piece 2 the Fixed end.
            if (child.gameObject.GetComponent<GPE_TrackPieceSettings>().pieceNumber == Mathf.Max(num, 3) - 1)
            {
                child.tag = "Fixed";
            }
        }
        // Unfixed pieces are cleared, the turn passes and a new lane piece is requested, in that
        // order.
        TrackBuildingController.RemoveUnFixedPieces();
        TrackBuildingController.PassTurn();
        Debug.Log("PassTurn : MP Nodes");
        gameObject.GetComponent<TrackBuildingController>().NewLanePiece();
    }
}
