/*
 * Builds a graph of waypoint nodes from the scene's "Track" object, then lets bots search it for
 * routes and take turns. Start runs CreateNodesNetwork first, which numbers every "wp"-tagged
 * object of each track piece and wraps it in a Node. It then runs CreateNodesNetworkConnections,
 * which links nodes closer than 1.3 units and sets isReady. AStarFindPath walks the graph breadth
 * first and treats the human's node and each bot's currentNode as closed unless it is retrying
 * with forceCross. AssignTurnToBots and BotProcessedTurn count finished bots against
 * TrackBuildingController.OPPONENTS_COUNT, which BotInit sets from the number of "robo"-tagged
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIController : MonoBehaviour
{

    #region Debugging Functions

    /// <summary>
    /// When true, Update draws every connection each frame through DrawDebugNodes.
    /// </summary>
    public bool drawNodes = false;

    #endregion
    /// <summary>
    /// Every waypoint node, in the order CreateNodesNetwork created them; findNodeWithPosition
    /// returns the first match in this order.
    /// </summary>
    public List<Node> nodes = new List<Node>();
    /// <summary>
    /// Holds the nodes made from objects named "wp_pit_f".
    /// </summary>
    public List<Node> startNodes = new List<Node>();
    /// <summary>
    /// Node under the human player, refreshed by UpdateMyPos and ignoreNodes.
    /// </summary>
    public Node P_Node;

    /// <summary>
    /// Highest pieceNumber seen among the track pieces, not a count of them.
    /// </summary>
    public int totalPieces = 0;
    /// <summary>
    /// Highest node number handed out by CreateNodesNetwork.
    /// </summary>
    public int maxTileNum = 0;

    /// <summary>
    /// Set only after all connections are built, so a query made earlier sees nodes without edges.
    /// </summary>
    public bool isReady = false;

    /// <summary>
    /// Added to the closed set on every search, so none of its nodes is ever entered.
    /// </summary>
    List<Node> extraIgnore = new List<Node>();

    /// <summary>
    /// Each bot's current node, rebuilt by UpdateCarNodes at the start of every search.
    /// </summary>
    public List<Node> carNodes = new List<Node>();
    public GameObject HumanPlayer;
    /// <summary>
    /// Bots finished this round; it is reset to zero when it reaches OPPONENTS_COUNT.
    /// </summary>
    public int botsPlayedTurn = 0;
    public GameObject[] bots;
    public bool allBotsDone = true;

    /// <summary>
    /// Set in Start, so it is still null for anything that reads it earlier.
    /// </summary>
    public static AIController self;

    void Start()
    {

        self = this;

        Time.timeScale = 1f;

        // HumanPlayer stays null when no object carries the "Player" tag; UpdateMyPos and
        // ignoreNodes check for that.
        HumanPlayer = GameObject.FindWithTag("Player");
        // Connections are found from node positions, so the nodes must exist before this call.
        CreateNodesNetwork();
        CreateNodesNetworkConnections();
        
        // A failure while setting up bots is swallowed, so pitAngle and the link check below still
        // run.
        try
        {
            BotInit();
        }
        catch (Exception)
        {

        }

        try
        {
            // Level 22 reads GPE_TrackPieceSettings from its pieces and other levels read
            // TrackPieceSettings; CreateNodesNetwork makes the same choice.
            if (Communication.InfoControl.DS_LVL == 22)
            {
                GPE_TrackPieceSettings[] pieces;
                pieces = FindObjectsOfType<GPE_TrackPieceSettings>();
                foreach (GPE_TrackPieceSettings piece in pieces)
                {
                    // pitAngle is the y rotation of piece number 0, rounded to whole degrees, so
                    // 89.6 becomes 90.
                    if (piece.pieceNumber == 0)
                    {
                        pitAngle = Mathf.Round(piece.transform.eulerAngles.y);
                        break;
                    }
                }
            }
            else
            {
                TrackPieceSettings[] pieces;
                pieces = FindObjectsOfType<TrackPieceSettings>();
                foreach (TrackPieceSettings piece in pieces)
                {
                    if (piece.pieceNumber == 0)
                    {
                        pitAngle = Mathf.Round(piece.transform.eulerAngles.y);
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.StackTrace);
        }

        // Logs every one-way link, where a node reaches a neighbour that does not link back; the
        // exclusion rules in CreateNodesNetworkConnections can produce these.
        foreach (Node n in nodes)
        {
            foreach (Node conn in n.Connections)
            {
                if (!conn.Connections.Contains(n))
                {
                    Debug.Log((n.nodeName + " : " + conn.nodeName));
                }
            }
        }
        
    }

    /// <summary>
    /// Finds the bots, gives each a shuffled name and a body texture, and registers the human as
    /// "Player" in the game sequence.
    /// </summary>
    public void BotInit()
    {
        bots = GameObject.FindGameObjectsWithTag("robo");

        // With no bots, OPPONENTS_COUNT keeps its earlier value and no player is added.
        if (bots.Length == 0)
            return;

        TrackBuildingController.OPPONENTS_COUNT = bots.Length;

        string[] aiNames = Communication.InfoControl.aiNames;

        string[] colorKeys = new string[] { "blue", "green", "grey", "orange", "white", "yellow" };

        System.Random rand = new System.Random();
        // Shuffles by sorting on random keys, so the names come out in a different order on each
        // run.
        aiNames = aiNames.OrderBy(x => rand.Next()).ToArray();
        int index = 0;
        Communication.InfoControl.gameSequence.AddPlayer("Player");
        foreach (GameObject bot in bots)
        {
            // The same wrapped index picks both name and colour; the second bot gets the second
            // shuffled name and "green".
            int _index = index % aiNames.Length;

            Texture texture = Resources.Load("colors/" + colorKeys[_index]) as Texture;

            bot.GetComponent<BotController>().botName = aiNames[_index];
            bot.GetComponent<BotController>().botNameTxt.text = aiNames[_index];

            // These child paths must exist under each bot, or Find returns null and the call
            // throws.
            bot.transform.Find("CR/Car_2/CarBody").GetComponent<MeshRenderer>().materials[0].mainTexture = texture;
            bot.transform.Find("CR/Car_2/Backwing").GetComponent<MeshRenderer>().materials[0].mainTexture = texture;
            bot.transform.Find("CR/Car_2/Frontwing").GetComponent<MeshRenderer>().materials[0].mainTexture = texture;

            index++;
        }
    }

    /// <summary>
    /// Needs at least two bots, because it indexes bots[1].
    /// </summary>
    void BotFuelCheat()
    {
        bots[1].GetComponent<BotController>().botScript.Fuel = 30;
    }

    // Update is called once per frame
    void Update()
    {
        DrawDebugNodes();
    }

    /// <summary>
    /// Starts a round: every active bot is told to move, and bots that are inactive or out of fuel
    /// are counted as done at once.
    /// </summary>
    public void AssignTurnToBots()
    {
        botsPlayedTurn = 0;
        allBotsDone = false;

        foreach (GameObject bot in bots)
        {
            if (bot.activeSelf)
            {
                bot.GetComponent<BotController>().MoveWithDelay();
                
                // Fuel is checked after MoveWithDelay has been called, so a bot with no fuel is
                // still told to move before it is switched off.
                if (bot.GetComponent<BotController>().botScript.Fuel <= 0)
                {
                    bot.SetActive(false);
                    BotProcessedTurn();
                }
            }
            else
            {
                BotProcessedTurn();
            }
        }
    }
    
    /// <summary>
    /// Counts one finished bot; when the count reaches OPPONENTS_COUNT the round is flagged
    /// complete and the counter restarts.
    /// </summary>
    public void BotProcessedTurn()
    {
        botsPlayedTurn++;
        if (botsPlayedTurn >= TrackBuildingController.OPPONENTS_COUNT)
        {
            allBotsDone = true;
            botsPlayedTurn = 0;
        }
    }

    /// <summary>
    /// Collects fromObj, if it has findTag, and its descendants with that tag, depth first, passing
    /// the same list down the recursion.
    /// </summary>
    private List<GameObject> ChildrenOfTag(GameObject fromObj, string findTag, List<GameObject> childs = null)
    {
        List<GameObject> found = new List<GameObject>();
        if (childs != null)
        {
            found = childs;
        }

        if (fromObj.tag == findTag)
        {
            found.Add(fromObj);
        }

        foreach (Transform child in fromObj.transform)
        {
            if (child.tag == findTag)
            {
                found.Add(child.gameObject);
            }

            if (child.childCount > 0)
            {
                found = ChildrenOfTag(child.gameObject, findTag, found);
            }
        }

        return found;
    }

    private GameObject[] ChildrenOfName(GameObject fromObj, string findName, List<GameObject> childs = null)
    {

        List<GameObject> found = new List<GameObject>();
        if (childs != null)
        {
            found = childs;
        }

        foreach (Transform child in fromObj.transform)
        {
            if (child.name == findName)
            {
                found.Add(child.gameObject);
            }

            if (child.childCount > 0)
            {
                return ChildrenOfName(child.gameObject, findName, found);
            }
        }

        return found.ToArray();
    }

    /// <summary>
    /// Turns each track piece's waypoints into Nodes and numbers them. Within a piece, waypoints
    /// are sorted by distance from the previous piece, so numbering starts at the end nearest that
    /// piece.
    /// </summary>
    void CreateNodesNetwork()
    {
        GameObject track = GameObject.Find("Track");

        Transform previousTrackPiece = null;

        // Children without the level's settings component are skipped and add no nodes.
        foreach (Transform child in track.transform)
        {
            int number;
            string pieceName;
            if (Communication.InfoControl.DS_LVL == 22)
            {
                GPE_TrackPieceSettings trackPieceSettings = child.GetComponent<GPE_TrackPieceSettings>();
                if (!trackPieceSettings)
                    continue;

                number = trackPieceSettings.pieceNumber;

                pieceName = trackPieceSettings.gameObject.name;
            }
            else
            {
                TrackPieceSettings trackPieceSettings = child.GetComponent<TrackPieceSettings>();
                if (!trackPieceSettings)
                    continue;

                number = trackPieceSettings.pieceNumber;

                pieceName = trackPieceSettings.gameObject.name;
            }
            if (totalPieces < number)
            {
                totalPieces = number;
            }

            List<GameObject> nodeObjects = ChildrenOfTag(child.gameObject, "wp");
            Debug.Log("WP: " + nodeObjects.Count);

            if (previousTrackPiece != null)
            {
                nodeObjects.Sort(delegate (GameObject x, GameObject y)
                {
                    return Vector3.Distance(previousTrackPiece.transform.position, x.transform.position).CompareTo(Vector3.Distance(previousTrackPiece.transform.position, y.transform.position));
                });
            }
            
            int dif = 0;
            // Start and pit pieces also take the "wp_goline" and "pit_r" objects, then re-sort
            // everything by distance from child.right * 5, which is a point five units from the
            // world origin along the piece's right axis.
            if (pieceName.Contains("pitPiece") || pieceName.Contains("Startfield"))
            {
                //Special case for startfield and pit pieces
                List<GameObject> gnodeObjects = ChildrenOfTag(child.gameObject, "wp_goline");
                nodeObjects.AddRange(gnodeObjects);

                List<GameObject> rnodeObjects = ChildrenOfTag(child.gameObject, "pit_r");
                nodeObjects.AddRange(rnodeObjects);

                Vector3 fromPos = child.right * 5;

                nodeObjects.Sort(delegate (GameObject x, GameObject y)
                {
                    return Vector3.Distance(fromPos, x.transform.position).CompareTo(Vector3.Distance(fromPos, y.transform.position));
                });
            }


            for (int i = 0; i < nodeObjects.Count; i++)
            {
                // Each piece owns a block of eight numbers, and dif stays 0; for example, the
                // third waypoint (i = 2) of piece 3 gets 2 + 3 * 8 + 0 = 26.
                int nodeNumber = i + number * 8 + dif;
                if (maxTileNum < nodeNumber)
                {
                    maxTileNum = nodeNumber;
                }
                // Each waypoint object gets a WP_Node carrying the same number, piece name and
                // piece number as its Node.
                nodeObjects[i].AddComponent<WP_Node>().NodeNumber = nodeNumber;
                nodeObjects[i].GetComponent<WP_Node>().ParentName = pieceName;
                nodeObjects[i].GetComponent<WP_Node>().ParentNumber = number;
                nodes.Add(new Node(nodeObjects[i].transform.position, nodeObjects[i].name, pieceName, nodeNumber, number));

                if (nodeObjects[i].name == "wp_pit_f")
                {
                    startNodes.Add(nodes[nodes.Count - 1]);
                }
            }

            // Kept so that the next piece can sort its waypoints by distance from this one.
            previousTrackPiece = child;
        }

        Debug.Log("Max Tile: " + maxTileNum);
    }

    /// <summary>
    /// Leaves P_Node unchanged when there is no human or the human is not on a node.
    /// </summary>
    public void UpdateMyPos()
    {
        if(HumanPlayer == null)
        {
            return;
        }

        Node findNode = findNodeWithPosition(HumanPlayer.transform.position);

        if (findNode == null) return;

        P_Node = findNode;
    }

    public float pitAngle;

    /// <summary>
    /// Checks every ordered pair of nodes, so the cost grows with the square of the node count.
    /// Each check adds only the one-way link n1 to n2, so a link works both ways only when both
    /// orders pass.
    /// </summary>
    void CreateNodesNetworkConnections()
    {
        foreach(Node n1 in nodes)
        {
            foreach(Node n2 in nodes)
            {
                if (!n1.Equals(n2))
                {
                    // The empty branches block links: a garage node links only with gEntry,
                    // wp_pit_f is reachable only from Startfield or pit-piece nodes, and pitExit
                    // never links to gEntry even though gEntry may link to pitExit.
                    if((n1.nodeName == "garage") && (n2.nodeName != "gEntry")){ }
                    else if((n2.nodeName == "garage") && (n1.nodeName != "gEntry")){ }
                    else if (n2.nodeName == "wp_pit_f" && n1.nodeParent != "Startfield" && !n1.nodeParent.Contains("pitPiece")) { }
                    else if (n1.nodeName == "pitExit" && n2.nodeName == "gEntry") { }
                    else
                    {
                        // Distance here is full 3D, unlike the flat check in findNodeWithPosition.
                        if (Vector3.Distance(n1.Position, n2.Position) < 1.3f)
                        {
                            n1.Connections.Add(n2);
                        }
                    }
                }
            }
        }

        isReady = true;
    }

    /// <summary>
    /// Green lines mark links that exist both ways and magenta lines links that exist one way only,
    /// drawn 0.05 above the nodes.
    /// </summary>
    void DrawDebugNodes()
    {
        if (!drawNodes)
            return;

        foreach (Node n in nodes)
        {
            foreach (Node thisNode in n.Connections)
            {
                if (!thisNode.Connections.Contains(n))
                {
                    Debug.DrawLine(new Vector3(n.Position.x, n.Position.y + 0.05f,n.Position.z),
                        new Vector3(thisNode.Position.x, thisNode.Position.y + 0.05f, thisNode.Position.z), Color.magenta);
                }
                else
                {
                    Debug.DrawLine(new Vector3(n.Position.x, n.Position.y + 0.05f, n.Position.z),
                        new Vector3(thisNode.Position.x, thisNode.Position.y + 0.05f, thisNode.Position.z), Color.green);
                }
            }
        }
    }

    /// <summary>
    /// Marks each car node with a small black cross and cyan lines to its neighbours.
    /// </summary>
    void DrawBlockedNodes()
    {
        foreach(Node n in carNodes)
        {
            Debug.DrawLine(n.Position - new Vector3(0.05f, 0f, 0f), n.Position + new Vector3(0.05f, 0, 0), Color.black);
            Debug.DrawLine(n.Position - new Vector3(0f, 0f, 0.05f), n.Position + new Vector3(0f, 0, 0.05f), Color.black);
            foreach (Node neighbor in n.Connections)
            {
                Debug.DrawLine(n.Position, neighbor.Position, Color.cyan);
            }
        }
    }

    /// <summary>
    /// FindGameObjectsWithTag returns only active objects, so deactivated bots stop blocking nodes.
    /// </summary>
    public void UpdateCarNodes()
    {
        GameObject[] bots = GameObject.FindGameObjectsWithTag("robo");

        carNodes.Clear();
        foreach (GameObject g in bots)
        {
            carNodes.Add(g.GetComponent<BotController>().currentNode);
        }
        
    }

    /// <summary>
    /// Compares only x and z, so height is ignored; returns the first node in list order within
    /// threshold, or null.
    /// </summary>
    public Node findNodeWithPosition(Vector3 pos, float threshold = 0.2f)
    {
        Node findNode = null;

        foreach(Node n in nodes)
        {
            if (Vector3.Distance(new Vector3(n.Position.x,0, n.Position.z), new Vector3(pos.x, 0, pos.z)) < threshold)
            {
                findNode = n;
                break;
            }
        }

        return findNode;
    }

    /// <summary>
    /// Draws segments 0.1 above the nodes; a path with fewer than two nodes draws nothing.
    /// </summary>
    public static void drawPath(List<Node> path, float r = 1f, float g = 0f, float b = 0f)
    {
        for(int i = 1; i < path.Count; i++)
        {
            Debug.DrawLine(new Vector3( path[i-1].Position.x, path[i - 1].Position.y + 0.1f, path[i - 1].Position.z), 
                new Vector3(path[i].Position.x, path[i].Position.y + 0.1f, path[i].Position.z), new Color(r,g,b));
        }
    }

    /// <summary>
    /// Steps distance links from current, each time taking the first connection whose snapped
    /// heading is within 10 degrees of angle; an angle of -1 accepts any heading. Returns null when
    /// no connection qualifies; with distance 0 it returns current only if current has at least one
    /// connection.
    /// </summary>
    public Node neighborAt(Node current, int distance, float angle = -1f)
    {
        if (current == null)
            return null;

        foreach (Node neighbor in current.Connections)
        {
            float nodeAngle = AngleAdjustment(Angle(current.Position, neighbor.Position));
            if (angle != -1f)
            {
                angle = AngleAdjustment(angle);
            }

            if ((Mathf.Abs(angle - nodeAngle) < 10f) || angle == -1f)
            {
                if (distance > 0)
                {
                    if (distance == 1)
                    {
                        return neighbor;
                    }
                    else
                    {
                        return neighborAt(neighbor, distance - 1, angle);
                    }
                }
            }
            if (distance == 0)
            {
                return current;
            }
        }

        return null;
    }

    /// <summary>
    /// Gives the x-z heading from point1 to point2, measured from +z toward +x in the range 0 to
    /// 360; a step of +1 in x gives 90 and a step of -1 in x gives 270.
    /// </summary>
    private float Angle(Vector3 point1, Vector3 point2)
    {
        float bufX = point2.x - point1.x;
        float bufZ = point2.z - point1.z;
        return (Mathf.Atan2(bufX, bufZ) * 180 / Mathf.PI + 360) % 360;
    }

    /// <summary>
    /// Searches breadth first: openset works as a queue, so the first goal node reached has the
    /// fewest links from start. foundPath is cleared first and stays empty if no goal can be
    /// reached.
    /// </summary>
    public void AStarFindPath(Node start, List<Node> goal, List<Node> foundPath, List<Node> ignore, bool forceCross = false)
    {
        foundPath.Clear();

        List<Node> closedSet = new List<Node>();
        List<Node> openset = new List<Node>();

        openset.Add(start);
        Dictionary<Node, Node> came_from = new Dictionary<Node, Node>();

        // Refreshes carNodes so the blocked nodes match where the bots are now.
        UpdateCarNodes();

        if (!forceCross)
        {
            ignoreNodes(closedSet);
        }

        if (ignore != null)
        {
            foreach (Node n in ignore)
            {
                closedSet.Add(n);
            }
        }

        foreach (Node n in extraIgnore)
        {
            closedSet.Add(n);
        }

        while (openset.Count > 0)
        {
            Node current = openset[0];
            if (goal.Contains(current))
            {
                reconstruct_path(came_from, current, foundPath);
                break;
            }
            openset.Remove(current);
            closedSet.Add(current);

            foreach (Node neighbor in current.Connections)
            {
                // A node is queued once only, so its first predecessor stays in came_from and Add
                // never meets a duplicate key.
                if (!closedSet.Contains(neighbor) && !openset.Contains(neighbor))
                {
                    came_from.Add(neighbor, current);
                    openset.Add(neighbor);
                }
            }
        }

        // If nothing was found while occupied nodes were blocked, the search runs once more with
        // forceCross so the route may pass through cars; the retry passes true, so it cannot
        // recurse further.
        if (foundPath.Count == 0)
        {
            if (!forceCross)
            {
                AStarFindPath(start, goal, foundPath, ignore, true);
            }
        }
    }

    /// <summary>
    /// Returns the key with the smallest value, the first one on a tie, or null for an empty
    /// dictionary.
    /// </summary>
    Node NearestNode(Dictionary<Node, float> openset)
    {
        float curLowest = float.MaxValue;
        Node resultNode = null;

        foreach (KeyValuePair<Node, float> n in openset)
        {
            if (n.Value < curLowest)
            {
                resultNode = n.Key;
                curLowest = n.Value;
            }
        }

        return resultNode;
    }

    /// <summary>
    /// Follows came_from back to the node that has no predecessor and adds nodes to foundPath as
    /// the recursion unwinds, so the start side comes first.
    /// </summary>
    Node reconstruct_path(Dictionary<Node, Node> came_from, Node current_node, List<Node> foundPath)
    {
        if (came_from.ContainsKey(current_node))
        {
            foundPath.Add(reconstruct_path(came_from, came_from[current_node], foundPath));
            foundPath.Add(current_node);
            return current_node;
        }
        else
        {
            return current_node;
        }

    }

    /// <summary>
    /// Closes the human's node, which it finds by position and also stores in P_Node, and every car
    /// node.
    /// </summary>
    public void ignoreNodes(List<Node> closedSet)
    {
        if (HumanPlayer != null)
        {
            Node humanNode = findNodeWithPosition(HumanPlayer.transform.position);
            closedSet.Add(humanNode);
            P_Node = humanNode;
        }
        foreach (Node n in carNodes)
        {
            closedSet.Add(n);
        }
    }

    /// <summary>
    /// Reduces the angle modulo 360 and snaps anything above 350 or below 10 to 0, so headings on
    /// either side of 0 compare equal; 355 and 5 both become 0, while 90 stays 90.
    /// </summary>
    private float AngleAdjustment(float angle)
    {
        float angleAd = angle % 360;
        if (angleAd < 0)
        {
            angleAd = 360 - angleAd;
        }

        if (angleAd > 350)
        {
            angleAd = 0;
        }

        if (angleAd < 10)
        {
            angleAd = 0;
        }

        return angleAd;
    }
}
