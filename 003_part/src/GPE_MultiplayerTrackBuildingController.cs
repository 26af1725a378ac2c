using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Communication;

/// <summary>
/// GPE Multiplayer Track Building Controller
/// </summary>
public class GPE_MultiplayerTrackBuildingController : MonoBehaviour
{
    string currentTrack = "trackBuilding";
    float normalZoomLevel = 0.1f;
    float undoZoomLevel = 0.25f;
    float zoomLevel = 0.1f;

    /// <summary>
    /// Maximum time allowed to place track
    /// </summary>
    const float MaxTime = 10;

    /// <summary>
    /// Holds Lane Piece Model
    /// </summary>
    public GameObject LanePieceModel;

    /// <summary>
    /// Holds Pit Piece Model
    /// </summary>
    public GameObject PitPieceModel;

    /// <summary>
    /// Holds Sector Piece Model
    /// </summary>
    public GameObject SectorPieceModel;

    /// <summary>
    /// Holds Grid UI
    /// </summary>
    public GameObject gridPieceModel;

    /// <summary>
    /// Holds Tribune Mode;
    /// </summary>
    public GameObject TribuneModel;

    /// <summary>
    /// Holds An immediatly created track piece
    /// </summary>
    static GameObject CurrentPiece;

    /// <summary>
    /// Holds the end lane after placing all lane pieces
    /// </summary>
    GameObject lastLane;

    /// <summary>
    /// If the Track Building is done
    /// </summary>
    public bool isReady = false;


    // When undo material is needed
    bool undoNeeded = false;

    // Initial position of the object
    Vector3 initialPosition;

    public GameObject trackObj;

    public static GPE_MultiplayerTrackBuildingController self;

    int lapSelec;
    int opponSelec;

    [Header("Buttons")]
    /// <summary>
    /// Holds the Undo Button
    /// </summary>
    public GameObject btnUndo;
    Text btnUndoText;

    public GameObject gpUI;


    /// <summary>
    /// Holds Buttons
    /// </summary>
    public GameObject btnRotateLeft;

    public GameObject btnRotateRight;

    public GameObject btnPlay;


    /// <summary>
    /// Prevent Sending Double Requests
    /// </summary>
    bool isPlacing = false;

    [Header("Camera")]
    public Camera zoomCamera;
    public Camera mainCamera;
    Vector3 zoomCamInitPos;
    bool vibrateCheck;

    public GameObject btnNextHeat;

    [Header("Heats")]
    public GameObject[] heats;
    public Text txtTotalWinnings;
    public Text PAB_txt;


    /// <summary>
    /// Holds Boundaries for track
    /// </summary>
    public GameObject trackBounds;
    void Start()
    {
        initialPosition = transform.position; // Initial position

        btnUndoText = btnUndo.transform.Find("Text").GetComponent<Text>();
        trackObj = GameObject.Find("Track");


        // The static instance always points to the most recently started controller.
        self = this; // Instance of the class
        zoomCamInitPos = zoomCamera.transform.position;
        zoomLevel = normalZoomLevel;
        // Setting Timer
        timer = MaxTime;
        turn = 0;

        // Disabling Buttons
        btnRotateLeft.SetActive(false);
        btnRotateRight.SetActive(false);
        btnPlay.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Set title of button
        if (undo)
        {
            btnUndoText.text = "Cancel";
        }
        else
        {
            btnUndoText.text = "Undo";
        }


        // Return if track setup isn't complete
        if (!isReady)
        {
            return;
        }

        /// < -- Camera Movements

        // Zoom camera to position
        zoomCamera.gameObject.transform.position = Vector3.Lerp(zoomCamera.transform.position, PositionZoomCamera(), Time.deltaTime * 3);

        // On Orthographic level up
        if (zoomCamera.orthographicSize < zoomLevel)
        {
            // Each frame closes an eighth of the gap to the target zoom, so the approach eases in.
            // The speed depends on the frame rate, not on deltaTime.
            zoomCamera.orthographicSize += Mathf.Abs(zoomLevel - zoomCamera.orthographicSize) / 8;
        }

        // On Orthographic level down
        else if (zoomCamera.orthographicSize > zoomLevel)
        {
            zoomCamera.orthographicSize -= Mathf.Abs(zoomCamera.orthographicSize - zoomLevel) / 8;
        }

        ControlCameraTop(mainCamera.gameObject);

        // Rzturn if Spectator Mode is On
        if (GPE_Interface.isSpectatorMode)
        {
            // Return
            return;
        }

        /// < -- Track Setup Complete

        // If track setup is complete
        if (GPE_Nodes.isTrackCompleted)
        {
            if (PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                // Only the master client gets the Play button. Every client hides its building
                // controls.
                Debug.Log("Track Complete");
                // Activate Required UI
                TrackCompleteUI();
            }
            DisablePlayerUI();
            return;
        }



        /// < -- Not my turn

        if (GPE_MultiplayerController.self.isMyTurn())
        {
            // Activate Required UI
            ActivatePlayerUI();
        }

        // If not my turn return
        else
        {
            // Disable Required UI
            DisablePlayerUI();

            // Reset Zoom level
            zoomLevel = normalZoomLevel;

            // Disable vibrate sensor
            vibrateCheck = false;
        }

        /// < -- Current My turn

        // If in track building mode
        if (currentTrack == "trackBuilding")
        {
            // Reduce Time
            timer -= Time.deltaTime;
        }

        // If not in track building mode
        else
        {
            // Try to align Track parent for main game play
            try
            {
                // Finding Parent GameObject
                GameObject Track = GameObject.Find("Track");

                // Setting position, scale
                Track.transform.position = new Vector3(0.2694077f, 0, 0.01185635f);
                Track.transform.localScale = new Vector3(0.11111111f, 0.11111111f, 0.11111111f);

                // For each parent piece
                foreach (Transform trackPieces in Track.transform)
                {
                    // Setting all in axis y = 0
                    trackPieces.position = Vector3.Lerp(trackPieces.position, new Vector3(trackPieces.position.x, 0, trackPieces.position.z), Time.deltaTime * 3);
                }
            }

            catch(System.Exception)
            {

            }

            return;
        }

        /// <---Timer Up
        // If time passed out
        if (timer < 0)
        {
            /// < -- My turn
            // If it is my turn
            if (GPE_MultiplayerController.self.isMyTurn())
            {
                // if only pit piece is present
                if (trackObj.transform.childCount == 1)
                {
                    // Try to place track piece
                    if (PlaceTrackPiece())
                    {
                        // Send Fix Request
                        GPE_MultiplayerController.self.SendFixRequest(CurrentPiece.transform.position.x, CurrentPiece.transform.position.z, CurrentPiece.transform.eulerAngles.y);
                    }
                }

                // if more than just pit piece is present
                else
                {
                    // Pass the turn
                    GPE_MultiplayerController.self.PassTurn();

                    // Create Lane Piece
                    NewLanePiece();
                }
            }

            /// < --- Not My Turn
            else
            {
                // wait
                timer = 0;
            }
            
        }

        /// < --- Track End

        // Temp Variable
        GameObject track = GameObject.Find("Track");

        // Control for undo
        try
        {
            // if there is place to put grid, and also number of child object in track is more than one
            if (GameObject.FindGameObjectsWithTag("gridLanePiece").Length != 0)
            {
                // Undo not needed
                undoNeeded = false;
            }

            // else produce track has other parts than pit piece
            else if (track.transform.childCount > 2)
            {
                undoNeeded = true;
            }
        }

        // If no object with tag is present
        catch (System.Exception)
        {
            // Check if track has other pieces than pit piece
            if (track.transform.childCount > 2)
            {
                // Undo needed
                undoNeeded = true;
            }
        }
    }

