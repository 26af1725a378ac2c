/*
 * Drives one computer-controlled car over a node grid owned by aiController, one discrete move per
 * turn. ButtonCall, run directly or after a random delay by MoveWithDelay, plans an A* path into
 * myPath toward the next track pieces, the start nodes or the pit node. nextStep then has
 * AvailableValidMoves fill availableActions and availableActionNodes from the gear, heading and
 * path, and makeRandomMove applies one action to currentNode, gear and direction. Update glides
 * the transform toward currentNode and handles arrival, empty fuel and refuelling. Trigger
 * callbacks remember the last two waypoints so a crash can send the car back, and count laps that
 * can end the race.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Communication;
using DS_Classes;
using UnityEngine;
using Random = UnityEngine.Random;

public class BotController : MonoBehaviour
{
	/// <summary>
	/// Supplies the node list, A* search, neighbour lookups, readiness flag, human player and pit
	/// angle used by every step below.
	/// </summary>
	public AIController aiController;
	/// <summary>
	/// Replaced with a fresh Bot in Start; its Gear, Fuel and Direction (degrees of yaw) drive
	/// every move and lookup.
	/// </summary>
	public Bot botScript;

	/// <summary>
	/// One brake-light blink is bl_delay seconds on and then bl_delay off, repeated bl_freq times:
	/// 5 × (0.1 + 0.1) = 1 second with these defaults.
	/// </summary>
	[SerializeField] private float bl_delay = 0.1f;
	[SerializeField] private int bl_freq = 5;

	/// <summary>
	/// Target node of the current move; moves only reassign it and Update then moves the transform
	/// toward it. When null it is found again from the car's position.
	/// </summary>
	[SerializeField] public Node currentNode;

	public GameObject pitNodeObject;

	/// <summary>
	/// Resolved on first need in Update from pitNodeObject's position; ButtonCall routes low-fuel
	/// cars to it.
	/// </summary>
	private Node pitNode;

	/// <summary>
	/// Filled by aiController.AStarFindPath in ButtonCall; index 1 serves as the next waypoint for
	/// heading checks and the fallback turn in nextStep.
	/// </summary>
	private List<Node> myPath = new List<Node>();

	/// <summary>
	/// Node the car left on its last move; DebugDrawMoves draws candidate lines from it.
	/// </summary>
	private Node lastNode;
	/// <summary>
	/// Excluded both from every A* search made here and from every candidate move in
	/// AvailableValidMoves.
	/// </summary>
	private List<Node> ignoreNodes = new List<Node>();

	/// <summary>
	/// Action names from AvailableValidMoves, each added once; makeRandomMove picks from it.
	/// </summary>
	private List<string> availableActions = new List<string>();
	/// <summary>
	/// Landing nodes for those actions, each added once; the turn pruning in AvailableValidMoves
	/// removes the same index here as in availableActions.
	/// </summary>
	private List<Node> availableActionNodes = new List<Node>();

	public bool isReady = true;
	/// <summary>
	/// Divides move counts in CalculateTrackRecords; with 2, two grid moves count as one unit of
	/// time.
	/// </summary>
	public float robotDivisor = 2;

	/// <summary>
	/// World units per second for MoveTowards; rotation uses twice this rate.
	/// </summary>
	private float speed = 3.5f;

	[Header("Brake Light")] public GameObject brakeLight;

	/// <summary>
	/// True while the transform has not yet reached currentNode; Update sets it every frame.
	/// </summary>
	public bool IsMoving = false;
	public int MyCurrentLap = 0;
	/// <summary>
	/// Set when the car leaves an "allowlap" trigger and cleared when a lap is counted.
	/// </summary>
	public bool IsLapUpgradAllowed = false;
	public int myFuel;

	/// <summary>
	/// Last two distinct waypoint-type objects entered; crash handling sends the car back to the
	/// node at prevPosObject.
	/// </summary>
	private GameObject currentPosObject, prevPosObject;

	/// <summary>
	/// Set by CalculateTrackRecords; totalTime is added to totalRaceTime each time a lap is
	/// counted.
	/// </summary>
	public float totalTime, sect1Time, sect2Time, sect3Time;
	public float totalMoveCount;
	public float totalRaceTime;

	public bool drawPath = false;

	/// <summary>
	/// Copied from InfoControl.DS_LVL in Start; selects the level-specific controllers in the
	/// trigger callbacks.
	/// </summary>
	private int DS_Level = 7;

	/// <summary>
	/// Three legs of one lap computed by CalculateTrackRecords and drawn red, green and blue when
	/// drawPath is set.
	/// </summary>
	private List<Node> path1 = new List<Node>();
	private List<Node> path2 = new List<Node>();
	private List<Node> path3 = new List<Node>();
	private GameObject carBody;
	public string botName = "ozee";
	/// <summary>
	/// Set when the car is sent back after a crash; blocks further crash handling until nextStep
	/// clears it on the next turn.
	/// </summary>
	private bool movingAfterCrash;
	public TextMesh botNameTxt;
	float delay = 1;

	public GameObject CP_Outer;

	private float delayTimer;
	/// <summary>
	/// Set by MoveWithDelay when a delayed ButtonCall is scheduled at level 7, cleared when
	/// ButtonCall finishes.
	/// </summary>
	private bool isDelayCall;

	/// <summary>
	/// Resets fuel to 55 and gear to 1, and schedules the level-based gear setup for 20 seconds
	/// later.
	/// </summary>
	private void Start()
	{
		botScript = new Bot();
		botScript.Gear = 1;
		botScript.Fuel = 55;
		Invoke(nameof(ch), 20f);

		// Snaps the heading to the nearest multiple of 60°, matching the six grid directions: a
		// yaw of 95 gives 95/60 ≈ 1.58, rounded to 2, so 120.
		botScript.Direction = Mathf.Round(transform.eulerAngles.y / 60) * 60f;

		MyCurrentLap = 0;
		IsLapUpgradAllowed = false;

		DS_Level = InfoControl.DS_LVL;

		// Game Settings
		carBody = transform.GetChild(0).gameObject;
	}

	/// <summary>
	/// Runs once, 20 seconds after Start, and reads the level again at that time. Levels 2–3 start
	/// moving in gear 3, level 4 in gear 4, levels 5–7 in gear 5 with 155 fuel; other levels keep
	/// gear 1 and 55 fuel. Then blinks the brake light.
	/// </summary>
	private void ch()
	{
		int i = InfoControl.DS_LVL;

		switch (i)
		{
			case 2:
			case 3:
				botScript.Gear = 3;
				break;

			case 4:
				botScript.Gear = 4;
				break;

			case 5:
			case 6:
			case 7:
				botScript.Gear = 5;
				botScript.Fuel = 155;
				break;
		}

		Debug.Log("BOT Gear: " + botScript.Gear);
		brakeLight.SetActive(false);

		StartCoroutine(BrakeLightCall());
	}

	/// <summary>
	/// Coroutine that toggles the brake light bl_freq times and leaves it off at the end.
	/// </summary>
	private IEnumerator BrakeLightCall()
	{
		for (int i = 0; i < bl_freq; i++)
		{
			brakeLight.SetActive(true);
			yield return new WaitForSeconds(bl_delay);
			brakeLight.SetActive(false);
			yield return new WaitForSeconds(bl_delay);
		}
	}

	/// <summary>
	/// Makes RecordMove count once per makeRandomMove; makeRandomMove clears it just before calling
	/// RecordMove.
	/// </summary>
	bool isMoveRecorded = false;

	// Update is called once per frame
	private void Update()
	{
		// Lap legs are drawn even while the car is not ready.
		if (drawPath)
		{
			AIController.drawPath(path1, 1, 0, 0);
			AIController.drawPath(path2, 0, 1, 0);
			AIController.drawPath(path3, 0, 0, 1);
		}

		// isReady turns false when fuel runs out on arrival or the car finishes at level 7, which
		// freezes everything below.
		if (!isReady)
		{
			return;
		}

		if (drawPath)
		{
			AIController.drawPath(myPath, 1, 0, 0);
			DebugDrawMoves();

			if (myPath.Count > 1)
			{
				Debug.DrawLine(myPath[1].Position - new Vector3(0.1f, 0, 0), myPath[1].Position + new Vector3(0.1f, 0, 0), Color.blue);
				Debug.DrawLine(myPath[1].Position - new Vector3(0, 0, 0.1f), myPath[1].Position + new Vector3(0, 0, 0.1f), Color.blue);
			}

			if (pitNode != null)
			{
				DrawNode(pitNode, Color.yellow);
			}
		}

		if (!aiController.isReady)
		{
			return;
		}

		// While moving, the car body is hidden when within 0.2 units of the human car so the two
		// models are not drawn on top of each other.
		if (aiController.HumanPlayer != null)
		{
			if (IsMoving && Vector3.Distance(transform.position, aiController.HumanPlayer.transform.position) < 0.2f)
			{
				carBody.SetActive(false);
			}
			else
			{
				carBody.SetActive(true);
			}
		}

		myFuel = botScript.Fuel;

		// Locate the node under the car on first use or after it was cleared.
		if (currentNode == null) currentNode = aiController.findNodeWithPosition(transform.position);
		if (currentNode == null) Debug.LogError("No Current Node found!");
		try
		{
			// Without a pitNodeObject the lookup throws; the exception is ignored and pitNode
			// stays null.
			if (pitNode == null) pitNode = aiController.findNodeWithPosition(pitNodeObject.transform.position);
		}
		catch (Exception) { }


		// Move Body
		try
		{
			// Moves only on X and Z toward the target at a fixed height of 0.03; at speed 3.5 a
			// 0.15-unit step takes about 0.043 seconds.
			transform.position = Vector3.MoveTowards(transform.position, new Vector3(currentNode.Position.x, 0.03f, currentNode.Position.z), Time.deltaTime * speed);
			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0, botScript.Direction, 0)), Time.deltaTime * speed * 2);
		}
		catch (Exception e) { Debug.LogError(e.StackTrace); }


		try
		{
			// On the node named "gEntry" the car drops to gear 1 and turns to face away from the
			// pit object (its yaw plus 180).
			if (currentNode.nodeName == "gEntry")
			{
				botScript.Gear = 1;
				botScript.Direction = pitNodeObject.transform.eulerAngles.y + 180;
			}
		}
		catch (Exception) { }

		try
		{
			// Within 0.02 units the move counts as finished. IsMoving was true on the previous
			// frames, so the crash check runs only on the first frame of arrival.
			if (Vector3.Distance(transform.position, currentNode.Position) < 0.02f) // Dist points matching
			{
				// With no fuel left on arrival the car disables its own GameObject and stops
				// taking part.
				if (botScript.Fuel <= 0)
				{
					this.gameObject.SetActive(false);
					isReady = false;
					IsMoving = false;
					return;
				}

				if (IsMoving)
				{
					CrashCheck();
				}

				IsMoving = false;
			}
			else if (Vector3.Distance(currentNode.Position, pitNode.Position) < 0.02f) // if pit node
			{
				botScript.Fuel = 155;
				botScript.Direction = pitNodeObject.transform.eulerAngles.y + 180;
				IsMoving = false;
			}
			else
			{
				IsMoving = true;
			}
		}
		catch (Exception e) { Debug.Log("Error BotController: " + e.StackTrace); }
	}

	/// <summary>
	/// Run once when the car lands on a node. A "Player" collider within 0.2 units counts as a
	/// crash only if that player is standing still, read from the path-follow component for the
	/// level (below 4: L3, 4: L5, otherwise L6). A crash logs a "Crash" sequence entry, retargets
	/// currentNode to the node at prevPosObject so Update drives the car back, and drops to gear 1.
	/// </summary>
	public void CrashCheck()
	{
		if (movingAfterCrash)
		{
			Debug.Log("Ignoring crash after replacement...");
		}
		else
		{
			Debug.Log("Bot Checking crash...");

			Collider[] colliders = Physics.OverlapSphere(transform.position, 0.2f);

			foreach (Collider c in colliders)
			{
				if (c.tag == "Player")
				{
					bool isPlayerMoving = false;
					if (InfoControl.DS_LVL < 4)
					{
						isPlayerMoving = c.GetComponent<DS_L3_CarPathFollow>().IsMoving;
					}
					else
					if (InfoControl.DS_LVL < 5)
					{
						isPlayerMoving = c.GetComponent<DS_L5_CarPathFollow>().IsMoving;
					}
					else
					{
						isPlayerMoving = c.GetComponent<DS_L6_CarPathFollow>().IsMoving;
					}

					if (!isPlayerMoving)
					{
						InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, prevPosObject.transform.position, transform.rotation, transform.rotation, "Crash", botScript.Gear);
						currentNode = aiController.findNodeWithPosition(prevPosObject.transform.position);
						movingAfterCrash = true;
						botScript.Gear = 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Plans one lap in three A* legs: from the car to nodes 7 pieces ahead, from there to nodes 12
	/// pieces ahead of the start node, then to aiController.startNodes. The halved node counts
	/// become move counts, and times are derived from them and the track size. Sector and track
	/// records on InitialSettingsForLevel.self are only ever lowered.
	/// </summary>
	public void CalculateTrackRecords()
	{
		path1.Clear();
		path2.Clear();
		path3.Clear();

		currentNode = aiController.findNodeWithPosition(transform.position);

		// Each leg starts at the last node of the previous one; an empty leg leaves every later
		// leg empty.
		aiController.AStarFindPath(currentNode, NextNumberdNodes(currentNode, 7), path1, ignoreNodes);
		if (path1.Count > 0)
			aiController.AStarFindPath(path1[path1.Count - 1], NextNumberdNodes(currentNode, 12), path2, ignoreNodes);
		if (path2.Count > 0)
			aiController.AStarFindPath(path2[path2.Count - 1], aiController.startNodes, path3, ignoreNodes, false);

		int p1c = path1.Count / 2;
		int p2c = path2.Count / 2;
		int p3c = path3.Count / 2;
		// Example: legs of 20, 16 and 30 nodes give p1c=10, p2c=8, p3c=15 and totalMoves 34.
		float totalMoves = p1c + p2c + p3c + 1;


		float totalLength = 6250;
		int totalCells = 25;
		try
		{
			GameObject track = GameObject.Find("Track");
			// Each child of "Track" counts 250 length units: 25 children give 6250, the default
			// when "Track" is not found.
			totalLength = track.transform.childCount * 0.25f * 1000;
			totalCells = track.transform.childCount;
		}
		catch (Exception e) { Debug.Log(e.StackTrace); }


		float sect1Length = 1500;
		float sect2Length = 1250;
		float sect3Length = totalCells - 11;

		// Length cancels out of every time below: totalTime = totalLength / (totalLength /
		// divisor) = divisor. With the example above and robotDivisor 2, totalTime = 17, sect1Time
		// = 5, sect2Time = 4 and sect3Time = (15 + 1) / 2 = 8.
		float divisor = totalMoves / robotDivisor;
		float sect1Divisor = p1c / robotDivisor;
		float sect2Divisor = p2c / robotDivisor;
		float sect3Divisor = (p3c + 1) / robotDivisor;

		Debug.Log("Track Length: " + totalLength);
		Debug.Log("Total Cells: " + totalMoves);
		Debug.Log("Moves: " + divisor);

		float velocity = totalLength / divisor;
		// A sector with zero moves divides by zero, giving infinite velocity and therefore a
		// sector time of 0.
		float velocity1 = sect1Length / sect1Divisor;
		float velocity2 = sect2Length / sect2Divisor;
		float velocity3 = sect3Length / sect3Divisor;

		Debug.Log("Velocity: " + velocity);

		totalTime = totalLength / velocity;
		sect1Time = sect1Length / velocity1;
		sect2Time = sect2Length / velocity2;
		sect3Time = sect3Length / velocity3;

		if (sect1Time < InitialSettingsForLevel.self.sector1Record)
			InitialSettingsForLevel.self.sector1Record = sect1Time;

		if (sect2Time < InitialSettingsForLevel.self.sector2Record)
			InitialSettingsForLevel.self.sector2Record = sect2Time;

		if (sect3Time < InitialSettingsForLevel.self.sector3Record)
			InitialSettingsForLevel.self.sector3Record = sect3Time;

		if (totalTime < InitialSettingsForLevel.self.trackRecord)
			InitialSettingsForLevel.self.trackRecord = totalTime;

		Debug.Log("Total Time: " + totalTime);
		Debug.Log("Sector 1 Time: " + sect1Time);
		Debug.Log("Sector 2 Time: " + sect2Time);
		Debug.Log("Sector 3 Time: " + sect3Time);
	}

	/// <summary>
	/// Handles three kinds of trigger: a crash with the human car when the player's node (P_Node)
	/// equals this car's target; a crash with another "robo" car aiming at the same node; and
	/// waypoint objects that update the last-two-waypoint memory. Both crash kinds need a previous
	/// waypoint and no crash already in progress. They log a "Crash" entry, send the car back to
	/// the node at prevPosObject, and drop to gear 1.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player" && IsMoving && !movingAfterCrash && aiController.P_Node != null && currentNode != null && aiController.P_Node.Equals(currentNode) && prevPosObject != null)
		{
			InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, prevPosObject.transform.position, transform.rotation, transform.rotation, "Crash", botScript.Gear);
			currentNode = aiController.findNodeWithPosition(prevPosObject.transform.position);
			botScript.Gear = 1;
			movingAfterCrash = true;
		}
		else
		if (other.tag == "robo" && IsMoving && prevPosObject != null && !movingAfterCrash && other.GetComponent<BotController>().currentNode.Equals(currentNode))
		{
			InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, prevPosObject.transform.position, transform.rotation, transform.rotation, "Crash", botScript.Gear);
			currentNode = aiController.findNodeWithPosition(prevPosObject.transform.position);
			botScript.Gear = 1;
			movingAfterCrash = true;
		}

		// The first waypoint only sets currentPosObject, so prevPosObject stays null until a
		// second, different waypoint is entered, and crash handling is skipped until then.
		// Re-entering the same waypoint changes nothing.
		if (other.tag == "wp" || other.tag == "goline" || other.tag == "pit_f" || other.tag == "pit_r")
		{
			if (currentPosObject == null) currentPosObject = other.gameObject;

			if (!other.gameObject.Equals(currentPosObject))
			{
				prevPosObject = currentPosObject;
				currentPosObject = other.gameObject;
			}
		}

		// With DS_Level of 5 or more, the branch reached is the level-6 controller's position
		// update, which is skipped when InfoControl.sceneIndex is 11.
		if (DS_Level >= 5)
		{
			if (DS_Level == 4)
			{
				DS_L5_CarController.ins.CalculateMyPosition();
			}
			else
			if (DS_Level < 4)
			{
				DS_L3_CarController.ins.CalculateMyPosition();
			}
			else
			{
				if (InfoControl.sceneIndex != 11)
				{
					DS_L6_CarController.ins.CalculateMyPosition();
				}
			}
		}
	}

	/// <summary>
	/// Counts laps as the car leaves the "upgradelap" trigger, and on the last lap either retires
	/// the car (level 7) or ends the game as a loss for the player (levels 2–6).
	/// </summary>
	private void OnTriggerExit(Collider coll)
	{
		if (coll.gameObject.tag == "allowlap" && !IsLapUpgradAllowed)
		{
				IsLapUpgradAllowed = true;
		}

		if (coll.tag == "upgradelap")
		{
			// The yaw of the vector from the target node back to the car is compared with
			// aiController.pitAngle. Example: that yaw is 0 and pitAngle is -130, so DeltaAngle
			// gives -130, which falls in [-145, -120] and the lap counts. Any other angle counts
			// as crossing the line the other way, and one lap is taken off, never going below 0.
			float startEndAngle = Mathf.Round(Mathf.DeltaAngle(Quaternion.LookRotation(transform.position - currentNode.Position).eulerAngles.y, aiController.pitAngle));
			Debug.Log("bot upgradelap , angle : " + startEndAngle);

			if (startEndAngle >= -145 && startEndAngle <= -120)
			{
				MyCurrentLap++;

				IsLapUpgradAllowed = false;
				totalRaceTime += totalTime;

				if (MyCurrentLap > 1)
					Information_PopUp.Instance.ShowMessage(botName + " is on Lap No : " + MyCurrentLap, true);
			}
			else
			{
				if (MyCurrentLap > 0)
				{
					MyCurrentLap--;
				}
			}

			// At level 7 a finishing car joins the reach order and deactivates itself instead of
			// ending the game.
			if (MyCurrentLap == InfoControl.maxLaps && InfoControl.DS_LVL >= 7)
			{
				DS_L6_GameController.ins.reachOrder.Add(gameObject);
				gameObject.SetActive(false);
				isReady = false;
				IsMoving = false;
			}

			// At levels 2–4 a robot finish ends the game through the L5 (level 4) or L3
			// controller, sets the player's position to 2, syncs with -1 and slows time to 1% of
			// normal.
			if (DS_Level >= 2 && DS_Level < 5)
			{
				if (MyCurrentLap == InfoControl.maxLaps)
				{
					if (DS_Level == 4)
						DS_L5_GameController.ins.EndGame_UI("Robot has Won TRY AGAIN");
					else
						DS_L3_GameController.ins.EndGame_UI("Robot has Won TRY AGAIN");
					InfoControl.gameStats.lap_position = 2;
					InfoControl.webAPIServives.sync(-1);
					Time.timeScale = 0.01f;
				}
			}
			else
			if (DS_Level == 5 || DS_Level == 6)
			{
				if (MyCurrentLap == InfoControl.maxLaps)
				{
					DS_L6_GameController.ins.EndGame_UI("Robot has Won TRY AGAIN");
					InfoControl.gameStats.lap_position = 2;
					InfoControl.webAPIServives.sync(-1);
					Time.timeScale = 0.01f;
				}
			}
		}
	}

	/// <summary>
	/// Lines from lastNode to each candidate landing node, offset by 0.02 on X and Z and raised by
	/// 0.1 so they stand out from the track.
	/// </summary>
	private void DebugDrawMoves()
	{
		foreach (Node n in availableActionNodes)
		{
			Debug.DrawLine(lastNode.Position, new Vector3(n.Position.x + 0.02f, n.Position.y + 0.1f, n.Position.z + 0.02f), Color.yellow);
		}
	}

	/// <summary>
	/// Draws a cross 0.2 units wide centred on the node.
	/// </summary>
	private void DrawNode(Node n, Color color)
	{
		Debug.DrawLine(n.Position - new Vector3(0.1f, 0, 0), n.Position + new Vector3(0.1f, 0, 0), color);
		Debug.DrawLine(n.Position - new Vector3(0, 0, 0.1f), n.Position + new Vector3(0, 0, 0.1f), color);
	}

	/// <summary>
	/// Plans and takes one turn. With no fuel it does nothing. The target set is the pit node when
	/// fuel is below 30, the nodes 4 pieces ahead while currentNode.ParentNumber is below 2, and
	/// otherwise the start nodes. AStarFindPath writes the result into myPath, and nextStep then
	/// picks the move.
	/// </summary>
	public void ButtonCall()
	{
		Debug.Log("Button Call() Robot: " + botName + " finding PATH");
		if (botScript.Fuel <= 0)
		{
			Debug.Log("Empty fuel!");
			return;
		}

		// The car's node is looked up again only when there is no path yet or no current node;
		// otherwise the node from the last move is kept.
		if (myPath.Count <= 0 || currentNode == null) currentNode = aiController.findNodeWithPosition(transform.position);
		if (currentNode == null) return;

		if (botScript.Fuel < 30)
		{
			aiController.AStarFindPath(currentNode, new List<Node> { pitNode }, myPath, ignoreNodes, false);
		}
		else
		if (currentNode.ParentNumber < 2)
		{
			aiController.AStarFindPath(currentNode, NextNumberdNodes(currentNode, 4), myPath, ignoreNodes);
		}
		else
		{
			aiController.AStarFindPath(currentNode, aiController.startNodes, myPath, ignoreNodes, false);
		}

		nextStep();
		isDelayCall = false;
	}

	private void OnGUI()
	{
	}

	/// <summary>
	/// Returns the candidate landing nodes except those named "wp_pit_f", as a new list.
	/// </summary>
	private List<Node> stripUselessNodes()
	{
		List<Node> n = new List<Node>();
		foreach (Node item in availableActionNodes)
		{
			if (item.nodeName != "wp_pit_f")
				n.Add(item);
		}

		return n;
	}

	/// <summary>
	/// At level 7 the turn runs after a random delay. The outer Random.Range(0, x) with x in [0.5,
	/// 1.5] gives a delay between 0 and 1.5 seconds: if x is 1.2, the delay falls in [0, 1.2]. A
	/// second request before the first fires cancels the pending call, so only one stays queued.
	/// Levels 1–6 run at once; any other level does nothing.
	/// </summary>
	public void MoveWithDelay()
	{
		int l = InfoControl.DS_LVL;
		if (l == 7)
		{
			if (!isDelayCall) 
			{
				isDelayCall = true;
			}
			else
			{
				CancelInvoke(nameof(ButtonCall));
			}
			Invoke(nameof(ButtonCall), Random.Range(0, Random.Range(0.5f, 1.5f)));
		}
		else if (l > 0 && l < 7)
		{
			ButtonCall();
		}
	}

	/// <summary>
	/// Tries move sources in order and stops at the first that moves the car: on a start node,
	/// moves on the path; with at least two path nodes and not on "wp_pit_f", moves on the path;
	/// with no actions, any move ignoring the path; then one straight step; finally a turn of up to
	/// 60° toward myPath[1] in gear 1, followed by a move ignoring the path. The crash flag is
	/// cleared first so the next arrival is checked again.
	/// </summary>
	private void nextStep()
	{
		movingAfterCrash = false; // mark movingAfterCrash to false.
		aiController.BotProcessedTurn();


		if (aiController.startNodes.Contains(currentNode))
		{
			availableActions.Clear();
			AvailableValidMoves(myPath);
			if (makeRandomMove()) return;
		}

		if (myPath.Count >= 2 && currentNode.nodeName != "wp_pit_f")
		{
			Debug.Log("Path: " + myPath.Count + " Name: " + currentNode.nodeName);
			AvailableValidMoves(myPath);
			if (makeRandomMove())
			{
				Debug.Log("Done moving");
				return;
			}
		}

		if (availableActions.Count <= 0)
		{
			AvailableValidMoves(myPath, false);
			if (makeRandomMove()) return;
		}
		Node n = null;
		try
		{
			// With an empty path, step one cell along botScript.Direction; otherwise step one gear
			// lower than the current gear (never below 1) along the present heading.
			if (myPath.Count == 0)
				n = findNodeAtAngle(botScript.Direction, 1);
			else
				n = aiController.neighborAt(currentNode, (botScript.Gear > 1 ? botScript.Gear - 1 : 1), transform.eulerAngles.y);
		}
		catch (Exception) { }

		// This straight step changes only lastNode and currentNode: it adds no sequence entry,
		// uses no fuel and counts no move.
		if (n != null && !n.Equals(currentNode))
		{
			lastNode = currentNode;
			currentNode = n;
			return;
		}

		Quaternion l = Quaternion.LookRotation(myPath[1].Position - transform.position);
		Debug.Log(l);
		// Turning at most 60° moves the heading by one grid direction toward myPath[1].
		float new_f = Quaternion.RotateTowards(transform.rotation, l, 60).eulerAngles.y;
		botScript.Direction = new_f;
		botScript.Gear = 1;
		Debug.Log("Reached here in else condition");
		AvailableValidMoves(myPath, false);
		makeRandomMove();
	}

	/// <summary>
	/// Returns the first node, in aiController.nodes order, on the next piece. The piece number
	/// wraps with totalPieces: with 25 pieces, a node on piece 24 looks for piece 0. Returns null
	/// if no node matches.
	/// </summary>
	private Node NextNumberdNode(Node current)
	{
		Node n = null;
		foreach (Node s in aiController.nodes)
		{
			int num = (current.ParentNumber + 1) % aiController.totalPieces;
			if (s.ParentNumber == num)
			{
				n = s;
				break;
			}
		}
		return n;
	}

	/// <summary>
	/// Returns every node exactly nextLevel pieces ahead, wrapping: piece 20 with nextLevel 7 and
	/// 25 pieces gives piece 2. Returns an empty list if none match.
	/// </summary>
	private List<Node> NextNumberdNodes(Node current, int nextLevel = 1)
	{
		List<Node> n = new List<Node>();
		foreach (Node s in aiController.nodes)
		{
			int num = (current.ParentNumber + nextLevel) % aiController.totalPieces;
			if (s.ParentNumber == num)
			{
				n.Add(s);
			}
		}
		return n;
	}


	/// <summary>
	/// Rebuilds the candidate actions for the current gear and heading. A straight step covers gear
	/// cells, a turn covers gear cells at ±60°, and a diagonal is one cell at ±60° and then the
	/// rest along the heading. With onPath, most candidates must land on pathNodes; the Up variants
	/// always must. The car counts as facing the wrong way when its heading differs from the
	/// bearing to myPath[1] by more than 70°; straight and gear-up moves are then skipped, turns
	/// are allowed only in gear 1, and the turn landing farther from the target is pruned.
	/// </summary>
	private void AvailableValidMoves(List<Node> pathNodes, bool onPath = true)
	{
		availableActions.Clear();
		availableActionNodes.Clear();

		Node node = null;
		Node diagNode = null;
		// Gear-up candidates need a gear below 4, so gear 4 and above cannot shift up.
		int maxGear = 4;

		bool getMeToPath = false;
		try
		{
			// With fewer than two path nodes the index throws, the exception is ignored, and
			// getMeToPath stays false.
			Quaternion lookRotation = Quaternion.LookRotation(myPath[1].Position - transform.position);
			float lookAngle = lookRotation.eulerAngles.y;
			float diff = Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, lookAngle));
			Debug.Log("Diff: " + diff);
			if (diff > 70) getMeToPath = true;
		}
		catch (Exception) { }

		Debug.Log("Wrong side: " + getMeToPath);

		// Determining Straight Direction
		// Nodes directly infront of car
		node = aiController.neighborAt(currentNode, botScript.Gear, transform.eulerAngles.y);
		if (node != null)
		{
			if (!onPath || pathNodes.Contains(node))
				if (!ignoreNodes.Contains(node) && !getMeToPath)
				{
					AddValueOnce(availableActions, "forward");
					AddNodeToAvailable(node);
					Debug.Log("Added Forward");
				}
		}
		// Nodes directly infront of car , on node numbered more
		if (botScript.Gear < maxGear && !getMeToPath)
		{
			node = aiController.neighborAt(currentNode, botScript.Gear + 1, transform.eulerAngles.y);
			if (node != null)
				if (pathNodes.Contains(node) && !ignoreNodes.Contains(node))
				{
					AddValueOnce(availableActions, "forwardUp");
					AddNodeToAvailable(node);
				}
		}
		// Nodes directly infront of car , on node lowered than current one
		if (botScript.Gear > 1)
		{
			node = aiController.neighborAt(currentNode, botScript.Gear - 1, transform.eulerAngles.y);
			if (node != null)
				if (!onPath || pathNodes.Contains(node))
					if (!ignoreNodes.Contains(node))
					{
						AddValueOnce(availableActions, "forwardDown");
						AddNodeToAvailable(node);
					}
		}

		if (getMeToPath && botScript.Gear > 1)
		{
			Debug.Log("Should not turn with higher gear on wrong side");
		}
		else
		{
			// Adding Left Right Movement
			float dR = float.MaxValue;
			float dL = float.MaxValue;
			// Turn distances are measured to the first node of the next piece, or to myPath[1]
			// when currentNode.Number is 0 or 1.
			Node nn = NextNumberdNode(currentNode);
			if (currentNode.Number == 0 || currentNode.Number == 1) { nn = myPath[1]; }

			// Turn to Right and move
			node = aiController.neighborAt(currentNode, botScript.Gear, normalizeAngle(transform.eulerAngles.y + 60f));
			if (node != null)
				if (!onPath || pathNodes.Contains(node))
					if (!ignoreNodes.Contains(node))
					{
						// Plain left and right turns are never offered from a node named "garage".
						if (currentNode.nodeName != "garage")
						{
							AddValueOnce(availableActions, "right");
							AddNodeToAvailable(node);

							if (nn != null)
								dR = Vector3.Distance(node.Position, nn.Position);
						}
					}

			// Turn to Left and move
			node = aiController.neighborAt(currentNode, botScript.Gear, normalizeAngle(transform.eulerAngles.y - 60f));
			if (node != null)
				if (!onPath || pathNodes.Contains(node))
					if (!ignoreNodes.Contains(node))
					{
						if (currentNode.nodeName != "garage")
						{
							AddValueOnce(availableActions, "left");
							AddNodeToAvailable(node);

							if (nn != null)
								dL = Vector3.Distance(node.Position, nn.Position);
						}
					}

			if (getMeToPath)
			{
				// Example: dR = 0.3 and dL = 0.1 removes "right". Equal distances, including both
				// still at MaxValue, keep both turns.
				if (availableActions.Contains("right") && dL < dR)
				{
					int i = availableActions.IndexOf("right");
					availableActions.RemoveAt(i);
					availableActionNodes.RemoveAt(i);
				}
				else if (availableActions.Contains("left") && dR < dL)
				{
					int i = availableActions.IndexOf("left");
					availableActions.RemoveAt(i);
					availableActionNodes.RemoveAt(i);
				}
			}
		}

		// Adding Diagonal Movement Forward Right
		node = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
		if (node != null)
			if (botScript.Gear < maxGear && !ignoreNodes.Contains(node))
			{
				// Forward Diag With Change of Gear
				if (botScript.Gear > 1)
				{
					diagNode = aiController.neighborAt(node, botScript.Gear - 1, transform.eulerAngles.y);
					if (diagNode != null)
						if (!onPath || pathNodes.Contains(diagNode))
							if (!ignoreNodes.Contains(diagNode))
							{
								AddValueOnce(availableActions, "forwardRight");
								AddNodeToAvailable(diagNode);
							}
				}
				// Forward Diagonal Without Change of Gear
				else if (!onPath || (pathNodes.Contains(node) && !ignoreNodes.Contains(node)))
				{
					AddValueOnce(availableActions, "forwardRight");
					AddNodeToAvailable(node);
				}
			}
		// Forward Diag with Change of Gear Num+1
		node = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
		if (node != null)
			if (botScript.Gear < maxGear && !ignoreNodes.Contains(node))
				if (currentNode.nodeName != "garage")
				{
					diagNode = aiController.neighborAt(node, botScript.Gear, transform.eulerAngles.y);
					if (diagNode != null)
						if (pathNodes.Contains(diagNode) && !ignoreNodes.Contains(diagNode))
						{
							AddValueOnce(availableActions, "forwardRightUp");
							AddNodeToAvailable(diagNode);
						}
				}
		// Forward Diag with Change of Gear Num-1
		node = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
		if (node != null)
			if (!onPath || pathNodes.Contains(node))
				if (currentNode.nodeName != "garage")
					if (botScript.Gear > 2)
					{
						diagNode = aiController.neighborAt(node, botScript.Gear - 2, transform.eulerAngles.y);
						if (diagNode != null)
							if (!onPath || pathNodes.Contains(diagNode))
								if (!ignoreNodes.Contains(diagNode))
								{
									AddValueOnce(availableActions, "forwardRightDown");
									AddNodeToAvailable(diagNode);
								}
					}

		// Adding Diagonal Movement Forward Left
		node = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
		if (node != null)
			if (!ignoreNodes.Contains(node))
				if (botScript.Gear > 1)
				{
					diagNode = aiController.neighborAt(node, botScript.Gear - 1, transform.eulerAngles.y);
					if (diagNode != null)
						if (!onPath || pathNodes.Contains(diagNode))
							if (!ignoreNodes.Contains(diagNode))
							{
								AddValueOnce(availableActions, "forwardLeft");
								AddNodeToAvailable(diagNode);
							}
				}
				else if (!onPath || (pathNodes.Contains(node) && !ignoreNodes.Contains(node)))
				{
					AddValueOnce(availableActions, "forwardLeft");
					AddNodeToAvailable(node);
				}
		// Forward Diag with Change of Gear Num+1
		node = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
		if (node != null)
			if (botScript.Gear < maxGear && !ignoreNodes.Contains(node))
				if (currentNode.nodeName != "garage")
				{
					diagNode = aiController.neighborAt(node, botScript.Gear, transform.eulerAngles.y);
					if (diagNode != null)
						if (pathNodes.Contains(diagNode) && !ignoreNodes.Contains(diagNode))
						{
							AddValueOnce(availableActions, "forwardLeftUp");
							AddNodeToAvailable(diagNode);
						}
				}
		// Forward Diag with Change of Gear Num-1
		node = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
		// The left -1 diagonal is offered only above maxGear, that is in gear 5, which ch sets for
		// levels 5–7.
		if (node != null)
			if (botScript.Gear > maxGear)
			{
				diagNode = aiController.neighborAt(node, botScript.Gear - 2, transform.eulerAngles.y);
				if (diagNode != null)
					if (!onPath || pathNodes.Contains(diagNode))
						if (!ignoreNodes.Contains(diagNode))
						{
							AddValueOnce(availableActions, "forwardLeftDown");
							AddNodeToAvailable(diagNode);
						}
			}

		// Off the path, straight, plain diagonal and Up candidates are removed one at a time while
		// more than one action remains, so plain turns and Down moves are kept whenever any are
		// present. availableActionNodes is left as it is.
		if (!onPath)
		{
			Debug.Log("Not on path");

			if (availableActions.Contains("forward") && availableActions.Count > 1) availableActions.Remove("forward");
			if (availableActions.Contains("forwardUp") && availableActions.Count > 1) availableActions.Remove("forwardUp");
			if (availableActions.Contains("forwardLeft") && availableActions.Count > 1) availableActions.Remove("forwardLeft");
			if (availableActions.Contains("forwardLeftUp") && availableActions.Count > 1) availableActions.Remove("forwardLeftUp");
			if (availableActions.Contains("forwardRight") && availableActions.Count > 1) availableActions.Remove("forwardRight");
			if (availableActions.Contains("forwardRightUp") && availableActions.Count > 1) availableActions.Remove("forwardRightUp");
		}

		foreach (var i in availableActions) Debug.Log(i);
	}

	/// <summary>
	/// Maps an action name to its landing node using the same geometry as AvailableValidMoves, and
	/// changes state as it goes. forward, left and right point Direction at the landing node.
	/// forwardUp and forwardDown change gear before the lookup. The diagonal Up and Down variants
	/// change gear only if a landing node exists. Plain diagonals keep both gear and direction.
	/// Returns null for an unknown name or a missing neighbour.
	/// </summary>
	private Node NodeOnAction(string action)
	{
		Node n = null;
		int gear = botScript.Gear;
		Debug.Log(gear + " " + action);
		switch (action)
		{
			case "forwardLeft":
				n = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
				if (n != null)
					if (botScript.Gear > 1)
					{
						n = aiController.neighborAt(n, botScript.Gear - 1, transform.eulerAngles.y);
					}
				break;
			case "forward":
				n = aiController.neighborAt(currentNode, botScript.Gear, transform.eulerAngles.y);
				if (n != null) botScript.Direction = Angle(currentNode.Position, n.Position);
				break;
			case "forwardRight":
				n = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
				if (n != null)
				{
					n = aiController.neighborAt(n, botScript.Gear - 1, transform.eulerAngles.y);
				}
				break;
			case "left":
				n = aiController.neighborAt(currentNode, botScript.Gear, normalizeAngle(transform.eulerAngles.y - 60f));
				if (n != null) botScript.Direction = Angle(currentNode.Position, n.Position);
				break;
			case "right":
				n = aiController.neighborAt(currentNode, botScript.Gear, normalizeAngle(transform.eulerAngles.y + 60));
				if (n != null) botScript.Direction = Angle(currentNode.Position, n.Position);
				break;
			case "forwardUp":
				botScript.Gear++;
				n = aiController.neighborAt(currentNode, botScript.Gear, transform.eulerAngles.y);
				break;
			case "forwardDown":
				botScript.Gear--;
				n = aiController.neighborAt(currentNode, botScript.Gear, transform.eulerAngles.y);
				break;
			case "forwardLeftUp":
				n = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
				if (n != null)
				{
					n = aiController.neighborAt(n, botScript.Gear, transform.eulerAngles.y);
					if (n != null)
					{
						botScript.Gear++;
					}
				}
				break;
			case "forwardLeftDown":
				n = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
				if (n != null)
				{
					n = aiController.neighborAt(n, botScript.Gear - 2, transform.eulerAngles.y);
					if (n != null)
					{
						botScript.Gear--;
					}
				}
				break;
			case "forwardRightUp":
				n = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
				if (n != null)
				{
					n = aiController.neighborAt(n, botScript.Gear, transform.eulerAngles.y);
					if (n != null)
					{
						botScript.Gear++;
					}
				}
				break;
			case "forwardRightDown":
				n = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
				if (n != null)
				{
					n = aiController.neighborAt(n, botScript.Gear - 2, transform.eulerAngles.y);
					if (n != null)
					{
						botScript.Gear--;
					}
				}
				break;
		}

		return n;
	}

	/// <summary>
	/// Picks one action at random, or with shortest the one whose landing node is closest to
	/// myPath[0], and with forceStraight replaces any non-straight choice with "forward". On a
	/// found landing node it logs the move with the target rotation and moves currentNode. Whenever
	/// a candidate existed it returns true, above level 4 uses one fuel, and counts one move, even
	/// if the lookup returned null.
	/// </summary>
	private bool makeRandomMove(bool forceStraight = false, bool shortest = false)
	{
		Node n = null;

		if (availableActions.Count > 0)
		{
			// Random.Range with ints excludes the upper bound, so the index is always valid.
			string action = availableActions[Random.Range(0, availableActions.Count)];
			if (shortest)
			{
				float minD = float.MaxValue;
				string newAction = "";
				foreach (string a in availableActions)
				{
					Node node = NodeOnAction(a);
					if (node != null)
					{
						float d = Vector3.Distance(node.Position, myPath[0].Position);
						if (d < minD)
						{
							minD = d;
							newAction = a;
						}
					}
				}

				if (newAction != "") action = newAction;
			}

			if (forceStraight && action != "forwardLeft" && action != "forwardRight" && action != "forward")
			{
				action = "forward";
			}

			Debug.Log("Action Performed: " + action);

			n = NodeOnAction(action);
			if (n != null)
			{
				InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), action, botScript.Gear);
				lastNode = currentNode;
				currentNode = n;
			}

			if (InfoControl.DS_LVL > 4)
				botScript.Fuel -= 1;

			isMoveRecorded = false;
			RecordMove();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Adds to totalMoveCount at most once until makeRandomMove clears isMoveRecorded again.
	/// </summary>
	void RecordMove()
	{
		if (!isMoveRecorded)
		{
			totalMoveCount++;
			isMoveRecorded = true;
		}
	}

	/// <summary>
	/// Variant picker that checks each computed landing node against availNodes, using the
	/// position-based findNodeAtAngle. It makes up to availableActions.Count random draws, which
	/// may repeat, and stops at the first accepted move, logging short codes such as "FL" or "FRU".
	/// Fuel is used only when a move is taken. forwardUp and forwardDown change gear even when the
	/// landing node is rejected.
	/// </summary>
	private bool makeRandomMoveOnNodes(List<Node> availNodes)
	{
		Node n = null;

		if (availNodes.Count > 0)
		{
			int AttemptToTake = 0;
			bool MoveTaken = false;

			while (AttemptToTake < availableActions.Count)
			{
				AttemptToTake++;
				string action = availableActions[Random.Range(0, availableActions.Count)];
				Debug.Log(action + " : " + availableActions.Count);
				switch (action)
				{
					case "forwardLeft":
						n = findNodeAtAngle(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
						if (n != null)
							if (botScript.Gear > 1)
							{
								n = findNodeAtAngle(n, botScript.Gear - 1, transform.eulerAngles.y);
								if (n != null && availNodes.Contains(n))
								{
									InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FL", botScript.Gear);
									lastNode = currentNode;
									currentNode = n;
									MoveTaken = true;
								}
							}
							else
							if (availNodes.Contains(n))
							{
								InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FL", botScript.Gear);
								lastNode = currentNode;
								currentNode = n;
								MoveTaken = true;
							}

						break;
					case "forward":
						n = findNodeAtAngle(currentNode, botScript.Gear, transform.eulerAngles.y);
						if (n != null && availNodes.Contains(n))
						{
							InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "F", botScript.Gear);
							botScript.Direction = Angle(currentNode.Position, n.Position);
							lastNode = currentNode;
							currentNode = n;
							MoveTaken = true;
						}
						break;
					case "forwardRight":
						n = findNodeAtAngle(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
						if (n != null)
						{
							n = aiController.neighborAt(n, botScript.Gear - 1, transform.eulerAngles.y);
							if (n != null && availNodes.Contains(n))
							{
								InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FR", botScript.Gear);
								lastNode = currentNode;
								currentNode = n;
								MoveTaken = true;
							}
						}
						break;
					case "left":
						n = findNodeAtAngle(currentNode, botScript.Gear, normalizeAngle(transform.eulerAngles.y - 60f));
						if (n != null && availNodes.Contains(n))
						{
							InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "L", botScript.Gear);
							botScript.Direction = Angle(currentNode.Position, n.Position);
							lastNode = currentNode;
							currentNode = n;
							MoveTaken = true;
						}
						break;
					case "right":
						n = findNodeAtAngle(currentNode, botScript.Gear, normalizeAngle(transform.eulerAngles.y + 60f));
						if (n != null && availNodes.Contains(n))
						{
							InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "R", botScript.Gear);
							botScript.Direction = Angle(currentNode.Position, n.Position);
							lastNode = currentNode;
							currentNode = n;
							MoveTaken = true;
						}
						break;
					case "forwardUp":
						botScript.Gear++;
						n = findNodeAtAngle(currentNode, botScript.Gear, transform.eulerAngles.y);
						if (n != null && availNodes.Contains(n))
						{
							InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FU", botScript.Gear);
							lastNode = currentNode;
							currentNode = n;
							MoveTaken = true;
						}
						break;
					case "forwardDown":
						botScript.Gear--;
						n = findNodeAtAngle(currentNode, botScript.Gear, transform.eulerAngles.y);
						if (n != null && availNodes.Contains(n))
						{
							InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FD", botScript.Gear);
							lastNode = currentNode;
							currentNode = n;
							MoveTaken = true;
						}
						break;
					case "forwardLeftUp":
						n = findNodeAtAngle(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
						if (n != null)
						{
							n = findNodeAtAngle(n, botScript.Gear, transform.eulerAngles.y);
							if (n != null && availNodes.Contains(n))
							{
								InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FLU", botScript.Gear);
								lastNode = currentNode;
								currentNode = n;
								botScript.Gear++;
								MoveTaken = true;
							}
						}
						break;
					case "forwardLeftDown":
						n = findNodeAtAngle(currentNode, 1, normalizeAngle(transform.eulerAngles.y - 60f));
						if (n != null)
						{
							n = findNodeAtAngle(n, botScript.Gear - 2, transform.eulerAngles.y);
							if (n != null && availNodes.Contains(n))
							{
								InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FLD", botScript.Gear);
								lastNode = currentNode;
								currentNode = n;
								botScript.Gear--;
								MoveTaken = true;
							}
						}
						break;
					case "forwardRightUp":
						n = findNodeAtAngle(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
						if (n != null)
						{
							n = findNodeAtAngle(n, botScript.Gear, transform.eulerAngles.y);
							if (n != null && availNodes.Contains(n))
							{
								InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FRU", botScript.Gear);
								lastNode = currentNode;
								currentNode = n;
								botScript.Gear++;
								MoveTaken = true;
							}
						}
						break;
					case "forwardRightDown":
						n = findNodeAtAngle(currentNode, 1, normalizeAngle(transform.eulerAngles.y + 60f));
						if (n != null)
						{
							n = findNodeAtAngle(n, botScript.Gear - 2, transform.eulerAngles.y);
							if (n != null && availNodes.Contains(n))
							{
								InfoControl.gameSequence.AddGameSequence(botName, currentNode.Position, n.Position, transform.rotation, Quaternion.Euler(0, botScript.Direction, 0), "FRD", botScript.Gear);
								lastNode = currentNode;
								currentNode = n;
								botScript.Gear--;
								MoveTaken = true;
							}
						}
						break;
				}

				if (MoveTaken)
					break;
			}


			if (MoveTaken)
			{
				if (InfoControl.DS_LVL > 4)
					botScript.Fuel--;

				return true;
			}
		}


		return false;
	}

	/// <summary>
	/// Compass bearing on the XZ plane, with 0° along +Z and 90° along +X, shifted into [0, 360).
	/// Example: (0,0,0) to (-1,0,0) gives atan2(-1, 0) = -90°, and (-90 + 360) % 360 = 270.
	/// </summary>
	private float
	Angle(Vector3 point1, Vector3 point2)
	{
		float ydiff = point2.x - point1.x;
		float xdiff = point2.z - point1.z;
		return (Mathf.Atan2(ydiff, xdiff) * 180.0f / 3.14159265359f + 360.0f) % 360.0f;
	}

	private void AddValueOnce(List<string> list, string val)
	{
		if (!list.Contains(val)) list.Add(val);
	}

	private void AddNodeToAvailable(Node n)
	{
		if (!availableActionNodes.Contains(n))
		{
			availableActionNodes.Add(n);
		}
	}

	/// <summary>
	/// Rounds to a whole degree, wraps into [0, 360), and snaps anything above 350 to 0. Example:
	/// -60 becomes 300, and 355 becomes 0.
	/// </summary>
	private float normalizeAngle(float angle)
	{
		float newAngle = (Mathf.Round(angle) + 360f) % 360f;
		if (newAngle > 350) newAngle = 0;
		return newAngle;
	}

	/// <summary>
	/// Looks up the node gear × 0.15 units from currentNode along the bearing, using sin for X and
	/// cos for Z to match Angle. Example: 90° in gear 2 probes 0.3 units toward +X at height 0.
	/// </summary>
	private Node findNodeAtAngle(float angle, int gear)
	{
		float lastX = currentNode.Position.x + Mathf.Sin(angle * Mathf.Deg2Rad) * 0.15f * gear;
		float lastZ = currentNode.Position.z + Mathf.Cos(angle * Mathf.Deg2Rad) * 0.15f * gear;

		Vector3 lastPosition = new Vector3(lastX, 0, lastZ);
		Node l = aiController.findNodeWithPosition(lastPosition);
		return l;
	}

	/// <summary>
	/// Same probe as above, but starting from fromNode.
	/// </summary>
	private Node findNodeAtAngle(Node fromNode, int gear, float angle)
	{
		float lastX = fromNode.Position.x + Mathf.Sin(angle * Mathf.Deg2Rad) * 0.15f * gear;
		float lastZ = fromNode.Position.z + Mathf.Cos(angle * Mathf.Deg2Rad) * 0.15f * gear;

		Vector3 lastPosition = new Vector3(lastX, 0, lastZ);
		Node l = aiController.findNodeWithPosition(lastPosition);
		return l;
	}
}
