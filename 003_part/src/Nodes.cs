using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the placement grid for track building. It builds the hex grid once in Start, links
/// neighbours, runs route searches that avoid built track, clears leftover pieces and polls for a
/// closed loop.
/// </summary>
public class Nodes : MonoBehaviour
{
    public Transform nodePosition;
    int corners = 6; //how many sections in the grid

    List<Node> nodes = new List<Node>();       //total nodes in the game
    List<Node> trackNodes = new List<Node>();  //track nodes that is already built
    List<Node> findPath = new List<Node>();    //following track
    List<Node> prevPath = new List<Node>();    //following track
    List<Node> targets = new List<Node>();
    List<Node> gridObjects = new List<Node>();

    private float delayTimer = 0; //Delay till complete

    Vector3 foundTargetPos = new Vector3(0, 0, 0);
    TrackBuildingController controller;
    public static bool isTrackCompleted;    //When to stop building the grid Lane
    private int invalidTries = 0;
    public static Nodes self;
    void Start()
    {

        // The grid must be complete before createConnections, because links are only made between
        // nodes already in the list.
        createTrackBuildingNodes();
        createConnections();
        controller = gameObject.GetComponent<TrackBuildingController>();
       
        // A single static handle, so the last Nodes to run Start is the one reachable through
        // self.
        self = this;
        Nodes.isTrackCompleted = false;
    }

