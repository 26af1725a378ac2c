/*
 * Runs a turn-based, networked track-building round and then hands the finished track to the race
 * scene. ReadyTrackBuilding lays a fixed pit piece and a starting lane, then spawns a "Moveable"
 * piece that the player in turn rotates and places. Each frame, Update eases both cameras, stops
 * once the track closes, and counts down a static turn timer; on expiry it either places the piece
 * or passes the turn. Placing retags the old "Fixed" piece to "FixedOld", advances the turn,
 * spawns the next piece and rebuilds white "gridLanePiece" markers around the new Fixed piece.
 * Pieces share state only through these tags and through the children of the "Track" object, whose
 * pieceNumber values drive UndoAt and playGame. The heat callbacks fill result panels from a JSON
 * response.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Realtime;
using Photon.Pun;
using ExitGames.Client.Photon;
using System;
using static Communication;
using SimpleJSON;

/// <summary>
/// Start stores the instance in the static self, so other scripts and PassTurn reach it that way.
/// turn, timer, undo and CurrentPiece are static, so every instance shares them and they outlast a
/// scene reload until Start resets them.
/// </summary>
public class TR_Trackbuilding : MonoBehaviour
{
    //============Track Building

    private const float MaxTime = 9.0f;
    public GameObject LanePieceModel;
    public GameObject PitPieceModel;
    public GameObject SectorPieceModel;
    public GameObject gridPieceModel;
    /// <summary>
    /// Any value other than "trackBuilding" sends Update into a branch that re-centres and shrinks
    /// Track every frame and skips all turn logic.
    /// </summary>
    private string currentTrack = "trackBuilding";
    public GameObject TribuneModel;
    /// <summary>
    /// The piece currently being placed. SpawnLanePiece and CreatePitPiece replace it; rotation,
    /// FixPiece and PlaceTrackPiece act on whatever it holds.
    /// </summary>
    static GameObject CurrentPiece;
    /// <summary>
    /// The first lane piece, placed beside the pit by CreatePitPiece. CreateGridLanePieces reads
    /// its collider, so CreatePitPiece must have run before any grid is built.
    /// </summary>
    GameObject lastLane;
    public bool isReady = false;
    /// <summary>
    /// Update sets this false while grid markers exist, and true when none exist and Track has more
    /// than two children; otherwise it keeps its value.
    /// </summary>
    private bool undoNeeded = false;
    Vector3 initialPosition;
    /// <summary>
    /// Index of the player whose turn it is. PassTurn wraps it to 0 at playerIDs.Count.
    /// </summary>
    public static int turn = 0;
    static float timer = MaxTime;
    /// <summary>
    /// Toggled by UndoAction. While it is true, the undo button reads "Cancel" and the zoom camera
    /// widens to undoZoomLevel.
    /// </summary>
    public static bool undo = false;
    public bool trackCheck = true;
    /// <summary>
    /// Orthographic sizes for the zoom camera. Update moves its size toward zoomLevel, which is
    /// switched between the normal and undo values.
    /// </summary>
    float normalZoomLevel = 0.1f;
    float undoZoomLevel = .25f;
    float zoomLevel = 0.1f;

    /// <summary>
    /// Start markers made by createStartingGrid; each one is then checked against blocked cells.
    /// </summary>
    public List<GameObject> grids = new List<GameObject>();

    public GameObject trackObj;
    public static TR_Trackbuilding self;
    int lapSelec = 0;
    int opponSelec = 0;

    [Header("Buttons")]
    public GameObject btnUndo;
    Text btnUndoText;
    public GameObject gpUI;

    public GameObject btnPlay;
    public static int OPPONENTS_COUNT = 1;
    public static int lapSelection = 3;

    /// <summary>
    /// Set for the duration of PlaceTrackPiece so that a second call arriving in the meantime
    /// returns false instead of placing twice.
    /// </summary>
    bool isPlacing = false;

    [Header("Camera")]
    public Camera zoomCamera;

    public Camera mainCamera;
    /// <summary>
    /// Target the zoom camera returns to when no Fixed piece exists.
    /// </summary>
    Vector3 zoomCamInitPos;

    public GameObject btnNextHeat;

    public GameObject btnRestartHeat;

    [Header("Heats")]
    public GameObject[] heats;
    public Text txtTotalWinnings;
    public Text PAB_txt;
    public GameObject trackBounds;

    void Start()
    {
        // Caches the undo label, Track and the zoom camera's starting position, and resets the
        // shared static timer and turn, which would otherwise keep values from an earlier use of
        // the scene.
        initialPosition = transform.position;
        btnUndoText = btnUndo.transform.Find("Text").GetComponent<Text>();
        trackObj = GameObject.Find("Track");
        self = this;
        zoomCamInitPos = zoomCamera.transform.position;
        zoomLevel = normalZoomLevel;
        timer = MaxTime;
        turn = 0;
        InfoControl.DS_LVL = 20;
    }

    void Update()
    {

        // The label is updated before the isReady gate, so it follows undo even before building
        // starts.
        if (undo)
        {
            btnUndoText.text = "Cancel";
        }
        else
        {
            btnUndoText.text = "Undo";
        }

        // Until ReadyTrackBuilding or PlayGameWithDelay sets isReady, nothing below runs.
        if (!isReady)
        {
            return;
        }

        // Each frame the position moves 3×deltaTime of the way to the target, and the size closes
        // an eighth of the remaining gap. For example, size 0.1 with target 0.25 becomes 0.1 +
        // 0.15/8 = 0.11875, then approaches 0.25 ever more slowly.
        zoomCamera.gameObject.transform.position = Vector3.Lerp(zoomCamera.transform.position, PositionZoomCamera(), Time.deltaTime * 3);
        if (zoomCamera.orthographicSize < zoomLevel)
        {
            zoomCamera.orthographicSize += Mathf.Abs(zoomLevel - zoomCamera.orthographicSize) / 8;
        }
        else if (zoomCamera.orthographicSize > zoomLevel)
        {
            zoomCamera.orthographicSize -= Mathf.Abs(zoomCamera.orthographicSize - zoomLevel) / 8;
        }
        ControlCameraTop(mainCamera.gameObject);

        // Spectators get the camera updates but none of the turn logic.
        if (L9_Interface.isSpectatorMode)
        {
            return;
        }

        // Once the loop is closed, only the master client shows the play button, every client
        // hides undo, and the return stops the timer and any auto-placement.
        if (MP_Nodes.isTrackClose(false) == true)
        {
            if (PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                Debug.Log("Track Complete");
                TrackCompleteUI();
            }
            DisablePlayerUI();
            return;
        }

        // On other players' turns, undo is hidden and the zoom drops back to normal, even if undo
        // mode was on.
        if (TR_MultiplayerController.self.isMyTurn() == true)
        {
            ActivatePlayerUI();
        }
        else
        {
            DisablePlayerUI();
            zoomLevel = normalZoomLevel;
        }

        // Outside track-building mode the timer is not counted down. Instead, Track is pinned to a
        // fixed position at one ninth scale, and its children are eased down to y 0.
        if (currentTrack == "trackBuilding")
        {
            timer -= Time.deltaTime;
        }
        else
        {
            try
            {
                GameObject trackPieces = GameObject.Find("Track");
                trackPieces.transform.position = new Vector3(0.2694077f, 0.0f, 0.01185635f);
                trackPieces.transform.localScale = new Vector3(1.0f / 9.0f, 1.0f / 9.0f, 1.0f / 9.0f);
                foreach (Transform child in trackPieces.transform)
                {
                    child.position = Vector3.Lerp(child.position, new Vector3(child.position.x, 0f, child.position.z), Time.deltaTime * 3);
                }
            }
            catch (Exception e)
            {

            }
            return;
        }

        // When the timer expires for the player in turn: if Track holds exactly one child, the
        // piece is placed and its x, z and yaw are broadcast; otherwise the turn passes and a
        // fresh lane piece spawns. A rejected placement leaves the timer below zero, so the next
        // frame tries again.
        if (timer < 0)
        {
            if (TR_MultiplayerController.self.isMyTurn() == true)
            {
                if (trackObj.transform.childCount == 1)
                {
                    if (PlaceTrackPiece())
                    {
                        TR_MultiplayerController.self.SendFixRequest(CurrentPiece.transform.position.x, CurrentPiece.transform.position.z, CurrentPiece.transform.eulerAngles.y);
                    }
                }
                else
                {
                    TR_MultiplayerController.self.PassTurn();
                    NewLanePiece();
                }
            }
            else
            {
                //Nothing to do
                timer = 0;

            }
        }

        GameObject trackcont = GameObject.Find("Track");
        // FindGameObjectsWithTag throws when the tag is not defined. The catch then falls back to
        // the child-count test alone.
        try
        {
            if (GameObject.FindGameObjectsWithTag("gridLanePiece").Length != 0)
            {
                undoNeeded = false;
            }
            else if (trackcont.transform.childCount > 2)
            {
                undoNeeded = true;
            }
        }
        catch (Exception e)
        {
            if (trackcont.transform.childCount > 2)
            {
                undoNeeded = true;
            }
        }
    }

    void ControlCameraTop(GameObject camObject)
    {

        if (trackObj == null)
        {
            return;
        }

        // Starts with an inverted box, so the first child sets all four bounds.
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
        // With no children, the spans come out negative and both centres come out 0. The 0.3 floor
        // then applies, giving a target of (0, 0.5, 0.15).
        float spanX = maxX - minX;
        float spanZ = maxZ - minZ;
        float centerX = (minX + maxX) / 2;
        float centerZ = (minZ + maxZ) / 2;
        // The larger span becomes the orthographic size. For children spanning x 0.1 to 0.5 and z
        // 0 to 0.2, the size is 0.4 and the target is (0.3, 0.5, 0.1 + 0.2 = 0.3).
        float sizeNeeded = (spanX > spanZ) ? spanX : spanZ;
        if (sizeNeeded < 0.3f)
        {
            sizeNeeded = 0.3f;
        }

        // The z centre is shifted by half the size, and the height is fixed at 0.5. The size is
        // applied at once, while the position is eased at 2×deltaTime per frame.
        Vector3 targetPos = new Vector3(centerX, 0.5f, centerZ + (sizeNeeded / 2));
        camObject.GetComponent<Camera>().orthographicSize = sizeNeeded;
        Vector3 newPos = Vector3.Lerp(camObject.transform.position, targetPos, Time.deltaTime * 2f);
        camObject.transform.position = newPos;
    }

    Vector3 PositionZoomCamera()
    {
        // Aims at the current Fixed piece, or at the mean position of the grid markers when there
        // are any.
        GameObject fixedTile = GameObject.FindGameObjectWithTag("Fixed");

        if (fixedTile != null)
        {
            float x = fixedTile.transform.position.x;
            float z = fixedTile.transform.position.z;
            GameObject[] gridLanes = GameObject.FindGameObjectsWithTag("gridLanePiece");
            if (gridLanes.Length != 0)
            {
                x = z = 0;
                foreach (GameObject gridPiece in gridLanes)
                {
                    x += gridPiece.transform.position.x;
                    z += gridPiece.transform.position.z;
                }
                // The averaged value is used only when the sum is positive. Markers at x 0.1 and
                // 0.3 give x 0.2, but markers at x −0.1 and −0.3 sum to −0.4, so that axis falls
                // back to the Fixed piece.
                if (x > 0)
                {
                    x /= gridLanes.Length;
                }
                else
                {
                    x = fixedTile.transform.position.x;
                }
                if (z > 0)
                {
                    z /= gridLanes.Length;
                }
                else
                {
                    z = fixedTile.transform.position.z;
                }
            }

            // Keeps the camera's current height, so only x and z follow the track.
            return new Vector3(x, zoomCamera.transform.position.y, z);
        }
        else
        {
            return zoomCamInitPos;
        }
    }

    void ActivatePlayerUI()
    {
        try
        {
            GameObject.FindGameObjectWithTag("Moveable");
        }
        catch (Exception e)
        {

        }
    }

    void DisablePlayerUI()
    {
        // Only the undo button is toggled here. PlaceRandomly is what shows it again.
        btnUndo.SetActive(false);
    }

    void TrackCompleteUI()
    {

        DisablePlayerUI();
        // Shows the play button. LoadTrackSuccess also calls this after a saved track loads.
        btnPlay.SetActive(true);
    }

    public void PassTurn()
    {
        // Resets the timer and advances the turn with wrap-around: with three players, turn 2
        // becomes 3 and then 0. It also leaves undo mode, clears piece highlights and sets the
        // interface's token timer to 9, matching MaxTime.
        timer = MaxTime;
        turn++;
        undo = false;
        if (turn >= TR_MultiplayerController.self.playerIDs.Count)
        {
            turn = 0;
        }
        undo = false;
        self.ResetTrackColors();

        TR_Interface.trackUI_Src.tokenTimer = 9f;
    }

    void ResetTrackColors()
    {
        // Hides the red, green and yellow highlight children of every Track child. If one is
        // missing, Find returns null and the exception skips the rest for that child: a missing
        // "red" leaves green and yellow untouched.
        foreach (Transform track in trackObj.transform)
        {
            try
            {
                track.Find("red").gameObject.SetActive(false);
                track.Find("green").gameObject.SetActive(false);
                track.Find("yellow").gameObject.SetActive(false);
            }
            catch (Exception e)
            {

            }
        }
    }

    public void NewLanePiece()
    {
        // Wraps the coroutine so buttons and other classes can start it.
        StartCoroutine(SpawnLanePiece());
    }

    IEnumerator SpawnLanePiece()
    {
        // Resumes on a later frame, after objects destroyed this frame are actually removed, so
        // the child count below no longer includes them.
        yield return new WaitForSeconds(0);
        GameObject trackcont = GameObject.Find("Track");
        // An empty Track gets the pit piece and starting lane instead of a lane piece.
        if (trackcont.transform.childCount > 0)
        {

            // The new piece sits at y 0.01, just above placed pieces, which PlaceTrackPiece drops
            // to y 0. Its collider radius of 0.0295 matches the grid markers.
            CurrentPiece = Instantiate(LanePieceModel, new Vector3(0, 0.01f, -0.09326934f), Quaternion.identity);
            CurrentPiece.AddComponent<TR_MP_LanePiece>();
            if (CurrentPiece.GetComponent<SphereCollider>() == null)
            {
                CurrentPiece.AddComponent<SphereCollider>();
            }
            CurrentPiece.transform.parent = trackcont.transform;
            ((SphereCollider)CurrentPiece.GetComponent("SphereCollider")).radius = 0.0295f;

            // The "Moveable" tag is how PlaceRandomly, PositionZoomCamera and RemoveUnFixedPieces
            // find this piece.
            CurrentPiece.tag = "Moveable";
            Vector3 currPos = new Vector3(CurrentPiece.transform.position.x, 0.01f, CurrentPiece.transform.position.z);
            CurrentPiece.transform.position = currPos;
            // Only the player in turn builds the markers that guide placement.
            if (TR_MultiplayerController.self.isMyTurn() == true)
            {
                CreateGridLanePieces();
            }
            MP_Nodes.isTrackCompleted = MP_Nodes.isTrackClose(true);
        }
        else
        {
            CreatePitPiece();
        }

        try
        {
            // Past twelve children, the scene object named "blockedArea" is switched off.
            // GameObject.Find only finds active objects, so later passes throw here, and the
            // exception is logged.
            if (trackcont.transform.childCount > 12)
            {
                GameObject.Find("blockedArea").SetActive(false);
            }
        }
        catch (System.Exception trackError)
        {
            Debug.Log("Track Error: " + trackError.StackTrace);
        }

        // Added after either branch, so PlaceTrackPiece can later write its pieceNumber.
        CurrentPiece.AddComponent<TrackPieceSettings>();

    }

    void CreatePitPiece()
    {

        GameObject trackcont = GameObject.Find("Track");
        // The pit is placed, given a tribune child scaled to 1.695/100 on each axis, tagged Fixed
        // so the first grid forms around it, then snapped and dropped to y 0.
        CurrentPiece = Instantiate(PitPieceModel, new Vector3(0.2609064f, 0, 0.01474103f), Quaternion.identity);
        GameObject tribune = Instantiate(TribuneModel, CurrentPiece.transform.position, CurrentPiece.transform.rotation);
        tribune.transform.parent = CurrentPiece.transform;
        tribune.transform.localScale = new Vector3(1.695f / 100f, 1.695f / 100f, 1.695f / 100f);
        CurrentPiece.transform.parent = trackcont.transform;

        if (CurrentPiece.GetComponent<SphereCollider>() == null)
        {
            CurrentPiece.AddComponent<SphereCollider>();
        }
        ((SphereCollider)(object)CurrentPiece.GetComponent("SphereCollider")).radius = 0.05f;
        CurrentPiece.tag = "Fixed";
        CurrentPiece.transform.position = snapPosition(CurrentPiece.transform.position, 0.01792f, 0.01554489f);
        CurrentPiece.transform.position = new Vector3(CurrentPiece.transform.position.x, 0, CurrentPiece.transform.position.z);

        CurrentPiece.AddComponent<TrackPieceSettings>();
        // The number is read after parenting, so an empty Track gives the pit 1.
        CurrentPiece.GetComponent<TrackPieceSettings>().pieceNumber = trackcont.transform.childCount;

        try
        {
            CurrentPiece.transform.Find("blockedArea").gameObject.SetActive(false);
        }
        catch (System.Exception trackError)
        {
            Debug.Log("Track Error: " + trackError.StackTrace);
        }

        lastLane = Instantiate(LanePieceModel);
        lastLane.AddComponent<TrackPieceSettings>();
        lastLane.GetComponent<TrackPieceSettings>().pieceNumber = 0;
        // Random.Range with ints excludes the upper bound, so the starting lane snaps beside one
        // of pit children 5, 6 or 7.
        int trackChildNum = UnityEngine.Random.Range(5, 8);
        lastLane.transform.position = snapPosition(CurrentPiece.transform.GetChild(trackChildNum).position, 0.01792f, 0.01554489f);
        lastLane.transform.SetParent(trackcont.transform);
        // Tagged FixedOld so it is never taken for the current Fixed piece, and numbered 0 so
        // UndoAt and playGame treat it as the first lane.
        lastLane.tag = "FixedOld";
        // Copies the positions of six connector children into empty "trackEnd" objects.
        // AdjustFinalGrid later gives them colliders and keeps only markers that touch them.
        for (int i = 0; i < 6; i++)
        {
            GameObject trackEndObj = new GameObject("trackEnd");
            trackEndObj.tag = "trackEnd";
            Transform trackEndParent = lastLane.transform.GetChild(0).GetChild(1).GetChild(i);
            trackEndObj.transform.position = trackEndParent.position;
            trackEndObj.transform.SetParent(lastLane.transform);
        }
    }

    void AdjustSectorAngle(GameObject sectObj)
    {

        // The arrow children are found by fixed child indices, so the sector model must keep that
        // hierarchy.
        GameObject topArrow = sectObj.transform.GetChild(0).GetChild(3).GetChild(7).gameObject;
        GameObject botArrow = sectObj.transform.GetChild(0).GetChild(3).GetChild(8).gameObject;

        // Up to three tries. If either arrow sits within 0.005 of a collider tagged "wp", the
        // piece turns 60° and is tested again. The loop stops at the first clear pose, or after
        // three turns (180°) whatever the result.
        for (int i = 0; i < 3; i++)
        {
            bool isOver = false;
            Collider[] cols = Physics.OverlapSphere(topArrow.transform.position, 0.005f);
            Debug.Log("Cols: " + cols.Length);
            foreach (Collider c in cols)
            {
                if (c.tag == "wp")
                {
                    isOver = true;
                    break;
                }
            }
            // The top arrow is tested first; the bottom arrow is tested only when the top one is
            // clear.
            if (isOver)
            {
                sectObj.transform.eulerAngles += new Vector3(0, 60, 0);
                continue;
            }
            else
            {
                cols = Physics.OverlapSphere(botArrow.transform.position, 0.005f);
                Debug.Log("Cols2: " + cols.Length);
                foreach (Collider c in cols)
                {
                    if (c.tag == "wp")
                    {
                        isOver = true;
                        break;
                    }
                }
                if (!isOver)
                {
                    break;
                }
                else
                {
                    sectObj.transform.eulerAngles += new Vector3(0, 60, 0);
                }
            }
        }

    }

    public void AdjustSectors()
    {
        // The first sector replaces the child at index childCount/3. The copy takes the same
        // place, sibling index and pieceNumber, and the original loses its TrackPieceSettings.
        int childN = trackObj.transform.childCount / 3;

        //Adjust 1st Sector Piece
        Transform childSectorPiece = trackObj.transform.GetChild(childN).transform;
        TrackPieceSettings childSectorPieceSettings = childSectorPiece.GetComponent<TrackPieceSettings>();
        GameObject sectorPieceOne = Instantiate(SectorPieceModel, childSectorPiece.position, childSectorPiece.rotation, trackObj.transform);
        sectorPieceOne.transform.SetSiblingIndex(childN);
        sectorPieceOne.AddComponent<TrackPieceSettings>();
        sectorPieceOne.GetComponent<TrackPieceSettings>().pieceNumber = childSectorPieceSettings.pieceNumber;
        Destroy(childSectorPieceSettings);
        // The rotation is zeroed so AdjustSectorAngle starts searching from 0° in 60° steps.
        sectorPieceOne.transform.rotation = Quaternion.Euler(0, 0, 0);
        AdjustSectorAngle(sectorPieceOne);

        //Adjust 2nd Sector Piece
        childN = childN * 2 + 1;
        childSectorPiece = trackObj.transform.GetChild(childN).transform;
        childSectorPieceSettings = childSectorPiece.GetComponent<TrackPieceSettings>();
        sectorPieceOne = Instantiate(SectorPieceModel, childSectorPiece.position, childSectorPiece.rotation, trackObj.transform);
        sectorPieceOne.transform.SetSiblingIndex(childN);
        sectorPieceOne.AddComponent<TrackPieceSettings>();
        sectorPieceOne.GetComponent<TrackPieceSettings>().pieceNumber = childSectorPieceSettings.pieceNumber;
        Destroy(childSectorPieceSettings);
        sectorPieceOne.transform.rotation = Quaternion.Euler(0, 0, 0);
        AdjustSectorAngle(sectorPieceOne);
    }

    public void RemoveUnFixedPieces()
    {
        try
        {
            // Removes the piece being placed and every grid marker, leaving only placed pieces.
            Destroy(GameObject.FindGameObjectWithTag("Moveable"));
            GameObject[] gridLanePieces = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject gridObj in gridLanePieces)
            {
                Destroy(gridObj);
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("Grid: " + e.StackTrace);
        }
    }

    public bool PlaceTrackPiece()
    {

        // Returns at once while a placement is in progress.
        if (isPlacing)
        {
            return false;
        }

        isPlacing = true;
        zoomLevel = normalZoomLevel;
        bool stillCarryOn = false;

        // The pit needs no validation. For a lane piece, its script is disabled and
        // validateTrackPiece runs; the yellow highlight's active state is the verdict, and any
        // exception leaves it rejected.
        if (CurrentPiece.name == "pitPiece(Clone)")
        {
            stillCarryOn = true;
        }
        else
        {
            try
            {
                CurrentPiece.GetComponent<TR_MP_LanePiece>().enabled = false;
                CurrentPiece.GetComponent<TR_MP_LanePiece>().validateTrackPiece();
                stillCarryOn = CurrentPiece.transform.Find("yellow").gameObject.activeSelf;
            }
            catch (Exception e)
            {
                Debug.Log("Lane: " + e.StackTrace);
            }
        }

        // A placement for another player's turn arrives through FixPiece and is accepted without
        // local validation, so every client keeps the placement the turn owner validated.
        if (TR_MultiplayerController.self.isMyTurn() == false)
        {
            stillCarryOn = true;
        }

        if (stillCarryOn)
        {

            GameObject trackcont = GameObject.Find("Track");

            // Demotes the previous Fixed piece, so the piece just placed is the one Fixed piece
            // the grid builds from.
            foreach (GameObject pieces in GameObject.FindGameObjectsWithTag("Fixed"))
            {
                pieces.tag = "FixedOld";
            }
            CurrentPiece.tag = "Fixed";
            CurrentPiece.transform.position = new Vector3(CurrentPiece.transform.position.x, 0, CurrentPiece.transform.position.z);
            CurrentPiece.GetComponent<TR_MP_LanePiece>().spectatorCircle.SetActive(false);
            Destroy(CurrentPiece.GetComponent<TR_MP_LanePiece>());
            // Numbered by the child count including itself. This order is what UndoAt compares
            // against.
            CurrentPiece.GetComponent<TrackPieceSettings>().pieceNumber = trackcont.transform.childCount;

            // The turn passes before the next piece spawns. SpawnLanePiece resumes a frame later,
            // so the new turn owner's isMyTurn decides who builds its grid.
            PassTurn();
            if (MP_Nodes.isTrackClose(false) == false)
            {
                StartCoroutine(SpawnLanePiece());
            }
            try
            {
                GameObject[] gridLanePieces = GameObject.FindGameObjectsWithTag("gridLanePiece");
                foreach (GameObject gridObj in gridLanePieces)
                {
                    Destroy(gridObj);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("Grid: " + e.StackTrace);
            }
        }
        else
        {
            // On rejection the piece stays movable, and false is returned, so Update retries on
            // its next frame.
            CurrentPiece.GetComponent<TR_MP_LanePiece>().enabled = true;
            Debug.Log("Please place tile on valid position");
        }
        isPlacing = false;
        return stillCarryOn;
    }

    //Function takes the last current piece and creates grids at its sides
    public void CreateGridLanePieces()
    {
        // Shrinks the starting lane's collider to 0.015, so lastLane must already exist.
        lastLane.GetComponent<SphereCollider>().radius = 0.015f;
        Debug.Log("Creating Grid");
        if (TR_MultiplayerController.self.isMyTurn() != true)
        {
            Debug.Log("Not my turn");
            return;
        }
        try
        {
            // Clears the previous markers before new ones are made.
            GameObject[] gridLanes = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject grd in gridLanes)
            {
                Destroy(grd);
            }
        }
        catch (System.Exception e)
        {

        }
        GameObject lastFixedTile = GameObject.FindGameObjectWithTag("Fixed");
        GameObject lastMoveableTile = GameObject.FindGameObjectWithTag("Moveable");

        // With more than three children, markers go in two rings around the Fixed piece; before
        // that, createStartingGrid places fixed spots beside the pit.
        if (GameObject.Find("Track").transform.childCount > 3)
        {
            Debug.Log("Choosed normal option");
            Destroy(GameObject.Find("gridTiles"));
            GameObject gridParent = new GameObject("gridTiles");
            int gridOffsetNumber = 0;

            // When a sector piece is involved, its yaw picks two opposite slots of the six to
            // skip. For a yaw of 120°, the slot is 120/60 + 1 = 3 and the opposite slot is 0, so
            // the candidates at 210° and 30° are left out.
            if (lastMoveableTile.name == "sectorPiece(Clone)")
            {
                gridOffsetNumber = ((int)(lastMoveableTile.transform.eulerAngles.y / 60)) + 1;
            }
            else if (lastFixedTile.name == "sectorPiece(Clone)")
            {
                gridOffsetNumber = ((int)(lastFixedTile.transform.eulerAngles.y / 60)) + 1;
            }

            gridOffsetNumber %= 6;
            int gridOffsetOppNumber = (gridOffsetNumber + 3) % 6;
            for (int i = 0; i < 6; i++)
            {
                if ((lastFixedTile.name == "sectorPiece(Clone)" || lastMoveableTile.name == "sectorPiece(Clone)") && (i == gridOffsetNumber || i == gridOffsetOppNumber))
                {
                    continue;
                }
                // Slot i lies at 60i + 30 degrees, 0.05376 from the Fixed piece. For i = 0 that is
                // x = sin 30° × 0.05376 = 0.02688 and z = cos 30° × 0.05376 ≈ 0.04656, a distance
                // inside isValidLanePiece's first band.
                float angle = ((360f / 6f) * i + 30f) % 360;
                float x = Mathf.Sin(angle * Mathf.Deg2Rad) * 5.376f * 0.01f;
                float z = Mathf.Cos(angle * Mathf.Deg2Rad) * 5.376f * 0.01f;
                if (isValidLanePiece(lastFixedTile.transform.position + new Vector3(x, 0, z), lastFixedTile.transform.position, true) && isValidSectorPiece(lastMoveableTile, lastFixedTile.transform.position + new Vector3(x, 0, z)))
                {
                    GameObject temp = Instantiate(gridPieceModel, lastFixedTile.transform.position + new Vector3(x, 0, z), Quaternion.identity);
                    temp.tag = "gridLanePiece";
                    temp.AddComponent<GridPieceScript>();
                    ((SphereCollider)(object)temp.GetComponent("SphereCollider")).radius = 0.0295f;
                    // A candidate that passes the distance and sector checks still has to pass its
                    // own GridPieceScript check, or it is destroyed.
                    if (!temp.GetComponent<GridPieceScript>().isValidLanePiece())
                    {
                        Destroy(temp);
                        continue;
                    }
                    else
                    {
                        Debug.Log("reached here");
                    }
                    temp.tag = "gridLanePiece";
                    // The "7_piece" child is hidden and the others are shown. Renderer textures
                    // are cleared to plain white so markers read as placement spots.
                    foreach (Transform child in temp.transform)
                    {   //Switches off previous colliders
                        if (child.name == "7_piece")
                        {
                            child.gameObject.SetActive(false);
                        }
                        else
                        {
                            child.gameObject.SetActive(true);
                        }

                        if (child.gameObject.GetComponent<Renderer>() != null)
                        {
                            child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                            child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                        }
                    }
                    temp.transform.parent = gridParent.transform;
                }
            }
            // The second ring uses twelve fixed angles at 0.047421, inside isValidLanePiece's
            // second band.
            float[] allowedGridAngles = { 349, 169, 191, 131, 229, 49, 311, 109, 71, 251, 289, 11 }; //12 angles
            for (int i = 0; i < 12; i++)
            {
                float angleToSec = 0;
                // For a sector, each angle is taken relative to its yaw, wrapped into 0–360 and
                // rounded, and only five relative angles are kept. With yaw 60: angle 49 gives
                // −11, then 349, which is kept; angle 109 gives 49, which is ignored. With no
                // sector, angleToSec stays 0 and no filter applies.
                if (lastMoveableTile.name == "sectorPiece(Clone)")
                {
                    angleToSec = allowedGridAngles[i] - lastMoveableTile.transform.eulerAngles.y;
                }
                else if (lastFixedTile.name == "sectorPiece(Clone)")
                {
                    angleToSec = allowedGridAngles[i] - lastFixedTile.transform.eulerAngles.y;
                }
                if (angleToSec < 0)
                {
                    angleToSec = 360 + angleToSec;
                }

                angleToSec = Mathf.Round(angleToSec);

                if (lastFixedTile.name == "sectorPiece(Clone)" || lastMoveableTile.name == "sectorPiece(Clone)")
                {
                    if (angleToSec != 349 && angleToSec != 169 && angleToSec != 191 && angleToSec != 11 && angleToSec != 229)
                    {
                        Debug.Log("Ignored: " + angleToSec);
                        continue;
                    }
                }
                float angle = allowedGridAngles[i];
                float x = Mathf.Sin(angle * Mathf.Deg2Rad) * 4.7421f * 0.01f;
                float z = Mathf.Cos(angle * Mathf.Deg2Rad) * 4.7421f * 0.01f;
                if (isValidSectorPiece(lastMoveableTile, lastFixedTile.transform.position + new Vector3(x, 0, z)))
                {
                    GameObject temp = Instantiate(gridPieceModel, lastFixedTile.transform.position + new Vector3(x, 0, z), Quaternion.identity);
                    temp.tag = "gridLanePiece";
                    ((SphereCollider)(object)temp.GetComponent("SphereCollider")).radius = 0.0295f;

                    temp.AddComponent<GridPieceSectorScript>();
                    // Survivors of GridPieceSectorScript's check are whitened and grouped under
                    // gridTiles, like the first ring.
                    if (!temp.GetComponent<GridPieceSectorScript>().isValidLanePiece())
                    {
                        Destroy(temp);
                    }
                    else
                    {
                        temp.tag = "gridLanePiece";
                        foreach (Transform child in temp.transform)
                        {
                            if (child.gameObject.GetComponent<Renderer>() != null)
                            {
                                child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                            }
                        }
                        temp.transform.parent = gridParent.transform;
                    }
                }
            }
            // Only logs each marker's distance from the Fixed piece.
            GameObject grd = GameObject.Find("gridTiles");
            for (int i = 0; i < grd.transform.childCount; i++)
            {
                Transform child = grd.transform.GetChild(i);
                Debug.Log("dist :" + Vector3.Distance(child.position, lastFixedTile.transform.position));
            }
        }
        else
        {
            createStartingGrid();
        }
        // Both coroutines wait 0.1 s. The pruning coroutine is started first, then the Moveable
        // piece is moved onto a marker.
        StartCoroutine(AdjustFinalGrid());
        RepositionTrackPiece();
    }

    IEnumerator AdjustFinalGrid()
    {
        // The wait lets the markers' colliders settle before the overlap tests below.
        yield return new WaitForSeconds(0.1f);
        GameObject[] gridObjs = GameObject.FindGameObjectsWithTag("gridLanePiece");
        if (gridObjs.Length > 0)
        {
            // The trackEnd objects made in CreatePitPiece get 0.01-radius colliders so the overlap
            // test below can see them.
            GameObject[] trackEnds = GameObject.FindGameObjectsWithTag("trackEnd");
            foreach (GameObject temp in trackEnds)
            {
                if (temp.GetComponent<SphereCollider>() == null)
                {
                    temp.AddComponent<SphereCollider>();
                }
                temp.GetComponent<SphereCollider>().radius = 0.01f;
            }
            bool hasTrackEnd = false;
            // If any marker's own sphere touches a trackEnd, every marker that does not is
            // removed. If none touches, all markers stay.
            foreach (GameObject grd in gridObjs)
            {
                SphereCollider sp = grd.GetComponent<SphereCollider>();
                Collider[] colls = Physics.OverlapSphere(grd.transform.position, sp.radius);
                foreach (Collider col in colls)
                {
                    if (col.tag == "trackEnd")
                    {
                        hasTrackEnd = true;
                        break;
                    }
                }
                if (hasTrackEnd)
                {
                    break;
                }
            }
            if (hasTrackEnd)
            {
                List<GameObject> grdToRemove = new List<GameObject>();
                foreach (GameObject grd in gridObjs)
                {
                    SphereCollider sp = grd.GetComponent<SphereCollider>();
                    Collider[] colls = Physics.OverlapSphere(grd.transform.position, sp.radius);
                    bool isRemove = true;
                    foreach (Collider col in colls)
                    {
                        if (col.tag == "trackEnd")
                        {
                            isRemove = false;
                            break;
                        }
                    }
                    if (isRemove)
                    {
                        grdToRemove.Add(grd);
                    }
                }
                // Destruction happens after the scan, so the removals do not affect the overlap
                // checks of other markers.
                for (int i = grdToRemove.Count - 1; i >= 0; i--)
                {
                    Destroy(grdToRemove[i]);
                }
            }
        }
    }

    IEnumerator PlaceRandomly(float sec)
    {
        yield return new WaitForSeconds(sec);
        GameObject lpc = GameObject.FindGameObjectWithTag("Moveable");
        GameObject[] gridObjs = GameObject.FindGameObjectsWithTag("gridLanePiece");
        if (gridObjs.Length > 0)
        {
            // Snaps the Moveable piece onto a random marker and hides undo, since a valid spot
            // exists.
            int rand = UnityEngine.Random.Range(0, gridObjs.Length);
            if (lpc != null)
            {
                lpc.transform.position = gridObjs[rand].transform.position;
            }
            btnUndo.SetActive(false);
        }
        else
        {
            // With no markers, undo is offered once Track has more than three children. The piece
            // is dropped within ±0.05 of the Fixed piece on each axis.
            if (trackObj.transform.childCount > 3)
            {
                btnUndo.SetActive(true);
            }
            GameObject lastFixedTile = GameObject.FindGameObjectWithTag("Fixed");
            if (lastFixedTile != null && lpc != null)
            {
                lpc.transform.position = lastFixedTile.transform.position + new Vector3(UnityEngine.Random.Range(-0.05f, 0.05f), 0, UnityEngine.Random.Range(-0.05f, 0.05f));
            }
        }
        if (lpc != null)
        {
            // PositionNormalization on the lane script runs whichever branch was taken.
            lpc.GetComponent<TR_MP_LanePiece>().PositionNormalization();
        }
    }

    void RepositionTrackPiece()
    {
        StartCoroutine(PlaceRandomly(.1f));
    }

    void createStartingGrid()
    {
        Debug.Log("Start Grid");
        // Throws if Track has no "pitPiece(Clone)" child, so this needs CreatePitPiece to have
        // run.
        GameObject lastFixedTile = GameObject.Find("Track").transform.Find("pitPiece(Clone)").gameObject;
        Vector3[] grdPos = {
                new Vector3(lastFixedTile.transform.position.x-0.0896f,0.005f,lastFixedTile.transform.position.z+0.0001f),
                new Vector3(lastFixedTile.transform.position.x-0.0807f,0.005f,lastFixedTile.transform.position.z-0.0154f),
                new Vector3(lastFixedTile.transform.position.x-0.0716f,0.005f,lastFixedTile.transform.position.z-0.0309f)
                };
        // The three offsets are laid out for an unrotated pit. Parenting them to a container
        // centred on the pit and then giving the container the pit's yaw turns them with the pit.
        GameObject gridParent = new GameObject("gridTiles");
        gridParent.transform.position = lastFixedTile.transform.position;
        for (int i = 0; i < grdPos.Length; i++)
        {
            GameObject temp = Instantiate(gridPieceModel, grdPos[i], Quaternion.identity);
            temp.tag = "gridLanePiece";
            Debug.Log("Created Start Tile");
            foreach (Transform child in temp.transform)
            {
                if (child.gameObject.GetComponent<Renderer>() != null)
                {
                    child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                    child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                }
            }
            temp.transform.parent = gridParent.transform;
            grids.Add(temp);
        }
        gridParent.transform.eulerAngles = lastFixedTile.transform.eulerAngles;
        // Each start marker is destroyed if isvalidStartGrid finds a blocked cell at it.
        foreach (GameObject grd in grids)
        {
            if (!isvalidStartGrid(grd))
            {
                Destroy(grd);
            }
        }
    }

    bool isvalidStartGrid(GameObject gridObj)
    {
        if (gridObj == null)
        {
            return false;
        }
        // A marker is invalid if any collider tagged "blockedCell" lies within 0.02; a null marker
        // also counts as invalid.
        Collider[] tiles = Physics.OverlapSphere(gridObj.transform.position, 0.02f);
        bool isValid = true;
        foreach (Collider tile in tiles)
        {
            if (tile.tag == "blockedCell")
            {
                isValid = false;
                break;
            }
        }
        return isValid;
    }


    /*
    Making sure that the grid location of a sector pieces doesn't involve 
    another sector piece, which would cause a broken track layout
    */
    private bool isValidSectorPiece(GameObject sectorObject, Vector3 gridPosition)
    {
        // Pieces that are not sectors are never restricted here.
        if (sectorObject.name != "sectorPiece(Clone)")
        {
            return true;
        }
        // A collider named "target" within 0.0295 of the spot rejects it.
        Collider[] cols = Physics.OverlapSphere(gridPosition, 0.0295f);

        bool retVal = true;
        foreach (Collider col in cols)
        {
            if (col.name == "target")
            {
                Debug.Log("Target : " + col.GetInstanceID());
                retVal = false;
                break;
            }
        }

        return retVal;
    }

    void readyGrid()
    {
        // Gives each "tile" under OuterGrid, except the background, a tiny 0.001 sphere collider
        // so physics queries can find it. If OuterGrid is not found, nothing happens; a child
        // without a "tile" child throws.
        GameObject grids = GameObject.Find("OuterGrid");
        if (grids == null)
        {
            return;
        }
        foreach (Transform grid in grids.transform)
        {
            if (grid.name == "background")
            {
                continue;
            }
            GameObject obj = grid.Find("tile").gameObject;
            obj.AddComponent<SphereCollider>();
            ((SphereCollider)(obj.GetComponent("SphereCollider"))).radius = 0.001f;
        }
    }

    public void UndoAction()
    {
        // Entering undo mode widens the zoom to 0.25. Leaving it clears highlights and restores
        // 0.1.
        if (undo == true)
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
        // Applies a broadcast placement at y 0 with the given yaw, then places it. When no piece
        // exists yet, FixPieceAfterSpawn spawns one first.
        if (CurrentPiece != null)
        {
            CurrentPiece.transform.position = new Vector3(x, 0, z);
            CurrentPiece.transform.eulerAngles = new Vector3(0, angle, 0);
        }
        else
        {
            Debug.LogError("No current piece");
            StartCoroutine(FixPieceAfterSpawn(x, z, angle));
            return;
        }

        PlaceTrackPiece();
    }

    private IEnumerator FixPieceAfterSpawn(float x, float z, float angle)
    {
        // Waits for SpawnLanePiece to finish, so CurrentPiece is the freshly spawned piece before
        // the position is applied.
        yield return StartCoroutine(SpawnLanePiece());
        CurrentPiece.transform.position = new Vector3(x, 0, z);
        CurrentPiece.transform.eulerAngles = new Vector3(0, angle, 0);
        PlaceTrackPiece();
    }

    public void ReadyTrackBuilding()
    {
        // The order matters. The pit sets lastLane and the first Fixed piece that
        // CreateGridLanePieces needs. The lane piece spawns a frame later, after both, and
        // readyGrid adds tile colliders.
        isReady = true;
        CreatePitPiece();
        CreateGridLanePieces();
        StartCoroutine(SpawnLanePiece());
        readyGrid();
    }

    public void RotateLeft()
    {
        // Each press turns the piece 60°, then the markers are rebuilt and their container is
        // turned to the piece's new yaw.
        rotatePiece("left");
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    public void RotateRight()
    {
        rotatePiece("right");
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    private IEnumerator PlayGameWithDelay()
    {
        // One second after the call, building is marked ready and the race starts with the current
        // track.
        yield return new WaitForSeconds(1);
        isReady = true;
        playGame(true);
    }

    public void LoadMyTrack()
    {
        // Destroy is deferred to the end of the frame, so the old pieces are gone before the
        // loaded track is built.
        foreach (Transform trackChild in GameObject.Find("Track").transform)
        {
            Destroy(trackChild.gameObject);
        }

        // trackCheck stays false while the request is pending; both callbacks set it back to true.
        trackCheck = false;
        InfoControl.webAPIServives.GetMyTrack(LoadTrackSuccess, LoadTrackFail);

    }

    private void LoadTrackSuccess(string trackData)
    {
        // An empty response returns early, leaving trackCheck false and the scene unchanged.
        if (trackData == "")
        {
            return;
        }
        Debug.Log(trackData);

        // The tokens are copied from the received shape into the TrackInfo that
        // TrackManager.LoadTrack takes.
        TrackInfoReceiver trackInfo = JsonUtility.FromJson<TrackInfoReceiver>(trackData);
        Debug.Log(trackInfo.track_tokens.Count);
        TrackInfo trackInf = new TrackInfo();
        trackInf.track_tokens = trackInfo.track_tokens;
        gameObject.GetComponent<TrackManager>().LoadTrack(trackInf);
        TrackCompleteUI();
        // Saving is turned off for a track that was loaded, and its id is stored for the game
        // sequence.
        gameObject.GetComponent<TrackManager>().shouldSave = false;
        gpUI.SetActive(false);
        InfoControl.trackID = trackInfo.track_id;
        InfoControl.gameSequence.trackID = InfoControl.trackID;
        trackCheck = true;
    }

    private void LoadTrackFail(string errorMessage)
    {
        Debug.LogError(errorMessage);
        trackCheck = true;
    }

    public void playGame(bool withTrack = false)
    {
        InfoControl.DS_Lap = 0;
        InfoControl.DS_LVL = 20;
        InfoControl.maxLaps = 4;
        //Adjust sector pieces first
        AdjustSectors();

        gameObject.GetComponent<TrackManager>().SaveTrackInfo();
        GameObject temp = trackObj;
        // Track is kept across the scene load below, so the race scene receives these same
        // objects.
        DontDestroyOnLoad(temp);

        ResetTrackColors();

        // Blocked cells are removed, and each child's sphere collider is stripped, since these
        // only served placement.
        GameObject[] blockedObjs = GameObject.FindGameObjectsWithTag("blockedCell");
        for (int i = blockedObjs.Length - 1; i >= 0; i--)
        {
            Destroy(blockedObjs[i]);
        }
        foreach (Transform child in temp.transform)
        {
            try
            {
                Destroy(child.gameObject.GetComponent<SphereCollider>());
            }
            catch (Exception e)
            {
                Debug.Log("No SphereCollider");
            }
        }

        //Resetting the pieces order number
        int piecN = 0;
        foreach (Transform child in temp.transform)
        {
            if (child.name == "bounds")
                continue;
            if (child.name.Contains("pitPiece"))
            {
                child.GetComponent<TrackPieceSettings>().pieceNumber = temp.transform.childCount;
                continue;
            }
            child.GetComponent<TrackPieceSettings>().pieceNumber = piecN;
            Debug.Log(child.name + ": " + piecN);
            piecN++;
        }
        // The child at index 1 is then renumbered to childCount − 1. In the example, a becomes 3.
        try
        {
            temp.transform.GetChild(1).GetComponent<TrackPieceSettings>().pieceNumber = temp.transform.childCount - 1;
        }
        catch (Exception e)
        {
            Debug.Log("Error: " + e.StackTrace);
        }
        CreateBoundary.self.placeBoundaryTiles(temp);

        // Boundary tiles are placed while the track is still at building scale. Track is then
        // enlarged 59 times, lifted to 0.59 and turned 30° for the race scene.
        temp.transform.localScale = new Vector3(59.0f, 59.0f, 59.0f);
        temp.transform.position = new Vector3(0, 0.59f, 0);
        temp.transform.eulerAngles = new Vector3(0, 30, 0);
        int chilNum = temp.transform.childCount;

        trackCheck = true;

        LoadingScreenManager.LoadScene(19);
    }

    private void AddAdditionalMaterial(Transform trackObject)
    {
        // Recursive: every descendant named "lane_piece_single" gets an extra "Diffuse" material
        // appended to its existing ones.
        foreach (Transform trackPiece in trackObject)
        {
            if (trackPiece.childCount > 0)
            {
                AddAdditionalMaterial(trackPiece);
            }
            if (trackPiece.name == "lane_piece_single")
            {
                try
                {
                    List<Material> mats = new List<Material>();
                    foreach (Material mat in trackPiece.GetComponent<Renderer>().materials)
                    {
                        mats.Add(mat);
                    }
                    Material newMaterial = new Material(Shader.Find("Diffuse"));
                    Texture2D texture = new Texture2D(256, 256, TextureFormat.RGBA32, true);
                    // Builds a 256×256 texture with stripes along y: rows where j mod 8 is below 3
                    // are blue, and the other five of each eight are red.
                    for (int i = 0; i < 256; i++)
                    {
                        for (int j = 0; j < 256; j++)
                        {
                            if (j % 8 < 3)
                            {
                                texture.SetPixel(i, j, Color.blue);
                            }
                            else
                            {
                                texture.SetPixel(i, j, Color.red);
                            }
                        }
                    }
                    newMaterial.mainTexture = texture;
                    mats.Add(newMaterial);
                    trackPiece.GetComponent<Renderer>().materials = mats.ToArray();
                }
                catch (Exception e)
                {

                }

            }
        }
    }

    public void UndoAt(int trackNum = -1)
    {
        zoomLevel = normalZoomLevel;
        Debug.LogWarning("Going for Undo");
        GameObject trackcont = GameObject.Find("Track");
        // −1 means a random target. With 10 children, minRand is 4 and the target is
        // Random.Range(6, 10), one of 6 to 9. With 3 children, minRand is 1 and the target is 2.
        int targetCount = trackNum;
        if (targetCount == -1)
        {
            int minRand = trackcont.transform.childCount >= 4 ? 4 : 4 - trackcont.transform.childCount;
            targetCount = UnityEngine.Random.Range(trackcont.transform.childCount - minRand, trackcont.transform.childCount);
        }
        foreach (Transform track in trackcont.transform)
        {
            if (track.name == "bounds")
            {
                continue;
            }
            // Pieces numbered at or above the target are removed, but numbers 0 to 2 always stay.
            // Other pieces have their colour reset. "bounds" is skipped because it has no
            // TrackPieceSettings.
            if (track.gameObject.GetComponent<TrackPieceSettings>().pieceNumber >= targetCount && track.gameObject.GetComponent<TrackPieceSettings>().pieceNumber > 2)
            {
                track.gameObject.GetComponent<TrackPieceSettings>().destroyMe();
                Destroy(track.gameObject);
            }
            else
            {
                track.gameObject.GetComponent<TrackPieceSettings>().ResetColor();
            }

            // The piece just below the target becomes Fixed, so the next grid forms around it.
            if (track.gameObject.GetComponent<TrackPieceSettings>().pieceNumber == (targetCount - 1))
            {
                track.tag = "Fixed";
            }
        }

        // Only the turn owner broadcasts the chosen target, so other clients repeat the same undo
        // with an explicit number instead of rolling their own.
        if (TR_MultiplayerController.self.isMyTurn() == true)
        {
            TR_MultiplayerController.self.SendUndoRequest(targetCount);
        }

        // The new piece spawns a frame later, after the destroyed pieces are gone, and any markers
        // are cleared.
        NewLanePiece();
        try
        {
            GameObject[] gridLanePieces = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject gridObj in gridLanePieces)
            {
                Destroy(gridObj);
            }
        }
        catch (System.Exception e)
        {

        }

    }

    private void ResetColor(Transform trans)
    {
        // Recursively whitens every part except pit parts. Children are handled before the part's
        // own Renderer, so a part without a Renderer still has its descendants reset.
        foreach (Transform part in trans)
        {
            if (part.name == "pit_piece2" || part.name == "pitPiece(Clone)")
            {
                continue;
            }
            if (part.childCount > 0)
            {
                ResetColor(part);
            }

            try
            {
                part.GetComponent<Renderer>().material.color = Color.white;
            }
            catch (Exception e)
            {

            }
        }
    }

    public bool isValidLanePiece(Vector3 newLanePosition, Vector3 prevLanePosition, bool isStarting = true)
    {
        bool isValid = false;

        // Only the x–z distance decides the result; the angle between the two points is only
        // logged.
        Vector2 prevPoint = new Vector2(newLanePosition.x, newLanePosition.z);
        Vector2 nextPoint = new Vector2(prevLanePosition.x, prevLanePosition.z);

        float angle = Mathf.Round(Vector2.Angle(prevPoint, nextPoint));
        float distance = Vector2.Distance(prevPoint, nextPoint);
        Debug.Log("The Angle : " + angle + " , Distance: " + distance);
        // Two narrow bands bracket the two ring radii used in CreateGridLanePieces: 0.05376 falls
        // in the first and 0.047421 in the second. A distance of 0.05 is in neither, so it is
        // invalid.
        if (distance <= 0.05382685f && distance >= 0.05375995f)
        {
            isValid = true;
        }
        else if (distance <= 0.04748765f && distance >= 0.04742f)
        {
            isValid = true;
        }
        Debug.Log("Status : " + isValid);

        return isValid;
    }

    public Vector3 snapPosition(Vector3 position, float xStep, float zStep)
    {
        // Snaps to a grid whose alternate rows are offset by half a step. With the steps 0.01792
        // and 0.01554489, the point (0.03, 0.03) rounds to x = 0.03584 and z row 2. Row 2 is even,
        // so x gains 0.00896 to become 0.0448.
        float xNew = Mathf.Round(position.x / xStep) * xStep;
        float zNew = Mathf.Round(position.z / zStep) * zStep;

        // Odd rows, including negative ones, where C# gives −1, keep x unshifted. Mathf.Round
        // rounds exact halves to the even integer.
        int alternationFactor = (int)Mathf.Round((zNew / zStep)) % 2;
        if (alternationFactor == 0)
        {
            xNew += xStep / 2;
        }
        return new Vector3(xNew, position.y, zNew);
    }

    void rotatePiece(string action)
    {
        // Any action other than "left" or "right" turns by 0, but the yaw is still rounded to
        // whole degrees.
        float angleModifier = 0;
        switch (action)
        {
            case "left":
                angleModifier = -60f;
                break;
            case "right":
                angleModifier = 60f;
                break;
            default:
                break;
        }
        CurrentPiece.transform.eulerAngles = new Vector3(CurrentPiece.transform.eulerAngles.x, Mathf.Round(CurrentPiece.transform.eulerAngles.y + angleModifier), CurrentPiece.transform.eulerAngles.z);
        // While Track has at most one child, the bounds object turns with the piece.
        if (trackObj.transform.childCount <= 1)
        {
            trackBounds.transform.rotation = CurrentPiece.transform.rotation;
        }
    }

    void rotateGrid(float angle)
    {
        // Without a Fixed piece there is nothing to build markers around.
        if (GameObject.FindGameObjectWithTag("Fixed") == null)
        {
            return;
        }
        CreateGridLanePieces();
        GameObject.Find("gridTiles").transform.eulerAngles = CurrentPiece.transform.eulerAngles;
    }

    //=========================HEAT============

    private void LoadHeatSuccess(string response)
    {
        Debug.Log(response);
        // An empty response counts as the first heat.
        if (response == "")
        {
            InfoControl.DS_SUB_LVL = 1;
            return;
        }
        var json = JSON.Parse(response);
        Debug.Log(json["mySublevel"].Value);
        // The sub level is clamped to at least 1. int.Parse throws on a non-numeric value, and
        // that exception leaves this callback.
        int lvl = int.Parse(json["mySublevel"].Value);
        if (lvl < 1)
        {
            lvl = 1;
        }
        InfoControl.DS_SUB_LVL = lvl;

        // A sub level above 1 sets the ticket as purchased and processes the list of earlier
        // heats.
        if (lvl > 1)
        {
            TR_MultiplayerController.self.IsTicketPurchased = true;
        }

        if (lvl > 1)
        {
            JSONNode list = json["pervious"];

            int firstFailLevel = 0;
            float prize = 0;
            // Rewards are summed into the total. A node fails when its position exceeds
            // PassingMinPos for its sub level, and a later failing node overwrites an earlier one.
            foreach (JSONNode node in list.Values)
            {
                Debug.Log(node["position_in_race"]);
                var subLvl = 0;
                var position_in_race = 0;
                var p = 0;
                if (node["sub_level"] != null)
                {
                    subLvl = int.Parse(node["sub_level"].Value);
                }
                if (node["position_in_race"] != null)
                {
                    position_in_race = int.Parse(node["position_in_race"].Value);
                }
                if (node["on_complete_level_reward"] != null)
                {
                    p = int.Parse(node["on_complete_level_reward"].Value);
                }
                prize += p;
                if (position_in_race > PassingMinPos(subLvl))
                {
                    firstFailLevel = subLvl;
                }
                try
                {
                    Debug.Log("SubLevel: " + subLvl);
                    // A heat's panel index is its sub level minus one. An index out of range is
                    // caught and logged.
                    int ind = subLvl - 1;
                    heats[ind].SetActive(true);
                    heats[ind].transform.Find("position").GetComponent<Text>().text = "" + position_in_race;
                    heats[ind].transform.Find("prize").GetComponent<Text>().text = "" + p;
                }
                catch (Exception e)
                {
                    Debug.Log(e.StackTrace);
                }
            }
            txtTotalWinnings.text = "" + prize;
            // "F0" shows the credits with no decimals, so 12.7 shows as "13".
            PAB_txt.text = "" + InfoControl.ChaseCredits.ToString("F0");
            // After a failure, restart replaces next, and every later panel shows zeros. Failing
            // sub level 2 (position 4, above the pass mark of 3) zeroes heats[2] to heats[4].
            if (firstFailLevel > 0)
            {
                Debug.Log("Failed at: " + firstFailLevel);
                btnNextHeat.SetActive(false);
                btnRestartHeat.SetActive(true);
                for (int i = firstFailLevel; i < 5; i++)
                {
                    try
                    {
                        heats[i].SetActive(true);
                        heats[i].transform.Find("position").GetComponent<Text>().text = "0";
                        heats[i].transform.Find("prize").GetComponent<Text>().text = "0";
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.StackTrace);
                    }
                }
            }
        }
        // Past the third sub level, only restart is offered.
        if (lvl > 3)
        {
            btnNextHeat.SetActive(false);
            btnRestartHeat.SetActive(true);
        }
        try
        {
            // Shows the panel for the current sub level.
            int ind = lvl - 1;
            heats[ind].SetActive(true);
        }
        catch (Exception e)
        {
            Debug.Log(e.StackTrace);
        }
    }

    private void LoadHeatFail(string resp)
    {
        // Falls back to the first heat and clears isReady, which stops Update after the undo
        // label.
        InfoControl.DS_SUB_LVL = 1;
        isReady = false;
    }

    private int PassingMinPos(int subLvl)
    {
        // The worst finishing position that still passes. Sub levels 0 and 1 allow 4th, 2 allows
        // 3rd, 3 allows 6th, and any other allows 3rd.
        switch (subLvl)
        {
            case 0:
            case 1:
                return 4;
            case 2:
                return 3;
            case 3:
                return 6;
            default:
                return 3;
        }
    }
}