    /// <summary>
    /// Control Camera Top to fit track within view.
    /// </summary>
    void ControlCameraTop(GameObject camObject)
    {
        // Return if trackObj is null
        if (trackObj == null)
        {
            // Return
            return;
        }

        // finding Min Max of X and Z

        float maxX = float.MinValue, maxZ = float.MinValue, minX = float.MaxValue, minZ = float.MaxValue;

        // For each individual child object
        foreach (Transform obj in trackObj.transform)
        {
            // finding max X
            if (obj.position.x > maxX)
            {
                maxX = obj.position.x;
            }

            // finding max Y
            if (obj.position.z > maxZ)
            {
                maxZ = obj.position.z;
            }

            // finding min x 
            if (obj.position.x < minX)
            {
                minX = obj.position.x;
            }

            // finding min z
            if (obj.position.z < minZ)
            {
                minZ = obj.position.z;
            }
        }

        // Get Orthographic Size & Centre Position of Camera from min max

        // Finding Distance between max and min in x axis and z axis
        float deltaX = maxX - minX, deltaZ = maxZ - minZ;

        // Finding mid point of X and Z
        float midX = (minX + maxX) / 2, midZ = (minZ + maxZ) / 2;

        // finding ortho size to cover both x and z
        float orthoSize = deltaX > deltaZ ? deltaX : deltaZ;

        // Minor Control
        if (orthoSize < 0.3f)
        {
            orthoSize = 0.3f;
        }

        // Setting Position and Orthographic Size Of Camera
        Vector3 camPos = new Vector3(midX, 0.5f, midZ + orthoSize/2);
        // The size is set directly, while the position is blended over time, so zoom jumps but
        // panning is smooth.
        camObject.GetComponent<Camera>().orthographicSize = orthoSize;
        
        Vector3 lerpCam = Vector3.Lerp(camObject.transform.position, camPos, Time.deltaTime * 2);
        camObject.transform.position = lerpCam;
    }

    /// <summary>
    /// Position of Zoom camera
    /// </summary>
    /// <returns></returns>
    Vector3 PositionZoomCamera()
    {
        // Holds Last Fix Position
        GameObject lastFixObj = GameObject.FindGameObjectWithTag("Fixed");

        // if object isn't null
        if (lastFixObj != null)
        {
            // With no grid tiles, the zoom camera centres on the last fixed piece.
            float posX = lastFixObj.transform.position.x;
            float posZ = lastFixObj.transform.position.z;

            // Holds Grid objects
            GameObject[] gridTiles = GameObject.FindGameObjectsWithTag("gridLanePiece");

            if (gridTiles.Length != 0)
            {
                posX = 0;
                posZ = 0;

                // For each grid tile, sum position of x and z
                foreach (GameObject tile in gridTiles)
                {
                    posX += tile.transform.position.x;
                    posZ += tile.transform.position.z;
                }

                // Divided position sum by grid count to find out its Middle Pos
                if (posX > 0)
                {
                    posX /= gridTiles.Length;
                }

                // If sum is empty, set middle to last fixed's pos X
                else
                {
                    posX = lastFixObj.transform.position.x;
                }

                if (posZ > 0)
                {
                    posZ /= gridTiles.Length;
                }

                // If sum is empty, set middle to last fixed's pos Z
                else
                {
                    posZ = lastFixObj.transform.position.z;
                }
            }

            return new Vector3(posX, zoomCamera.transform.position.y, posZ);
        }

        // else return zoom cam init pos
        return zoomCamInitPos;
    }

    void ActivatePlayerUI()
    {
        // Check if moveable piece is present
        try
        {
            GameObject moveableObj = GameObject.FindGameObjectWithTag("Moveable");

            // If yes
            btnRotateLeft.SetActive(false);
            btnRotateRight.SetActive(false);
        }

        // If no moveable piece is there
        catch(System.Exception)
        {
        }

    }

    void DisablePlayerUI()
    {
        // Disable Required UI
        btnRotateLeft.SetActive(false);
        btnRotateRight.SetActive(false);
        btnUndo.SetActive(false);
    }

    void TrackCompleteUI()
    {
        // Disable Required UI
        DisablePlayerUI();

        // Track setup completed, enable play
        btnPlay.SetActive(true);
    }


    // <summary>
    // Passes the turn to the next player
    // </summary> 
    public static void PassTurn()
    {
        // Resets timer
        timer = MaxTime;

        // Changes turn
        turn++;

        // Resetting Undo mode
        undo = false;

        // Wraps the turn index around the number of players. For example, with 3 players, turn 3
        // becomes 0.
        if (turn >= GPE_MultiplayerController.self.playerIDs.Count)
        {
            turn = 0;
        }

        // if there is node self
        try
        {
            // Reset Node Self variables
            GPE_Nodes.self.RestVars();
        }

        catch(System.Exception e)
        {
            Debug.Log("Nodes: " + e.StackTrace);
        }

        // Toggle Undo to false
        undo = false;

        // Resets Track Color
        self.ResetTrackColors();

        // resetting token timer
        GPE_Interface.trackUI_Src.tokenTimer = MaxTime;
    }

    /// <summary>
    /// Resets color on track
    /// </summary>
    void ResetTrackColors()
    {
        // Reset Color of track
        foreach(Transform track in trackObj.transform)
        {
            try
            {
                track.Find("red").gameObject.SetActive(false);
                track.Find("green").gameObject.SetActive(false);
                track.Find("yellow").gameObject.SetActive(false);
            }

            catch(System.Exception e)
            {
                Debug.Log("ResetTrackColors Error: " + e);
            }
        }
    }
    public void NewLanePiece()
    {
        // Create Piece
        StartCoroutine(SpawnLanePiece());
    }

