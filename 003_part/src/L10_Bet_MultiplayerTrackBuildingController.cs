/*
 * Runs the turn-based multiplayer track-building phase on a staggered six-way grid. Each turn a
 * movable lane piece is offered next to the single "Fixed" piece, with candidate grid tiles around
 * it. The piece is committed by PlaceTrackPiece, or by the timer in Update when it runs out.
 * Committing retags the previous anchor "FixedOld", makes the new piece the anchor, passes the
 * turn and spawns the next piece, whose candidates CreateGridLanePieces builds and AdjustFinalGrid
 * then prunes. Static fields (turn, timer, undo, CurrentPiece, self) are shared with the static
 * PassTurn and must be reset in Start. Once the track closes, playGame inserts sectors, renumbers,
 * saves and changes scene; separate web callbacks load a saved track and earlier heat results.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Communication;
using SimpleJSON;

public class L10_Bet_MultiplayerTrackBuildingController : MonoBehaviour
{
    /// <summary>
    /// While this equals "trackBuilding", Update counts the placement timer down. Any other value
    /// makes Update instead pin and scale the Track object and ease its children to y = 0,
    /// returning before any turn handling.
    /// </summary>
    private string currentTrack = "trackBuilding";

    /// <summary>
    /// Target orthographic sizes for zoomCamera. UndoAction switches to the wider undo size while
    /// undo mode is on; placing, undoing or losing the turn restores the normal size.
    /// </summary>
    private float normalZoomLevel = 0.1f;
    private float undoZoomLevel = 0.25f;

    /// <summary>
    /// Current target size; Update moves zoomCamera's orthographicSize toward it a little each
    /// frame.
    /// </summary>
    private float zoomLevel = 0.1f;

    /// <summary>
    /// Cleared by LoadMyTrack while its request is outstanding. It is set back to true by the
    /// failure callback, by a non-empty success reply and at the end of playGame.
    /// </summary>
    public bool trackCheck = true;

    public GameObject LanePieceModel;
    public GameObject PitPieceModel;
    public GameObject SectorPieceModel;
    public GameObject gridPieceModel;

    /// <summary>
    /// The piece being positioned. It is usually the Moveable lane piece; right after
    /// CreatePitPiece it is the pit. It is static so that FixPiece, PlaceTrackPiece and the spawn
    /// coroutines all act on the same object.
    /// </summary>
    private static GameObject CurrentPiece;
    /// <summary>
    /// The lane piece created beside the pit. It carries the six "trackEnd" markers that
    /// AdjustFinalGrid uses to detect that the loop can be closed.
    /// </summary>
    private GameObject lastLane;

    /// <summary>
    /// Update does nothing past the undo label until this is true. ReadyTrackBuilding and
    /// PlayGameWithDelay set it; LoadHeatFail clears it.
    /// </summary>
    public bool isReady;

    /// <summary>
    /// Filled only by createStartingGrid and never emptied here. Entries destroyed later become
    /// Unity-null, which isvalidStartGrid treats as invalid.
    /// </summary>
    public List<GameObject> grids = new List<GameObject>();

    /// <summary>
    /// Index into MultiplayerController.self.playerIDs. It wraps to 0 in PassTurn.
    /// </summary>
    public static int turn = 0;
    /// <summary>
    /// Seconds left to place the current piece. Static so that PassTurn can reset it to MaxTime.
    /// </summary>
    private static float timer = 10;
    private const float MaxTime = 10;

    /// <summary>
    /// Update sets this to true when no candidate tiles exist and the Track has more than two
    /// children, and to false whenever candidates exist.
    /// </summary>
    private bool undoNeeded;

    private Vector3 initialPosition;

    /// <summary>
    /// Undo mode flag. UndoAction toggles it, PassTurn clears it, and Update mirrors it in the Undo
    /// button label every frame.
    /// </summary>
    public static bool undo = false;

    public GameObject trackObj;

    /// <summary>
    /// Single instance, set in Start, which the static PassTurn relies on.
    /// </summary>
    public static L10_Bet_MultiplayerTrackBuildingController self;

    public static int OPPONENTS_COUNT = 1;

    private int lapSelec;

    private int opponSelec;

    public static int lapSelection = 3;

    [Header("Buttons")]
    //Buttons
    public GameObject btnUndo;
    /// <summary>
    /// The label under btnUndo, found by its child name "Text" in Start.
    /// </summary>
    private Text btnUndoText;
    public GameObject gpUI;
    public GameObject btnFix;

    public GameObject btnRotateLeft;
    public GameObject btnRotateRight;
    public GameObject btnPlay;

    [Header("Texts")]

    //Texts
    public Text txtTurn;
    public Text txtTimer;

    /// <summary>
    /// Guard that keeps PlaceTrackPiece from running again while a placement is in progress.
    /// </summary>
    private bool isPlacing;

    [Header("Camera")]
    public Camera zoomCamera;
    public Camera mainCamera;
    /// <summary>
    /// Where zoomCamera returns whenever no "Fixed" piece exists.
    /// </summary>
    private Vector3 zoomCamInitPos;
    /// <summary>
    /// Set on the first frame of the local turn and cleared when the turn is elsewhere; nothing
    /// else here reads it.
    /// </summary>
    private bool vibrateCheck;

    public GameObject btnNextHeat;
    public GameObject btnRestartHeat;

    [Header("Heats")]
    public GameObject[] heats;
    public Text txtTotalWinnings;

    public Text PAB_txt;

    public GameObject trackBounds;

    private void Start()
    {
        // Statics survive scene loads, so turn and timer are reset here rather than relying on
        // their initialisers.
        initialPosition = transform.position;
        btnUndoText = btnUndo.transform.Find("Text").GetComponent<Text>();
        trackObj = GameObject.Find("Track");
        self = this;

        zoomCamInitPos = zoomCamera.transform.position;
        zoomLevel = normalZoomLevel;
        timer = MaxTime;
        turn = 0;

        // Earlier heat results are requested only above this level; otherwise the heat panels keep
        // their scene state.
        if (InfoControl.DS_LVL > 8)
        {
            InfoControl.webAPIServives.GetSubLevel(LoadHeatSuccess, LoadHeatFail);
        }

        btnRotateLeft.SetActive(false);
        btnRotateRight.SetActive(false);
    }

    // Update is called once per frame

    private void Update()
    {
        // Kept above the isReady check so that the label is right even before building starts.
        if (undo) {
            btnUndoText.text = "Cancel";
        } else {
            btnUndoText.text = "Undo";
        }

        if (!isReady) return;

        // Eases toward the anchor or candidate centre from PositionZoomCamera at a rate of three
        // times the frame time.
        zoomCamera.gameObject.transform.position = Vector3.Lerp(zoomCamera.transform.position, PositionZoomCamera(), Time.deltaTime * 3);

        // Each frame closes one eighth of the remaining gap, giving an eased approach. For
        // example, going from 0.1 to 0.25, the first step adds 0.15 / 8 = 0.01875.
        if (zoomCamera.orthographicSize < zoomLevel) {
            zoomCamera.orthographicSize += Mathf.Abs(zoomLevel - zoomCamera.orthographicSize) / 8;
        } else if (zoomCamera.orthographicSize > zoomLevel) {
            zoomCamera.orthographicSize -= Mathf.Abs(zoomCamera.orthographicSize - zoomLevel) / 8;
        }

        //Adjusting Main Camera
        ControlCameraTop(mainCamera.gameObject);

        // Spectators get the camera behaviour but no turn, timer or UI logic.
        if (L9_Interface.isSpectatorMode) return;

        // Once the track is closed, only the master client gets the Play button. Every client
        // hides the placing controls and returns, so the timer stops.
        if (MP_Nodes.isTrackCompleted) {
            if (PhotonNetwork.LocalPlayer.IsMasterClient) {
                Debug.Log("Track Complete");
                TrackCompleteUI();
            }
            DisablePlayerUI();
            return;
        }


        // The remote branch also resets zoomLevel, so a half-finished undo zoom does not carry
        // over into another player's turn.
        if (MultiplayerController.self.isMyTurn()) {
            ActivatePlayerUI();
            txtTurn.text = "Turn: You";
            if (!vibrateCheck) {
                vibrateCheck = true;
            }
        } else {

            DisablePlayerUI();
            txtTurn.text = "Turn: " + MultiplayerController.self.TurnProcessor();
            zoomLevel = normalZoomLevel;
            vibrateCheck = false;
        }



        txtTimer.text = "Time to place token : <color=#ff0000>" + Mathf.RoundToInt(timer).ToString() + "</color> sec";

        // In any other mode the method returns inside the else branch, so the timeout handling
        // below never runs.
        if (currentTrack == "trackBuilding") {
            timer -= Time.deltaTime;
        } else {
            try {
                GameObject tObj = GameObject.Find("Track");
                tObj.transform.position = new Vector3(0.2694077f, 0f, 0.01185635f);
                tObj.transform.localScale = new Vector3(0.11111111f, 0.11111111f, 0.11111111f);

                foreach (Transform child in tObj.transform) {
                    child.position = Vector3.Lerp(child.position, new Vector3(child.position.x, 0, child.position.z), Time.deltaTime * 3);
                }
            } catch (Exception) {
            }
            return;
        }


        // On timeout the turn owner either commits the piece, when the Track has exactly one
        // child, or passes the turn without placing and spawns a fresh lane piece. If
        // PlaceTrackPiece rejects the piece, the timer stays negative and this is retried the next
        // frame. Other clients clamp the timer at 0 until a PassTurn resets it.
        if (timer < 0) {
            if (MultiplayerController.self.isMyTurn()) {
                if (trackObj.transform.childCount == 1) {
                    if (PlaceTrackPiece()) {
                        // The pose is sent only after a successful local commit, so receivers
                        // apply the same position and yaw through FixPiece.
                        MultiplayerController.self.SendFixRequest(CurrentPiece.transform.position.x, CurrentPiece.transform.position.z, CurrentPiece.transform.eulerAngles.y);
                    }
                } else {
                    MultiplayerController.self.PassTurn();
                    NewLanePiece();
                }
            } else {
                timer = 0;
            }
        }

        // undoNeeded reflects whether the current anchor has any candidate tiles; the catch path
        // falls back to the child-count test alone.
        GameObject track = GameObject.Find("Track");
        try {
            if (GameObject.FindGameObjectsWithTag("gridLanePiece").Length != 0) {
                undoNeeded = false;
            } else if (track.transform.childCount > 2) undoNeeded = true;

        } catch (Exception) {
            if (track.transform.childCount > 2)
                undoNeeded = true;
        }
    }

    /// <summary>
    /// Fits an orthographic camera over the Track's children in the x–z plane. The size is the
    /// larger of width and depth, with a minimum of 0.3. The camera aims at the box centre, pushed
    /// forward by half the size, and glides there. For example, children spanning x 0 to 0.4 and z
    /// 0 to 0.2 give size 0.4 and a target of (0.2, 0.5, 0.3).
    /// </summary>
    private void ControlCameraTop(GameObject camObject) {
        if (trackObj == null) return;
        float maxX = float.MinValue, maxY = float.MinValue;
        float minX = float.MaxValue, minY = float.MaxValue;

        foreach (Transform child in trackObj.transform) {
            if (child.position.x > maxX) maxX = child.position.x;
            if (child.position.z > maxY) maxY = child.position.z;
            if (child.position.x < minX) minX = child.position.x;
            if (child.position.z < minY) minY = child.position.z;
        }

        float width = maxX - minX;
        float height = maxY - minY;

        float midX = (minX + maxX) / 2;
        float midY = (minY + maxY) / 2;
        float size = width > height ? width : height;

        if (size < 0.3f) size = 0.3f;
        Vector3 finalPosition = new Vector3(midX, 0.5f, midY + (size / 2));
        camObject.GetComponent<Camera>().orthographicSize = size;

        Vector3 newPos = Vector3.Lerp(camObject.transform.position, finalPosition, Time.deltaTime * 2);
        camObject.transform.position = newPos;
    }

    /// <summary>
    /// Target for zoomCamera. It uses the "Fixed" piece's x and z, or the mean of all candidate
    /// tiles when any exist, and keeps the camera's own height.
    /// </summary>
    private Vector3 PositionZoomCamera() {
        GameObject fixTile = GameObject.FindGameObjectWithTag("Fixed");
        if (fixTile != null) {
            float x = fixTile.transform.position.x;
            float z = fixTile.transform.position.z;
            GameObject[] grids = GameObject.FindGameObjectsWithTag("gridLanePiece");
            if (grids.Length != 0) {
                x = 0; z = 0;
                foreach (GameObject grid in grids) {
                    x += grid.transform.position.x;
                    z += grid.transform.position.z;
                }
                // The mean is used only when the summed coordinate is positive. For example,
                // candidates at x 0.1 and 0.3 give 0.2, while a sum of 0 or below falls back to
                // the anchor's coordinate for that axis.
                if (x > 0)
                    x = x / grids.Length;
                else
                    x = fixTile.transform.position.x;

                if (z > 0)
                    z = z / grids.Length;
                else
                    z = fixTile.transform.position.z;
            }

            return new Vector3(x, zoomCamera.transform.position.y, z);
        } else {
            return zoomCamInitPos;
        }
    }

    /// <summary>
    /// On the local turn only the two rotate buttons are touched, both hidden. Fix and Undo keep
    /// whatever state other code, such as PlaceRandomly, gave them.
    /// </summary>
    private void ActivatePlayerUI() {
        try {
            GameObject.FindGameObjectWithTag("Moveable");
            btnRotateLeft.SetActive(false);
            btnRotateRight.SetActive(false);
        } catch (Exception) { }
    }

    private void DisablePlayerUI() {
        btnFix.SetActive(false);
        btnRotateLeft.SetActive(false);
        btnRotateRight.SetActive(false);
        btnUndo.SetActive(false);
    }

    /// <summary>
    /// Play replaces the placing controls and the timer text once the loop is complete.
    /// </summary>
    private void TrackCompleteUI() {
        DisablePlayerUI();
        btnPlay.SetActive(true);
        txtTimer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the timer and advances the turn index modulo the player count; with three players,
    /// turn 2 becomes 0. It then resets the MP_Nodes state, logging and continuing on failure, and
    /// clears highlights through self, so Start must already have run.
    /// </summary>
    public static void PassTurn() {
        timer = MaxTime;
        turn++;
        undo = false;
        if (turn >= MultiplayerController.self.playerIDs.Count) turn = 0;

        try {
            MP_Nodes.self.RestVars();
        } catch (Exception err) {
            Debug.Log("Nodes: " + err.StackTrace);
        }

        undo = false;
        self.ResetTrackColors();
    }

    /// <summary>
    /// Hides the red, green and yellow markers on every Track child; children without those markers
    /// are skipped through the catch.
    /// </summary>
    private void ResetTrackColors() {
        foreach (Transform child in trackObj.transform) {
            try {
                child.Find("red").gameObject.SetActive(false);
                child.Find("green").gameObject.SetActive(false);
                child.Find("yellow").gameObject.SetActive(false);
            } catch (Exception) { }
        }
    }

    public void NewLanePiece()
    {
        // Spawning goes through the coroutine so that its first step runs on a later frame.
        StartCoroutine(SpawnLanePiece());
    }

    private IEnumerator SpawnLanePiece()
    {
        // Waiting lets objects destroyed earlier this frame, whose destruction Unity defers to
        // frame end, drop out of the Track's child count read below.
        yield return new WaitForSeconds(0f);
        GameObject track = GameObject.Find("Track");
        // An empty Track means building has not begun, so the pit is created instead of a lane
        // piece.
        if (track.transform.childCount > 0) {
            CurrentPiece = Instantiate(LanePieceModel, new Vector3(0f, 0.01f, -0.09326934f), Quaternion.identity);
            CurrentPiece.AddComponent<MP_LanePiece>();
            if (CurrentPiece.GetComponent<SphereCollider>() == null) {
                CurrentPiece.AddComponent<SphereCollider>();
            }
            CurrentPiece.transform.parent = track.transform;
            ((SphereCollider)CurrentPiece.GetComponent("SphereCollider")).radius = 0.0295f;
            CurrentPiece.tag = "Moveable";
            Vector3 piecePos = new Vector3(CurrentPiece.transform.position.x, 0.01f, CurrentPiece.transform.position.z);
            CurrentPiece.transform.position = piecePos;
            if (MultiplayerController.self.isMyTurn()) {
                // Only the turn owner builds candidate tiles; other clients receive the final pose
                // through FixPiece.
                CreateGridLanePieces();
            }
            // Evaluated after every spawn; Update reacts to the flag on the next frame by showing
            // the completion UI.
            MP_Nodes.isTrackCompleted = MP_Nodes.isTrackClose(true);
        } else {
            CreatePitPiece();
        }

        try {
            // After more than twelve children the starting blocker is hidden. GameObject.Find
            // skips inactive objects, so later calls throw, and the catch logs and continues.
            if (track.transform.childCount > 12) GameObject.Find("blockedArea").SetActive(false);
        } catch (Exception e) {
            Debug.Log("Track Error: " + e.StackTrace);
        }
        CurrentPiece.AddComponent<TrackPieceSettings>();
    }

    /// <summary>
    /// Builds the start of the track. The pit is placed at a fixed spot, snapped to the grid,
    /// tagged "Fixed" and numbered with the current child count. A lane is placed at the pit's
    /// fifth child, tagged "FixedOld" and numbered 0.
    /// </summary>
    private void CreatePitPiece()
    {
        GameObject track = GameObject.Find("Track");
        CurrentPiece = Instantiate(PitPieceModel, new Vector3(0.2609064f, 0f, 0.01474103f), Quaternion.identity);
        CurrentPiece.transform.parent = track.transform;
        if (CurrentPiece.GetComponent<SphereCollider>() == null) {
            CurrentPiece.AddComponent<SphereCollider>();
        }
        (CurrentPiece.GetComponent("SphereCollider") as SphereCollider).radius = 0.05f;
        CurrentPiece.tag = "Fixed";
        CurrentPiece.transform.position = snapPosition(CurrentPiece.transform.position, 0.01792f, 0.01554489f);
        CurrentPiece.transform.position = new Vector3(CurrentPiece.transform.position.x, 0, CurrentPiece.transform.position.z);

        CurrentPiece.AddComponent<TrackPieceSettings>();
        CurrentPiece.GetComponent<TrackPieceSettings>().pieceNumber = track.transform.childCount;

        try {
            CurrentPiece.transform.Find("blockedArea").gameObject.SetActive(false);
        } catch (Exception e) {
            Debug.Log("Track Error: " + e.StackTrace);
        }

        // lastLane is tagged "FixedOld" so that the pit stays the only "Fixed" anchor for the
        // first candidate search.
        lastLane = Instantiate(LanePieceModel);
        lastLane.AddComponent<TrackPieceSettings>();
        lastLane.GetComponent<TrackPieceSettings>().pieceNumber = 0;
        lastLane.transform.position = snapPosition(CurrentPiece.transform.GetChild(4).position, 0.01792f, 0.01554489f);
        lastLane.transform.SetParent(track.transform);
        lastLane.tag = "FixedOld";

        // Six empty markers copy the positions of the lane's exit points. AdjustFinalGrid later
        // gives them colliders so that a candidate touching one of them can close the loop.
        for (int i = 0; i < 6; i++) {
            new GameObject("trackEnd") {
                tag = "trackEnd",
                transform = {
                        position = lastLane.transform.GetChild(0).GetChild(7).GetChild(i).position
                    }
            }.transform.SetParent(lastLane.transform);
        }
    }

    /// <summary>
    /// Turns a freshly placed sector in 60° steps, at most three times (180° in total). It stops at
    /// the first orientation where neither the blue nor the red marker lies within 0.005 of a "wp"
    /// collider.
    /// </summary>
    private void AdjustSectorAngle(GameObject sectObj)
    {
        GameObject blue = sectObj.transform.GetChild(0).GetChild(3).GetChild(7).gameObject;
        GameObject red = sectObj.transform.GetChild(0).GetChild(3).GetChild(8).gameObject;

        for (int i = 0; i < 3; i++) {
            bool isCollide = false;
            Collider[] cols = Physics.OverlapSphere(blue.transform.position, 0.005f);
            Debug.Log("Cols: " + cols.Length);
            foreach (Collider col in cols) {
                if (col.tag == "wp") {
                    isCollide = true;
                    break;
                }
            }
            if (isCollide) {
                sectObj.transform.eulerAngles += new Vector3(0, 60, 0);
            } else {
                cols = Physics.OverlapSphere(red.transform.position, 0.005f);
                Debug.Log("Cols2: " + cols.Length);
                foreach (Collider col in cols) {
                    if (col.tag == "wp") {
                        isCollide = true;
                        break;
                    }
                }
                if (!isCollide) {
                    return;
                } else {
                    sectObj.transform.eulerAngles += new Vector3(0, 60, 0);
                }
            }
        }
    }

    /// <summary>
    /// Turns two existing pieces into sectors. The first is at child index n / 3 and the second at
    /// twice that index in the original order. With 12 children the anchors are originally at
    /// indices 4 and 8. Each sector is inserted just before its anchor, and the anchor itself
    /// remains with its settings component removed.
    /// </summary>
    public void AdjustSectors()
    {
        int childCount = trackObj.transform.childCount;

        int currChild = childCount / 3;
        Transform child = trackObj.transform.GetChild(currChild);
        TrackPieceSettings sett = child.GetComponent<TrackPieceSettings>();
        GameObject sect = Instantiate(SectorPieceModel, child.position, child.rotation, trackObj.transform);
        sect.transform.SetSiblingIndex(currChild);

        sect.AddComponent<TrackPieceSettings>();
        sect.GetComponent<TrackPieceSettings>().pieceNumber = sett.pieceNumber;
        // Each anchor's settings are read before its sector is made, and the sector keeps that
        // anchor's pieceNumber.
        Destroy(sett);
        // The inherited rotation is discarded so that AdjustSectorAngle always starts from yaw 0.
        sect.transform.rotation = Quaternion.Euler(0, 0, 0);
        AdjustSectorAngle(sect);


        //Opponent
        currChild = (currChild * 2) + 1;
        // The index just computed, twice the first plus one, allows for the sector inserted before
        // it. With 12 children it lands on index 9, which is the piece that was originally at
        // index 8.
        child = trackObj.transform.GetChild(currChild);
        sett = child.GetComponent<TrackPieceSettings>();
        sect = Instantiate(SectorPieceModel, child.position, child.rotation, trackObj.transform);
        sect.transform.SetSiblingIndex(currChild);

        sect.AddComponent<TrackPieceSettings>();
        sect.GetComponent<TrackPieceSettings>().pieceNumber = sett.pieceNumber;
        Destroy(sett);
        sect.transform.rotation = Quaternion.Euler(0, 0, 0);
        AdjustSectorAngle(sect);
    }

    /// <summary>
    /// Removes the uncommitted piece and every candidate tile; failures are logged.
    /// </summary>
    public static void RemoveUnFixedPieces()
    {
        try {
            Destroy(GameObject.FindGameObjectWithTag("Moveable"));
            foreach (GameObject obj in GameObject.FindGameObjectsWithTag("gridLanePiece")) {
                Destroy(obj);
            }
        } catch (Exception e) {
            Debug.Log("Grid: " + e.StackTrace);
        }
    }

    /// <summary>
    /// Commits CurrentPiece if it is valid. The pit is always accepted. A lane counts as valid when
    /// validateTrackPiece leaves its yellow marker showing. On a non-owner client any pose is
    /// accepted, because it came from the owner through FixPiece. Returns whether the piece was
    /// committed.
    /// </summary>
    public bool PlaceTrackPiece()
    {
        if (isPlacing) return false;
        isPlacing = true;
        zoomLevel = normalZoomLevel;

        bool isValidPos = false;

        if (CurrentPiece.name == "pitPiece(Clone)") isValidPos = true;
        else {

            // Reset Lane
            try {
                // Dragging is switched off before validation so that the piece cannot move while
                // it is checked. It is switched back on if the piece is rejected.
                CurrentPiece.GetComponent<MP_LanePiece>().enabled = false;
                CurrentPiece.GetComponent<MP_LanePiece>().validateTrackPiece();
                isValidPos = CurrentPiece.transform.Find("yellow").gameObject.activeSelf;
            } catch (Exception e) {
                Debug.Log("Lane: " + e.StackTrace);
            }
        }

        if (!MultiplayerController.self.isMyTurn()) {
            isValidPos = true;
        }
        if (isValidPos) {
            GameObject track = GameObject.Find("Track");

            // Retagging keeps a single "Fixed" anchor, which the grid, camera and undo code all
            // look up by tag.
            foreach (GameObject trackPrevPiece in GameObject.FindGameObjectsWithTag("Fixed")) {
                trackPrevPiece.tag = "FixedOld";
            }
            CurrentPiece.tag = "Fixed";
            CurrentPiece.transform.position = new Vector3(CurrentPiece.transform.position.x, 0, CurrentPiece.transform.position.z);
            Destroy(CurrentPiece.GetComponent<MP_LanePiece>());
            // Pieces are numbered by Track size at commit time. UndoAt relies on this order to cut
            // the newest pieces.
            CurrentPiece.GetComponent<TrackPieceSettings>().pieceNumber = track.transform.childCount;
            PassTurn();
            // The next piece's code runs a frame later, after the candidates below have been
            // destroyed.
            if (!MP_Nodes.isTrackCompleted)
                StartCoroutine(SpawnLanePiece());
            try {
                foreach (GameObject grid in GameObject.FindGameObjectsWithTag("gridLanePiece")) {
                    Destroy(grid);
                }
            } catch (Exception e) {
                Debug.Log("Grid: " + e.StackTrace);
            }
        } else {
            CurrentPiece.GetComponent<MP_LanePiece>().enabled = true;
            Debug.Log("Please place tile on valid position");
        }
        isPlacing = false;
        return isValidPos;
    }

    /// <summary>
    /// Builds candidate tiles around the "Fixed" anchor for the turn owner. Up to three Track
    /// children use createStartingGrid; beyond that there is a ring of six neighbours and a ring of
    /// twelve directions. It then schedules pruning and a random pre-placement, both after 0.1 s.
    /// </summary>
    public void CreateGridLanePieces()
    {
        // Shrinking lastLane's collider on every build keeps it from overlapping the tiles next to
        // it.
        lastLane.GetComponent<SphereCollider>().radius = 0.015f;
        Debug.Log("Creating Grid");
        if (!MultiplayerController.self.isMyTurn()) {
            Debug.Log("Not my turn");
            return;
        }
        try {
            foreach (GameObject grid in GameObject.FindGameObjectsWithTag("gridLanePiece")) {

                Destroy(grid);
            }
        } catch (Exception) { }

        GameObject fixedPoint = GameObject.FindGameObjectWithTag("Fixed");
        GameObject movablePoint = GameObject.FindGameObjectWithTag("Moveable");
        if (GameObject.Find("Track").transform.childCount > 3) {
            Debug.Log("Choosed normal option");
            Destroy(GameObject.Find("gridTiles"));
            GameObject gridPrnt = new GameObject("gridTiles");
            int sectorIndex = 0;
            if (movablePoint.name == "sectorPiece(Clone)") {

                // When a sector is involved, its yaw selects one of six directions: yaw / 60 + 1,
                // taken modulo 6. Yaw 120 gives 3. The opposite direction, 3 + 3 taken modulo 6,
                // which is 0, is skipped as well.
                sectorIndex = ((int)(movablePoint.transform.eulerAngles.y / 60)) + 1;

            }
            else if (fixedPoint.name == "sectorPiece(Clone)") {
                sectorIndex = ((int)(fixedPoint.transform.eulerAngles.y / 60)) + 1;
            }
            sectorIndex = sectorIndex % 6;
            int disableIndex = (sectorIndex + 3) % 6;
            for (int i = 0; i < 6; i++) {
                if (((fixedPoint.name == "sectorPiece(Clone)") ||
                    (movablePoint.name == "sectorPiece(Clone)")) &&
                    (i == sectorIndex || i == disableIndex)) continue;
                // Directions lie at 30° + 60°·i, with sine on x and cosine on z, so angles run
                // from +z toward +x. The anchor-to-candidate distance is the 0.05376 offset
                // itself, which falls inside isValidLanePiece's first band.
                float angle = (((i * 60) + 30) % 360);
                float xVal = Mathf.Sin(angle * (Mathf.PI / 180)) * 0.05376f;
                float zVal = Mathf.Cos(angle * (Mathf.PI / 180)) * 0.05376f;
                if (isValidLanePiece(fixedPoint.transform.position + new Vector3(xVal, 0, zVal), fixedPoint.transform.position)) {
                    if (isValidSectorPiece(movablePoint, fixedPoint.transform.position + new Vector3(xVal, 0, zVal))) {

                        GameObject grid = Instantiate(gridPieceModel, fixedPoint.transform.position + new Vector3(xVal, 0, zVal), Quaternion.identity);
                        grid.tag = "gridLanePiece";
                        grid.AddComponent<GridPieceScript>();
                        ((SphereCollider)grid.GetComponent("SphereCollider")).radius = 0.0295f;
                        // GridPieceScript performs the final check; only the tiles it accepts are
                        // styled and kept under gridTiles.
                        if (!grid.GetComponent<GridPieceScript>().isValidLanePiece()) {
                            Destroy(grid);
                        } else {
                            Debug.Log("reached here");
                            grid.tag = "gridLanePiece";
                            foreach (Transform child in grid.transform) {
                                // The "7_piece" child is hidden on candidate tiles; every other
                                // child is shown.
                                if (child.name == "7_piece") {
                                    child.gameObject.SetActive(false);
                                }
                                else {
                                    child.gameObject.SetActive(true);
                                }
                                if (child.gameObject.GetComponent<Renderer>() != null) {
                                    child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                    child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                                }
                            }
                            grid.transform.parent = gridPrnt.transform;
                        }
                    }
                }
            }

            // Second ring, at radius 0.047421. Without a sector the offset angle stays 0 and all
            // twelve directions are tried.
            float[] angles = { 349, 169, 191, 131, 229, 49,
                               311, 109, 71, 251, 289, 11};

            for (int j = 0; j < angles.Length; j++) {
                float angle = 0;
                if (movablePoint.name == "sectorPiece(Clone)") {
                    // The angle relative to the sector's yaw is wrapped into 0 to 360 and rounded,
                    // and only five relative angles are kept. With a sector at yaw 180, entry 169
                    // gives −11, which wraps to 349 and is kept. The tile is still placed at the
                    // absolute 169°.
                    angle = angles[j] - movablePoint.transform.eulerAngles.y;
                }
                else if (fixedPoint.name == "sectorPiece(Clone)") {
                    angle = angles[j] - fixedPoint.transform.eulerAngles.y;
                }
                if (angle < 0) {
                    angle = 360f + angle;
                }
                angle = Mathf.Round(angle);

                if (fixedPoint.name == "sectorPiece(Clone)" || movablePoint.name == "sectorPiece(Clone)") {
                    if (angle != 349
                        && angle != 169
                        && angle != 191
                        && angle != 11
                        && angle != 229) {
                        Debug.Log("Ignored: " + angle);
                        continue;
                    }
                }
                float angle2 = angles[j];
                float xVal = Mathf.Sin(angle2 * (Mathf.PI / 180)) * 0.047421f;
                float zVal = Mathf.Cos(angle2 * (Mathf.PI / 180)) * 0.047421f;
                if (isValidSectorPiece(movablePoint, fixedPoint.transform.position + new Vector3(xVal, 0, zVal))) {

                    GameObject grid = Instantiate(gridPieceModel, fixedPoint.transform.position + new Vector3(xVal, 0, zVal), Quaternion.identity);
                    grid.tag = "gridLanePiece";
                    ((SphereCollider)grid.GetComponent("SphereCollider")).radius = 0.0295f;
                    grid.AddComponent<GridPieceSectorScript>();
                    if (!grid.GetComponent<GridPieceSectorScript>().isValidLanePiece()) {
                        Destroy(grid);
                    }
                    else {
                        grid.tag = "gridLanePiece";
                        foreach (Transform child in grid.transform) {
                            if (child.gameObject.GetComponent<Renderer>() != null) {
                                child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                            }
                        }
                        grid.transform.parent = gridPrnt.transform;
                    }
                }
            }

            // Only logs each kept tile's distance from the anchor; nothing is changed.
            GameObject prnt = GameObject.Find("gridTiles");
            for (int i = 0; i < prnt.transform.childCount; i++) {
                Transform child = prnt.transform.GetChild(i);
                Debug.Log("dist :" + Vector3.Distance(child.position, fixedPoint.transform.position));
            }
        } else {
            createStartingGrid();
        }
        StartCoroutine(AdjustFinalGrid());
        RepositionTrackPiece();
    }

    /// <summary>
    /// After 0.1 s, checks whether any candidate overlaps a "trackEnd" marker, each marker being
    /// given a collider of radius 0.01. If one does, every candidate that does not touch a marker
    /// is destroyed, so closing the loop becomes the only choice. If none do, all candidates stay.
    /// </summary>
    IEnumerator AdjustFinalGrid()
    {
        yield return new WaitForSeconds(0.1f);
        GameObject[] allGrids = GameObject.FindGameObjectsWithTag("gridLanePiece");
        if (allGrids.Length != 0) {
            foreach (GameObject trackEnd in GameObject.FindGameObjectsWithTag("trackEnd")) {
                if (trackEnd.GetComponent<SphereCollider>() == null) {
                    trackEnd.AddComponent<SphereCollider>();
                }
                trackEnd.GetComponent<SphereCollider>().radius = 0.01f;
            }
            bool isFound = false;
            foreach (GameObject grid in allGrids) {
                SphereCollider gridCol = grid.GetComponent<SphereCollider>();
                Collider[] cols = Physics.OverlapSphere(grid.transform.position, gridCol.radius);
                foreach (Collider col in cols) {
                    if (col.tag == "trackEnd") {
                        isFound = true;
                        break;
                    }
                }
                if (isFound) break;
            }
            if (isFound) {
                List<GameObject> removableObjects = new List<GameObject>();
                foreach (GameObject grid in allGrids) {
                    SphereCollider gridCol = grid.GetComponent<SphereCollider>();
                    Collider[] cols = Physics.OverlapSphere(grid.transform.position, gridCol.radius);
                    bool isRemovable = true;
                    foreach (Collider col in cols) {
                        if (col.tag == "trackEnd") {
                            isRemovable = false;
                            break;
                        }
                    }
                    if (isRemovable) {
                        removableObjects.Add(grid);
                    }
                }
                for (int i = removableObjects.Count - 1; i >= 0; i--) {
                    Destroy(removableObjects[i]);
                }
            }
        }
    }

    /// <summary>
    /// After the delay, drops the movable piece on a random candidate and hides Undo. If there are
    /// no candidates it shows Undo, provided the Track has more than three children, and drops the
    /// piece within ±0.05 of the anchor. Either way the piece's position is then normalised.
    /// </summary>
    private IEnumerator PlaceRandomly(float sec)
    {
        yield return new WaitForSeconds(sec);

        GameObject movablePiece = GameObject.FindGameObjectWithTag("Moveable");

        GameObject[] grids = GameObject.FindGameObjectsWithTag("gridLanePiece");
        if (grids.Length != 0) {
            int randIndex = UnityEngine.Random.Range(0, grids.Length);
            if (movablePiece != null)
                movablePiece.transform.position = grids[randIndex].transform.position;

            btnUndo.SetActive(false);
        } else {
            if (trackObj.transform.childCount > 3) btnUndo.SetActive(true);

            GameObject fixTile = GameObject.FindGameObjectWithTag("Fixed");
            if (fixTile != null && movablePiece != null) {
                movablePiece.transform.position = fixTile.transform.position +
                    new Vector3(UnityEngine.Random.Range(-0.05f, 0.05f), 0, UnityEngine.Random.Range(-0.05f, 0.05f));
            }
        }

        // Null checks matter because ReadyTrackBuilding builds the grid before any Moveable piece
        // exists.
        if (movablePiece != null)
            movablePiece.GetComponent<MP_LanePiece>().PositionNormalization();
    }

    private void RepositionTrackPiece()
    {
        StartCoroutine(PlaceRandomly(0.1f));
    }

    /// <summary>
    /// Places three starting tiles at offsets from the pit in an unrotated frame. Their parent sits
    /// at the pit, and copying the pit's rotation onto the parent swings the tiles around it. Tiles
    /// within 0.02 of a "blockedCell" are then destroyed.
    /// </summary>
    private void createStartingGrid()
    {
        Debug.Log("Start Grid");
        GameObject pitPiece = GameObject.Find("Track").transform.Find("pitPiece(Clone)").gameObject;

        Vector3[] gridPositions = {
            new Vector3(pitPiece.transform.position.x - 0.0896f, 0.005f, pitPiece.transform.position.z + 0.0001f),
            new Vector3(pitPiece.transform.position.x - 0.0807f, 0.005f, pitPiece.transform.position.z - 0.0154f),
            new Vector3(pitPiece.transform.position.x - 0.0716f, 0.005f, pitPiece.transform.position.z - 0.0309f)
        };
        GameObject gridPrnt = new GameObject("gridTiles");
        gridPrnt.transform.position = pitPiece.transform.position;
        foreach (Vector3 gridPos in gridPositions) {
            GameObject grid = Instantiate(gridPieceModel, gridPos, Quaternion.identity);
            grid.tag = "gridLanePiece";
            Debug.Log("Created Start Tile");
            foreach (Transform child in grid.transform) {
                if (child.gameObject.GetComponent<Renderer>() != null) {
                    child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                    child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                }
            }
            grid.transform.parent = gridPrnt.transform;
            grids.Add(grid);
        }

        gridPrnt.transform.eulerAngles = pitPiece.transform.eulerAngles;
        foreach (GameObject grid in grids) {

            if (!isvalidStartGrid(grid)) {
                Destroy(grid);
            }
        }
    }

    private bool isvalidStartGrid(GameObject gridObj)
    {
        if (gridObj == null) return false;
        bool isValid = true;
        Collider[] cols = Physics.OverlapSphere(gridObj.transform.position, 0.02f);
        foreach (Collider col in cols) {
            if (col.tag == "blockedCell") {
                isValid = false;
                break;
            }
        }
        return isValid;
    }

    /// <summary>
    /// Applies only when the movable piece is a sector. Such a position is rejected if any collider
    /// named "target" lies within the tile radius of 0.0295. Any other piece passes.
    /// </summary>
    private bool isValidSectorPiece(GameObject sectorObject, Vector3 gridPosition)
    {
        if (sectorObject.name == "sectorPiece(Clone)") {
            Collider[] cols = Physics.OverlapSphere(gridPosition, 0.0295f);
            bool isValid = true;
            foreach (Collider col in cols) {
                if (col.name == "target") {
                    Debug.Log("Target : " + col.GetInstanceID());
                    isValid = false;
                    break;
                }
            }
            return isValid;
        }
        return true;
    }

    /// <summary>
    /// Gives each tile of OuterGrid, apart from its background, a tiny sphere collider so that
    /// physics overlap queries can detect grid cells.
    /// </summary>
    private void readyGrid()
    {
        GameObject outerGrid = GameObject.Find("OuterGrid");
        if (outerGrid == null) return;
        foreach (Transform child in outerGrid.transform) {
            if (child.name == "background") continue;
            GameObject child2 = child.Find("tile").gameObject;
            child2.AddComponent<SphereCollider>();
            (child2.GetComponent("SphereCollider") as SphereCollider).radius = 0.001f;
        }
    }

    /// <summary>
    /// Entering undo mode widens the zoom. Leaving it clears the highlights and restores normal
    /// zoom. Update keeps the button label in step.
    /// </summary>
    public void UndoAction()
    {
        if (undo) {
            ResetTrackColors();
            zoomLevel = normalZoomLevel;
        } else {
            zoomLevel = undoZoomLevel;
        }
        undo = !undo;
    }

    /// <summary>
    /// Applies a remote or timed placement. If no piece exists, one is spawned and the placement
    /// is applied once the spawn has finished.
    /// </summary>
    public void FixPiece(float x, float z, float angle)
    {
        if (CurrentPiece != null) {
            // Height is forced to 0, the level that committed pieces use.
            CurrentPiece.transform.position = new Vector3(x, 0, z);
            CurrentPiece.transform.eulerAngles = new Vector3(0, angle, 0);
        } else {
            Debug.LogError("No current piece");
            StartCoroutine(SpawnAndFixPiece(x, z, angle));
            return;
        }
        // On a non-owner client this always commits, because PlaceTrackPiece skips validation
        // there.
        PlaceTrackPiece();
    }

    private IEnumerator SpawnAndFixPiece(float x, float z, float angle)
    {
        // Waits for the whole spawn so that CurrentPiece is the newly made piece before the
        // received pose is applied.
        yield return StartCoroutine(SpawnLanePiece());
        CurrentPiece.transform.position = new Vector3(x, 0, z);
        CurrentPiece.transform.eulerAngles = new Vector3(0, angle, 0);
        PlaceTrackPiece();
    }

    /// <summary>
    /// The order matters. The pit and lastLane must exist before the starting grid is searched, and
    /// the lane piece spawned afterwards builds its own grid on a later frame. readyGrid then adds
    /// the collider to each tile of OuterGrid.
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

    public void RotateLeft()
    {
        // The grid is rebuilt after each rotation because sector candidates depend on the piece's
        // yaw.
        rotatePiece("left");
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    public void RotateRight()
    {
        rotatePiece("right");
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    #region Track and Game Save Load
    private IEnumerator PlayGameWithDelay()
    {
        yield return new WaitForSeconds(1f);
        isReady = true;
        playGame(true);
    }

    /// <summary>
    /// Track children are cleared first, and trackCheck stays false until either callback answers.
    /// </summary>
    public void LoadMyTrack()
    {
        foreach (Transform child in GameObject.Find("Track").transform) {
            Destroy(child.gameObject);
        }
        trackCheck = false;
        InfoControl.webAPIServives.GetMyTrack(LoadTrackSuccess, LoadTrackFail);
    }

    private void LoadTrackSuccess(string trackData)
    {
        if (trackData == "") {
            return;
        }
        Debug.Log(trackData);
        // The reply is read with JsonUtility and its tokens are handed to TrackManager. The track
        // then counts as complete, so Update shows the Play path, and saving is turned off because
        // the track is already stored.
        TrackInfoReceiver receiver = JsonUtility.FromJson<TrackInfoReceiver>(trackData);
        Debug.Log(receiver.track_tokens.Count);
        TrackInfo info = new TrackInfo();
        info.track_tokens = receiver.track_tokens;
        gameObject.GetComponent<TrackManager>().LoadTrack(info);
        MP_Nodes.isTrackCompleted = true;
        TrackCompleteUI();
        gameObject.GetComponent<TrackManager>().shouldSave = false;
        gpUI.SetActive(false);
        InfoControl.trackID = receiver.track_id;
        InfoControl.gameSequence.trackID = InfoControl.trackID;
        trackCheck = true;
    }

    private void LoadTrackFail(string errorMessage)
    {
        Debug.LogError(errorMessage);
        trackCheck = true;
    }

    /// <summary>
    /// Finalises the track and leaves the scene. Sectors are inserted before saving so that they
    /// are included. The Track object is kept across the scene load, and blocked cells and piece
    /// colliders are removed. Pieces are then renumbered and the board is scaled up and rotated
    /// before scene 13 loads.
    /// </summary>
    public void playGame(bool withTrack = false)
    {
        InfoControl.DS_Lap = 0;
        InfoControl.maxLaps = 4;
        AdjustSectors();
        gameObject.GetComponent<TrackManager>().SaveTrackInfo();
        GameObject trackObject = GameObject.Find("Track");
        DontDestroyOnLoad(trackObject);
        ResetTrackColors();

        GameObject[] blockedAreas = GameObject.FindGameObjectsWithTag("blockedCell");
        for (int i = blockedAreas.Length - 1; i >= 0; i--) {
            Destroy(blockedAreas[i]);
        }

        foreach (Transform child in trackObject.transform) {
            try {
                Destroy(child.gameObject.GetComponent<SphereCollider>());
            } catch (Exception) {
                Debug.Log("No SphereCollider");
            }
        }
        // Renumbering skips "bounds". Pit pieces get the child count and the rest count up from 0
        // in child order. With 14 children and the pit first, child 1 gets 0 and the last child
        // gets 12; the line below then sets child 1 to 13.
        int children = 0;
        foreach (Transform child in trackObject.transform) {
            if (child.name == "bounds") continue;
            if (child.name.Contains("pitPiece"))
                child.GetComponent<TrackPieceSettings>().pieceNumber = trackObject.transform.childCount;
            else {

                child.GetComponent<TrackPieceSettings>().pieceNumber = children;
                Debug.Log(child.name + ": " + children);
                children++;
            }
        }
        trackObject.transform.GetChild(1).GetComponent<TrackPieceSettings>().pieceNumber = (trackObject.transform.childCount) - 1;
        CreateBoundary.self.placeBoundaryTiles(null);
        trackObject.transform.localScale = new Vector3(59f, 59f, 59f);
        trackObject.transform.position = new Vector3(0, 0.59f, 0);
        trackObject.transform.eulerAngles = new Vector3(0f, 30f, 0f);
        trackCheck = true;
        LoadingScreenManager.LoadScene(13);
    }

    /// <summary>
    /// Recursively gives every "lane_piece_single" renderer an extra diffuse material. Its 256×256
    /// texture has three blue rows followed by five red ones in every eight.
    /// </summary>
    private void AddAdditionalMaterial(Transform trackObject)
    {
        foreach (Transform child in trackObject) {
            if (child.childCount > 0) {
                AddAdditionalMaterial(child);
            }
            if (child.name == "lane_piece_single") {
                try {
                    List<Material> myMat = new List<Material>();
                    foreach (Material mat in child.GetComponent<Renderer>().materials) {
                        myMat.Add(mat);
                    }
                    Material material1 = new Material(Shader.Find("Diffuse"));
                    Texture2D texture1 = new Texture2D(256, 256, TextureFormat.ARGB32, true);
                    for (int x = 0; x < 256; x++) {
                        for (int y = 0; y < 256; y++) {
                            if (y % 8 < 3) {
                                texture1.SetPixel(x, y, Color.blue);
                            } else {
                                texture1.SetPixel(x, y, Color.red);
                            }
                        }
                    }
                    material1.mainTexture = texture1;
                    myMat.Add(material1);
                    child.GetComponent<Renderer>().materials = myMat.ToArray();
                } catch (Exception) { }
            }
        }
    }
    #endregion

    /// <summary>
    /// Removes the newest pieces. With no argument the cut is random: with n children at least 4 it
    /// falls between n−4 and n−1, and with n = 3 it is 2. Pieces numbered at or above the cut are
    /// destroyed, except pieces 0–2, which always stay. Piece cut−1 becomes the anchor.
    /// </summary>
    public void UndoAt(int trackNum = -1)
    {
        zoomLevel = normalZoomLevel;
        Debug.LogWarning("Going for Undo");
        GameObject track = GameObject.Find("Track");
        int limit = trackNum;
        if (limit == -1) {
            limit = UnityEngine.Random.Range(track.transform.childCount - (track.transform.childCount >= 4 ? 4 : 4 - track.transform.childCount), track.transform.childCount);
        }
        // Destroy is deferred to frame end, so the foreach over children is not disturbed by the
        // removals.
        foreach (Transform child in track.transform) {
            if (child.name == "bounds") continue;
            if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber >= limit
                && child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber > 2) {
                child.gameObject.GetComponent<TrackPieceSettings>().destroyMe();
                Destroy(child.gameObject);
            }
            else {
                child.gameObject.GetComponent<TrackPieceSettings>().ResetColor();
            }

            if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber == (limit - 1)) {
                child.tag = "Fixed";
            }
        }

        // Only the turn owner sends the request, and it sends the cut that was used, so every
        // receiver removes the same pieces.
        if (MultiplayerController.self.isMyTurn()) {
            MultiplayerController.self.SendUndoRequest(limit);
        }
        // A new lane piece is spawned against the restored anchor, and the old candidates are
        // cleared.
        NewLanePiece();
        try {
            foreach (GameObject grid in GameObject.FindGameObjectsWithTag("gridLanePiece")) {
                Destroy(grid);
            }
        } catch (Exception) { }
    }

    /// <summary>
    /// Recursively sets renderer colours to white, skipping pit objects and everything under them;
    /// children without a renderer are skipped through the catch.
    /// </summary>
    private void ResetColor(Transform trans)
    {
        foreach (Transform child in trans) {
            if (child.name == "pit_piece2" || child.name == "pitPiece(Clone)") {
                continue;
            }

            if (child.childCount > 0) {
                ResetColor(child);
            }
            try {
                child.GetComponent<Renderer>().material.color = Color.white;
            } catch (Exception) {
            }
        }
    }

    /// <summary>
    /// The result depends only on the x–z distance; the angle is only logged. A distance of 0.05376
    /// passes the first band, 0.04745 passes the second, and 0.05 fails both.
    /// </summary>
    public bool isValidLanePiece(Vector3 newLanePosition, Vector3 prevLanePosition, bool isStarting = true)
    {
        bool status = false;
        Vector2 newPos = new Vector2(newLanePosition.x, newLanePosition.z);
        Vector2 prevPos = new Vector2(prevLanePosition.x, prevLanePosition.z);
        float angle = Mathf.Round(Vector2.Angle(newPos, prevPos));
        float distance = Vector2.Distance(newPos, prevPos);
        Debug.Log("The Angle : " + angle + " , Distance: " + distance);
        if (distance <= 0.05382685f && distance >= 0.05375995f) {
            status = true;
        }
        else if (distance <= 0.04748765f && distance >= 0.04742f) {
            status = true;
        }
        Debug.Log("Status : " + status);
        return status;
    }

    /// <summary>
    /// Rounds x and z to multiples of their steps and shifts even rows by half an x-step, giving a
    /// staggered grid. For example, (0.05, y, 0.03) with steps 0.01792 and 0.01554489 gives x 3 ·
    /// 0.01792 = 0.05376 and row 2, which is even, so x becomes 0.06272 and z 0.03108978.
    /// </summary>
    public Vector3 snapPosition(Vector3 position, float xStep, float zStep)
    {
        float xVal = (Mathf.Round(position.x / xStep)) * xStep;
        float yVal = (Mathf.Round(position.z / zStep)) * zStep;
        if (((int)Mathf.Round(yVal / zStep) % 2) == 0) {
            xVal += xStep / 2;
        }
        return new Vector3(xVal, position.y, yVal);
    }

    #region Internal Methods
    private void rotatePiece(string action)
    {
        float angle = 0;
        switch (action) {
            case "left":
                angle = -60;
                break;
            case "right":
                angle = 60;
                break;
        }
        // Yaw is rounded after each ±60° step so that repeated rotations do not drift; any other
        // action string leaves the yaw unchanged.
        CurrentPiece.transform.eulerAngles = (
                            new Vector3(CurrentPiece.transform.eulerAngles.x,
                            Mathf.Round(CurrentPiece.transform.eulerAngles.y + angle),
                            CurrentPiece.transform.eulerAngles.z));
        // While the Track holds at most one child, the play-area bounds turn with the piece.
        if (trackObj.transform.childCount <= 1) {
            trackBounds.transform.rotation = CurrentPiece.transform.rotation;
        }
    }

    private void rotateGrid(float angle)
    {
        // Without an anchor there is nothing to build around, so rotation only affects the piece.
        if (GameObject.FindGameObjectWithTag("Fixed") == null) return;
        CreateGridLanePieces();
        GameObject.Find("gridTiles").transform.eulerAngles = CurrentPiece.transform.eulerAngles;
    }
    #endregion

    #region HeatLoading
    private void LoadHeatSuccess(string response)
    {
        Debug.Log(response);
        // An empty reply means no earlier heats, so the player starts at sub-level 1.
        if (response == "") {
            InfoControl.DS_SUB_LVL = 1;
            return;
        }
        JSONNode data = JSON.Parse(response);
        Debug.Log(data["mySublevel"].Value);
        // The sub-level is clamped to at least 1. Anything above 1 means the ticket was already
        // paid.
        int _subLevel = int.Parse(data["mySublevel"].Value);
        if (_subLevel < 1) _subLevel = 1;
        InfoControl.DS_SUB_LVL = _subLevel;
        if (_subLevel > 1) {
            MultiplayerController.self.IsTicketPurchased = true;
        }
        if (_subLevel > 1) {
            JSONNode heatData = data["pervious"];
            int failPoint = 0;

            float total = 0;

            // Each earlier heat fills the panel for its sub-level, and rewards add up into the
            // total. A finishing position worse than PassingMinPos records a fail point; if
            // several heats fail, the last one read is kept.
            foreach (JSONNode node in heatData.Values) {
                Debug.Log(node["position_in_race"]);

                int subLevel = 0;
                int position = 0;
                int prize = 0;

                if (node["sub_level"] != null) {
                    subLevel = int.Parse(node["sub_level"].Value);
                }
                if (node["position_in_race"] != null) {
                    position = int.Parse(node["position_in_race"].Value);
                }
                if (node["on_complete_level_reward"] != null) {
                    prize = int.Parse(node["on_complete_level_reward"].Value);
                }

                total += prize;

                if (position > PassingMinPos(subLevel)) {
                    failPoint = subLevel;
                }
                try {
                    Debug.Log("SubLevel: " + subLevel);
                    heats[subLevel - 1].SetActive(true);
                    heats[subLevel - 1].transform.Find("position").GetComponent<Text>().text = position.ToString();
                    heats[subLevel - 1].transform.Find("prize").GetComponent<Text>().text = prize.ToString();
                }
                catch (Exception e) {
                    Debug.Log(e.StackTrace);
                }
            }
            txtTotalWinnings.text = total.ToString();
            PAB_txt.text = InfoControl.ChaseCredits.ToString("F0");
            if (failPoint > 0) {
                Debug.Log("Failed at: " + failPoint);
                btnNextHeat.SetActive(false);
                btnRestartHeat.SetActive(true);
                // After a fail at sub-level k, panels k through 4, which are sub-levels k+1 to 5,
                // show zeros. A fail at 2 zeroes panels 2, 3 and 4.
                for (int i = failPoint; i < 5; i++) {
                    try {

                        heats[i].SetActive(true);
                        heats[i].transform.Find("position").GetComponent<Text>().text = "0";
                        heats[i].transform.Find("prize").GetComponent<Text>().text = "0";
                    }
                    catch (Exception e) {
                        Debug.Log(e.StackTrace);
                    }
                }
            }
        }

        // Beyond sub-level 3, Restart replaces Next Heat.
        if (_subLevel > 3) {
            btnNextHeat.SetActive(false);
            btnRestartHeat.SetActive(true);
        }
        try {
            // The current heat's panel is always shown, even when no earlier heats were listed.
            heats[_subLevel - 1].SetActive(true);
        }
        catch (Exception e) {
            Debug.Log(e.StackTrace);
        }
    }

    private void LoadHeatFail(string resp)
    {
        InfoControl.DS_SUB_LVL = 1;
        // Clearing isReady stops Update's camera and turn logic until building is readied again.
        isReady = false;
    }

    /// <summary>
    /// Worst finishing position that still passes a sub-level: 4 for sub-levels 0 and 1, 3 for 2, 6
    /// for 3, and 3 for any other. A fifth place fails sub-level 1 but passes sub-level 3.
    /// </summary>
    private int PassingMinPos(int subLvl)
    {
        switch (subLvl) {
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
    #endregion
}
