/*
 * Drives a turn-based multiplayer track-building phase: a pit piece is laid first, then each
 * player in turn moves a spawned lane piece onto candidate tiles around the last placed piece
 * before a per-turn timer runs out. Update eases the zoom and overview cameras, counts the timer
 * down and, when it expires for the local player, places the piece and broadcasts its position or
 * passes the turn. PlaceTrackPiece locks a piece in, retags the previous one, advances the shared
 * static turn state through PassTurn and spawns the next piece; moves from other players arrive
 * through FixPiece and UndoAt. Pieces are located by tags ("Fixed", "FixedOld", "Moveable",
 * "gridLanePiece", "trackEnd") and by object names, so the order of retagging matters. Once the
 * track closes, playGame inserts sector pieces, renumbers, saves and scales the track and carries
 * it into the race scene, while LoadHeatSuccess fills the heat results panel from a web reply.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerTrackBuildingController : MonoBehaviour
{
    /// <summary>
    /// Seconds a player has per turn; PassTurn resets both this controller's timer and the
    /// interface's token timer to it.
    /// </summary>
    private const float MaxTime = 10f;

    public GameObject LanePieceModel;
    public GameObject PitPieceModel;
    public GameObject TribuneModel;
    public GameObject SectorPieceModel;
    public GameObject gridPieceModel;
    /// <summary>
    /// Static, so instance methods, static PassTurn paths and FixPiece all act on the same object;
    /// it holds the pit piece right after CreatePitPiece and the movable lane piece after
    /// SpawnLanePiece.
    /// </summary>
    private static GameObject CurrentPiece;
    [SerializeField]
    private GameObject local_curruntPiece;
    /// <summary>
    /// Lane piece created next to the pit during setup; CreateGridLanePieces resizes its collider,
    /// so it must exist before any grid is built, and its trackEnd markers drive AdjustFinalGrid.
    /// </summary>
    private GameObject lastLane;
    public bool isReady = false;
    private bool undoNeeded;
    private Vector3 initialPosition;
    public GameObject trackObj;
    private string currentTrack = "trackBuilding";

    /// <summary>
    /// Orthographic size the zoom camera returns to after placing, passing the turn or leaving undo
    /// mode.
    /// </summary>
    [SerializeField]
    private float normalZoomLevel = 0.10f;

    /// <summary>
    /// Wider orthographic size used while undo mode is on, so more of the track is in view.
    /// </summary>
    [SerializeField]
    private float undoZoomLevel = 0.25f;

    /// <summary>
    /// Current target orthographic size; Update eases the zoom camera toward it every frame.
    /// </summary>
    [SerializeField]
    private float zoomLevel = 0.09f;
    public static MultiplayerTrackBuildingController self;

    /// <summary>
    /// Index into MultiplayerController.self.playerIDs of the turn holder, wrapped back to zero by
    /// PassTurn.
    /// </summary>
    public static int turn = 0;
    /// <summary>
    /// Seconds left in the current turn; static, so Start resets it because a static value outlives
    /// any one instance.
    /// </summary>
    public static float timer = MaxTime;
    /// <summary>
    /// True while the local player is choosing a piece to roll back to; Update relabels the undo
    /// button from it.
    /// </summary>
    public static bool undo = false;
    public static int OPPONENTS_COUNT = 1;
    public static int lapSelection = 3;
    /// <summary>
    /// Cleared while LoadMyTrack waits for the web reply and set again by either callback or by
    /// playGame.
    /// </summary>
    public bool trackCheck = true;
    private int lapSelec;
    private int opponSelec;
    /// <summary>
    /// Start tiles collected by createStartingGrid; each call appends to it.
    /// </summary>
    public List<GameObject> grids = new List<GameObject>();

    [Header("Buttons")]
    public GameObject btnUndo;
    private Text btnUndoText;
    public GameObject gpUI;
    public GameObject btnRotateLeft;
    public GameObject btnRotateRight;
    public GameObject btnPlay;
    /// <summary>
    /// Re-entry guard for PlaceTrackPiece, which is reached both from Update's timeout and from
    /// FixPiece.
    /// </summary>
    private bool isPlacing = false;
    /// <summary>
    /// Lets TrackCompleteUI ask for the game start only once, although Update calls it every frame
    /// after completion.
    /// </summary>
    private bool gameStartSent = false;

    [Header("Camera")]
    public Camera zoomCamera;
    public Camera mainCamera;
    /// <summary>
    /// Zoom camera position captured in Start and used as its target while no piece is tagged
    /// Fixed.
    /// </summary>
    Vector3 zoomCamInitPos;
    private bool vibrateCheck = false;
    public GameObject btnNextHeat;
    public GameObject btnRestartHeat;

    [Header("Heats")]
    public GameObject[] heats;
    public Text txtTotalWinnings;
    public Text PAB_txt;
    public GameObject trackBounds;

    void Start()
    {
        initialPosition = transform.position;
        btnUndoText = btnUndo.transform.Find("Text").GetComponent<Text>();
        trackObj = GameObject.Find("Track");
        // The static PassTurn reaches this instance through self, so it has to be set before any
        // turn can pass.
        self = this;
        zoomCamInitPos = zoomCamera.transform.position;
        zoomLevel = normalZoomLevel;
        // Static turn state survives from an earlier building phase, so it is reset here.
        timer = MaxTime;
        turn = 0;
        // Heat results are requested only above this level; LoadHeatSuccess or LoadHeatFail
        // handles the reply.
        if (Communication.InfoControl.DS_LVL > 8)
        {
            Communication.InfoControl.webAPIServives.GetSubLevel(LoadHeatSuccess, LoadHeatFail);
        }
        btnRotateLeft.SetActive(false);
        btnRotateRight.SetActive(false);
        Communication.InfoControl.sectorNumber = 0;
    }

    void Update()
    {
        if (undo)
        {
            btnUndoText.text = "Cancel";
        }
        else
        {
            btnUndoText.text = "Undo";
        }
        // Until ReadyTrackBuilding or PlayGameWithDelay sets isReady, only the undo label is kept
        // current.
        if (!isReady)
        {
            return;
        }

        // Lerp by deltaTime * 3 moves the camera a frame-rate-scaled share of the remaining gap,
        // so it slows as it nears the target.
        zoomCamera.gameObject.transform.position = Vector3.Lerp(zoomCamera.transform.position, PositionZoomCamera(), Time.deltaTime * 3f);
        // The size closes one eighth of the gap per frame: at 0.09 with a target of 0.25 the gap
        // is 0.16, so the next frame reads 0.11.
        if (zoomCamera.orthographicSize < zoomLevel)
        {
            zoomCamera.orthographicSize += Mathf.Abs(zoomLevel - zoomCamera.orthographicSize) / 8f;
        }
        else if (zoomCamera.orthographicSize > zoomLevel)
        {
            zoomCamera.orthographicSize -= Mathf.Abs(zoomCamera.orthographicSize - zoomLevel) / 8f;
        }

        ControlCameraTop(mainCamera.gameObject);
        // Spectators get camera movement but no turn handling.
        if (L9_Interface.isSpectatorMode)
        {
            return;
        }
        // After the track closes, only the master client starts the game, while every client hides
        // the building controls.
        if (MP_Nodes.isTrackCompleted)
        {
            if (PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                TrackCompleteUI();
            }
            DisablePlayerUI();
            return;
        }
        if (MultiplayerController.self.isMyTurn())
        {
            ActivatePlayerUI();
        }
        else
        {
            DisablePlayerUI();
            // Off-turn the zoom target returns to normal, so an undo zoom does not linger.
            zoomLevel = normalZoomLevel;
        }

        string menutext1 = Mathf.RoundToInt(timer).ToString("F0");
        // The countdown runs only in the building state; otherwise the Track object is pinned to a
        // set position and scale, each child is eased down to height zero, and the turn logic
        // below is skipped. A missing Track object throws, and the catch leaves the frame
        // unchanged.
        if (currentTrack == "trackBuilding")
        {
            timer -= Time.deltaTime;
        }
        else
        {
            try
            {
                GameObject track = GameObject.Find("Track");
                track.transform.position = new Vector3(0.2694077f, 0f, 0.01185635f);
                track.transform.localScale = new Vector3(0.11111111f, 0.11111111f, 0.11111111f);
                foreach (Transform child in track.transform)
                {
                    child.position = Vector3.Lerp(child.position, new Vector3(child.position.x, 0, child.position.z), Time.deltaTime * 3f);
                }
            }
            catch (Exception e) { }

            return;
        }

        // On timeout the turn holder acts automatically; everyone else holds the timer at zero and
        // waits for the turn holder's message.
        if (timer < 0f)
        {
            if (MultiplayerController.self.isMyTurn())
            {
                // With exactly one child under the track the piece is placed where it stands;
                // SendFixRequest still reads the placed piece, because the next spawn is a
                // coroutine that waits first. With any other count the turn is passed and a fresh
                // lane piece is spawned.
                if (trackObj.transform.childCount == 1)
                {
                    if (PlaceTrackPiece())
                    {
                        MultiplayerController.self.SendFixRequest(CurrentPiece.transform.position.x, CurrentPiece.transform.position.z, CurrentPiece.transform.eulerAngles.y);
                    }
                }
                else
                {
                    MultiplayerController.self.PassTurn();
                    NewLanePiece();
                }
            }
            else
            {
                timer = 0f;
            }
        }
        // undoNeeded is cleared whenever a candidate tile exists, and set when none exist and the
        // track holds more than two children; otherwise it keeps its previous value.
        GameObject trck = GameObject.Find("Track");
        try
        {
            int l = GameObject.FindGameObjectsWithTag("gridLanePiece").Length;
            if (l != 0)
            {
                undoNeeded = false;
            }
            else if (trck.transform.childCount > 2)
            {
                undoNeeded = true;
            }
        }
        catch (Exception e)
        {
            // FindGameObjectsWithTag throws for an undefined tag, and the fallback then applies
            // only the child-count rule.
            if (trck.transform.childCount > 2)
            {
                undoNeeded = true;
            }
        }
    }

    /// <summary>
    /// Eases the overview camera toward a point above the centre of the x/z bounding box of the
    /// track's children, shifted in z by half the larger span. The span is held at 0.3 or more:
    /// children spread over x 0..0.1 and z 0..0.2 have a larger span of 0.2, which is raised to
    /// 0.3, giving a target of (0.05, 0.5, 0.25). Only position changes, at a fixed height of 0.5.
    /// </summary>
    void ControlCameraTop(GameObject camObject)
    {
        // trackObj comes from GameObject.Find in Start and is null when no active Track object
        // existed at that point.
        if (trackObj == null)
        {
            return;
        }
        float maxX = float.MinValue;
        float maxZ = float.MinValue;

        float minX = float.MaxValue;
        float minZ = float.MaxValue;

        foreach (Transform child in trackObj.transform)
        {
            if (child.position.x > maxX)
            {
                maxX = child.position.x;
            }

            if (child.position.z > maxZ)
            {
                maxZ = child.position.z;
            }

            if (child.position.x < minX)
            {
                minX = child.position.x;
            }

            if (child.position.z < minZ)
            {
                minZ = child.position.z;
            }
        }

        float widthX = maxX - minX;
        float widthZ = maxZ - minZ;
        float centerX = (minX + maxX) / 2;
        float centerZ = (minZ + maxZ) / 2;
        float cameraZoom = (widthX > widthZ) ? widthX : widthZ;
        if (cameraZoom < 300 * 0.001f)
        {
            cameraZoom = 300 * 0.001f;
        }
        Vector3 desirePosition = new Vector3(centerX, 0.5f, centerZ + (cameraZoom / 2));

        Vector3 targetPos = Vector3.Lerp(camObject.transform.position, desirePosition, Time.deltaTime * 2f);

        camObject.transform.position = targetPos;
    }

    /// <summary>
    /// Target for the zoom camera: the Fixed piece's position, or the mean x and z of the candidate
    /// tiles when any exist, keeping the camera's own height. Each axis falls back to the Fixed
    /// piece when its tile sum is not positive, so tiles at x 0.1 and 0.2 give 0.15, while a sum of
    /// -0.1 yields the Fixed piece's x. With no Fixed piece, the start position is returned.
    /// </summary>
    private Vector3 PositionZoomCamera()
    {
        GameObject fixedPiece = GameObject.FindGameObjectWithTag("Fixed");
        if (fixedPiece != null)
        {
            float x = fixedPiece.transform.position.x;
            float z = fixedPiece.transform.position.z;
            GameObject[] gridTiles = GameObject.FindGameObjectsWithTag("gridLanePiece");
            if (gridTiles.Length != 0)
            {
                x = 0;
                z = 0;
                foreach (GameObject tile in gridTiles)
                {
                    x += tile.transform.position.x;
                    z += tile.transform.position.z;
                }
                if (x > 0)
                {
                    x /= gridTiles.Length;
                }
                else
                {
                    x = fixedPiece.transform.position.x;
                }
                if (z > 0)
                {
                    z /= gridTiles.Length;
                }
                else
                {
                    z = fixedPiece.transform.position.z;
                }
            }
            return new Vector3(x, zoomCamera.transform.position.y, z);
        }
        else
        {
            return zoomCamInitPos;
        }
    }

    /// <summary>
    /// Runs every frame of the local player's turn and keeps both rotate buttons hidden.
    /// </summary>
    private void ActivatePlayerUI()
    {
        try
        {
            GameObject MyPiece = GameObject.FindGameObjectWithTag("Moveable");
            btnRotateLeft.SetActive(false);
            btnRotateRight.SetActive(false);
        }
        catch (Exception ex) { }
    }

    private void DisablePlayerUI()
    {
        btnRotateLeft.SetActive(false);
        btnRotateRight.SetActive(false);
        btnUndo.SetActive(false);
    }

    /// <summary>
    /// Shows the play button on every call, but asks MultiplayerController to start the game only
    /// the first time. Called each frame by the master client after completion, and once by
    /// LoadTrackSuccess.
    /// </summary>
    private void TrackCompleteUI()
    {
        DisablePlayerUI();
        btnPlay.SetActive(true);
        if (gameStartSent)
        {
            return;
        }
        gameStartSent = true;
        MultiplayerController.self.StartGameAfterTrackbuilding();
    }

    /// <summary>
    /// Advances the shared turn to the next player and restarts both timers; with three entries in
    /// playerIDs the turn goes 0, 1, 2 and then from 3 back to 0. It also resets MP_Nodes' per-turn
    /// state, leaves undo mode and hides the coloured markers on all pieces. Being static, it
    /// depends on self having been set in Start.
    /// </summary>
    public static void PassTurn()
    {
        timer = MaxTime;
        turn++;
        undo = false;
        if (turn >= MultiplayerController.self.playerIDs.Count)
        {
            turn = 0;
        }
        try
        {
            // A failure here is only logged, so the colour and timer resets below still run.
            MP_Nodes.self.RestVars();
        }
        catch (Exception ex)
        {
            Debug.Log("Nodes: " + ex.StackTrace);
        }
        undo = false;
        self.ResetTrackColors();
        L9_Interface.trackUI_Src.tokenTimer = MaxTime;
    }

    /// <summary>
    /// Hides the red, green and yellow marker children on each track piece; a piece lacking one
    /// throws at that Find, and any of its later markers stay as they were.
    /// </summary>
    private void ResetTrackColors()
    {
        foreach (Transform child in trackObj.transform)
        {
            try
            {
                child.Find("red").gameObject.SetActive(false);
                child.Find("green").gameObject.SetActive(false);
                child.Find("yellow").gameObject.SetActive(false);
            }
            catch (Exception ex) { }
        }
    }

    /// <summary>
    /// The spawn runs as a coroutine, so CurrentPiece is replaced only after its short wait, not
    /// before this call returns.
    /// </summary>
    public void NewLanePiece()
    {
        StartCoroutine(SpawnLanePiece());
    }

    /// <summary>
    /// Creates the next piece to place. With an empty track it builds the pit piece instead;
    /// otherwise it spawns a lane piece tagged Moveable, parented to the track and driven by
    /// MP_LanePiece, builds candidate tiles only on the local player's turn, and rechecks whether
    /// the track has closed. Beyond twelve children the scene object blockedArea is hidden;
    /// GameObject.Find sees only active objects, so later calls throw into the empty catch.
    /// </summary>
    private System.Collections.IEnumerator SpawnLanePiece()
    {
        // Waiting defers the spawn by at least one frame, so objects destroyed earlier in the
        // frame are gone and the caller still sees the previous CurrentPiece.
        yield return new WaitForSeconds(0.001f);
        GameObject track = GameObject.Find("Track");
        if (track.transform.childCount > 0)
        {
            CurrentPiece = Instantiate(LanePieceModel, new Vector3(0, 0.01f, -0.09326934f), Quaternion.identity);
            CurrentPiece.AddComponent<MP_LanePiece>();
            if (CurrentPiece.GetComponent<SphereCollider>() == null)
            {
                CurrentPiece.AddComponent<SphereCollider>();
            }
            CurrentPiece.transform.parent = track.transform;
            ((SphereCollider)CurrentPiece.GetComponent("SphereCollider")).radius = 0.0295f;
            CurrentPiece.tag = "Moveable";
            Vector3 newPos = new Vector3(CurrentPiece.transform.position.x, 0.01f, CurrentPiece.transform.position.z);
            CurrentPiece.transform.position = newPos;
            if (MultiplayerController.self.isMyTurn())
            {
                CreateGridLanePieces();
            }
            // Once this is true, Update stops the turn cycle and PlaceTrackPiece stops spawning
            // pieces.
            MP_Nodes.isTrackCompleted = MP_Nodes.isTrackClose(true);
        }
        else
        {
            CreatePitPiece();
        }
        try
        {
            if (track.transform.childCount > 12)
            {
                GameObject.Find("blockedArea").SetActive(false);
            }
        }
        catch (Exception ext)
        {

        }
        // The lane piece gets its TrackPieceSettings here; its pieceNumber is assigned when
        // PlaceTrackPiece locks it in.
        CurrentPiece.AddComponent<TrackPieceSettings>();
    }

    /// <summary>
    /// Lays the starting pit piece with its tribune, snapped to the staggered grid and tagged
    /// Fixed, then one lane piece beside it. That lane goes to the position of a pit child with
    /// index 5, 6 or 7, picked at random because Random.Range's int upper bound is exclusive, then
    /// snapped, numbered 0 and tagged FixedOld. Six trackEnd marker objects are placed at its
    /// nested child positions, and AdjustFinalGrid later keeps only the tiles that touch them.
    /// </summary>
    private void CreatePitPiece()
    {
        GameObject track = GameObject.Find("Track");
        CurrentPiece = Instantiate(PitPieceModel, new Vector3(0.2609064f, 0f, 0.01474103f), Quaternion.identity);
        GameObject trubune = Instantiate(TribuneModel, CurrentPiece.transform.position, CurrentPiece.transform.rotation);
        trubune.transform.parent = CurrentPiece.transform;
        trubune.transform.localScale = new Vector3(0.01695f, 0.01695f, 0.01695f);
        CurrentPiece.transform.parent = track.transform;
        if (CurrentPiece.GetComponent<SphereCollider>() == null)
        {
            CurrentPiece.AddComponent<SphereCollider>();
        }
        ((SphereCollider)CurrentPiece.GetComponent("SphereCollider")).radius = 0.05f;
        CurrentPiece.tag = "Fixed";
        CurrentPiece.transform.position = snapPosition(CurrentPiece.transform.position, 0.01792f, 0.01554489f);

        CurrentPiece.transform.position = new Vector3(CurrentPiece.transform.position.x, 0.00f, CurrentPiece.transform.position.z);
        CurrentPiece.AddComponent<TrackPieceSettings>();
        // Taken after parenting, so the count includes the pit itself.
        CurrentPiece.GetComponent<TrackPieceSettings>().pieceNumber = track.transform.childCount;
        try
        {
            CurrentPiece.transform.Find("blockedArea").gameObject.SetActive(false);
        }
        catch (Exception ex)
        {
            Debug.Log("Track Error: " + ex.StackTrace);
        }

        local_curruntPiece = CurrentPiece;
        lastLane = Instantiate(LanePieceModel);
        lastLane.AddComponent<TrackPieceSettings>();
        lastLane.GetComponent<TrackPieceSettings>().pieceNumber = 0;
        int Childnum = UnityEngine.Random.Range(5, 8);
        Vector3 pos = CurrentPiece.transform.GetChild(Childnum).position;
        lastLane.transform.position = snapPosition(pos, 0.01792f, 0.01554489f);
        Debug.Log("Setting Lastlane position: " + lastLane.transform.position + " : " + pos);
        lastLane.transform.SetParent(track.transform);
        lastLane.tag = "FixedOld";
        for (int i = 0; i < 6; i++)
        {
            GameObject toCreate = new GameObject("trackEnd");
            toCreate.tag = "trackEnd";
            toCreate.transform.position = lastLane.transform.GetChild(0).GetChild(1).GetChild(i).position;
            toCreate.transform.SetParent(lastLane.transform);
        }
    }

    private void AdjustSectorAngle(GameObject sectObj)
    {
        //First check sector grid is overlaping any track piece or not
        //if overlaping     -> 60d
        //else              -> try overlaping again, then 60d

        Transform grids = sectObj.transform.GetChild(0).GetChild(3);
        // Fixed child indices within the sector model, so the model's hierarchy must keep this
        // layout.
        GameObject child1 = grids.GetChild(7).gameObject;
        GameObject child2 = grids.GetChild(8).gameObject;

        // Up to three passes check for a collider tagged wp within 0.005 of grid child 7, then of
        // child 8, turning the sector 60 degrees on any hit. The loop ends at the first pass where
        // neither touches one, so at most 180 degrees are added.
        for (int i = 0; i < 3; i++)
        {
            bool rotated = false;
            Collider[] cols = Physics.OverlapSphere(child1.transform.position, 0.005f);
            Debug.Log("Cols: " + cols.Length);
            foreach (Collider col in cols)
            {
                if (col.tag == "wp")
                {
                    rotated = true;
                    break;
                }
            }
            if (rotated)
            {
                sectObj.transform.eulerAngles += new Vector3(0, 60, 0);
            }
            else
            {
                cols = Physics.OverlapSphere(child2.transform.position, 0.005f);
                Debug.Log("Cols2: " + cols.Length);
                foreach (Collider col in cols)
                {
                    if (col.tag == "wp")
                    {
                        rotated = true;
                        break;
                    }
                }
                if (rotated)
                {
                    sectObj.transform.eulerAngles += new Vector3(0, 60, 0);
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Inserts two sector pieces into the child order, at one third and about two thirds of the
    /// track, taking over the pieceNumber of the piece each lands on and destroying that piece's
    /// TrackPieceSettings. With 12 children the first goes to index 4, pushing the original to 5,
    /// so the second index (4 * 2) + 1 = 9 reaches the piece that was at 8. Each sector starts at
    /// zero yaw before AdjustSectorAngle turns it.
    /// </summary>
    public void AdjustSectors()
    {
        //Sectors Start
        int sectorsPos = trackObj.transform.childCount / 3;
        Transform sector1 = trackObj.transform.GetChild(sectorsPos);
        TrackPieceSettings trackSettings = sector1.GetComponent<TrackPieceSettings>();
        // Instantiate with a parent appends the sector as the last child; SetSiblingIndex then
        // moves it in front of the piece it takes over.
        GameObject secObj = Instantiate(SectorPieceModel, sector1.position, sector1.rotation, trackObj.transform);
        secObj.transform.SetSiblingIndex(sectorsPos);
        secObj.AddComponent<TrackPieceSettings>();
        secObj.GetComponent<TrackPieceSettings>().pieceNumber = trackSettings.pieceNumber;
        Destroy(trackSettings);
        secObj.transform.rotation = Quaternion.Euler(0, 0, 0);
        AdjustSectorAngle(secObj);

        // Sectors End
        sectorsPos = (sectorsPos * 2) + 1;
        sector1 = trackObj.transform.GetChild(sectorsPos);
        trackSettings = sector1.GetComponent<TrackPieceSettings>();
        secObj = Instantiate(SectorPieceModel, sector1.position, sector1.rotation, trackObj.transform);
        secObj.transform.SetSiblingIndex(sectorsPos);
        secObj.AddComponent<TrackPieceSettings>();
        secObj.GetComponent<TrackPieceSettings>().pieceNumber = trackSettings.pieceNumber;
        Destroy(trackSettings);
        secObj.transform.rotation = Quaternion.Euler(0, 0, 0);
        AdjustSectorAngle(secObj);
    }

    /// <summary>
    /// Removes the movable piece and all candidate tiles while leaving placed pieces; Destroy takes
    /// effect at the end of the frame.
    /// </summary>
    public static void RemoveUnFixedPieces()
    {
        try
        {
            Destroy(GameObject.FindGameObjectWithTag("Moveable"));
            GameObject[] escattered = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject item in escattered)
            {
                Destroy(item);
            }
        }
        catch (Exception e)
        {
            Debug.Log("Grid: " + e.StackTrace);
        }
    }

    /// <summary>
    /// Locks CurrentPiece into the track and returns whether it was accepted. A pit piece is always
    /// accepted; a lane piece is frozen, validated by MP_LanePiece and counts as valid when its
    /// yellow marker is active. Off-turn clients accept regardless, since they apply a placement
    /// made elsewhere. On success the piece becomes Fixed at height 0, numbered by the child count,
    /// the turn passes and the next piece spawns unless the track is closed. On failure dragging is
    /// re-enabled.
    /// </summary>
    public bool PlaceTrackPiece()
    {
        if (isPlacing)
        {
            return false;
        }
        // Set before any work and cleared at the end, so a call arriving while one is running
        // returns false.
        isPlacing = true;
        zoomLevel = normalZoomLevel;
        bool valid = false;
        if (CurrentPiece.name == "pitPiece(Clone)")
        {
            valid = true;
        }
        else
        {
            try
            {
                CurrentPiece.GetComponent<MP_LanePiece>().enabled = false;
                CurrentPiece.GetComponent<MP_LanePiece>().validateTrackPiece();
                // If validation throws, valid stays false and the piece is treated as misplaced.
                valid = CurrentPiece.transform.Find("yellow").gameObject.activeSelf;
            }
            catch (Exception ex)
            {
                Debug.Log("Lane: " + ex.StackTrace);
            }
        }
        if (!MultiplayerController.self.isMyTurn())
        {
            valid = true;
        }
        if (valid)
        {
            GameObject track = GameObject.Find("Track");
            GameObject[] fixedPiece = GameObject.FindGameObjectsWithTag("Fixed");
            // Older Fixed pieces are demoted first, so the Fixed lookups in grid building and the
            // zoom camera find the new piece.
            foreach (GameObject item in fixedPiece)
            {
                item.tag = "FixedOld";
            }
            CurrentPiece.tag = "Fixed";
            CurrentPiece.transform.position = new Vector3(CurrentPiece.transform.position.x, 0.0f, CurrentPiece.transform.position.z);
            CurrentPiece.GetComponent<MP_LanePiece>().spectatorCircle.SetActive(false);
            Destroy(CurrentPiece.GetComponent<MP_LanePiece>());
            CurrentPiece.GetComponent<TrackPieceSettings>().pieceNumber = track.transform.childCount;
            // PassTurn runs before the spawn, so the next piece's tiles are built for the new turn
            // holder.
            PassTurn();
            if (!MP_Nodes.isTrackCompleted)
            {
                StartCoroutine(SpawnLanePiece());
            }
            try
            {
                GameObject[] escattered = GameObject.FindGameObjectsWithTag("gridLanePiece");
                foreach (GameObject item in escattered)
                {
                    Destroy(item);
                }
            }
            catch (Exception e)
            {
                Debug.Log("Grid: " + e.StackTrace);
            }
        }
        else
        {
            CurrentPiece.GetComponent<MP_LanePiece>().enabled = true;
            Debug.Log("Please place tile on valid position");
        }
        isPlacing = false;
        return valid;
    }

    /// <summary>
    /// Builds the tiles where the local player may put the movable piece, then drops tiles away
    /// from the open end and moves the piece onto one. With more than three children it rings the
    /// Fixed piece with up to six lane tiles at distance 0.05376 and up to twelve sector tiles at
    /// 0.047421. Each tile is kept only when the validity checks and the tile's own script agree.
    /// With three or fewer children it builds the start tiles beside the pit instead.
    /// </summary>
    public void CreateGridLanePieces()
    {
        // lastLane is created by CreatePitPiece, so this must not run before it; its collider is
        // shrunk before any tile is tested.
        lastLane.GetComponent<SphereCollider>().radius = 0.015f;
        Debug.Log("Creating Grid");
        if (!MultiplayerController.self.isMyTurn())
        {
            Debug.Log("Not my turn");
            return;
        }
        try
        {
            GameObject[] grids_1 = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject grid in grids_1)
            {
                Destroy(grid);
            }
        }
        catch (Exception e) { }

        GameObject fixedPiece = GameObject.FindGameObjectWithTag("Fixed");
        GameObject MyPiece = GameObject.FindGameObjectWithTag("Moveable");
        if (GameObject.Find("Track").transform.childCount > 3)
        {
            Debug.Log("Choosed normal option");
            Destroy(GameObject.Find("gridTiles"));
            GameObject gridTiles = new GameObject("gridTiles");

            // When either the movable or the placed piece is a sector, the ring skips direction
            // sectorPos and its opposite. Yaw 120 gives 120 / 60 + 1 = 3, so directions 3 and (3 +
            // 3) % 6 = 0 are skipped; yaw 300 gives 6, wrapped to 0, so 0 and 3 are skipped.
            int sectorPos = 0;
            if (MyPiece.name == "sectorPiece(Clone)")
            {
                sectorPos = (int)(MyPiece.transform.eulerAngles.y / 60) + 1;
            }
            else if (fixedPiece.name == "sectorPiece(Clone)")
            {
                sectorPos = (int)(fixedPiece.transform.eulerAngles.y / 60) + 1;
            }
            sectorPos = sectorPos % 6;
            int sectorIgDir = (sectorPos + 3) % 6;
            for (int i = 0; i < 6; i++)
            {
                if (((fixedPiece.name != "sectorPiece(Clone)") && (MyPiece.name != "sectorPiece(Clone)")) || ((i != sectorPos) && (i != sectorIgDir)))
                {
                    // Direction i lies at 30 + 60 * i degrees, so i = 0..5 covers 30, 90, 150,
                    // 210, 270 and 330; 0.017453292 converts degrees to radians.
                    int index = (i * (60) + 30) % 360;
                    float x = Mathf.Sin(index * 0.017453292f) * 0.05376f;
                    float z = Mathf.Cos(index * 0.017453292f) * 0.05376f;

                    // The ring distance 0.05376 falls inside isValidLanePiece's first band, so
                    // that check passes for these points.
                    if (isValidLanePiece(fixedPiece.transform.position + new Vector3(x, 0f, z), fixedPiece.transform.position) && isValidSectorPiece(MyPiece, fixedPiece.transform.position + new Vector3(x, 0f, z)))
                    {
                        GameObject grid = Instantiate(gridPieceModel, fixedPiece.transform.position + new Vector3(x, 0f, z), Quaternion.identity);
                        grid.tag = "gridLanePiece";
                        grid.AddComponent<GridPieceScript>();
                        ((SphereCollider)grid.GetComponent("SphereCollider")).radius = 0.0295f;
                        if (!grid.GetComponent<GridPieceScript>().isValidLanePiece())
                        {
                            Destroy(grid);
                        }
                        else
                        {
                            Debug.Log("reached here");
                            grid.tag = "gridLanePiece";
                            foreach (Transform child in grid.transform)
                            {
                                // On lane tiles the child named 7_piece is hidden and every other
                                // child is shown.
                                if (child.name == "7_piece")
                                {
                                    child.gameObject.SetActive(false);
                                }
                                else
                                    child.gameObject.SetActive(true);
                                if (child.gameObject.GetComponent<Renderer>() != null)
                                {
                                    child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                    child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                                }
                            }
                            grid.transform.parent = gridTiles.transform;
                        }
                    }
                }
            }

            //Sector Grid

            float[] sectorAngles = { 349, 169, 191, 131, 229, 49, 311, 109, 71, 251, 289, 11 };
            // When a sector is involved, each angle is made relative to the sector's yaw, wrapped
            // into 0..360 and rounded, and only the five relative values listed below pass. At yaw
            // 0 that keeps 349, 169, 191, 11 and 229 themselves; at yaw 60 the angle 49 gives -11,
            // wrapped to 349, so it passes. With no sector involved, all twelve angles are tried.
            for (int i = 0; i < 12; i++)
            {
                float index = 0f;
                if (MyPiece.name == "sectorPiece(Clone)")
                {
                    index = sectorAngles[i] - MyPiece.transform.eulerAngles.y;
                }
                else if (fixedPiece.name == "sectorPiece(Clone)")
                {
                    index = sectorAngles[i] - fixedPiece.transform.eulerAngles.y;
                }
                if (index < 0)
                {
                    index = 360 + index;
                }
                index = Mathf.Round(index);
                if (fixedPiece.name == "sectorPiece(Clone)" || MyPiece.name == "sectorPiece(Clone)")
                {
                    if ((index != 349) && (index != 169) && (index != 191) && (index != 11) && (index != 229))
                    {
                        Debug.Log("Ignored: " + index);
                        continue;
                    }
                }
                float angle = sectorAngles[i];
                float x = Mathf.Sin(angle * 0.017453292f) * 0.047421f;
                float z = Mathf.Cos(angle * 0.017453292f) * 0.047421f;
                // isValidSectorPiece returns true outright unless the movable piece is a sector,
                // so for lane pieces only the tile script filters these.
                if (isValidSectorPiece(MyPiece, fixedPiece.transform.position + new Vector3(x, 0f, z)))
                {
                    GameObject grid = Instantiate(gridPieceModel, fixedPiece.transform.position + new Vector3(x, 0f, z), Quaternion.identity);
                    grid.tag = "gridLanePiece";
                    ((SphereCollider)grid.GetComponent("SphereCollider")).radius = 0.0295f;
                    grid.AddComponent<GridPieceSectorScript>();
                    if (!grid.GetComponent<GridPieceSectorScript>().isValidLanePiece())
                    {
                        Destroy(grid);
                    }
                    else
                    {
                        grid.tag = "gridLanePiece";
                        foreach (Transform child in grid.transform)
                        {
                            if (child.gameObject.GetComponent<Renderer>() != null)
                            {
                                child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                            }
                        }
                        grid.transform.parent = gridTiles.transform;
                    }
                }
            }

            GameObject grs = GameObject.Find("gridTiles");
            for (int i = 0; i < grs.transform.childCount; i++)
            {
                Transform grid = grs.transform.GetChild(i);
                Debug.Log("dist :" + Vector3.Distance(grid.position, fixedPiece.transform.position));
            }
        }
        else
        {
            createStartingGrid();
        }
        // Both follow-ups are coroutines that wait 0.1 s, so tiles destroyed above are gone before
        // they search by tag.
        StartCoroutine(AdjustFinalGrid());
        RepositionTrackPiece();
    }

    /// <summary>
    /// After 0.1 s, gives each trackEnd marker a 0.01 sphere collider and looks for any candidate
    /// tile whose sphere touches one. If at least one does, every tile touching none is destroyed;
    /// if none does, all tiles stay. With two tiles at the open end and one elsewhere, only the two
    /// remain.
    /// </summary>
    private System.Collections.IEnumerator AdjustFinalGrid()
    {
        yield return new WaitForSeconds(0.1f);
        GameObject[] gridObjs = GameObject.FindGameObjectsWithTag("gridLanePiece");
        if (gridObjs.Length == 0)
        {
            yield break;
        }
        bool check;
        GameObject[] trackCheckers = GameObject.FindGameObjectsWithTag("trackEnd");
        foreach (GameObject checker in trackCheckers)
        {
            // The markers are plain objects made in CreatePitPiece, so the collider is added on
            // first use.
            if (checker.GetComponent<SphereCollider>() == null)
            {
                checker.AddComponent<SphereCollider>();
            }
            checker.GetComponent<SphereCollider>().radius = 0.01f;
        }
        check = false;
        foreach (GameObject gridObj in gridObjs)
        {
            SphereCollider collider = gridObj.GetComponent<SphereCollider>();
            Collider[] cols = Physics.OverlapSphere(gridObj.transform.position, collider.radius);
            foreach (Collider col in cols)
            {
                if (col.tag == "trackEnd")
                {
                    check = true;
                    break;
                }
            }
            if (check)
            {
                break;
            }
        }
        if (check)
        {
            List<GameObject> toDestroy = new List<GameObject>();
            foreach (GameObject gridObj in gridObjs)
            {
                SphereCollider collider = gridObj.GetComponent<SphereCollider>();
                Collider[] cols = Physics.OverlapSphere(gridObj.transform.position, collider.radius);
                bool train = true;
                foreach (Collider col in cols)
                {
                    if (col.tag == "trackEnd")
                    {
                        train = false;
                        break;
                    }
                }
                if (train) toDestroy.Add(gridObj);
            }
            for (int i = toDestroy.Count - 1; i >= 0; i--)
            {
                Destroy(toDestroy[i]);
            }
        }
    }

    /// <summary>
    /// Puts the movable piece on a random candidate tile and hides undo. With no tiles, undo is
    /// shown once the track holds more than three children, and the piece is dropped at a random
    /// offset of up to 0.05 in x and z around the Fixed piece. In every case, if a movable piece
    /// exists, MP_LanePiece.PositionNormalization runs on it afterwards.
    /// </summary>
    private System.Collections.IEnumerator PlaceRandomly(float sec)
    {
        yield return new WaitForSeconds(sec);
        GameObject MyPiece = GameObject.FindGameObjectWithTag("Moveable");
        GameObject[] gridObjs = GameObject.FindGameObjectsWithTag("gridLanePiece");
        if (gridObjs.Length != 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, gridObjs.Length);
            if (MyPiece != null)
            {
                MyPiece.transform.position = gridObjs[randomIndex].transform.position;
            }
            btnUndo.SetActive(false);
        }
        else
        {
            if (trackObj.transform.childCount > 3)
            {
                btnUndo.SetActive(true);
            }
            GameObject fixedPiece = GameObject.FindGameObjectWithTag("Fixed");
            if (fixedPiece != null && MyPiece != null)
            {
                MyPiece.transform.position = fixedPiece.transform.position + new Vector3(UnityEngine.Random.Range(-0.05f, 0.05f), 0f, UnityEngine.Random.Range(-0.05f, 0.05f));
            }
        }
        if (MyPiece != null)
        {
            MyPiece.GetComponent<MP_LanePiece>().PositionNormalization();
        }
    }

    private void RepositionTrackPiece()
    {
        StartCoroutine(PlaceRandomly(0.1f));
    }


    /// <summary>
    /// Makes three start tiles at set offsets from the pit piece under a new gridTiles group
    /// centred on the pit, then turns the group to the pit's rotation so the offsets turn with it.
    /// Each tile is also added to grids, and any entry of grids with a blockedCell nearby is
    /// destroyed.
    /// </summary>
    private void createStartingGrid()
    {
        Debug.Log("Start Grid");
        // Needs a child named pitPiece(Clone) under Track; Transform.Find returns null otherwise
        // and reading gameObject throws.
        GameObject pitPiece = GameObject.Find("Track").transform.Find("pitPiece(Clone)").gameObject;
        Vector3[] poss = new Vector3[3];
        poss[0] = new Vector3(pitPiece.transform.position.x - 0.0896f, 0.005f, pitPiece.transform.position.z + 0.0001f);
        poss[1] = new Vector3(pitPiece.transform.position.x - 0.0807f, 0.005f, pitPiece.transform.position.z - 0.0154f);
        poss[2] = new Vector3(pitPiece.transform.position.x - 0.0716f, 0.005f, pitPiece.transform.position.z - 0.0309f);
        GameObject gridGrp = new GameObject("gridTiles");
        gridGrp.transform.position = pitPiece.transform.position;
        for (int i = 0; i < poss.Length; i++)
        {
            GameObject grid = Instantiate(gridPieceModel, poss[i], Quaternion.identity);
            grid.tag = "gridLanePiece";
            Debug.Log("Created Start Tile");
            foreach (Transform child in grid.transform)
            {
                if (child.gameObject.GetComponent<Renderer>() != null)
                {
                    child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                    child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                }
            }
            grid.transform.parent = gridGrp.transform;
            grids.Add(grid);
        }
        gridGrp.transform.eulerAngles = pitPiece.transform.eulerAngles;
        // Covers every entry in grids, including tiles from earlier calls; entries already
        // destroyed compare equal to null and count as invalid.
        foreach (GameObject grid in grids)
        {
            if (!isvalidStartGrid(grid))
            {
                Destroy(grid);
            }
        }
    }

    /// <summary>
    /// True unless a collider tagged blockedCell lies within 0.02 of the tile; a null or destroyed
    /// tile gives false.
    /// </summary>
    private bool isvalidStartGrid(GameObject gridObj)
    {
        if (gridObj == null)
        {
            return false;
        }
        bool status = true;
        Collider[] cols = Physics.OverlapSphere(gridObj.transform.position, 0.02f);
        foreach (Collider col in cols)
        {
            if (col.tag == "blockedCell")
            {
                status = false;
                break;
            }
        }
        return status;
    }

    /// <summary>
    /// Restricts only sector pieces, so any other movable piece passes. For a sector, the point
    /// fails when a collider named target lies within 0.0295 of it, the same radius the tiles'
    /// colliders get.
    /// </summary>
    private bool isValidSectorPiece(GameObject sectorObject, Vector3 gridPosition)
    {
        if (sectorObject.name != "sectorPiece(Clone)")
        {
            return true;
        }

        Collider[] cols = Physics.OverlapSphere(gridPosition, 0.0295f);
        bool status = true;
        foreach (Collider col in cols)
        {
            if (col.name == "target")
            {
                Debug.Log("Target : " + col.GetInstanceID());
                status = false;
                break;
            }
        }
        return status;
    }

    /// <summary>
    /// Gives every tile under OuterGrid, apart from the background child, a 0.001 sphere collider,
    /// and does nothing when OuterGrid is absent. Each non-background child must contain a child
    /// named tile.
    /// </summary>
    private void readyGrid()
    {
        GameObject outerGrid = GameObject.Find("OuterGrid");
        if (outerGrid == null)
        {
            return;
        }
        foreach (Transform child in outerGrid.transform)
        {
            if (child.name == "background")
            {
                continue;
            }
            GameObject tile = child.Find("tile").gameObject;
            tile.AddComponent<SphereCollider>();
            ((SphereCollider)tile.GetComponent("SphereCollider")).radius = 0.001f;
        }
    }

    /// <summary>
    /// Toggles undo mode: entering zooms out to undoZoomLevel, while leaving restores the normal
    /// zoom and hides the piece markers; Update keeps the button label in step.
    /// </summary>
    public void UndoAction()
    {
        if (undo)
        {
            ResetTrackColors();
            zoomLevel = normalZoomLevel;
        }
        else
        {
            zoomLevel = undoZoomLevel;
        }
        undo = !undo;
    }

    public void FixPiece(float x, float z, float angle)
    {
        // With no piece to move, one is spawned; the spawn runs as a coroutine, so the position
        // is set once the spawn has finished.
        if (CurrentPiece != null)
        {
            // Applies a placement reported by the turn holder and runs PlaceTrackPiece, which
            // accepts it on any client that does not hold the turn.
            CurrentPiece.transform.position = new Vector3(x, 0.0f, z);
            CurrentPiece.transform.eulerAngles = new Vector3(0.0f, angle, 0.0f);
            PlaceTrackPiece();
        }
        else
        {
            StartCoroutine(SpawnAndPosition(x, z, angle));
            Debug.LogError("No current piece");
        }
    }

    /// <summary>
    /// Yielding on the nested coroutine waits until SpawnLanePiece has finished, so CurrentPiece is
    /// the new piece when its position and yaw are set.
    /// </summary>
    private System.Collections.IEnumerator SpawnAndPosition(float x, float z, float angle)
    {
        yield return StartCoroutine(SpawnLanePiece());
        CurrentPiece.transform.position = new Vector3(x, 0.0f, z);
        CurrentPiece.transform.eulerAngles = new Vector3(0.0f, angle, 0.0f);
    }

    /// <summary>
    /// Starts building. The pit and its lane come first because CreateGridLanePieces uses lastLane
    /// and the Fixed pit, and with three or fewer children it makes the start tiles. The movable
    /// piece appears only after SpawnLanePiece's wait, and that spawn builds the tiles again on the
    /// local player's turn.
    /// </summary>
    public void ReadyTrackBuilding()
    {
        isReady = true;
        CreatePitPiece();
        CreateGridLanePieces();
        StartCoroutine(SpawnLanePiece());
        readyGrid();
        gpUI.SetActive(false);
    }

    /// <summary>
    /// Turns the current piece 60 degrees and rebuilds the candidate tiles for its new heading.
    /// </summary>
    public void RotateLeft()
    {
        rotatePiece("left");
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    public void RotateRight()
    {
        rotatePiece("right");
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    /// <summary>
    /// Waits one second, marks the controller ready and starts the race with playGame(true).
    /// </summary>
    private System.Collections.IEnumerator PlayGameWithDelay()
    {
        yield return new WaitForSeconds(1f);
        isReady = true;
        playGame(true);
    }

    /// <summary>
    /// Clears the track and asks for the player's saved track; trackCheck stays false until a
    /// callback runs.
    /// </summary>
    public void LoadMyTrack()
    {
        GameObject track = GameObject.Find("Track");
        foreach (Transform child in track.transform)
        {
            Destroy(child.gameObject);
        }
        trackCheck = false;
        Communication.InfoControl.webAPIServives.GetMyTrack(LoadTrackSuccess, LoadTrackFail);
    }

    /// <summary>
    /// Builds the saved track from the JSON reply through TrackManager, then treats it as finished:
    /// it marks completion, triggers the one-time game start and turns off TrackManager's saving.
    /// The track id is stored on InfoControl and on its game sequence. An empty reply returns at
    /// once, leaving trackCheck false.
    /// </summary>
    private void LoadTrackSuccess(string trackData)
    {
        if (trackData == "")
        {
            return;
        }
        Debug.Log(trackData);

        TrackInfoReceiver data = JsonUtility.FromJson<TrackInfoReceiver>(trackData);
        Debug.Log(data.track_tokens.Count);

        TrackInfo info = new TrackInfo();
        info.track_tokens = data.track_tokens;
        gameObject.GetComponent<TrackManager>().LoadTrack(info);

        MP_Nodes.isTrackCompleted = true;
        TrackCompleteUI();
        gameObject.GetComponent<TrackManager>().shouldSave = false;
        gpUI.SetActive(false);

        Communication.InfoControl.trackID = data.track_id;
        Communication.InfoControl.gameSequence.trackID = Communication.InfoControl.trackID;
        trackCheck = true;
    }

    private void LoadTrackFail(string errorMessage)
    {
        Debug.LogError(errorMessage);
        trackCheck = true;
    }

    /// <summary>
    /// Turns the finished track into race data and loads the race scene. Sectors are inserted, the
    /// track is saved, and Track is kept across the load by DontDestroyOnLoad. Blocked cells and
    /// piece colliders are removed, pieces renumbered and boundary tiles placed, then the track is
    /// scaled by 59, raised and turned before scene 13 loads.
    /// </summary>
    public void playGame(bool withTrack = false)
    {
        Communication.InfoControl.DS_Lap = 0;
        Communication.InfoControl.maxLaps = 4;
        //Adjust Sector Tiles
        AdjustSectors();
        gameObject.GetComponent<TrackManager>().SaveTrackInfo();
        GameObject track = GameObject.Find("Track");
        DontDestroyOnLoad(track);
        ResetTrackColors();
        //Destroying blockedCells
        GameObject[] blockedCells = GameObject.FindGameObjectsWithTag("blockedCell");
        for (int i = blockedCells.Length - 1; i >= 0; i--)
        {
            Destroy(blockedCells[i]);
        }
        foreach (Transform child in track.transform)
        {
            try
            {
                Destroy(child.gameObject.GetComponent<SphereCollider>());
            }
            catch (System.Exception e)
            {
                Debug.Log("No SphereCollider");
            }
        }
        // Pieces other than the pit and bounds get consecutive numbers in child order, and the pit
        // gets the child count. With ten children, the pit first and no bounds, the pit gets 10
        // and the rest 0 to 8; the line after the loop then gives the second child 9.
        int piecepos = 0;
        foreach (Transform child in track.transform)
        {
            if (child.name == "bounds")
            {
                continue;
            }
            if (child.name.Contains("pitPiece"))
            {
                child.GetComponent<TrackPieceSettings>().pieceNumber = track.transform.childCount;
            }
            else
            {
                child.GetComponent<TrackPieceSettings>().pieceNumber = piecepos;
                Debug.Log(child.name + ": " + piecepos);
                piecepos++;
            }
        }
        track.transform.GetChild(1).GetComponent<TrackPieceSettings>().pieceNumber = track.transform.childCount - 1;

        CreateBoundary.self.placeBoundaryTiles();

        track.transform.localScale = new Vector3(59, 59, 59);
        track.transform.position = new Vector3(0, 0.59f, 0);
        // 030 is the decimal value 30, because C# has no octal literals.
        track.transform.eulerAngles = new Vector3(0, 030, 0);
        trackCheck = true;

        LoadingScreenManager.LoadScene(13);
    }

    /// <summary>
    /// Walks the hierarchy depth first and appends to each lane_piece_single renderer a new Diffuse
    /// material with a 256 by 256 striped texture: rows where y % 8 is below 3 are blue, the other
    /// five of every eight red. Errors on one object are caught, so the walk continues.
    /// </summary>
    private void AddAdditionalMaterial(Transform trackObject)
    {
        foreach (Transform child in trackObject)
        {
            if (child.childCount > 0)
            {
                AddAdditionalMaterial(child);
            }
            if (child.name == "lane_piece_single")
            {
                try
                {
                    List<Material> mats = new List<Material>();
                    foreach (Material mat in child.GetComponent<Renderer>().materials)
                    {
                        mats.Add(mat);
                    }
                    Material newMat = new Material(Shader.Find("Diffuse"));
                    Texture2D tex = new Texture2D(256, 256, TextureFormat.ARGB32, true);
                    for (int x = 0; x < 256; x++) { for (int y = 0; y < 256; y++) { if (y % 8 < 3) tex.SetPixel(x, y, Color.blue); else tex.SetPixel(x, y, Color.red); } }
                    newMat.mainTexture = tex;
                    mats.Add(newMat);
                    child.GetComponent<Renderer>().materials = mats.ToArray();
                }
                catch (System.Exception e) { }
            }
        }
    }

    /// <summary>
    /// Rolls the track back to a piece number. With no argument the number is picked at random near
    /// the end: with 10 children Random.Range(6, 10) yields 6 to 9, and with 3 children the lower
    /// bound is 3 - (4 - 3) = 2, giving 2.
    /// </summary>
    public void UndoAt(int trackNum = -1)
    {
        zoomLevel = normalZoomLevel;
        Debug.LogWarning("Going for Undo");
        GameObject track = GameObject.Find("Track");
        int selectTrack = trackNum;
        if (selectTrack == -1)
        {
            selectTrack = UnityEngine.Random.Range(track.transform.childCount - ((track.transform.childCount >= 4) ? 4 : 4 - (track.transform.childCount)), track.transform.childCount);
        }

        foreach (Transform child in track.transform)
        {
            if (child.name == "bounds")
            {
                continue;
            }
            // Pieces numbered at or above the choice are removed, but numbers 0 to 2 always stay;
            // survivors have their colour reset, and the piece numbered one below the choice
            // becomes Fixed so new tiles grow from it. Destroy waits for the end of the frame, so
            // the loop can still read removed children.
            if ((child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber >= selectTrack) && (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber > 2))
            {
                child.gameObject.GetComponent<TrackPieceSettings>().destroyMe();
                Destroy(child.gameObject);
            }
            else
            {
                child.gameObject.GetComponent<TrackPieceSettings>().ResetColor();
            }

            if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber == (selectTrack - 1))
            {
                child.tag = "Fixed";
            }

        }
        // Only the turn holder sends the undo request; other clients just apply it.
        if (MultiplayerController.self.isMyTurn())
        {
            MultiplayerController.self.SendUndoRequest(selectTrack);
        }

        // The spawn waits before building its tiles, so the leftover tiles destroyed below are
        // gone by then.
        NewLanePiece();
        try
        {
            GameObject[] escattered = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject item in escattered)
            {
                Destroy(item);
            }
        }
        catch (Exception e)
        {

        }
    }

    /// <summary>
    /// Recursively tints every renderer white while skipping pit subtrees by name; children without
    /// a Renderer throw inside the try and are passed over.
    /// </summary>
    void ResetColor(Transform trans)
    {
        foreach (Transform child in trans)
        {
            if (child.name == "pit_piece2" || child.name == "pitPiece(Clone)")
            {
                continue;
            }
            if (child.childCount > 0)
            {
                ResetColor(child);
            }
            try
            {
                child.GetComponent<Renderer>().material.color = Color.white;
            }
            catch (System.Exception e) { }
        }
    }

    /// <summary>
    /// Judges a candidate by its x/z distance from the previous piece alone: 0.05376 to 0.05383
    /// matches the lane ring and 0.04742 to 0.04749 the sector ring built in CreateGridLanePieces.
    /// The angle is only logged. A point 0.05376 away passes through the first band; one 0.03 away
    /// fails both.
    /// </summary>
    public bool isValidLanePiece(Vector3 newLanePosition, Vector3 prevLanePosition, bool isStarting = true)
    {
        bool valid = false;
        Vector2 newLane = new Vector2(newLanePosition.x, newLanePosition.z);
        Vector2 prevLane = new Vector2(prevLanePosition.x, prevLanePosition.z);
        float angle = Mathf.Round(Vector2.Angle(newLane, prevLane));
        float distance = Vector2.Distance(newLane, prevLane);
        Debug.Log("The Angle : " + angle + " , Distance: " + distance);
        if (distance <= 0.05382685f && distance >= 0.05375995f)
        {
            valid = true;
        }
        else if (distance <= 0.04748765f && distance >= 0.04742f)
        {
            valid = true;
        }
        Debug.Log("Status : " + valid);
        return valid;
    }

    /// <summary>
    /// Rounds x and z to the nearest multiple of their steps, then shifts x by half a step on even
    /// z rows, giving a staggered layout. With steps 0.01792 and 0.01554489, the point (0.02, 0.02)
    /// lands on row 1, which is odd, so x is 0.01792; with z 0.03 it lands on row 2, which is even,
    /// so x becomes 0.01792 + 0.00896 = 0.02688. y is kept.
    /// </summary>
    public Vector3 snapPosition(Vector3 position, float xStep, float zStep)
    {
        float newX = Mathf.Round(position.x / xStep) * xStep;
        float newZ = Mathf.Round(position.z / zStep) * zStep;
        int checkZ = (int)Mathf.Round(newZ / zStep);
        if ((checkZ % 2) == 0)
        {
            newX += (xStep / 2.0f);
        }
        return new Vector3(newX, position.y, newZ);
    }

    /// <summary>
    /// Turns the current piece by -60 or +60 degrees of yaw, rounded to whole degrees; any other
    /// action leaves the yaw as it is. Unity reports euler angles within 0..360, so a left turn
    /// from 0 reads back as 300. While the track has at most one child, the bounds object copies
    /// the rotation.
    /// </summary>
    private void rotatePiece(string action)
    {
        float angle = 0;
        switch (action)
        {
            case "left":
                angle = -60f;
                break;
            case "right":
                angle = 60f;
                break;
        }
        CurrentPiece.transform.eulerAngles = new Vector3(CurrentPiece.transform.eulerAngles.x, Mathf.Round(CurrentPiece.transform.eulerAngles.y + angle), CurrentPiece.transform.eulerAngles.z);
        if(trackObj.transform.childCount <= 1){
            trackBounds.transform.rotation = CurrentPiece.transform.rotation;
        }
    }
    /// <summary>
    /// Rebuilds the candidate tiles only once a Fixed piece exists, then turns the gridTiles group
    /// to the piece's rotation.
    /// </summary>
    private void rotateGrid(float angle)
    {
        if (GameObject.FindGameObjectWithTag("Fixed") == null)
        {
            return;
        }
        CreateGridLanePieces();
        GameObject.Find("gridTiles").transform.eulerAngles = CurrentPiece.transform.eulerAngles;
    }

    /// <summary>
    /// Reads the player's sub-level and earlier heat results from the JSON reply. The sub-level is
    /// raised to at least 1; above 1 a ticket counts as bought, and each earlier entry fills the
    /// heat row at sub-level - 1 with its position and reward and adds to the total winnings.
    /// </summary>
    private void LoadHeatSuccess(string response)
    {
        if (response == "")
        {
            Communication.InfoControl.DS_SUB_LVL = 1;
            return;
        }
        var N = JSON.Parse(response);
        Debug.Log(N["mySublevel"].Value);
        int subLevel = int.Parse(N["mySublevel"].Value);
        if (subLevel < 1)
        {
            subLevel = 1;
        }
        Communication.InfoControl.DS_SUB_LVL = subLevel;
        if (subLevel > 1)
        {
            MultiplayerController.self.IsTicketPurchased = true;
        }
        if (subLevel > 1)
        {
            JSONNode previousLevel = N["pervious"];
            int failedAt = 0;
            float totalWinnings = 0;
            foreach (JSONNode plevel in previousLevel.Values)
            {
                Debug.Log(plevel["position_in_race"]);
                int sl = 0;
                int pos = 0;
                int credits = 0;

                if (plevel["sub_level"] != null)
                {
                    sl = int.Parse(plevel["sub_level"].Value);
                }
                if (plevel["position_in_race"] != null)
                {
                    pos = int.Parse(plevel["position_in_race"].Value);
                }
                if (plevel["on_complete_level_reward"] != null)
                {
                    credits = int.Parse(plevel["on_complete_level_reward"].Value);
                }
                totalWinnings += credits;
                try
                {
                    // An entry fails when its position is above PassingMinPos for its sub-level; a
                    // later failing entry overwrites an earlier one, so failedAt ends as the last
                    // one met.
                    if (pos > PassingMinPos(sl))
                    {
                        failedAt = sl;
                    }
                }
                catch (Exception e) { }
                try
                {
                    Debug.Log("SubLevel: " + sl);
                    int lvls = sl - 1;
                    heats[lvls].SetActive(true);
                    heats[lvls].transform.Find("position").GetComponent<Text>().text = pos.ToString();
                    heats[lvls].transform.Find("prize").GetComponent<Text>().text = credits.ToString();
                }
                catch (Exception e) { }
            }
            if ((txtTotalWinnings != null) && (PAB_txt != null))
            {
                txtTotalWinnings.text = totalWinnings.ToString();
                PAB_txt.text = Communication.InfoControl.ChaseCredits.ToString("F0");
            }
            //failed from here onwards
            if (failedAt > 0)
            {
                Debug.Log("Failed at: " + failedAt);
                btnNextHeat.SetActive(false);
                if (btnRestartHeat != null)
                {
                    btnRestartHeat.SetActive(true);
                }
                // Rows are indexed by sub-level - 1, so starting at failedAt zeroes the heats
                // after the failed one: failing at sub-level 2 zeroes rows 2, 3 and 4 and keeps
                // row 1.
                for (int i = failedAt; i < 5; i++)
                {
                    try
                    {
                        heats[i].SetActive(true);
                        heats[i].transform.Find("position").GetComponent<Text>().text = "0";
                        heats[i].transform.Find("prize").GetComponent<Text>().text = "0";
                    }
                    catch (Exception e) { Debug.Log(e.StackTrace); }
                }

            }
        }
        if (subLevel > 3)
        {
            btnNextHeat.SetActive(false);
            if (btnRestartHeat != null)
            {
                btnRestartHeat.SetActive(true);
            }
        }
        // Shows the current heat's row; a sub-level past the array end throws and the catch skips
        // it.
        try
        {
            int heatNum = subLevel - 1;
            heats[heatNum].SetActive(true);
        }
        catch (Exception e) { }
    }

    /// <summary>
    /// Falls back to sub-level 1 and clears isReady, which stops Update's camera and turn handling.
    /// </summary>
    private void LoadHeatFail(string resp)
    {
        Communication.InfoControl.DS_SUB_LVL = 1;
        isReady = false;
    }

    /// <summary>
    /// Worst finishing position that still passes a sub-level: 4 for 0 or 1, 3 for 2, 6 for 3 and 3
    /// for any other. Finishing 4th in sub-level 2 fails, since 4 &gt; 3.
    /// </summary>
    private int PassingMinPos(int subLvl)
    {
        switch (subLvl)
        {
            case 0:
            case 1:
                return 4;
            case 2:
                return 3;
            case 3:
                return 6;
        }
        return 3;
    }
}