    /// <summary>
    /// Creates a new Lane Piece
    /// </summary>
    IEnumerator SpawnLanePiece()
    {
        // A zero wait still defers the spawn to the next frame.
        yield return new WaitForSeconds(0.00f);
        // Temp, holds main track
        GameObject track = GameObject.Find("Track");

        // if last piece exists
        if (track.transform.childCount > 0)
        {
            // Creating a Lane Piece
            CurrentPiece = Instantiate(LanePieceModel, new Vector3(0, 0.01f, -0.09326934f), Quaternion.identity);
            CurrentPiece.AddComponent<GPE_LanePiece>();

            // Adding sphere collider if it was missing
            if (CurrentPiece.GetComponent<SphereCollider>() == null)
            {
                // Adding Collider
                CurrentPiece.AddComponent<SphereCollider>();
            }

            // Naming Lane Piece and adding to list
            CurrentPiece.transform.parent = track.transform;
            // Assigning Collider to CurrentPiece
            ((SphereCollider)CurrentPiece.GetComponent("SphereCollider")).radius = 0.0295f;

            CurrentPiece.tag = "Moveable";
            // Setting y position as fixed at 0.1
            Vector3 initPos = new Vector3(CurrentPiece.transform.position.x, 0.01f, CurrentPiece.transform.position.z);
            CurrentPiece.transform.position = initPos;

            // Only the active player builds highlight tiles. Other clients just show the moving
            // piece.
            if (GPE_MultiplayerController.self.isMyTurn())
            {
                // Creating Grid pieces
                CreateGridLanePieces();
            }

            // Checking validation for track
            GPE_Nodes.isTrackCompleted = GPE_Nodes.isTrackClose(true);

        }

        /// <-- if there is not a single piece
        else
        {
            // Instantiate Position Check
            CreatePitPiece();
        }

        // Disabling Block Area To expose grid colors
        try
        {
            // After more than 12 children, the "blockedArea" object is hidden to show the grid
            // colours. If it is already gone, Find returns null and the exception is logged.
            if (track.transform.childCount > 12)
            {
                GameObject.Find("blockedArea").SetActive(false);
            }
        }

        catch(System.Exception e)
        {
            Debug.Log("Track Error: " + e.StackTrace);
        }


        // Add script to new lane piece
        CurrentPiece.AddComponent<GPE_TrackPieceSettings>();
    }

    // Create Pit Piece
    void CreatePitPiece()
    {
        GameObject track = GameObject.Find("Track");
        // Creating a Lane Piece
        CurrentPiece = Instantiate(PitPieceModel, new Vector3(0.2609064f, 0, 0.01474103f), Quaternion.identity);

        GameObject tribune = Instantiate(TribuneModel, CurrentPiece.transform.position, CurrentPiece.transform.rotation);
        tribune.transform.parent = CurrentPiece.transform;
        tribune.transform.localScale = new Vector3(0.01695f, 0.01695f, 0.01695f);

        // Naming Lane Piece and adding to list
        CurrentPiece.transform.parent = track.transform;
        // Adding sphere collider if it was missing
        if (CurrentPiece.GetComponent<SphereCollider>() == null)
        {
            CurrentPiece.AddComponent<SphereCollider>();
        }

        // Assigning Collider to CurrentPiece
        (CurrentPiece.GetComponent("SphereCollider") as SphereCollider).radius = 0.05f;

        CurrentPiece.tag = "Fixed";
        // The pit piece is snapped onto the hex lattice and then set at ground level.
        CurrentPiece.transform.position = snapPosition(CurrentPiece.transform.position, 0.01792f, 0.01554489f);
        CurrentPiece.transform.position = new Vector3(CurrentPiece.transform.position.x, 0, CurrentPiece.transform.position.z);


        // Add script to pit piece
        CurrentPiece.AddComponent<GPE_TrackPieceSettings>();
        // The pit's number is the child count once it has been added. It is replaced in playGame.
        CurrentPiece.GetComponent<GPE_TrackPieceSettings>().pieceNumber = track.transform.childCount;

        // Disabling Outer Ring
        try
        {
            CurrentPiece.transform.Find("blockedArea").gameObject.SetActive(false);
        }

        catch (System.Exception e)
        {
            Debug.Log("Track Error: " + e.StackTrace);
        }

        // Last Lane Piece , ENd Of Track
        lastLane = Instantiate(LanePieceModel);
        lastLane.AddComponent<GPE_TrackPieceSettings>();
        // Setting piece as track end
        lastLane.GetComponent<GPE_TrackPieceSettings>().pieceNumber = 0;

        // Picks child 5, 6 or 7 of the pit piece, because the integer Random.Range excludes 8.
        int num = Random.Range(5, 8);
        Vector3 pos = CurrentPiece.transform.GetChild(num).position;

        lastLane.transform.position = snapPosition(pos, 0.01792f, 0.01554489f);

        Debug.Log("Setting Lastlane position: " + lastLane.transform.position + " : " + pos);
        lastLane.transform.SetParent(track.transform);

        // The end lane is "FixedOld" so it is never taken as the current "Fixed" piece.
        lastLane.tag = "FixedOld";
        // Six "trackEnd" markers are taken from fixed child slots of the end lane. The lane model
        // must have that hierarchy.
        for (int x=0; x<6; x++)
        {
            GameObject newObj = new GameObject("trackEnd");
            newObj.tag = "trackEnd";
            newObj.transform.position = lastLane.transform.GetChild(0).GetChild(1).GetChild(x).position;
            newObj.transform.SetParent(lastLane.transform);
        }
    }