    void createTrackBuildingNodes()
    {
        // The centre node is added first so that it is always nodes[0].
        nodes.Add(new Node(new Vector3(nodePosition.position.x, 0, nodePosition.position.z), "", "", 0, 0));


        // Builds 14 hexagonal rings with radius f = i/56. Ring 0 has radius 0 and the outer ring
        // (i = 13) has radius about 0.232.
        for (int i = 0; i < 14; i++)
        {
            float f = (((float)i) / 56.0f);

            Node prevNode = null;
            for (int x = 0; x < corners; x++) // loop to create hex shape
            {
                float offsetZ = 0.0019f;           //re-adjust mesh on z axis
                float offsetX = 0.0005f;           //re-adjust mesh on x axis
                // Corner angles are 30 + 60·x degrees (30, 90, ..., 330). Using Sin for x and Cos
                // for z means an angle of 0 points along +z.
                float nX = offsetX + nodePosition.position.x + Mathf.Sin((30 + (x * (360 / corners))) * Mathf.Deg2Rad) * f;
                float nZ = offsetZ + nodePosition.position.z + Mathf.Cos((30 + (x * (360 / corners))) * Mathf.Deg2Rad) * f;

                Node _node = new Node(new Vector3(nX, 0, nZ), "", "", 0, 0);


                // Only the corner is snapped. The points added in the loop below are interpolated
                // between corners and are stored without snapping.
                Vector2 snapded = snapPosition(_node.Position, 0.01792f, 0.01554489f);    //snap to closet Grid
                _node.Position = new Vector3(snapded.x, _node.Position.y, snapded.y);

                // For the first corner of a ring, the last corner (330°), snapped the same way, acts
                // as the previous corner, which closes the hexagon.
                if (prevNode == null)
                {
                    float pX = offsetX + nodePosition.position.x + Mathf.Sin((30 + ((corners - 1) * (360 / corners))) * Mathf.Deg2Rad) * f;
                    float pZ = offsetZ + nodePosition.position.z + Mathf.Cos((30 + ((corners - 1) * (360 / corners))) * Mathf.Deg2Rad) * f;
                    prevNode = new Node(new Vector3(pX, 0, pZ), "", "", 0, 0);
                    Vector2 prevSnapped = snapPosition(prevNode.Position, 0.01792f, 0.01554489f);
                    prevNode.Position = new Vector3(prevSnapped.x, prevNode.Position.y, prevSnapped.y);
                }

                if (prevNode != null)
                {
                    float stepSize = 0.017f;
                    // Truncates toward zero. When the segment is shorter than 0.017, steps is 0
                    // and nothing is added; on ring 0 every corner coincides with the centre, so
                    // that ring adds no nodes.
                    int steps = (int)(Vector3.Distance(prevNode.Position, _node.Position) / stepSize);
                    float rotation = Angle(prevNode.Position, _node.Position);
                    float xStep = (prevNode.Position.x - _node.Position.x) / steps;
                    float zStep = (prevNode.Position.z - _node.Position.z) / steps;

                    // Starts at prevNode (j = 0) and stops one step short of the current corner.
                    // That corner is then added as the start of the next edge, so each corner is
                    // stored only once.
                    for (int j = 0; j < steps; j++)
                    {
                        float snapXV = prevNode.Position.x - (xStep * j);
                        float snapZV = prevNode.Position.z - (zStep * j);
                        Node newPoint = new Node(new Vector3(snapXV, 0, snapZV), "", "", 0, 0);
                        nodes.Add(newPoint);

                    }
                }

                prevNode = _node;
            }



        }
    }
    /// <summary>
    /// Compares every pair of nodes, so the cost is O(n²). The lower bound of 0.04 excludes the
    /// node itself and any points stacked on top of each other. A link is added from each side
    /// separately, so it is only two-way when both distances fall in the window.
    /// </summary>
    void createConnections()
    {
        foreach (Node originNode in nodes)
        {
            foreach (Node connectNode in nodes)
            {
                float distance = Vector3.Distance(originNode.Position, connectNode.Position);
                if (distance > 0.04f && distance < 0.055f)
                {
                    originNode.Connections.Add(connectNode);                                                         //gather all correct connection nodes
                }
            }
        }
    }
    void drawNodeConnections()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].nodeName == "gridNode")
            {
                Debug.DrawLine(nodes[i].Position + new Vector3(0, 0, 0.01f), nodes[i].Position - new Vector3(0, 0, 0.01f), Color.yellow); //draw grid node
                Debug.DrawLine(nodes[i].Position + new Vector3(0.01f, 0, 0), nodes[i].Position - new Vector3(0.01f, 0, 0), Color.yellow); //draw grid node
            }
            foreach (Node potential in nodes[i].Connections)
            {
                // Only links present in both directions and leading to a node off the track are
                // drawn.
                if (potential.Connections.Contains(nodes[i]) && !trackNodes.Contains(potential))
                {
                    Debug.DrawLine(nodes[i].Position + new Vector3(0, 0.05f, 0), potential.Position + new Vector3(0, 0.05f, 0), Color.green);
                }
            }
        }
    }
    void drawNodes() //Draw Grid, Origin is point 0,0
    {

        for (int i = 0; i < nodes.Count; i++)
        {
            if (!trackNodes.Contains(nodes[i]))
            {
                Node n = nodes[i];
                Debug.DrawLine(n.Position + new Vector3(0.003f, 0, 0), n.Position - new Vector3(0.003f, 0, 0), Color.yellow); //draw grid node
                Debug.DrawLine(n.Position + new Vector3(0, 0, 0.003f), n.Position - new Vector3(0, 0, 0.003f), Color.yellow); //draw grid node
            }

        }
    }
    /// <summary>
    /// Matches by position rather than by reference: each track node's position is resolved back to
    /// a grid node through findNodeWithPosition.
    /// </summary>
    private bool isInTrack(Node node)
    {
        bool isTracked = false;
        foreach (Node trackN in trackNodes)
        {
            Vector3 pos = trackN.Position;
            if (findNodeWithPosition(pos).Equals(node))
            {
                isTracked = true;
                break;
            }

        }
        return isTracked;
    }

    void Update()
    {

        drawNodes();
        //Debug
        AIController.drawPath(targets, 0, 1, 0);
        AIController.drawPath(prevPath, 1, 0, 0);

        // While the controller is not ready, or once the loop is closed, this runs every frame and
        // removes the moveable piece and all grid lane pieces.
        if (!controller.isReady || isTrackCompleted) //if the game state is not in track building or the track is completed
        {

            //DESTROY THE STAR GRID
            GameObject one = GameObject.FindGameObjectWithTag("Moveable"); //find lane piece
            if (one != null)
            {
                Destroy(one);   //Destroty dangling piece
            }

            GameObject[] laneTites = GameObject.FindGameObjectsWithTag("gridLanePiece");
            if (laneTites.Length != 0)
            {
                for (int i = laneTites.Length - 1; i >=0; i--)
                {
                    Destroy(laneTites[i]);
                }
            }

            return;
        }


        // On the first turn the timer is held at 0, so loop detection only starts on later turns.
        if (TrackBuildingController.turn == 1) //Player is on first turn?
        {
            if (isTrackCompleted) //if track is completed
            {
                try
                {
                    GameObject temp = GameObject.FindGameObjectWithTag("Moveable"); //find lane piece
                    if (temp != null)
                    {
                        Destroy(temp);   //Destroty dangling piece
                    }
                    GameObject[] gridL = GameObject.FindGameObjectsWithTag("gridLanePiece");
                    for (int i = gridL.Length-1; i >= 0; i--)
                    {
                        Destroy(gridL[i]);
                    }
                }
                catch (Exception)
                {

                }
            }
            delayTimer = 0; //Reset/New turn Start delay till complete at zero
            return;
        }

        //NOT FIRST TURN... first turn has auto place tracks... then conditions will kick in again.
        delayTimer += Time.deltaTime; //Count till delay to complete track
        // Checks for a closed loop at most once every 0.5 seconds. Both the closed and the open
        // result reset the timer, except when the loop is closed and no moveable piece is left.
        if (delayTimer > 0.5f && !isTrackCompleted) //not in first turn, and milestone reached for completed the track
        {
            isTrackCompleted = isTrackClose(true);

            GameObject[] laneTites = GameObject.FindGameObjectsWithTag("gridLanePiece"); //Still have tracking piece?
            GameObject temp = GameObject.FindGameObjectWithTag("Moveable"); //find lane piece
            if (isTrackCompleted)                                               // If track is completed
            {
                if (temp != null)
                {
                    Destroy(temp);   //Destroty dangling piece
                    delayTimer = 0;
                }
                return;
            }
            else
            {
                delayTimer = 0;
   
            }

        }
        
    }
    IEnumerator PlacePiece()
    {
        yield return new WaitForSeconds(0.1f);


        //Track piece is a valid piece, place.
        GameObject moveableTrack = GameObject.FindGameObjectWithTag("Moveable");
        bool valid = true;
        try
        {
            // If there is no moveable piece or it has no "red" child, the exception is swallowed
            // and the placement counts as valid.
            valid = !moveableTrack.transform.Find("red").gameObject.activeSelf;
        }
        catch (Exception)
        {

        }

        if (!valid) //if track is not valid, count the invalid try
        {
            invalidTries++;
        }
        else //sucessfull place pieces
        {
            invalidTries = 0;
        }


        isTrackCompleted = isTrackClose(true); //Bool to see if track is completed

        delayTimer = 0; //Reset Delay Timer

    }

    IEnumerator PlaceSectorPiece(GameObject moveableObject)
    {
        yield return new WaitForSeconds(0f);


        GameObject[] laneTites = GameObject.FindGameObjectsWithTag("gridLanePiece");//find grid nodes
        // Keeps the piece's own height and copies only x and z from the chosen lane piece.
        int selection = UnityEngine.Random.Range(0, laneTites.Length - 1); //Choose random sector node..
        moveableObject.transform.position = new Vector3(laneTites[selection].transform.position.x, moveableObject.transform.position.y, laneTites[selection].transform.position.z); //attempt to place it on that position
        StartCoroutine(PlacePiece());   //place the piece

    }
    //Returns specific node from Finding the node with that #position in world space
    Node findNodeWithPosition(Vector3 pos)
    {
         Node findN=null;
        foreach (Node n in nodes)
        {
            // Compares on the XZ plane only, within 0.01. Returns the first match in list order,
            // or null when nothing is that close.
            if (Vector3.Distance(new Vector3(n.Position.x, 0, n.Position.z), new Vector3(pos.x, 0, pos.z)) < 0.01f)
            {
                findN = n;
                break;
            }
        }
        return findN;
    }

    /// <summary>
    /// Returns a heading from 0 up to 360 degrees, where 0 is +z and 90 is +x. For example, from
    /// (0,0,0) to (1,0,0) this gives 90.
    /// </summary>
    float Angle(Vector3 point1, Vector3 point2)
    {
        float x = (point2.x - point1.x);
        float z = (point2.z - point1.z);
        float angleInDegrees = (Mathf.Atan2(x, z) * 180 / Mathf.PI + 360) % 360;

        return angleInDegrees;
    }


    /// <summary>
    /// The priority is only the straight-line distance from a node to goal[0], with no cost
    /// travelled so far, so this is a greedy best-first search. goal must not be empty. A node's
    /// parent is fixed the first time it is seen. If the open set runs out, foundPath is left
    /// empty.
    /// </summary>
    public void AStarFindPath(Node start, List<Node> goal, List<Node> foundPath)
    {
        foundPath.Clear();

        List<Node> closedSet = new List<Node>();
        Dictionary<Node, float> openset = new Dictionary<Node, float>();
        openset.Add(start, 0);
        Dictionary<Node, Node> came_from = new Dictionary<Node, Node>();


        while (openset.Count > 0)
        {
            Node current_node = NearestNode(openset);


            if (goal.Contains(current_node))
            {
                reconstruct_path(came_from, current_node, foundPath);
                return;
            }

            //Close node
            openset.Remove(current_node);
            closedSet.Add(current_node);

            foreach (Node node in current_node.Connections)
            {
                if (closedSet.Contains(node))
                    continue;

                // Built track blocks the route unless the node is marked target or gridNode, so
                // the path can end on the track's open end.
                if (trackNodes.Contains(node) && node.nodeName != "target" && node.nodeName != "gridNode") // Track is already built
                {
                    continue;
                }
                else
                {
                    if (!openset.ContainsKey(node))
                    {
                        came_from.Add(node, current_node);
                        openset.Add(node, Vector3.Distance(node.Position, goal[0].Position));
                    }

                }
            }
        }


    }

    /// <summary>
    /// A linear scan over the open set. On ties, the first key in enumeration order wins. Returns
    /// null only for an empty set.
    /// </summary>
    Node NearestNode(Dictionary<Node, float> openset)
    {
        float priority = float.MaxValue;
        Node nextNode = null;

        //Looking for current node based on open set
        foreach (Node n in openset.Keys)
        {
            if (openset[n] < priority)
            {
                priority = openset[n];
                nextNode = n;
            }
        }

        return nextNode;
    }

    //Need to change current node recursively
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
        {
            return current_node;
        }
    }

    public void ignoreNodes(List<Node> closedSet)
    {

        foreach (Node node in nodes)
        {
            bool isTracked = isInTrack(node);
            if (isTracked)
            {
                closedSet.Add(node);
            }
        }
    }


    /// <summary>
    /// Creates nodes array based on active track, (calls self. recursively starting at root)
    /// </summary>
    /// <param name="trans">Root transform contain track pieces</param>
    /// <param name="isTarget">Mark as target node?</param>
    void createTrackNodes(Transform trans, bool isTarget = false)
    {
        // Pieces tagged Moveable are skipped so the piece still being placed does not count as
        // built track.
        foreach (Transform t in trans)
        {
            //Check if its self.
            if (t.tag == "Moveable")   //Ignore as node
                continue;

            if (t.name == "target")  //found target node
            {
                Node nn = findNodeWithPosition(t.position);
                if (nn != null)
                {
                    nn.nodeName = "target";
                    targets.Add(nn);
                }
                continue;
            }

            // The isTarget argument is not passed on, so children use its default.
            if (t.childCount > 0)    //Repeat for more children.
            {
                createTrackNodes(t);
                continue;
            }

            if (t.tag == "wp" || t.tag == "goline" || t.tag == "pit_f" || t.tag == "pit_r")   //Found a track node
            {
                Node trackN = findNodeWithPosition(t.position);  //Find the node that mesh points to
                if (trackN != null)                                 //If found a node.
                {
                    // Marks the matched node and all its neighbours, which blocks a one-link
                    // margin around the track. A node shared by two pieces is added more than
                    // once.
                    trackNodes.Add(trackN);                         //Use single node that marks a connection
                    foreach (Node n in trackN.Connections)          //Also add all the connections
                    {
                        trackNodes.Add(n);
                    }
                }
                continue;
            }
        }

    }

    private void Shuffle(List<Node> list, int iterations = 10)
    {
        for (int j = 0; j < iterations; j++)
        {
            for (int i = 0; i < list.Count; i++)
            {
                this.Swap(list[0], list[UnityEngine.Random.Range(0, list.Count - 1)]);
            }
        }

    }

    private void ReArrangeGrids(List<Node> list, List<Node> goals)
    {
        for (int i = 0; i < list.Count; i++)
        {
            this.MinDist(list[i], goals);
            for(int j = i; j < list.Count; j++)
            {
                int index = UnityEngine.Random.Range(0, list.Count - 1);
                Node nn = list[index];
                list.RemoveAt(index);
                list.Add(nn);                
            }
            
        }

    }

    private void Swap(Node n1, Node n2)
    {
        Node temp = n1;
        n1 = n2;
        n2 = temp;

    }

    /// <summary>
    /// Returns float.MaxValue when inNode is empty.
    /// </summary>
    private float MinDist(Node fromNode, List<Node> inNode)
    {
        float minD = float.MaxValue;
        foreach(Node n in inNode)
        {
            float dist = Vector3.Distance(fromNode.Position, n.Position);
            if(dist < minD)
            {
                minD = dist;
            }
        }

        return minD;
    }
    /// <summary>
    /// Floors to the lattice and shifts even z rows by half an xStep to make the staggered hex
    /// layout. For example, with steps 0.01792 and 0.01554489, (0.05, 0.035) falls in column 2 and
    /// row 2, so x = 0.03584 + 0.00896 = 0.0448 and z = 0.03109.
    /// </summary>
    Vector2 snapPosition(Vector3 position, float xStep, float zStep)
    {
        float snapX = Mathf.Floor(position.x / xStep) * xStep;
        float snapZ = Mathf.Floor(position.z / zStep) * zStep;
        if ((int)(Mathf.Round(snapZ / zStep)) % 2 == 0)      //Stagnder z row every other
        {
            snapX += (xStep / 2);
        }
        return new Vector2(snapX, snapZ);
    }
    public static bool isTrackClose(bool before = false)
    {
        bool isClose = false;
        // A loop is never reported while the "Track" object has fewer than 7 children. That object
        // must exist.
        if (GameObject.Find("Track").transform.childCount < 7)
        {
            return false;
        }
        GameObject[] trackPoints = GameObject.FindGameObjectsWithTag("trackEnd");
        foreach (GameObject aPoint in trackPoints)
        {
            // Adds small colliders to the track ends so the overlap query can find them. They are
            // removed again at the end.
            if (aPoint.GetComponent<SphereCollider>() == null)
            {
                aPoint.AddComponent<SphereCollider>();
            }
            aPoint.GetComponent<SphereCollider>().radius = 0.01f;
        }
        GameObject fixer = GameObject.FindGameObjectWithTag("Fixed");
        if (fixer != null)
        {
            // The Fixed piece must carry a SphereCollider, because its radius sets the search
            // range.
            SphereCollider sphereCollider = fixer.GetComponent<SphereCollider>();
            Collider[] hitColliders = Physics.OverlapSphere(fixer.transform.position, sphereCollider.radius);
            foreach (Collider hitC in hitColliders)
            {
                if (hitC.tag == "trackEnd")
                {
                    isClose = true;
                    break;
                }
            }
        }
        // Removes every SphereCollider from the trackEnd objects, including any that was there
        // before the call.
        foreach (GameObject eachPoint in trackPoints)
        {
            Destroy(eachPoint.gameObject.GetComponent("SphereCollider"));
        }
        return isClose;

    }
  

    void UndoAt(int trackNum = -1)
    {
        Debug.LogWarning("Going for Undo");
        GameObject trackList = GameObject.Find("Track");
        int r = trackNum;
        if (r == -1)
        {
            // When the track has more than 4 children (c of them), r is drawn from c−4 up to c,
            // exclusive. Otherwise it is drawn from 2 up to c. For example, with c = 10, r is
            // between 6 and 9.
            r = UnityEngine.Random.Range(trackList.transform.childCount - (trackList.transform.childCount > 4 ? 4 : trackList.transform.childCount - 2), trackList.transform.childCount);
        }
        foreach (Transform child in trackList.transform)
        {
            // Pieces numbered 2 or lower are never removed. The last piece kept becomes the new Fixed end.
            if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber >= r && child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber > 2)
            {
                child.gameObject.GetComponent<TrackPieceSettings>().destroyMe();
                Destroy(child.gameObject);
            }
            if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber == Mathf.Max(r, 3) - 1)
            {
                child.tag = "Fixed";
            }
        }
        TrackBuildingController.RemoveUnFixedPieces();
        TrackBuildingController.PassTurn();
        gameObject.GetComponent<TrackBuildingController>().NewLanePiece();
    }
    public void RestVars()
    {
        prevPath.Clear();
        findPath.Clear();
    }


}
