/*
 * Runs a turn-based track-building round in which the player and a set of AI opponents take turns
 * placing pieces on a six-direction grid under the scene object named Track. Building stops once
 * Nodes.isTrackCompleted turns true; the track is then numbered, saved and handed to
 * LoadingScreenManager.LoadScene(10). Each placement follows one cycle: SpawnLanePiece creates a
 * piece tagged Moveable, CreateGridLanePieces surrounds the piece tagged Fixed with candidate
 * cells, the player or Create_AI_Peice puts the piece on a cell, and PassTurn advances the turn.
 * Pieces move through the tags Moveable, Fixed and FixedOld, and candidate cells carry
 * gridLanePiece, so most methods find their objects by tag rather than by reference. Update drives
 * the camera, the turn label and a per-turn countdown that removes the unplaced piece and passes
 * the turn when it runs out.
 */
using System;
using static Communication;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;

/// <summary>
/// Expects a TrackManager on the same game object, which LoadTrackSuccess and playGame fetch with
/// GetComponent.
/// </summary>
public class TrackBuildingController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake. The static PassTurn reaches the instance through it
    /// to reset track colours, so a live instance must exist before any turn passes.
    /// </summary>
    public static TrackBuildingController self;

    /// <summary>
    /// Seconds allowed per turn; Awake and PassTurn reset the countdown to this value.
    /// </summary>
    private const float MaxTime = 10;
    /// <summary>
    /// Update counts the turn timer down only while this holds "trackBuilding". Any other value
    /// makes Update pin the Track object in place and skip the timeout check.
    /// </summary>
    private string currentTrack = "trackBuilding";
    /// <summary>
    /// 1 is the player's turn and 2 up to OPPONENTS_COUNT + 1 are AI turns. PassTurn wraps back to
    /// 1, so with one opponent the sequence is 1, 2, 1, 2.
    /// </summary>
    public static int turn = 1; // Game Turns
    /// <summary>
    /// Names the value 1 of turn, which Update treats as the player's turn.
    /// </summary>
    public enum Turn { PLAYER = 1 }
    /// <summary>
    /// Target orthographic sizes for the zoom camera. UndoAction switches zoomLevel to the wider
    /// undo size, and the placement and undo paths set it back to the normal one; Update eases the
    /// camera towards zoomLevel.
    /// </summary>
    private float normalZoomLevel = 0.1f;
    private float undoZoomLevel = 0.25f;
    private float zoomLevel = 0.1f;
    /// <summary>
    /// Static so the static PassTurn can reset it. It counts down in Update, and the turn times out
    /// once it drops below zero.
    /// </summary>
    private static float timer = MaxTime;
    /// <summary>
    /// True while the player is in undo mode. While it is set, Update labels the Undo button
    /// Cancel; PassTurn clears it at every turn change.
    /// </summary>
    public static bool undo = false;

    // number of Players
    public static int OPPONENTS_COUNT = 1;

    public static int lapSelection = 3;

    /// <summary>
    /// Move control shown only on the player's turn; its Moveable_Peice component is moved to
    /// pieces as they become Fixed.
    /// </summary>
    public GameObject PlayerMovePeice; // Player Move gameobject
    public GameObject LanePieceModel;  // lane Piece gameobject
    public GameObject PitPieceModel;   // pit gameobject
    public GameObject TribuneModel;    // Tribune gameobject
    /// <summary>
    /// Prefab that AdjustSectors inserts in place of two existing track pieces.
    /// </summary>
    public GameObject SectorPieceModel;// Sector pieces

    /// <summary>
    /// Prefab instantiated for every candidate cell around the Fixed piece.
    /// </summary>
    public GameObject gridPieceModel; // grid Pieces 
    /// <summary>
    /// Piece being placed this turn, replaced by each SpawnLanePiece. The move buttons, rotations
    /// and AI placement all act on it.
    /// </summary>
    private static GameObject CurrentPiece;     // currunt gameobject

    /// <summary>
    /// Starting lane spawned next to the pit. CreateGridLanePieces reads its collider, so it must
    /// exist before any grid is built; playGame moves it to the end of the track's children.
    /// </summary>
    private GameObject lastLane; // store last lane

    /// <summary>
    /// Until ReadyTrackBuilding or PlayGameWithDelay sets this, Update returns right after
    /// refreshing the Undo label.
    /// </summary>
    public bool isReady; // Track Building Start
    /// <summary>
    /// Cleared while LoadMyTrack waits for the server, and set again by either callback and by
    /// playGame.
    /// </summary>
    public bool trackCheck = true;

    /// <summary>
    /// Decided each player frame in Activate_PlayerMoveControl. It is true only when the track has
    /// more than three children and at most one candidate cell exists.
    /// </summary>
    private bool undoNeeded; // Undo Needed
    private Vector3 initialPosition;
    /// <summary>
    /// Parent of every placed piece, and its child count doubles as progress. The pit spawn adds
    /// two children and the following lane piece a third, so several methods treat more than three
    /// children as past the opening placement.
    /// </summary>
    private GameObject trackObj;

    private int lapSelec, opponSelec;

    [Header("Buttons")]
    public GameObject btnUndo; // Undo Button
    /// <summary>
    /// Cached in Awake from the Undo button's child named Text; Update switches it between Undo and
    /// Cancel.
    /// </summary>
    private Text btnUndoText;
    /// <summary>
    /// Grid-pieces UI. Awake shows it unless InfoControl.DS_LVL is 6, and it is hidden again once
    /// building starts or a saved track loads.
    /// </summary>
    public GameObject gpUI; // Grid Pieces

    // UI GAMEPLAY BUTTONS
    public GameObject btnFix;
    public GameObject btnRotateLeft;
    public GameObject btnRotateRight;
    public GameObject btnPlay;
    public GameObject Info_Text;

    [Header("Texts")]
    public Text txtTurn;
    public Text txtTimer;

    private bool isPlacing;

    [Header("Camera")]
    public Camera zoomCamera;
    /// <summary>
    /// Camera position captured in Awake, used as the zoom target while no Fixed piece exists.
    /// </summary>
    private Vector3 zoomCamInitPos;

    [Header("Scene Objects")]
    public Transform trackBounds;

    /// <summary>
    /// Index into aiNames. It starts at -1 so the first increment in Update picks entry 0.
    /// </summary>
    public int aiNameId;

    /// <summary>
    /// Distance each move button shifts the piece before snapPosition rounds it to the grid. It
    /// exceeds half of either grid step but stays under one and a half, so from a snapped position
    /// one press moves exactly one column or row.
    /// </summary>
    private float offset_pos = 0.01f;

    public string[] aiNames;

    /// <summary>
    /// Raised by PassTurn so that, on level 7, Update advances the AI name once per turn instead of
    /// once per frame.
    /// </summary>
    private static bool aiNameCheck;

    /// <summary>
    /// Holds the current candidate cells; Create_AI_Peice picks from its children and
    /// LastPeiceCheck trims it to one. Awake creates an empty one when none is assigned.
    /// </summary>
    public GameObject gridTileParent;

    /// <summary>
    /// Set once LastPeiceCheck has trimmed the grid; after that, calls do nothing.
    /// </summary>
    private bool isAlreadyFound = false;

    private void Awake()
    {
        if (self == null)
        {
            self = this;
        }

        initialPosition = transform.position;
        btnUndoText = btnUndo.transform.Find("Text").GetComponent<Text>();
        trackObj = GameObject.Find("Track");

        isReady = false;

        // When InfoControl.DS_LVL is 6, building starts by itself after one second against a
        // single opponent, with the grid UI hidden. Every other value plays against five opponents
        // with the grid UI shown.
        if (InfoControl.DS_LVL == 6)
        {
            Invoke("ReadyTrackBuilding", 1f);
            OPPONENTS_COUNT = 1;

            gpUI.SetActive(false);
        }
        else
        {
            OPPONENTS_COUNT = 5;

            gpUI.SetActive(true);
        }
       
        
        // Captured before Update starts lerping the camera, so it holds the scene's starting
        // camera position.
        zoomCamInitPos = zoomCamera.transform.position;
        zoomLevel = normalZoomLevel;
        // turn and timer are static and so keep their values across scene loads. Resetting them
        // here starts every round on the player's turn with a full countdown.
        timer = MaxTime;
        turn = 1;
        // Random.Range with integer bounds excludes the upper one, so any child index from 0 to
        // childCount - 1 can be activated.
        trackBounds.GetChild(UnityEngine.Random.Range(0, trackBounds.childCount)).gameObject.SetActive(true);

        aiNames = InfoControl.aiNames;
        aiNameId = -1;

        // Keeps every later use of gridTileParent non-null when the inspector leaves it empty.
        if (gridTileParent == null)
        {
            gridTileParent = new GameObject("gridTiles");
        }
    }

    void Update()
    {
        // Runs before the isReady check, so the label stays current even before building starts.
        if (btnUndo.activeSelf)
        {
            if (undo)
            {
                btnUndoText.text = "Cancel";
            }

            else
            {
                btnUndoText.text = "Undo";
            }
        }

        if (!isReady)
        {
            return;
        }

        // Zoom Camera
        zoomCamera.gameObject.transform.position = Vector3.Lerp(zoomCamera.transform.position, PositionZoomCamera(), Time.deltaTime * 3f);

        // Closes one eighth of the gap to zoomLevel each frame. Going from 0.1 towards 0.25, the
        // size becomes 0.11875, then about 0.1352, approaching the target without overshooting;
        // the camera position above is eased towards PositionZoomCamera in a similar way.
        if (zoomCamera.orthographicSize < zoomLevel)
        {
            zoomCamera.orthographicSize += Mathf.Abs(zoomLevel - zoomCamera.orthographicSize) / 8;
        }

        else if (zoomCamera.orthographicSize > zoomLevel)
        {
            zoomCamera.orthographicSize -= Mathf.Abs(zoomCamera.orthographicSize - zoomLevel) / 8;
        }

        // ActivatePlayerUI runs before Activate_PlayerMoveControl, so on the player's turn the
        // latter's choice about the Undo button is the one left standing each frame.
        if ((turn == 1))
        {
            ActivatePlayerUI();
            txtTurn.text = "Turn: You";
            Activate_PlayerMoveControl(true);
        }

        else
        {
            Activate_PlayerMoveControl(false);
            DisablePlayerUI();

            // On level 7 the label cycles through aiNames, wrapping to 0 at the end; with three
            // names the order is 0, 1, 2, 0. On other levels it reads Turn: AI.
            if (InfoControl.DS_LVL == 7)
            {
                if (aiNameCheck)
                {
                    string selectedName = "AI";

                    aiNameId += 1;

                    if (aiNameId >= aiNames.Length)
                    {
                        aiNameId = 0;
                    }

                    selectedName = aiNames[aiNameId];
                    aiNameCheck = false;

                    txtTurn.text = "Turn: " + selectedName;
                }
            }

            else
            {
                txtTurn.text = "Turn: AI";
            }
        }

        // Shows the countdown rounded to whole seconds; Mathf.RoundToInt turns 2.4 into 2 and 2.6
        // into 3.
        txtTimer.text = "Time to place token : <color=#ff0000>" + Mathf.RoundToInt(timer).ToString() + "</color> sec";

        // Once the track is complete, the play button replaces the turn controls and the countdown
        // stops, since everything below is skipped.
        if (Nodes.isTrackCompleted)
        {
            TrackCompleteUI();
            return;
        }

        if (currentTrack == "trackBuilding")
        {
            timer -= Time.deltaTime;
        }

        else
        {
            // Outside building mode, the Track object is pinned to a fixed position and scale, and
            // each child is eased towards y = 0. Any exception is swallowed, and the method
            // returns before the timeout check.
            try
            {
                trackObj.transform.position = new Vector3(0.2694077f, 0, 0.01185635f);
                trackObj.transform.localScale = new Vector3(0.11111111f, 0.11111111f, 0.11111111f);
                
                foreach (Transform child in trackObj.transform)
                {
                    child.position = Vector3.Lerp(child.position, new Vector3(child.position.x, 0, child.position.z), Time.deltaTime * 3f);
                }
            }

            catch (Exception)
            {
                //Ignore
            }

            return;
        }

        // When Time Expire
        if (timer < 0)
        {
            // On timeout, the unplaced piece is removed, though the pit piece is kept as FixedOld.
            // The turn then passes, which resets timer to MaxTime so this runs once per timeout,
            // and a new piece is spawned unless the track is complete.
            RemoveUnFixedPieces();
            PassTurn();
            Debug.Log("Passing Turn: Timmer Expire");

            if (!Nodes.isTrackCompleted)
            {
                Debug.Log("Spawn_Lane_Piece: ? Timmer Expire");
                StartCoroutine(SpawnLanePiece());
            }
        }
    }

    /// <summary>
    /// Keeps only selectedGrid among the candidate cells. It is detached first so the loop that
    /// destroys gridTileParent's children leaves it out, then parented back and reactivated;
    /// Destroy takes effect at the end of the frame, so destroying children inside the loop does
    /// not disturb the iteration.
    /// </summary>
    public void LastPeiceCheck(GameObject selectedGrid)
    {
        Debug.Log("LastPeiceCheck: " + selectedGrid.name);

        if (isAlreadyFound == false)
        {
            Debug.Log(">>>> 1 <<<<");

            if (selectedGrid != null)
            {
                Debug.Log(">>>> 2 <<<<");

                // Does nothing while the container is empty, and isAlreadyFound stays unset in
                // that case.
                if (gridTileParent.transform.childCount > 0)
                {
                    Debug.Log(">>>> 3 <<<<");
                    selectedGrid.SetActive(false);
                    selectedGrid.transform.parent = null;
                    foreach (Transform grid_child in gridTileParent.transform)
                    {
                        Debug.Log(">>>> 4 <<<<");
                        Destroy(grid_child.gameObject);
                    }

                    Debug.Log(">>>> 5 <<<<");
                    selectedGrid.transform.parent = gridTileParent.transform;
                    selectedGrid.SetActive(true);
                    isAlreadyFound = true;
                }

                Debug.Log(">>>> 6 <<<<");
            }
        }
    }

    // function to block/unblock Undo, PlayerMovePeice, Lane peices
    private void Activate_PlayerMoveControl(bool isPlayer)
    {
        // Undo is offered on the player's turn only past the opening placement and only when at
        // most one candidate cell exists.
        if (isPlayer && trackObj.transform.childCount > 3)
        {
            undoNeeded = true;

            try
            {
                if (GameObject.FindGameObjectsWithTag("gridLanePiece").Length > 1)
                {
                    undoNeeded = false;
                }
            }

            catch (Exception)
            {
                //Ignore
            }

            btnUndo.SetActive(undoNeeded);
        }

        PlayerMovePeice.SetActive(isPlayer);

        // Candidate cells use their BoxCollider on the player's turn and their SphereCollider on
        // AI turns. Each cell must therefore carry both components; otherwise GetComponent returns
        // null and the loop throws.
        GameObject[] piceces = GameObject.FindGameObjectsWithTag("gridLanePiece");
        if(piceces.Length > 0)
        {
            if (isPlayer)
            {
               
                foreach (GameObject grid in piceces)
                {
                    grid.GetComponent<SphereCollider>().enabled = false;
                    grid.GetComponent<BoxCollider>().enabled = true;
                }
            }

            else
            {
                foreach (GameObject grid in piceces)
                {
                    grid.GetComponent<SphereCollider>().enabled = true;
                    grid.GetComponent<BoxCollider>().enabled = false;
                }

                
            }
        }
    }

    /// <summary>
    /// Scratch values for UI_MoveBtns.
    /// </summary>
    float x_pos;
    float z_pos;

    /// <summary>
    /// Cases 0 to 3 shift CurrentPiece by offset_pos along x or z and snap it. Case 4 only
    /// re-snaps, and only on the player's turn while this component is enabled; any other value
    /// does nothing. CurrentPiece must already be set by a spawn.
    /// </summary>
    public void UI_MoveBtns(int i)
    {
        switch (i)
        {
            case 0: // Move Right
                // With an x step of 0.01792, a piece at 0.03584 (two steps) moves to 0.04584,
                // which is 2.56 steps and rounds to 3, giving 0.05376 before the row shift.
                x_pos = CurrentPiece.transform.position.x + offset_pos;
                Vector3 rPos = new Vector3(x_pos, CurrentPiece.transform.position.y, CurrentPiece.transform.position.z);
                CurrentPiece.transform.position = snapPosition(rPos, 0.01792f, 0.01554489f);
                break;
            case 1: // Move Left 
                x_pos = CurrentPiece.transform.position.x - offset_pos;
                Vector3 lPos = new Vector3(x_pos, CurrentPiece.transform.position.y, CurrentPiece.transform.position.z);
                CurrentPiece.transform.position = snapPosition(lPos, 0.01792f, 0.01554489f);
                break;
            case 2: // Move Forward
                z_pos = CurrentPiece.transform.position.z + offset_pos;
                Vector3 fPos = new Vector3(CurrentPiece.transform.position.x, CurrentPiece.transform.position.y, z_pos);
                CurrentPiece.transform.position = snapPosition(fPos, 0.01792f, 0.01554489f);
                break;
            case 3: // Move Backward
                z_pos = CurrentPiece.transform.position.z - offset_pos;
                Vector3 bPos = new Vector3(CurrentPiece.transform.position.x, CurrentPiece.transform.position.y, z_pos);
                CurrentPiece.transform.position = snapPosition(bPos, 0.01792f, 0.01554489f);
                break;
            case 4: // BTN: Confirm Position
                if (turn == 1 && base.enabled)
                {
                    Vector3 cPos = new Vector3(CurrentPiece.transform.position.x, CurrentPiece.transform.position.y, CurrentPiece.transform.position.z);
                    CurrentPiece.transform.position = snapPosition(cPos, 0.01792f, 0.01554489f);
                }
                break;
        }
    }

    // function to position Zoom Camera according to player token
    private Vector3 PositionZoomCamera()
    {
        // With a Fixed piece present, the target is the average x and z of all candidate cells, so
        // cells at x 0.1 and 0.2 give 0.15. Without cells, the Fixed piece's own x and z are used;
        // without any Fixed piece, the starting camera position is used.
        GameObject FixedPiece = GameObject.FindGameObjectWithTag("Fixed");

        if (FixedPiece != null)
        {
            float newX = FixedPiece.transform.position.x;
            float newZ = FixedPiece.transform.position.z;

            GameObject[] childObjects = GameObject.FindGameObjectsWithTag("gridLanePiece");

            if (childObjects.Length != 0)
            {
                newX = 0.0f;
                newZ = 0.0f;

                foreach (GameObject gridObject in childObjects)
                {
                    newX += gridObject.transform.position.x;
                    newZ += gridObject.transform.position.z;
                }

                // A sum that is zero or negative falls back to the Fixed piece's coordinate
                // instead of being averaged.
                if (newX > 0) newX = newX / childObjects.Length; else newX = FixedPiece.transform.position.x;
                if (newZ > 0) newZ = newZ / childObjects.Length; else newZ = FixedPiece.transform.position.z;
            }

            // Camera height never changes here; only x and z follow.
            return new Vector3(newX, zoomCamera.transform.position.y, newZ);
        }

        else
        {
            return zoomCamInitPos;
        }
    }

    // function to activate undo and fix button, if turn and placement action possible
    private void ActivatePlayerUI()
    {
        // Rotate buttons are hidden whichever piece is Moveable. When no Moveable piece exists,
        // the name access on null throws and is swallowed.
        try
        {
            GameObject moveablePeice = GameObject.FindGameObjectWithTag("Moveable");

            if ((moveablePeice.name == "sectorPiece" || moveablePeice.name == "sectorPiece(Clone)") || moveablePeice.name == "pitPiece(Clone)")
            {
                btnRotateLeft.SetActive(false);
                btnRotateRight.SetActive(false);
            }
            else
            {
                btnRotateLeft.SetActive(false);
                btnRotateRight.SetActive(false);
            }
        }

        catch (Exception)
        {
            //Ignore
        }

        // Shows Undo past the opening placement; Activate_PlayerMoveControl, called next in
        // Update, may hide it again.
        if (trackObj.transform.childCount > 3)
        {
            btnUndo.SetActive(true);
        }
    }

    // disable UIs
    private void DisablePlayerUI()
    {
        btnFix.SetActive(false);
        btnRotateLeft.SetActive(false);
        btnRotateRight.SetActive(false);
        btnUndo.SetActive(false);
    }

    /// <summary>
    /// Used both when building completes and when a saved track loads. It hides every turn control,
    /// shows Play and hides the countdown.
    /// </summary>
    private void TrackCompleteUI()
    {
        DisablePlayerUI();
        btnPlay.SetActive(true);
        txtTimer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Being static, it can be called without an instance reference. It resets the countdown,
    /// clears undo, advances turn and wraps it: with OPPONENTS_COUNT 5, turns run 1 to 6 and then
    /// back to 1. It also calls Nodes.self.RestVars, clears the track colour markers through self,
    /// and raises aiNameCheck for the next AI name.
    /// </summary>
    public static void PassTurn()
    {
        timer = MaxTime;
        turn += 1;
        undo = false;

        if (turn > OPPONENTS_COUNT + 1)
        {
            turn = 1;
        }

        Nodes.self.RestVars();
        undo = false;
        TrackBuildingController.self.ResetTrackColors();
        aiNameCheck = true;
    }

    /// <summary>
    /// Hides the red, green and yellow marker children of every track piece. A piece missing one of
    /// them throws at that Find, so its remaining markers stay as they are, and the loop moves on
    /// to the next piece.
    /// </summary>
    private void ResetTrackColors()
    {
        foreach(Transform child in trackObj.transform)
        {
            try
            {
                child.Find("red").gameObject.SetActive(false);
                child.Find("green").gameObject.SetActive(false);
                child.Find("yellow").gameObject.SetActive(false);
            }
            catch (Exception)
            {
                //Ignore
            }
        }
    }

    /// <summary>
    /// Public entry for spawning the next piece; the spawn itself happens after the coroutine's 0.1
    /// second wait.
    /// </summary>
    public void NewLanePiece()
    {
        Debug.Log("Spawn_Lane_Piece: ? NewLanePeice()");
        StartCoroutine(SpawnLanePiece());
    }

    /// <summary>
    /// The first yield returns control at once, so code after a StartCoroutine call runs before the
    /// piece exists. Callers rely on this: they destroy old cells or retag pieces right after
    /// starting it, and the grid built here afterwards survives.
    /// </summary>
    IEnumerator SpawnLanePiece()
    {
        yield return new WaitForSeconds(0.1f);

        // An empty Track gets the pit; otherwise a plain lane piece is made Moveable, given a
        // sphere collider of radius 0.0295 and lifted to y 0.01, followed by a fresh candidate
        // grid.
        if (trackObj.transform.childCount > 0)
        {
            CurrentPiece = Instantiate(LanePieceModel, new Vector3(3f, 0f, -0.09326934f), Quaternion.identity);

            if (CurrentPiece.GetComponent<SphereCollider>() == null)
            {
                CurrentPiece.AddComponent<SphereCollider>();
            }

            CurrentPiece.transform.parent = trackObj.transform;
            CurrentPiece.GetComponent<SphereCollider>().radius = 0.0295F;
            CurrentPiece.tag = "Moveable";
            Vector3 newLanePos = new Vector3(CurrentPiece.transform.position.x, 0.01f, CurrentPiece.transform.position.z);
            CurrentPiece.transform.position = newLanePos;

            CreateGridLanePieces();

            if (turn == 1)
            {
                // Only on the player's turn is Nodes.isTrackCompleted refreshed from
                // Nodes.isTrackClose(true).
                Nodes.isTrackCompleted = Nodes.isTrackClose(true);
            }
        }

        else
        {
            // Opening spawn: the pit, with a tribune child, becomes the Moveable piece and is
            // snapped to the grid.
            Debug.Log("going to spawn pit piece");
            CurrentPiece = Instantiate(PitPieceModel, new Vector3(0.2609064f, 0.0f, 0.01474103f), Quaternion.identity);

            GameObject Tribune = Instantiate(TribuneModel, CurrentPiece.transform.position, CurrentPiece.transform.rotation);
            Tribune.transform.parent = CurrentPiece.transform;
            Tribune.transform.localScale = new Vector3(0.01695f, 0.01695f, 0.01695f);

            CurrentPiece.transform.parent = trackObj.transform;
            if (CurrentPiece.GetComponent<SphereCollider>() == null)
            {
                CurrentPiece.AddComponent<SphereCollider>();
            }
            (CurrentPiece.GetComponent("SphereCollider") as SphereCollider).radius = 0.05F;
            CurrentPiece.tag = "Moveable";
            CurrentPiece.transform.position = snapPosition(CurrentPiece.transform.position, -0.01792f, -0.01554489f);

            // The starting lane gets pieceNumber 0 and the tag FixedOld. Random.Range(5, 8) picks
            // pit child 5, 6 or 7 as its location.
            lastLane = Instantiate(LanePieceModel);
            lastLane.AddComponent<TrackPieceSettings>();
            lastLane.GetComponent<TrackPieceSettings>().pieceNumber = 0;

            int pitOutSide = UnityEngine.Random.Range(5, 8);

            lastLane.transform.position = snapPosition(CurrentPiece.transform.GetChild(pitOutSide).position, 0.01792f, 0.01554489f);
            lastLane.transform.SetParent(trackObj.transform);
            lastLane.tag = "FixedOld";

            // Adds six trackEnd markers at the positions of the children under the lane's child
            // path 0, 1. The lane prefab must have at least six such children.
            for (int i = 0; i < 6; i++)
            {
                GameObject endPos = new GameObject("trackEnd");
                endPos.tag = "trackEnd";

                Transform pitTrack = lastLane.transform.GetChild(0).GetChild(1).GetChild(i);
                endPos.transform.position = pitTrack.position;
                endPos.transform.SetParent(lastLane.transform);
            }
        }
        
        // Every spawned piece, lane or pit, gets its TrackPieceSettings here, after
        // CreateGridLanePieces has already run for a lane.
        CurrentPiece.AddComponent<TrackPieceSettings>();
    }

    /// <summary>
    /// Destroys the piece tagged Moveable, except the pit piece, which is kept and retagged
    /// FixedOld so the opening survives a timeout. With no Moveable piece, the null access throws
    /// and only the stack trace is printed.
    /// </summary>
    public static void RemoveUnFixedPieces()
    {
        try
        {
            GameObject moveablePeice = GameObject.FindGameObjectWithTag("Moveable");
            if (moveablePeice.name == "pitPiece(Clone)")
            {
                moveablePeice.tag = "FixedOld";
            }

            else
            {
                Destroy(moveablePeice);
            }
        }

        catch (System.Exception ex)
        {
            print(ex.StackTrace);
        }
    }

    /// <summary>
    /// Commits the player's placement on the chosen cell. Earlier Fixed pieces become FixedOld, and
    /// CurrentPiece becomes Fixed and takes the Track's child count as its pieceNumber (with six
    /// children, 6).
    /// </summary>
    public void CreatePlayerPeice(GameObject Currunt_GridPeice)
    {
        zoomLevel = normalZoomLevel;

        // Change previous Fixed Peice into competitor
        GameObject[] fixedPeices = GameObject.FindGameObjectsWithTag("Fixed");

        foreach (GameObject peice in fixedPeices)
        {
            peice.tag = "FixedOld";
        }

        CurrentPiece.tag = "Fixed";
        CurrentPiece.transform.position = Currunt_GridPeice.transform.position;
        CurrentPiece.GetComponent<TrackPieceSettings>().pieceNumber = trackObj.transform.childCount;

        // PassTurn and the spawn start first, yet the cell cleanup below still runs in this frame,
        // before the spawn's 0.1 second wait ends. It therefore removes only the old cells, never
        // the new grid.
        PassTurn();
        Debug.Log("Passing Turn: Create_Player_Peice");
        if (!Nodes.isTrackCompleted)
        {
            Debug.Log("Spawn_Lane_Piece: ? Create_Player_Peice()");
            StartCoroutine(SpawnLanePiece());
        }

        // Destroy grid
        try
        {
            GameObject[] allGrids = GameObject.FindGameObjectsWithTag("gridLanePiece");

            foreach (GameObject go in allGrids)
            {
                Destroy(go);
            }
        }

        catch (Exception)
        {
            //Ignore
        }
    }

    /// <summary>
    /// Rebuilds candidate cells around the Fixed piece. Past the opening it tries six neighbours at
    /// radius 0.05376 and twelve bearings at radius 0.047421; at the opening it places three fixed
    /// cells beside the pit. Any exception, such as a missing lastLane or Fixed piece, ends the
    /// method silently with no grid.
    /// </summary>
    public void CreateGridLanePieces()
    {
        try
        {
            // Removes previous cells first, so each call leaves a single set.
            GameObject[] Old_Grids = GameObject.FindGameObjectsWithTag("gridLanePiece");

            foreach (GameObject go in Old_Grids)
            {
                Destroy(go);
            }

            GameObject Current_Fixed = GameObject.FindGameObjectWithTag("Fixed");
            GameObject Current_Moveable = GameObject.FindGameObjectWithTag("Moveable");
            // lastLane must already exist, which holds once the pit spawn has run; otherwise this
            // throws and no cells are built.
            lastLane.GetComponent<SphereCollider>().radius = 0.015F;

            if (trackObj.transform.childCount > 3)
            {
                Debug.Log("CreatePlayerPeice(): Normal Grid");
                Debug.Log(Current_Moveable.name + " : " + Current_Fixed.name);

                // Hide Grid
                if (gridTileParent.transform.childCount > 0)
                {
                    foreach (Transform grid_child in gridTileParent.transform)
                    {
                        Destroy(grid_child.gameObject);
                    }
                }

                try
                {
                    // This will block the Grid peice, if sector piece is in front
                    int sektorChecking_1 = 0; // Sector Start
                    int sektorChecking_2 = 0;


                    // New Sector Piece Check
                    if ((Current_Moveable.name == "sectorPiece(Clone)"))
                    {
                        // When the Moveable or Fixed piece is a sector piece, two opposite
                        // neighbour directions are blocked, indexed from the sector's y rotation.
                        // 120 degrees gives 120 / 60 + 1 = 3, blocking directions 3 and (3 + 3) %
                        // 6 = 0; 300 degrees gives 6 % 6 = 0, blocking 0 and 3.
                        sektorChecking_1 = (int)(Current_Moveable.transform.eulerAngles.y / 60) + 1;
                    }

                    else if (Current_Fixed.name == "sectorPiece(Clone)")
                    {
                        sektorChecking_1 = (int)(Current_Fixed.transform.eulerAngles.y / 60) + 1;
                    }

                    sektorChecking_1 = sektorChecking_1 % 6;
                    sektorChecking_2 = (sektorChecking_1 + 3) % 6;

                    for (int i = 0; i < 6; i++)
                    {
                        if (((Current_Fixed.name == "sectorPiece(Clone)") || (Current_Moveable.name == "sectorPiece(Clone)")) && (i == sektorChecking_1 || i == sektorChecking_2)) continue;
                        {
                            // Directions sit at 30, 90, 150, 210, 270 and 330 degrees, measured
                            // from +z towards +x since x uses sin and z uses cos; i = 0 gives an
                            // offset of about (0.02688, 0, 0.04656).
                            float newAngleSncell = ((i * 60) + 30) % 360;
                            float newCellX = Mathf.Sin(newAngleSncell * Mathf.PI/180) * 0.05376F;
                            float newCellZ = Mathf.Cos(newAngleSncell * Mathf.PI / 180) * 0.05376F;
                            // Both checks must pass. The offset length 0.05376 falls inside
                            // isValidLanePiece's first distance band, and isValidSectorPiece
                            // rejects positions overlapping a target collider when a sector piece
                            // is involved.
                            if (isValidLanePiece(Current_Fixed.transform.position + new Vector3(newCellX, 0, newCellZ), Current_Fixed.transform.position, isStarting: true) && isValidSectorPiece(Current_Moveable, Current_Fixed.transform.position + new Vector3(newCellX, 0, newCellZ)))
                            {
                                GameObject gridCell = Instantiate(gridPieceModel, Current_Fixed.transform.position + new Vector3(newCellX, 0, newCellZ), Quaternion.identity);

                                gridCell.tag = "gridLanePiece";
                                gridCell.AddComponent<GridPieceScript>();

                                // A cell rejected by its GridPieceScript is destroyed at once and
                                // never joins gridTileParent.
                                if (gridCell.GetComponent<GridPieceScript>().isValidLanePiece() == false)
                                {
                                    Destroy(gridCell);
                                }

                                else
                                {
                                    gridCell.tag = "gridLanePiece";

                                    foreach (Transform grid_child in gridCell.transform)
                                    {
                                        // Children named 7_piece are hidden and all others shown,
                                        // and every renderer is reset to an untextured white
                                        // material.
                                        if (grid_child.name == "7_piece")
                                        {
                                            grid_child.gameObject.SetActive(false);
                                        }
                                        else
                                        {
                                            grid_child.gameObject.SetActive(true);
                                        }

                                        if (grid_child.gameObject.GetComponent<Renderer>() != null)
                                        {
                                            grid_child.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                            grid_child.gameObject.GetComponent<Renderer>().material.color = Color.white;
                                        }
                                    }

                                    // Only cells parented here count for the AI's random pick and
                                    // for LastPeiceCheck.
                                    gridCell.transform.parent = gridTileParent.transform;
                                }
                            }
                        }                        
                    }
                }

                catch (System.Exception ex)
                {
                    Debug.Log(ex);
                }

                // sector piece grid
                float[] angles = { 349, 169, 191, 131, 229, 49, 311, 109, 71, 251, 289, 11 };
                // Twelve fixed bearings at radius 0.047421, which falls inside isValidLanePiece's
                // second distance band. If neither piece is a sector piece, newSectorCellAngle
                // stays 0, the filter below is skipped, and all twelve bearings are tried.
                for (int i = 0; i < 12; i++)
                {
                    float newSectorCellAngle = 0;


                    // New Sector Piece Block
                    if (Current_Moveable.name == "sectorPiece(Clone)")
                    {
                        // The bearing is taken relative to the sector's rotation and wrapped into
                        // 0 to 360. Bearing 109 with rotation 120 gives -11, then 349, which is
                        // kept; bearing 49 with rotation 0 stays 49 and is skipped.
                        newSectorCellAngle = angles[i] - Current_Moveable.transform.eulerAngles.y;
                    }

                    else if (Current_Fixed.name == "sectorPiece(Clone)")
                    {
                        newSectorCellAngle = angles[i] - Current_Fixed.transform.eulerAngles.y;
                    }

                    if (newSectorCellAngle < 0)
                    {
                        newSectorCellAngle = 360 + newSectorCellAngle;
                    }

                    newSectorCellAngle = Mathf.Round(newSectorCellAngle);
                    if (Current_Fixed.name == "sectorPiece(Clone)" || Current_Moveable.name == "sectorPiece(Clone)")
                    {
                        if (newSectorCellAngle != 349 && newSectorCellAngle != 169 && newSectorCellAngle != 191 && newSectorCellAngle != 11 && newSectorCellAngle != 229)
                        {
                            Debug.Log("Ignored: " + newSectorCellAngle);
                            continue;
                        }
                    }

                    // The cell is placed at the absolute bearing angles[i]; the sector's rotation
                    // only decides which bearings are kept.
                    float newSectorCellX = Mathf.Sin(angles[i] * Mathf.PI / 180) * 0.047421f;
                    float newSectorCellZ = Mathf.Cos(angles[i] * Mathf.PI / 180) * 0.047421f;

                    Vector3 SectorCellPos = new Vector3(Current_Fixed.transform.position.x + newSectorCellX, Current_Fixed.transform.position.y, Current_Fixed.transform.position.z + newSectorCellZ);
                    if (isValidSectorPiece(Current_Moveable, SectorCellPos))
                    {
                        GameObject gridCell = Instantiate(gridPieceModel, SectorCellPos, Quaternion.identity);
                        gridCell.tag = "gridLanePiece";
                        gridCell.AddComponent<GridPieceSectorScript>();

                        // Same rule as for the six neighbours, with GridPieceSectorScript deciding
                        // whether the cell is kept or destroyed.
                        if (gridCell.GetComponent<GridPieceSectorScript>().isValidLanePiece() == false)
                        {
                            Destroy(gridCell);
                        }

                        else
                        {
                            gridCell.tag = "gridLanePiece";

                            foreach (Transform trans in gridCell.transform)
                            {
                                if (trans.gameObject.GetComponent<Renderer>() != null)
                                {
                                    trans.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                    trans.gameObject.GetComponent<Renderer>().material.color = Color.white;
                                }
                            }

                            gridCell.transform.parent = gridTileParent.transform;
                        }
                    }
                }
            }

            //## Only for First peice
            else
            {
                // Opening grid: three fixed offsets on the pit's -x side, built without any
                // validity script.
                Debug.Log("Pit Grid");
                GameObject bgPitPeice = trackObj.transform.Find("pitPiece(Clone)").gameObject;
                Vector3[] myPoints = {
                new Vector3(bgPitPeice.transform.position.x - 0.0896F, 0, bgPitPeice.transform.position.z + 0.0001F),
                new Vector3(bgPitPeice.transform.position.x - 0.0807F, 0, bgPitPeice.transform.position.z - 0.0154F),
                new Vector3(bgPitPeice.transform.position.x - 0.0716F, 0, bgPitPeice.transform.position.z - 0.0309F)};

                // Hide Grid
                if (gridTileParent.transform.childCount > 0)
                {
                    foreach (Transform grid_child in gridTileParent.transform)
                    {
                        Destroy(grid_child.gameObject);
                    }
                }

                // The container is moved to the pit before the cells are added and rotated to the
                // pit's rotation only after they are parented. The three cells therefore swing
                // about the pit's position to match its orientation.
                gridTileParent.transform.position = bgPitPeice.transform.position;

                for (int i = 0; i < myPoints.Length; i++)
                {
                    GameObject gridCell = Instantiate(gridPieceModel, myPoints[i], Quaternion.identity);
                    gridCell.tag = "gridLanePiece";

                    foreach (Transform trans in gridCell.transform)
                    {
                        if (trans.gameObject.GetComponent<Renderer>() != null)
                        {
                            trans.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                            trans.gameObject.GetComponent<Renderer>().material.color = Color.white;
                        }
                    }

                    gridCell.transform.parent = gridTileParent.transform;
                }

                gridTileParent.transform.eulerAngles = bgPitPeice.transform.eulerAngles;
            }

            // On the player's turn past the opening, the Moveable piece is parked at the camera's
            // x and z plus 3. On an AI turn, the AI placement coroutine starts instead.
            if (turn == 1)
            {
                Debug.Log("<color=red> Player RepositionTrackPiece ? Create_Grid_Lane_Piece</color>");
                if (Current_Moveable != null)
                {
                    if (trackObj.transform.childCount > 3)
                    {
                        Vector3 newMoveablePos = new Vector3(zoomCamera.transform.position.x + 3f, CurrentPiece.transform.position.y, zoomCamera.transform.position.z + 3f);
                        Current_Moveable.transform.position = newMoveablePos;
                    }
                }
            }

            else
            {
                StartCoroutine(Create_AI_Peice());
            }
        }

        catch (System.Exception)
        {
            //Ignore
        }
    }

    /// <summary>
    /// AI turn: waits a random 2 to 4 seconds, then drops CurrentPiece on a random candidate cell,
    /// numbers it, passes the turn and makes it the only Fixed piece.
    /// </summary>
    IEnumerator Create_AI_Peice()
    {
        zoomLevel = normalZoomLevel;
        float randTime = UnityEngine.Random.Range(2f, 4f);
        yield return new WaitForSeconds(randTime);

        if (gridTileParent.transform.childCount > 0)
        {
            // This loop leaves the piece on the last cell; the random pick that follows sets the
            // final position.
            for (int i = 0; i < gridTileParent.transform.childCount; i++)
            {
                CurrentPiece.transform.position = gridTileParent.transform.GetChild(i).transform.position;
                Debug.Log("In Grids: " + i);
            }

            int ChildRandomSelect = UnityEngine.Random.Range(0, gridTileParent.transform.childCount);
            CurrentPiece.transform.position = gridTileParent.transform.GetChild(ChildRandomSelect).transform.position;

            if (CurrentPiece.GetComponent<TrackPieceSettings>() != null)
            {
                CurrentPiece.GetComponent<TrackPieceSettings>().pieceNumber = trackObj.transform.childCount;
            }
            else
            {
                Debug.Log("<color=red> No track Peice");
            }

            PassTurn();

            Debug.Log("Passing Turn: Create_AI_Peice");
            if (!Nodes.isTrackCompleted)
            {
                Debug.Log("Spawn_Lane_Piece: ? Create_AI_Peice()");
                StartCoroutine(SpawnLanePiece());
            }

            // This retagging runs before the spawn's 0.1 second wait ends, so the next grid is
            // built around this piece.
            GameObject[] fixedPeices2 = GameObject.FindGameObjectsWithTag("Fixed");

            foreach (GameObject peice in fixedPeices2)
            {
                peice.tag = "FixedOld";
            }

            CurrentPiece.tag = "Fixed";
            PlayerMovePeice.GetComponent<Moveable_Peice>().Change_Position(CurrentPiece.transform);
        }

        else
        {
            // With no candidate cell, a Moveable CurrentPiece is discarded. The Track child third
            // from the end is tagged Fixed, and the piece then found by tag Fixed is turned back
            // into the Moveable piece and becomes CurrentPiece; the turn passes without a new
            // spawn.
            if (CurrentPiece.tag == "Moveable")
            {
                Debug.Log("No Grid Child to proceed. Currunt Peice Tag: " + CurrentPiece.tag);
                trackObj.transform.GetChild(trackObj.transform.childCount - 3).gameObject.tag = "Fixed";
                GameObject Fixed = GameObject.FindGameObjectWithTag("Fixed");
                Fixed.tag = "Moveable";
                Destroy(CurrentPiece);
                CurrentPiece = Fixed;
            }

            PassTurn();
        }
    }

    /// <summary>
    /// After sec seconds, moves the Moveable piece onto a random candidate cell, or, with no cells,
    /// to within 0.05 of the Fixed piece on x and z. Undo is hidden when cells exist and shown past
    /// the opening when none do. It then calls RemoveUnFixedPieces, passes the turn and spawns the
    /// next piece.
    /// </summary>
    IEnumerator PlaceRandomly(float sec)
    {
        yield return new WaitForSeconds(sec);

        GameObject Current_Moveable = GameObject.FindGameObjectWithTag("Moveable");
        GameObject[] GridObjs = GameObject.FindGameObjectsWithTag("gridLanePiece");

        if (GridObjs.Length != 0)
        {
            int rdmGrid = UnityEngine.Random.Range(0, GridObjs.Length);

            if (Current_Moveable != null)
            {
                Current_Moveable.transform.position = GridObjs[rdmGrid].transform.position;
            }
            btnUndo.SetActive(false);
        }
        else
        {
            if (trackObj.transform.childCount > 3)
            {
                btnUndo.SetActive(true);
            }

            GameObject Fixed = GameObject.FindGameObjectWithTag("Fixed");
            Current_Moveable.transform.position = Fixed.transform.position + new Vector3(UnityEngine.Random.Range(-0.05f, 0.05f), 0, UnityEngine.Random.Range(-0.05f, 0.05f));
        }

        RemoveUnFixedPieces();
        PassTurn();
        Debug.Log("Pass Turn : Place_AI_Lane");
        NewLanePiece();
    }
    // Check Sector Piece should not Collide with other Piece
    private bool isValidSectorPiece(GameObject sectorObject, Vector3 gridPosition)
    {
        // Any piece that is not a sector piece passes.
        if (sectorObject.name != "sectorPiece(Clone)")
        {
            return true;
        }

        // Rejects the position if any collider named target lies within 0.0295 of it, the same
        // radius given to the sphere colliders of spawned lane pieces.
        Collider[] hitColliders = Physics.OverlapSphere(gridPosition, 0.0295f);
        bool returnStatus = true;
        foreach (Collider col in hitColliders)
        {
            if (col.name == "target")
            {
                Debug.Log("Target : " + col.GetInstanceID().ToString());
                returnStatus = false;
                break;
            }
        }

        return returnStatus;
    }

    // readyGrid on map ready
    private void readyGrid()
    {
        // Does nothing without an OuterGrid object. Otherwise each child except background must
        // have a tile child, which receives a sphere collider of radius 0.001.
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
            GameObject grid = child.Find("tile").gameObject;
            grid.AddComponent<SphereCollider>();
            (grid.GetComponent("SphereCollider") as SphereCollider).radius = 0.001f;
        }
    }

    // Undo Pieces & reset state
    // Activated Everytime For Player
    public void UndoAction()
    {
        // Toggles undo mode. Entering it widens the zoom to undoZoomLevel; leaving it clears the
        // track colour markers and returns to the normal zoom.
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

    /// <summary>
    /// Starts building on an AI turn with a 2 second timer, and with an empty Track the first spawn
    /// is the pit. After the timeout, RemoveUnFixedPieces keeps the pit as FixedOld, the turn
    /// passes (with one opponent, to the player) and the next spawn is a lane piece. With three
    /// children now present, CreateGridLanePieces builds the opening pit grid.
    /// </summary>
    public void ReadyTrackBuilding()
    {
        turn = 2;
        timer = 2f;
        isReady = true;
        Debug.Log("Spawn_Lane_Piece: ? Ready_Track_Building()");
        StartCoroutine(SpawnLanePiece());
        readyGrid();
        gpUI.SetActive(false);
    }

    // Movement of Peice Functions
    public void RotateLeft()
    {
        // Turns CurrentPiece 60 degrees and rebuilds the grid, since sector blocking depends on
        // the piece's rotation.
        rotatePiece("left");
        rotateGrid(CurrentPiece.transform.eulerAngles.y);

    }

    public void RotateRight()
    {
        rotatePiece("right");
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    /// <summary>
    /// Waits one second, marks the round ready and hands over to playGame.
    /// </summary>
    IEnumerator PlayGameWithDelay()
    {
        yield return new WaitForSeconds(1f);
        isReady = true;
        playGame(true);
    }

    /// <summary>
    /// Swaps two existing track pieces for sector pieces, first at index childCount / 3 and then at
    /// twice that plus one. Each new sector is inserted at that index with the old piece's position
    /// and pieceNumber; the old piece stays but loses its TrackPieceSettings. With twelve children
    /// the first insert lands at 4 and shifts the rest, so index 9 then holds what was child 8.
    /// </summary>
    public void AdjustSectors()
    {
        int childTwelveAngle = trackObj.transform.childCount / 3;
        Transform sectorTwelveChildren = trackObj.transform.GetChild(childTwelveAngle);
        TrackPieceSettings editSectorTwelveData = sectorTwelveChildren.GetComponent<TrackPieceSettings>();
        GameObject newTwelveSector = Instantiate(SectorPieceModel, sectorTwelveChildren.position, sectorTwelveChildren.rotation, trackObj.transform);
        newTwelveSector.AddComponent<TrackPieceSettings>();
        newTwelveSector.transform.SetSiblingIndex(childTwelveAngle);

        newTwelveSector.GetComponent<TrackPieceSettings>().pieceNumber = editSectorTwelveData.pieceNumber;
        Destroy(editSectorTwelveData);

        // Starting rotations of 60 and 0 degrees are then corrected by AdjustSectorAngle.
        newTwelveSector.transform.rotation = Quaternion.Euler(0, 60f, 0);

        AdjustSectorAngle(newTwelveSector);

        childTwelveAngle = childTwelveAngle * 2 + 1;

        sectorTwelveChildren = trackObj.transform.GetChild(childTwelveAngle);
        editSectorTwelveData = sectorTwelveChildren.GetComponent<TrackPieceSettings>();

        newTwelveSector = Instantiate(SectorPieceModel, sectorTwelveChildren.position, sectorTwelveChildren.rotation, trackObj.transform);
        newTwelveSector.AddComponent<TrackPieceSettings>();
        newTwelveSector.transform.SetSiblingIndex(childTwelveAngle);
        newTwelveSector.GetComponent<TrackPieceSettings>().pieceNumber = editSectorTwelveData.pieceNumber;
        Destroy(editSectorTwelveData);

        newTwelveSector.transform.rotation = Quaternion.Euler(0, 0, 0);

        AdjustSectorAngle(newTwelveSector);
    }

    /// <summary>
    /// Makes up to three 60 degree turns until neither marker child, at paths 0/3/7 and 0/3/8, lies
    /// within 0.005 of a collider tagged wp. A hit on the first marker turns the sector and retries
    /// at once; otherwise the second is tested, and a clear second ends the loop. After three turns
    /// the rotation is left as it is.
    /// </summary>
    private void AdjustSectorAngle(GameObject sectObj)
    {
        // FIX Sector Angle
        GameObject target = sectObj.transform.GetChild(0).GetChild(3).GetChild(7).gameObject;
        GameObject target2 = sectObj.transform.GetChild(0).GetChild(3).GetChild(8).gameObject;
        for (int i = 0; i < 3; ++i)
        {
            bool hitWaypoint = false;
            Collider[] hitColliders = Physics.OverlapSphere(target.transform.position, 0.005f);
            Debug.Log("Cols: " + hitColliders.Length);
            foreach (Collider col in hitColliders)
            {
                if (col.tag == "wp")
                {
                    hitWaypoint = true;
                    break;
                }
            }

            if (hitWaypoint)
            {
                sectObj.transform.eulerAngles += new Vector3(0, 60f, 0);
                continue;
            }

            hitColliders = Physics.OverlapSphere(target2.transform.position, 0.005f);
            Debug.Log("Cols2: " + hitColliders.Length);
            foreach (Collider col in hitColliders)
            {
                if (col.tag == "wp")
                {
                    hitWaypoint = true;
                    break;
                }
            }

            if (!hitWaypoint)
            {
                break;
            }

            sectObj.transform.eulerAngles += new Vector3(0, 60f, 0);
        }
    }

    /// <summary>
    /// Clears the Track, with Destroy taking effect at the end of the frame, and asks
    /// InfoControl.webAPIServives for the saved track. trackCheck stays false until a callback
    /// answers.
    /// </summary>
    public void LoadMyTrack()
    {
        foreach (Transform child in trackObj.transform)
        {
            Destroy(child.gameObject);
        }

        trackCheck = false;
        InfoControl.webAPIServives.GetMyTrack(new ServicesHandler.TrackStatus(LoadTrackSuccess), new ServicesHandler.TrackStatus(LoadTrackFail));
    }

    /// <summary>
    /// An empty payload is ignored. Otherwise the JSON's track_tokens are copied into a TrackInfo
    /// and loaded through TrackManager, and the track is marked complete so Update shows Play.
    /// Saving is then turned off and track_id is stored in InfoControl and its gameSequence.
    /// </summary>
    private void LoadTrackSuccess(string trackData)
    {
        if (trackData == "")
        {
            return;
        }
        Debug.Log(trackData);
        TrackInfoReceiver trackData2 = JsonUtility.FromJson<TrackInfoReceiver>(trackData);
        Debug.Log(trackData2.track_tokens.Count);
        TrackInfo trackDataSend = new TrackInfo();
        trackDataSend.track_tokens = trackData2.track_tokens;

        gameObject.GetComponent<TrackManager>().LoadTrack(trackDataSend);
        Nodes.isTrackCompleted = true;
        TrackCompleteUI();
        gameObject.GetComponent<TrackManager>().shouldSave = false;
        gpUI.SetActive(false);
        InfoControl.trackID = trackData2.track_id;

        InfoControl.gameSequence.trackID = InfoControl.trackID;
        trackCheck = true;
    }

    /// <summary>
    /// Logs the error and sets trackCheck back to true.
    /// </summary>
    private void LoadTrackFail(string errorMessage)
    {
        Debug.LogError(errorMessage);
        trackCheck = true;
    }

    /// <summary>
    /// Finishes building. It keeps the Track object across the scene change, clears markers and
    /// blocked cells, renumbers pieces from 1 in child order and removes their sphere colliders. It
    /// then saves through TrackManager, places boundary tiles, rescales and turns the Track, resets
    /// the lap counter and loads scene 10.
    /// </summary>
    public void playGame(bool withTrack = false)
    {
        DontDestroyOnLoad(trackObj);

        ResetTrackColors();

        // remove blocked cells
        GameObject[] blockedCells = GameObject.FindGameObjectsWithTag("blockedCell");
        for (int i = blockedCells.Length - 1; i >= 0; --i)
        {
            Destroy(blockedCells[i]);
        }

        // Moving the starting lane to the end of the children gives it the highest number in the
        // renumbering below; with seven children it gets 7.
        if (lastLane != null)
        {
            lastLane.transform.SetAsLastSibling();
        }

        int pieceNumber = 1;
        foreach (Transform child in trackObj.transform)
        {
            // A child without TrackPieceSettings throws, is logged and does not consume a number,
            // so the numbering stays contiguous.
            try
            {
                child.GetComponent<TrackPieceSettings>().pieceNumber = pieceNumber;
                pieceNumber++;
            }
            catch (Exception ex)
            {
                Debug.Log("Error Track token: " + ex.StackTrace);
            }

            try
            {
                Destroy(child.gameObject.GetComponent<SphereCollider>());
            }
            catch (System.Exception)
            {
                Debug.Log("No SphereCollider");
            }
        }

        TrackManager manager = gameObject.GetComponent<TrackManager>();

        // Pieces are numbered before SaveTrackInfo is called.
        manager.SaveTrackInfo();
        CreateBoundary.self.placeBoundaryTiles(null);
        trackObj.transform.localScale = new Vector3(59, 59, 59);
        trackObj.transform.position = new Vector3(0, 0.005f, 0);
        trackObj.transform.eulerAngles = new Vector3(0, 30f, 0);

        InfoControl.DS_Lap = 0;
        trackCheck = true;
        LoadingScreenManager.LoadScene(10);
    }

    // Function to apply custom color on certain token
    private void AddAdditionalMaterial(Transform trackObject)
    {
        // Walks the hierarchy depth first. On every object named lane_piece_single, it appends a
        // new material to the existing ones rather than replacing them.
        foreach (Transform childObject in trackObject)
        {
            if (childObject.childCount > 0)
            {
                AddAdditionalMaterial(childObject);
            }

            if (childObject.name == ("lane_piece_single"))
            {
                try
                {
                    List<Material> material = new List<Material>();
                    foreach (Material mats in childObject.GetComponent<Renderer>().materials)
                    {
                        material.Add(mats);
                    }

                    Material customColorMaterial = new Material(Shader.Find("Diffuse"));

                    // prepare texture
                    Texture2D blueTexture = new Texture2D(256, 256, TextureFormat.RGBA32, true);

                    // Stripes run along x: rows with y % 8 below 3 are blue and the other five in
                    // each eight are red, so rows 0 to 2 are blue and rows 3 to 7 red.
                    for (int x = 0; x < 256; x++)
                    {
                        for (int y = 0; y < 256; y++)
                        {
                            if (y % 8 < 3)
                            {
                                blueTexture.SetPixel(x, y, Color.blue);
                            }
                            else
                            {
                                blueTexture.SetPixel(x, y, Color.red);
                            }
                        }
                    }

                    customColorMaterial.mainTexture = blueTexture;
                    material.Add(customColorMaterial);

                    childObject.GetComponent<Renderer>().materials = material.ToArray();
                }
                catch (Exception)
                {
                    //Ignore
                }
            }
        }
    }

    /// <summary>
    /// Rolls the track back to piece number trackNum, or, with -1, to a random recent one, then
    /// starts a fresh turn.
    /// </summary>
    public void UndoAt(int trackNum = -1)
    {
        zoomLevel = normalZoomLevel;
        Debug.LogWarning("Going for Undo");
        int lastTrackElement = trackNum;

        if (lastTrackElement == -1)
        {
            // Random.Range excludes the upper bound. With ten children the target is 6 to 9; with
            // three it is always 2; with two it is 0 or 1.
            lastTrackElement = UnityEngine.Random.Range(trackObj.transform.childCount - (trackObj.transform.childCount >= 4 ? 4 : 4 - trackObj.transform.childCount), trackObj.transform.childCount);
        }

        // Destroy Track Parts
        foreach (Transform child in trackObj.transform)
        {
            // Pieces numbered at or above the target are destroyed, but numbers 1 and 2 never are;
            // the rest have their colour reset. A child named bounds is skipped, and because
            // Destroy is deferred, the foreach over the children is not disturbed.
            if (child.name != "bounds")
            {
                if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber >= lastTrackElement && child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber > 2)
                {
                    child.gameObject.GetComponent<TrackPieceSettings>().destroyMe();
                    Destroy(child.gameObject);
                }
                else
                {
                    child.gameObject.GetComponent<TrackPieceSettings>().ResetColor();
                }

                // Set new Moveable
                if (child.gameObject.GetComponent<TrackPieceSettings>().pieceNumber == (lastTrackElement - 1))
                {
                    // The piece just below the target becomes Fixed, so the next grid is built
                    // around it; the move control is handed CurrentPiece's transform.
                    child.tag = "Fixed";
                    PlayerMovePeice.GetComponent<Moveable_Peice>().Change_Position(CurrentPiece.transform);
                }
            }
        }

        PlayerMovePeice.GetComponent<Moveable_Peice>().ResetPos();

        // Spawn Piece
        RemoveUnFixedPieces();
        // The unplaced piece goes, the turn passes and a new piece is spawned. The cell cleanup
        // below still runs before the spawn's wait ends.
        PassTurn();
        Debug.Log("Pass Turn : UndoAt");
        NewLanePiece();

        // Destroy grid
        try
        {
            GameObject[] allGrids = GameObject.FindGameObjectsWithTag("gridLanePiece");

            foreach (GameObject go in allGrids)
            {
                Destroy(go);
            }
        }
        catch (System.Exception)
        {
            // ignore
        }
    }

    /// <summary>
    /// Recursively sets every renderer's material colour to white, skipping pit objects together
    /// with their children. Objects without a Renderer throw and are skipped.
    /// </summary>
    private void ResetColor(Transform trans)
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
            catch (System.Exception)
            {
                //Ignore
            }
        }
    }

    /// <summary>
    /// Accepts a position only when its x-z distance from the previous one lies in one of two
    /// narrow bands: around 0.05376 and around 0.047421, the two radii CreateGridLanePieces uses. y
    /// is ignored, and a distance of 0.05 fails both.
    /// </summary>
    public bool isValidLanePiece(Vector3 newLanePosition, Vector3 prevLanePosition, bool isStarting = true)
    {
        bool isValidPosition = false;

        float angle = Mathf.Round(Vector2.Angle(new Vector2(newLanePosition.x, newLanePosition.z), new Vector2(prevLanePosition.x, prevLanePosition.z)));
        float distance = Vector2.Distance(new Vector2(newLanePosition.x, newLanePosition.z), new Vector2(prevLanePosition.x, prevLanePosition.z));

        // Check Distance
        if (distance <= 0.05382685F && distance >= 0.05375995F)
        {
            isValidPosition = true;
        }

        else if (distance <= 0.04748765F && distance >= 0.04742F)
        {
            isValidPosition = true;
        }

        Debug.Log("isValidLanePiece() > Status : " + isValidPosition.ToString());
        return isValidPosition;
    }

    /// <summary>
    /// Rounds x and z to multiples of their steps, then shifts x by half a step on even rows. With
    /// steps 0.01792 and 0.01554489, (0.03, y, 0.02) becomes x 0.03584 on row 1, which is odd, so
    /// there is no shift; a z of 0.03 gives row 2, which is even, so x becomes 0.0448. Negative odd
    /// rows give -1 under %, so they count as odd too.
    /// </summary>
    public Vector3 snapPosition(Vector3 position, float xStep, float zStep)
    {
        float xPos = Mathf.Round(position.x / xStep) * xStep;
        float zPos = Mathf.Round(position.z / zStep) * zStep;

        if ((int)Mathf.Round(zPos / zStep) % 2 == 0)
        {
            xPos += xStep / 2;
        }

        return new Vector3(xPos, position.y, zPos);
    }

    /// <summary>
    /// Adds -60 or 60 degrees to the y rotation and rounds to a whole degree; any other action adds
    /// nothing and only rounds.
    /// </summary>
    private void rotatePiece(string action)
    {
        float angle = 0.0f;

        switch (action)
        {
            case "left":
                angle = -60.0f;
                break;
            case "right":
                angle = 60.0f;
                break;
        }

        CurrentPiece.transform.eulerAngles = new Vector3(CurrentPiece.transform.eulerAngles.x, Mathf.Round(CurrentPiece.transform.eulerAngles.y + angle), CurrentPiece.transform.eulerAngles.z);
    }

    /// <summary>
    /// Nothing happens before a Fixed piece exists. Otherwise the cells are rebuilt and the
    /// container takes CurrentPiece's rotation, which turns the new cells about the container's
    /// position.
    /// </summary>
    private void rotateGrid(float angle)
    {
        if (GameObject.FindGameObjectWithTag("Fixed") == null)
        {
            return;
        }

        CreateGridLanePieces();
        gridTileParent.transform.eulerAngles = CurrentPiece.transform.eulerAngles;
    }
}