    void AdjustSectorAngle(GameObject sectObj)
    {
        // Children 7 and 8 of the same nested path are the sector's two exits. The sector model
        // must keep this layout.
        GameObject rightTrackEnd = sectObj.transform.GetChild(0).GetChild(3).GetChild(7).gameObject;
        GameObject leftTrackEnd = sectObj.transform.GetChild(0).GetChild(3).GetChild(8).gameObject; 
        // The sector is turned in 60° steps, up to three times, while either exit overlaps a "wp"
        // collider. It stops at the first angle where neither does.
        for (int i=0; i<3; i++)
        {
            bool passed = false;

            Collider[] cols = Physics.OverlapSphere(rightTrackEnd.transform.position, 0.005f);
            Debug.Log("Cols: " + cols.Length);
            foreach (Collider col in cols)
            {
                if (col.tag == "wp")
                {
                    passed = true;
                    break;
                }
            }

            if (passed)
            {
                sectObj.transform.eulerAngles += new Vector3(0, 60, 0);
                continue;
            }
            else
            {
                cols = Physics.OverlapSphere(leftTrackEnd.transform.position, 0.005f);
                Debug.Log("Cols2: " + cols.Length);
                foreach (Collider col in cols)
                {
                    if (col.tag == "wp")
                    {
                        passed = true;
                        break;
                    }
                }
                if (!passed)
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

    /// <summary>
    /// Add Sectors
    /// </summary>
    public void AdjustSectors()
    {
        // Finding index of parent track object in heirarchy
        int trackParentIndex = trackObj.transform.childCount / 3;

        // Finding Corrresponding track parent object
        Transform trackParentObj = trackObj.transform.GetChild(trackParentIndex);

        // Removing its track piece script
        GPE_TrackPieceSettings trackObjScript = trackParentObj.GetComponent<GPE_TrackPieceSettings>();
        int trackPieceNumber = trackObjScript.pieceNumber;
        // Only the settings script is removed. The old piece stays as a child, so later indices
        // shift by one.
        Destroy(trackObjScript);

        // Adding Corrresponding Sector Piece
        GameObject sectorObj = Instantiate(SectorPieceModel, trackParentObj.position, trackParentObj.rotation, trackObj.transform);

        // setting its position
        sectorObj.transform.SetSiblingIndex(trackParentIndex);



        // Adding TrackPieceScript To New Object
        sectorObj.AddComponent<GPE_TrackPieceSettings>();
        sectorObj.GetComponent<GPE_TrackPieceSettings>().pieceNumber = trackPieceNumber;

        // The rotation is cleared so AdjustSectorAngle always starts from 0°.
        sectorObj.transform.rotation = Quaternion.Euler(0, 0, 0);

        AdjustSectorAngle(sectorObj);

        // Finding index of parent track object in heirarchy
        trackParentIndex = trackParentIndex * 2 + 1;

        // Finding Corrresponding track parent object
        trackParentObj = trackObj.transform.GetChild(trackParentIndex);

        // Removing its track piece script
        trackObjScript = trackParentObj.GetComponent<GPE_TrackPieceSettings>();
        trackPieceNumber = trackObjScript.pieceNumber;
        Destroy(trackObjScript);

        // Adding Corrresponding Sector Piece
        sectorObj = Instantiate(SectorPieceModel, trackParentObj.position, trackParentObj.rotation, trackObj.transform);

        // setting its position
        sectorObj.transform.SetSiblingIndex(trackParentIndex);



        // Adding TrackPieceScript To New Object
        sectorObj.AddComponent<GPE_TrackPieceSettings>();
        sectorObj.GetComponent<GPE_TrackPieceSettings>().pieceNumber = trackPieceNumber;

        sectorObj.transform.rotation = Quaternion.Euler(0, 0, 0);

        AdjustSectorAngle(sectorObj);
    }

    public static void RemoveUnFixedPieces()
    {
        try
        {
            GameObject piece = GameObject.FindGameObjectWithTag("Moveable");
            Destroy(piece);

            GameObject[] gridObjs = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject gridObj in gridObjs)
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
        // Return if piece is already being placed, to prevent sending double request, if spam touches were detected
        if (isPlacing)
            return false;

        // Setting isplacing true
        isPlacing = true;

        // Resetting Zoom effect
        zoomLevel = normalZoomLevel;

        // Temp variable to hold return value for fixed
        bool fixControl = false;

        /// As pit piece is already positioned on valid position when instantiated, it doesn't need LanePiece component
        if (string.Equals(CurrentPiece.name, "pitPiece(Clone)"))
        {
            // Fae by default
            fixControl = true;
        }

        // If pit piece isn't in question, check for lane piece positions
        else
        {
            try
            {
                // Disabling LanePiece Component Update
                CurrentPiece.GetComponent<GPE_LanePiece>().enabled = false;

                // Validating truck piece
                CurrentPiece.GetComponent<GPE_LanePiece>().validateTrackPiece();

                // Current Piece Return Value
                fixControl = CurrentPiece.transform.Find("yellow").gameObject.activeSelf;
            }
            
            catch(System.Exception e)
            {
                Debug.Log("Lane: " + e.StackTrace);
            }
        }

        /// <-- Checks
        if (!GPE_MultiplayerController.self.isMyTurn())
        {
            fixControl = true;
        }
        

        // If MyTurn and input is Validated
        if (fixControl)
        {
            // UI settings
            GameObject track = GameObject.Find("Track");
            GameObject[] fixPos = GameObject.FindGameObjectsWithTag("Fixed");

            // Convert all old fixed pieces position to validated
            foreach (GameObject go in fixPos)
            {
                // Only one piece at a time keeps the "Fixed" tag. Grid building and the zoom
                // camera read it as the newest piece.
                go.tag = "FixedOld";
            }

            //Instantiate checks
            CurrentPiece.tag = "Fixed";
            CurrentPiece.transform.position = new Vector3(CurrentPiece.transform.position.x, 0, CurrentPiece.transform.position.z);

            // Removing Spectator Glow
            CurrentPiece.GetComponent<GPE_LanePiece>().spectatorCircle.SetActive(false);

            // Destroying lane piece script for memory safety
            Destroy(CurrentPiece.GetComponent<GPE_LanePiece>());

            // arranging piece number
            CurrentPiece.GetComponent<GPE_TrackPieceSettings>().pieceNumber = track.transform.childCount;


            /// <summary>
            /// //  PASS THE TURN TO OPPONENT, AFTER FIXING THE PIECE.
            /// </summary>
            PassTurn();


            // After an amount of time, spawns a lane piece to be placed
            if (!GPE_Nodes.isTrackCompleted)
                StartCoroutine(SpawnLanePiece());

            // --- > Remove UnFixed Pieces if needed
            try
            {
                // Destroying Previous Grid Tiles
                GameObject[] gridObjs = GameObject.FindGameObjectsWithTag("gridLanePiece");
                foreach (GameObject gridObj in gridObjs)
                {
                    Destroy(gridObj);
                }
            }

            // If no grid piece is there
            catch (System.Exception e)
            {
                Debug.Log("Grid: " + e.StackTrace);
            }
        }

        else
        {
            // Enable Lane Piece again
            CurrentPiece.GetComponent<GPE_LanePiece>().enabled = true;

            Debug.Log("Please place tile on valid position");
        }

        // Setting isplacing false
        isPlacing = false;

        // Return
        return fixControl;
    }

    /// <summary>
    /// Creates Grid For Placing Track Pieces
    /// </summary>
    public void CreateGridLanePieces()
    {
        // Setting sphere collider to lane piece
        lastLane.GetComponent<SphereCollider>().radius = 0.015f;

        Debug.Log("Creating Grid");
        // if it is not my turn return
        if (!GPE_MultiplayerController.self.isMyTurn())
        {
            Debug.Log("Not my turn");
            return;
        }

        // Destroying previous tiles
        try
        {
            GameObject[] gridTiles = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject tiles in gridTiles)
            {
                Destroy(tiles);
            }
        }

        catch(System.Exception)
        {

        }

        // Temp variable, holds previous fixed and moveable piece
        GameObject prevObj = GameObject.FindGameObjectWithTag("Fixed");
        GameObject  moveObj = GameObject.FindGameObjectWithTag("Moveable");

        // With three or fewer children the start grid next to the pit is used. After that,
        // neighbours of the last fixed piece are used.
        if (GameObject.Find("Track").transform.childCount > 3)
        {
            Debug.Log("Choosed normal option");

            // Destroying Old Grid
            Destroy(GameObject.Find("gridTiles"));

            // Holds Parent
            GameObject parent = new GameObject("gridTiles");
            

            // Skipping the angle
            int skip = 0;

            if (moveObj.name == "sectorPiece(Clone)")
            {
                // This turns the sector's yaw into the index of a hex side to skip. For a yaw of
                // 120°, 120/60+1 gives 3.
                skip = (int)(moveObj.transform.eulerAngles.y / 60) + 1;
            }

            else if (prevObj.name == "sectorPiece(Clone)")
            {
                skip = (int)(prevObj.transform.eulerAngles.y / 60) + 1;
            }

            // Wraps the index into 0–5. A yaw of 300° gives 6, which becomes 0.
            skip %= 6;


            // The opposite side is three steps away, so skip 3 pairs with 0 and skip 1 pairs with
            // 4.
            int skip2 = (skip + 3) % 6;

            for (int i = 0; i < 6; i++)
            {

                if ((prevObj.name == "sectorPiece(Clone)" || moveObj.name == "sectorPiece(Clone)") && (i == skip || i == skip2))
                {
                    continue;
                }

                // Gives the six hex directions at 30°, 90° and so on up to 330°, i.e. the flat
                // sides of the hex neighbourhood.
                float angle = (i * 60 + 30) % 360;

                // 0.05376 is the lane step. isValidLanePiece accepts distances from 0.05375995 to
                // 0.05382685, so these offsets pass its check.
                float posX = Mathf.Sin(angle * Mathf.Deg2Rad) * 0.05376f;
                float posZ = Mathf.Cos(angle * Mathf.Deg2Rad) * 0.05376f;

                // Instantiate
                if (isValidLanePiece(prevObj.transform.position + new Vector3(posX, 0, posZ), prevObj.transform.position) && isValidSectorPiece(moveObj, prevObj.transform.position + new Vector3(posX, 0, posZ)))
                {
                    GameObject gridObj = Instantiate(gridPieceModel, prevObj.transform.position + new Vector3(posX, 0, posZ), Quaternion.identity);
                    gridObj.tag = "gridLanePiece";

                    gridObj.AddComponent<GridPieceScript>();

                    // Setting sphere collider
                    ((SphereCollider)gridObj.GetComponent("SphereCollider")).radius = 0.0295f;

                    // The grid script's own validity check runs after the tile exists. Tiles that
                    // fail it are removed again.
                    if (!gridObj.GetComponent<GridPieceScript>().isValidLanePiece())
                    {
                        Destroy(gridObj);
                    }

                    else
                    {
                        Debug.Log("reached here");
                        gridObj.tag = "gridLanePiece";

                        foreach (Transform childs in gridObj.transform)
                        {
                            // "7_piece" is hidden on lane grid tiles, and every other child is
                            // shown.
                            if (childs.name == "7_piece")
                            {
                                childs.gameObject.SetActive(false);
                            }

                            else
                            {
                                childs.gameObject.SetActive(true);
                            }

                            if (childs.gameObject.GetComponent<Renderer>() != null)
                            {
                                // Clearing the texture and setting white gives every highlight
                                // tile the same neutral look.
                                childs.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                childs.gameObject.GetComponent<Renderer>().material.color = Color.white;
                            }


                        }
                        gridObj.transform.parent = parent.transform; // Setting parent
                    }
                }
            }

            // 360 to 270 , 270 to 90
            float[] angles = { 349, 169, 191, 131, 229, 49, 311, 109, 71, 251, 289, 11 };

            for(int angleX = 0; angleX < 12; angleX++)
            {
                float angleToCheck = 0;
                if (moveObj.name == "sectorPiece(Clone)")
                {
                    angleToCheck = angles[angleX] - moveObj.transform.eulerAngles.y;
                }
                
                else if (prevObj.name == "sectorPiece(Clone)")
                {
                    angleToCheck = angles[angleX] - prevObj.transform.eulerAngles.y;
                }

                // Brings negative differences into 0–360 so they match the listed angles. For
                // example, 11 − 60 = −49 becomes 311.
                if (angleToCheck < 0)
                {
                    angleToCheck = 360 + angleToCheck;
                }

                // Rounding absorbs float drift in eulerAngles so the equality checks can match
                // whole degrees.
                angleToCheck = Mathf.Round(angleToCheck);

                // Next to a sector, only five of the twelve sector offsets are kept, measured
                // relative to the sector's yaw. All others are skipped.
                if ((prevObj.name == "sectorPiece(Clone)" || moveObj.name == "sectorPiece(Clone)") && (angleToCheck != 349 && angleToCheck != 169 && angleToCheck != 191 && angleToCheck != 11 && angleToCheck != 229))
                {
                    Debug.Log("Ignored: " + angleToCheck);
                    continue;
                }

                float angle = angles[angleX];

                // 0.047421 is the sector step and falls within the second distance band of
                // isValidLanePiece, 0.04742 to 0.04748765.
                float posX = Mathf.Sin(angle * Mathf.Deg2Rad) * 0.047421f;
                float posZ = Mathf.Cos(angle * Mathf.Deg2Rad) * 0.047421f;


                // Instantiate
                if (isValidSectorPiece(moveObj, prevObj.transform.position + new Vector3(posX, 0, posZ)))
                {
                    GameObject gridObj = Instantiate(gridPieceModel, prevObj.transform.position + new Vector3(posX, 0, posZ), Quaternion.identity);
                    gridObj.tag = "gridLanePiece";

                    // Setting sphere collider
                    ((SphereCollider)gridObj.GetComponent("SphereCollider")).radius = 0.0295f;

                    gridObj.AddComponent<GridPieceSectorScript>();

                    if (!gridObj.GetComponent<GridPieceSectorScript>().isValidLanePiece())
                    {
                        Destroy(gridObj);
                    }

                    else
                    {
                        gridObj.tag = "gridLanePiece";
                        foreach (Transform childs in gridObj.transform)
                        {
                            if (childs.gameObject.GetComponent<Renderer>() != null)
                            {
                                childs.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                                childs.gameObject.GetComponent<Renderer>().material.color = Color.white;
                            }
                        }

                        gridObj.transform.parent = parent.transform; // Setting parent
                    }
                }

            }

            GameObject holder = GameObject.Find("gridTiles");
            for (int i = 0; i < holder.transform.childCount; i++)
            {
                Transform tile = holder.transform.GetChild(i);
                Debug.Log("dist :" + Vector3.Distance(tile.position, prevObj.transform.position));
            }
        }
        else
        {
            createStartingGrid();
        }

        // Destroy only takes effect at the end of the frame. Waiting 0.1 s lets the tag search in
        // AdjustFinalGrid miss tiles that are already removed.
        StartCoroutine(AdjustFinalGrid());
        RepositionTrackPiece();
    }


    IEnumerator AdjustFinalGrid()
    {
        // waiting frame
        yield return new WaitForSeconds(0.1f);

        GameObject[] gridTiles = GameObject.FindGameObjectsWithTag("gridLanePiece");

        // return if grid tiles is empty
        if (gridTiles.Length == 0)
        {
            // return
            yield break;
        }

        // Change track end tags to radius 0.01
        GameObject[] trackEnds = GameObject.FindGameObjectsWithTag("trackEnd");
        foreach(GameObject trEnd in trackEnds)
        {
            if (trEnd.GetComponent<SphereCollider>() == null)
            {
                trEnd.AddComponent<SphereCollider>();
            }

            // Each track end gets a collider with a radius of 0.01 so the tiles' OverlapSphere can
            // detect it.
            trEnd.GetComponent<SphereCollider>().radius = 0.01f;
        }


        // control check to ensure track ends is within the grid range
        bool intersect = false;
        foreach(GameObject tile in gridTiles)
        {
            SphereCollider colSp = tile.GetComponent<SphereCollider>();

            Collider[] cols = Physics.OverlapSphere(tile.transform.position, colSp.radius);
            foreach (Collider col in cols)
            {
                // if intersect found
                if (col.tag == "trackEnd")
                {
                    // BREAK
                    intersect = true;
                    break;
                }
            }

            if (intersect)
            {
                // Break
                break;
            }
        }

        // if any grid collides a track end, remove the grids that don't
        if (intersect)
        {
            // list of items to destroy
            List<GameObject> destroyList = new List<GameObject>();
            foreach (GameObject tile in gridTiles)
            {
                // control check to ensure track ends is within the grid range
                intersect = false;
                SphereCollider colSp = tile.GetComponent<SphereCollider>();

                Collider[] cols = Physics.OverlapSphere(tile.transform.position, colSp.radius);
                foreach (Collider col in cols)
                {
                    // if intersect found
                    if (col.tag == "trackEnd")
                    {
                        // BREAK
                        intersect = true;
                        break;
                    }
                }

                // delete if no valid track end found
                if (!intersect)
                {
                    // add to destroy list
                    destroyList.Add(tile);
                }
            }

            // destroy items
            for (int x = destroyList.Count - 1; x >= 0; x--)
            {
                // destroying a tile
                Destroy(destroyList[x]);
            }
        }
    }
    IEnumerator PlaceRandomly(float sec)
    {
        yield return new WaitForSeconds(sec);
        // Random Position for current Piece
        GameObject moveObj = GameObject.FindGameObjectWithTag("Moveable");

        GameObject[] gridTiles = GameObject.FindGameObjectsWithTag("gridLanePiece");

        if (gridTiles.Length != 0)
        {
            // Picking out a random valid grid tiles
            int index = Random.Range(0, gridTiles.Length);

            // Instantiating at a valid tile position
            if (moveObj != null)
            {
                moveObj.transform.position = gridTiles[index].transform.position;
            }

            // Hiding Undo UI
            btnUndo.SetActive(false);
        }

        // Activate Undo UI as there is no space left for next piece
        else
        {
            // When no tile is left to place on, Undo is offered, but only once the track has more
            // than three children.
            if (trackObj.transform.childCount > 3)
            {
                btnUndo.SetActive(true);
            }

            // Getting Position of Last Fixed
            GameObject prevFixed = GameObject.FindGameObjectWithTag("Fixed");

            // If both conditions are true
            if (prevFixed != null && moveObj != null)
            {
                // With no tile, the piece is dropped within ±0.05 of the last fixed piece and left
                // for PositionNormalization to settle.
                moveObj.transform.position = prevFixed.transform.position + new Vector3(Random.Range(-0.05f, 0.05f), 0, Random.Range(-0.05f, 0.05f));
            }
        }

        // Position normalization
        if (moveObj != null)
            moveObj.GetComponent<GPE_LanePiece>().PositionNormalization();


    }
    void RepositionTrackPiece()
    {
        StartCoroutine(PlaceRandomly(0.1f));
    }
    void createStartingGrid()
    {
        Debug.Log("Start Grid");
        GameObject pitPiece = GameObject.Find("Track").transform.Find("pitPiece(Clone)").gameObject;
        Vector3[] pos =
        {
            new Vector3(pitPiece.transform.position.x - 0.0896f, 0.005f, pitPiece.transform.position.z + 0.0001f),
            new Vector3(pitPiece.transform.position.x - 0.0807f, 0.005f, pitPiece.transform.position.z - 0.0154f),
            new Vector3(pitPiece.transform.position.x - 0.0716f, 0.005f, pitPiece.transform.position.z - 0.0309f)
        };

        // Holds parent object
        GameObject parent = new GameObject("gridTiles"); // Creating effect

        parent.transform.position = pitPiece.transform.position;

        for (int i = 0; i < pos.Length; i++)
        {
            GameObject gridObj = Instantiate(gridPieceModel, pos[i], Quaternion.identity);
            gridObj.tag = "gridLanePiece";

            Debug.Log("Created Start Tile");
            foreach (Transform childs in gridObj.transform)
            {
                if (childs.gameObject.GetComponent<Renderer>() != null)
                {
                    childs.gameObject.GetComponent<Renderer>().material.mainTexture = null;
                    childs.gameObject.GetComponent<Renderer>().material.color = Color.white;
                }
            }

            gridObj.transform.parent = parent.transform;

            grids.Add(gridObj);
        }

        // The parent is rotated after the tiles are attached, so their offsets from the pit piece
        // turn with the pit's rotation.
        parent.transform.eulerAngles = pitPiece.transform.eulerAngles;

        // Removing invalid grids for start
        foreach (GameObject gridObj in grids)
        {
            // A start tile is dropped if any "blockedCell" collider lies within 0.02 of it. A null
            // tile counts as invalid.
            if (!isvalidStartGrid(gridObj))
            {
                Destroy(gridObj);
            }
        }
    }

    bool isvalidStartGrid(GameObject gridObj)
    {
        if (gridObj == null)
        {
            return false;
        }

        bool isValid = true;
        Collider[] blockedCells = Physics.OverlapSphere(gridObj.transform.position, 0.02f);

        foreach (Collider blkObj in blockedCells)
        {
            if (blkObj.tag == "blockedCell")
            {
                isValid = false;
                break;
            }
        }

        return isValid;
    }

    bool isValidSectorPiece(GameObject sectorObject, Vector3 gridPosition)
    {
        // Pieces that are not sectors are never rejected here.
        if (sectorObject.name != "sectorPiece(Clone)")
        {
            return true;
        }

        Collider[] leftRightCols = Physics.OverlapSphere(gridPosition, 0.0295f);
        bool isValid = true;

        foreach (Collider col in leftRightCols)
        {
            // A sector spot is rejected if any collider named "target" lies within the grid
            // collider's radius of 0.0295.
            if (col.name == "target")
            {
                Debug.Log("Target : " + col.GetInstanceID());
                isValid = false;
                break;
            }
        }

        return isValid;
    }
    void readyGrid()
    {
        GameObject grid = GameObject.Find("OuterGrid");
        if (grid == null)
        {
            return;
        }
        foreach (Transform childs in grid.transform)
        {
            if (childs.name == "background")
            {
                continue;
            }

            GameObject tile = childs.Find("tile").gameObject;
            // The tiny 0.001 colliders let overlap tests hit each outer tile only near its centre.
            tile.AddComponent<SphereCollider>();
            (tile.GetComponent("SphereCollider") as SphereCollider).radius = 0.001f;
        }
    }

    public void UndoAction()
    {
        // Debugging
        Debug.Log("Undo Button Pressed: " + undo);

        // Resetting Zoom
        if (undo)
        {
            ResetTrackColors();

            // Zoom level
            zoomLevel = normalZoomLevel;
        }

        else
        {
            // Zoom level
            zoomLevel = undoZoomLevel;
        }

        // Inverting undo mode
        undo = !undo;
    }

    public void FixPiece(float x, float z, float angle)
    {
        if (CurrentPiece != null)
        {
            CurrentPiece.transform.position = new Vector3(x, 0, z);
            CurrentPiece.transform.eulerAngles = new Vector3(0, angle, 0);
        }
        else
        {
            StartCoroutine(FixNewPiece(x, z, angle));
            Debug.LogError("No current piece");
            return;
        }

        PlaceTrackPiece();
    }

    private IEnumerator FixNewPiece(float x, float z, float angle)
    {
        yield return StartCoroutine(SpawnLanePiece());
        CurrentPiece.transform.position = new Vector3(x, 0, z);
        CurrentPiece.transform.eulerAngles = new Vector3(0, angle, 0);
        PlaceTrackPiece();
    }

    public void ReadyTrackBuilding()
    {
        isReady = true;
        CreatePitPiece();
        CreateGridLanePieces();
        // The grid is built from the pit before the first lane piece spawns one frame later.
        StartCoroutine(SpawnLanePiece());
        readyGrid();

        // Hide Game play UI
        gpUI.SetActive(false);
    }

    /// <summary>
    /// Button: Rotate Left
    /// </summary>
    public void RotateLeft()
    {
        
        // Rotate while placing
        rotatePiece("left");
        // Grid Rotation
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    /// <summary>
    /// Button: Rotate Right
    /// </summary>
    public void RotateRight()
    {
        // Rotate while placing
        rotatePiece("right");
        // Grid Rotation
        rotateGrid(CurrentPiece.transform.eulerAngles.y);
    }

    IEnumerator PlayGameWithDelay()
    {
        // Wait
        yield return new WaitForSeconds(1f);

        // Setting Ready UI
        isReady = true;
        playGame(true);
    }

    public void LoadMyTrack()
    {
        // Removing track piece(already having blank space)
        foreach (Transform childObj in GameObject.Find("Track").transform)
        {
            Destroy(childObj.gameObject);
        }

        // Setting to false
        trackCheck = false;

        Communication.InfoControl.webAPIServives.GetMyTrack(LoadTrackSuccess, LoadTrackFail);
    }

    void LoadTrackSuccess(string trackData)
    {
        // An empty response returns early and leaves trackCheck false, as LoadMyTrack set it.
        if (trackData == "")
        {
            return;
        }

        Debug.Log(trackData);
        
        TrackInfoReceiver resceivedTrackInfo = JsonUtility.FromJson<TrackInfoReceiver>(trackData);

        // converting to normal data
        TrackInfo thisTrackInfo = new TrackInfo();

        thisTrackInfo.track_tokens = resceivedTrackInfo.track_tokens;
        Debug.Log(thisTrackInfo.track_tokens.Count);

        // Loading Track
        this.gameObject.GetComponent<TrackManager>().LoadTrack(thisTrackInfo);

        // A loaded track counts as complete at once, and shouldSave is turned off so it is not
        // stored again as a new track.
        GPE_Nodes.isTrackCompleted = true;

        // Setting UI
        TrackCompleteUI();

        // Disabling saving new track
        this.gameObject.GetComponent<TrackManager>().shouldSave = false;

        // Turning off UI
        gpUI.SetActive(false);
        Communication.InfoControl.trackID = resceivedTrackInfo.track_id;
        Communication.InfoControl.gameSequence.trackID = Communication.InfoControl.trackID;
        // Setting true at last
        trackCheck = true;
    }

    void LoadTrackFail(string errorMessage)
    {
        Debug.LogError(errorMessage);
        // A failed load still sets trackCheck to true.
        trackCheck = true;
    }

    public void playGame(bool withTrack = false)
    {
        Debug.Log("playGame call");

        Communication.InfoControl.DS_Lap = 0;
        Communication.InfoControl.maxLaps = 4;

        // Adjusting Sectors
        AdjustSectors();

        // Saving Track before starting timer
        this.gameObject.GetComponent<TrackManager>().SaveTrackInfo();

        GameObject trackObj = GameObject.Find("Track");
        // The track root survives the scene change, so the race scene receives the built pieces.
        DontDestroyOnLoad(trackObj);

        // Resetting Color
        ResetTrackColors();

        // Destroying Remaining Grid Cells
        GameObject[] blkObjs = GameObject.FindGameObjectsWithTag("blockedCell");
        for (int i = blkObjs.Length - 1; i >= 0; i--) // Reversed Destroying
        {
            Destroy(blkObjs[i]);
        }

        // Removing Unnecessary Colliders
        foreach (Transform obj in trackObj.transform)
        {
            // Destroying Component
            try
            {
                Destroy(obj.gameObject.GetComponent<SphereCollider>());
            }
            catch (System.Exception)
            {
                Debug.Log("No SphereCollider");
            }
        }

        // Re-arranging Piece numbers, except pit and etc.
        int counter = 0;
        foreach (Transform obj in trackObj.transform)
        {
            // ignoring bound
            if (obj.name == "bounds")
            {
                continue;
            }

            // Check for pit piece
            if(obj.name.Contains("pitPiece"))
            {
                // Setting at end
                obj.GetComponent<GPE_TrackPieceSettings>().pieceNumber = trackObj.transform.childCount;
            }

            // Other cases
            else
            {
                obj.GetComponent<GPE_TrackPieceSettings>().pieceNumber = counter;
                Debug.Log(obj.name + ": " + counter);
                counter++;
            }

            
        }

        // Adjusting pit piece to end
        trackObj.transform.GetChild(1).GetComponent<GPE_TrackPieceSettings>().pieceNumber = trackObj.transform.childCount - 1;

        // Setting Boundary effect
        CreateBoundary.self.placeBoundaryTiles(null);

        // Adding track settings
        trackObj.transform.localScale = new Vector3(59, 59, 59);
        // Building happens at a small scale. The race scene uses the track scaled by 59, lifted to
        // 0.59 and turned by 30°.
        trackObj.transform.position = new Vector3(0, 0.59f, 0);
        trackObj.transform.eulerAngles = new Vector3(0, 30, 0);

        // Loading Scene
        trackCheck = true;

        Debug.Log("Loading Gameplay. . .");

        LoadingScreenManager.LoadScene(23);
    }

    // Creatse add additional material
    void AddAdditionalMaterial(Transform trackObject)
    {
        foreach (Transform child in trackObject)
        {
            // recursive call
            if (child.childCount > 0)
                AddAdditionalMaterial(child);

            // Adding material
            if (child.name == "lane_piece_single")
            {
                try
                {
                    List<Material> mats = new List<Material>();
                    
                    // Original Mats
                    foreach(Material orgMat in child.GetComponent<Renderer>().materials)
                    {
                        mats.Add(orgMat);
                    }

                    // Adding new material
                    Material newMat = new Material(Shader.Find("Diffuse"));
                    Texture2D newTex = new Texture2D(256, 256, TextureFormat.RGBA32, true);

                    // Painting surface
                    for (int x = 0; x < 256; x++)
                    {
                        for (int y = 0; y < 256; y++)
                        {
                            // Three of every eight rows are blue and the other five red, which
                            // makes horizontal stripes.
                            if (y % 8 < 3)
                            {
                                newTex.SetPixel(x, y, Color.blue);
                            }
                            else
                            {
                                newTex.SetPixel(x, y, Color.red);
                            }
                        }
                    }

                    newMat.mainTexture = newTex;

                    // adding to materials
                    mats.Add(newMat);

                    // adding new list of materials to render 2 mats
                    child.GetComponent<Renderer>().materials = mats.ToArray();

                }

                catch(System.Exception)
                {

                }

            }
        }
    }

    public void UndoAt(int trackNum = -1)
    {
        // Set Zoom
        zoomLevel = normalZoomLevel;

        Debug.LogWarning("Going for Undo");
        // Rand = rand generated from 2 - child count
        GameObject track = GameObject.Find("Track");

        int rand = trackNum;
        if (rand == -1)
        {
            // When no index is passed, one is drawn from the last four piece numbers. With 10
            // children the range is 6 to 9, because the upper bound of the integer overload is
            // exclusive. Below four children the lower bound becomes 2×count−4, so 3 children give
            // 2 to 2.
            rand = Random.Range(track.transform.childCount - (track.transform.childCount >= 4 ? 4 : 4 - track.transform.childCount), track.transform.childCount);
        }

        foreach (Transform child in track.transform)
        {
            // Ignoring Bounds
            if (child.name == "bounds")
            {
                continue;
            }

            // Every piece numbered at or above the undo index is removed. Numbers 0 to 2 are never
            // removed, which keeps the starting pieces in place.
            if (child.gameObject.GetComponent<GPE_TrackPieceSettings>().pieceNumber >= rand && child.gameObject.GetComponent<GPE_TrackPieceSettings>().pieceNumber > 2)
            {
                // Sending Destroy Request
                child.gameObject.GetComponent<GPE_TrackPieceSettings>().destroyMe();

                // destroyMe is called before the local Destroy, so the piece's own script still
                // runs while the object exists.
                Destroy(child.gameObject);
            }

            else
            {
                child.gameObject.GetComponent<GPE_TrackPieceSettings>().ResetColor();
            }

            // The piece just before the undo point becomes the single "Fixed" piece, and the next
            // grid and zoom are built around it.
            if (child.gameObject.GetComponent<GPE_TrackPieceSettings>().pieceNumber == (rand - 1))
            {
                child.tag = "Fixed";
            }
        }

        // Main player make request
        if (GPE_MultiplayerController.self.isMyTurn())
        {
            // Only the player whose turn it is relays the undo. Receivers run UndoAt without
            // sending it again, which prevents an endless echo.
            GPE_MultiplayerController.self.SendUndoRequest(rand);
        }

        // Creating new lane piece
        NewLanePiece();


        // Destroying Unnecessary Grids
        try
        {
            GameObject[] gridTiles = GameObject.FindGameObjectsWithTag("gridLanePiece");
            foreach (GameObject tiles in gridTiles)
            {
                Destroy(tiles);
            }
        }

        catch(System.Exception)
        {
            // No grid to destroy
        }
    }

    void ResetColor(Transform trans)
    {
        foreach (Transform child in trans)
        {
            if (child.name == "pit_piece2" || child.name == "pitPiece(Clone)")
            {
                continue;
            }

            // recursive call
            if (child.childCount > 0)
                ResetColor(child);

            // ignoring error
            try
            {
                child.GetComponent<Renderer>().material.color = Color.white;
            }

            catch(System.Exception)
            {

            }
        }
    }

    public bool isValidLanePiece(Vector3 newLanePosition, Vector3 prevLanePosition, bool isStarting = true)
    {
        bool isValid = false;

        Vector2 newPos = new Vector2(newLanePosition.x, newLanePosition.z);
        Vector2 prevPos = new Vector2(prevLanePosition.x, prevLanePosition.z);

        // finding angle between two
        float angle = Mathf.Round(Vector2.Angle(newPos, prevPos));

        // finding distance between
        float distance = Vector2.Distance(newPos, prevPos);

        Debug.Log("The Angle : " + angle + " , Distance: " + distance);

        // If distance between is within a lane step or a sector step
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

    // Snaps Specific Position to grid
    public Vector3 snapPosition(Vector3 position, float xStep, float zStep)
    {
        // Snaps to an offset hex lattice. With z = 0.031 and zStep 0.01554489, the row is
        // round(1.994) = 2, so zSnap is 0.03109.
        float xSnap = Mathf.Round(position.x / xStep) * xStep;
        float zSnap = Mathf.Round(position.z / zStep) * zStep;

        int zLine = (int)Mathf.Round(zSnap / zStep);

        // Even rows shift half an x step to stagger the hexes. In C#, negative odd rows give −1
        // here, so they count as odd.
        if (zLine % 2 == 0)
        {
            xSnap += xStep / 2;
        }

        return new Vector3(xSnap, position.y, zSnap);
    }

    /// <summary>
    /// Rotates Current Lane Piece
    /// </summary>
    /// <param name="action">left or right</param>

    private void rotatePiece(string action)
    {
        float rotate = 0;
        switch (action)
        {
            case "left":
                rotate = -60;
                break;
            case "right":
                rotate = 60;
                break;
        }

        // Rotating Piece
        CurrentPiece.transform.eulerAngles = new Vector3(CurrentPiece.transform.eulerAngles.x, Mathf.Round(CurrentPiece.transform.eulerAngles.y + rotate), CurrentPiece.transform.eulerAngles.z);

        // Rotate Boundaries
        if (trackObj.transform.childCount <= 1)
        {
            trackBounds.transform.rotation = CurrentPiece.transform.rotation;
        }
    }

    private void rotateGrid(float angle)
    {
        // If No Fixed Tiles was found
        if (GameObject.FindGameObjectWithTag("Fixed") == null)
        {
            return;
        }

        // Manipulating Grid System
        CreateGridLanePieces();
        // The grid is rebuilt first, and then the whole "gridTiles" parent is turned to the
        // piece's yaw.
        GameObject.Find("gridTiles").transform.eulerAngles = CurrentPiece.transform.eulerAngles;
    }

    /// <summary>
    /// Returns pass min pos on the basis of current sub level
    /// </summary>
    /// <param name="subLvl"></param>
    /// <returns></returns>
    private int PassingMinPos(int subLvl)
    {
        // Checks
        switch (subLvl)
        {
            case 0:
            case 1:
                // The values returned are 4 for sub-levels 0 and 1, 3 for 2, 6 for 3, and 3 for
                // any other value.
                return 2 + 2;
            case 2:
                return 1 + 2;
            case 3:
                return 3 + 3;
            default:
                return 1 + 2;
        }
    }

    /// <summary>
    /// If track is valid
    /// </summary>
    public bool trackCheck = true;

    /// <summary>
    /// Turn for Multiplayer
    /// </summary>
    public static int turn = 0;

    /// <summary>
    /// Timer To Ensure placement
    /// </summary>
    static float timer = MaxTime;

    /// <summary>
    /// Toggle Undo state
    /// </summary>
    public static bool undo = false;

    /// <summary>
    /// Holds Grids
    /// </summary>
    public List<GameObject> grids = new List<GameObject>();

    // Number of Laps to play
    public static int OPPONENTS_COUNT = 1;
    public static int lapSelection = 3;
}
