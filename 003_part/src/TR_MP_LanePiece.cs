/*
 * Controls a track piece during multiplayer track building. On start it snaps the piece onto a
 * staggered grid, finds the shared "AngleCalculator" helper and the TR_Trackbuilding controller,
 * and sets up the spectator circle. While it is the local player's turn, dragging moves the piece
 * and snaps each position. PositionNormalization sends each new snapped position to
 * TR_MultiplayerController and recolours the piece's red or yellow marker after checking nearby
 * "gridLanePiece" colliders. On release, if the controller accepts the placement, a fix request
 * with x, z and yaw is sent. All validation uses an overlap sphere sized by the piece's own
 * SphereCollider.
 */
using UnityEngine;
using Photon.Pun;

/*
 * This script defines the behaviour of a propoerly placed track-piece
 * for the game mode "Multiplayer".
 */

public class TR_MP_LanePiece : MonoBehaviour
{
    public bool flag;
    /// <summary>
    /// Screen position captured on mouse down; its z is reused during the drag so the cursor maps
    /// to the same depth.
    /// </summary>
    private Vector3 screenPos;
    /// <summary>
    /// World offset between piece and cursor at grab time, so the piece does not jump to the
    /// cursor.
    /// </summary>
    private Vector3 offset;
    private Vector3 currentScreenPos, currentPos;

    public bool change_in_position;


    /// <summary>
    /// Last position PositionNormalization snapped; snapping is skipped while the position is
    /// unchanged.
    /// </summary>
    Vector3 LastChangedPosition;

    /// <summary>
    /// Last position sent over the network, which keeps identical positions from being sent twice.
    /// </summary>
    Vector3 LastSanppedPos;
    /// <summary>
    /// One helper object shared by all pieces; LookAt on it yields the direction angle to a fixed
    /// piece.
    /// </summary>
    GameObject angleObj;
    /// <summary>
    /// Result of the last validateLanePiece or validateSectorPiece run.
    /// </summary>
    bool isValid;

    TR_Trackbuilding controller;

    public GameObject spectatorCircle;

    [SerializeField] bool isSpectator;

    // Start is called before the first frame update
    void Start()
    {
        flag = true;
        LastSanppedPos = transform.position;
        // The helper is created only if no object with that name exists yet.
        if (GameObject.Find("AngleCalculator") == null)
        {
            angleObj = new GameObject("AngleCalculator");
        }
        else
        {
            angleObj = GameObject.Find("AngleCalculator");
        }
        // Snaps the start position at height 0.02.
        transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
        LastChangedPosition = transform.position;
        angleObj.transform.position = transform.position;
        // Requires an object named "Scripts" carrying TR_Trackbuilding; otherwise this throws and
        // Start stops here.
        controller = GameObject.Find("Scripts").GetComponent<TR_Trackbuilding>();
        PositionNormalization();

        // The spectator circle is taken to be the last child.
        spectatorCircle = transform.GetChild(transform.childCount - 1).gameObject;

        // Its first child is shown to players and hidden in spectator mode.
        if (GPE_Interface.isSpectatorMode)
        {
            spectatorCircle.transform.GetChild(0).gameObject.SetActive(false);
        }
        else
        {
            spectatorCircle.transform.GetChild(0).gameObject.SetActive(true);
        }

        spectatorCircle.SetActive(true);
    }

    /// <summary>
    /// Floors x and z to multiples of their steps; rows whose z index is even shift x by half a
    /// step, giving staggered rows. Example: (0.05, ?, 0.04) gives x = 2 * 0.01792 = 0.03584 and z
    /// = 2 * 0.01554489 = 0.03108978; the row index 2 is even, so x becomes 0.0448. y is always
    /// 0.02.
    /// </summary>
    Vector3 snapPosition(Vector3 position, float xStep, float zStep)
    {
        float x = Mathf.Floor(position.x / xStep) * xStep;
        float z = Mathf.Floor(position.z / zStep) * zStep;
        // Round absorbs float error in z / zStep after the floor-and-multiply.
        if (Mathf.Round(z / zStep) % 2 == 0)
        {
            x += xStep / 2;
        }
        return new Vector3(x, 0.02f, z);
    }

    /// <summary>
    /// Same staggered snap, with the caller choosing y.
    /// </summary>
    Vector3 snapPosition(Vector3 position, float xStep, float zStep, float y)
    {
        float x = Mathf.Floor(position.x / xStep) * xStep;
        float z = Mathf.Floor(position.z / zStep) * zStep;
        if (Mathf.Round(z / zStep) % 2 == 0)
        {
            x += xStep / 2;
        }
        return new Vector3(x, y, z);
    }

    void OnMouseDown()
    {
        // Ignored unless it is the local player's turn and the component is enabled.
        if (!TR_MultiplayerController.self.isMyTurn() || !this.enabled)
        {
            return;
        }
        // Pieces with these pit names never start a drag.
        if (gameObject.name == "pit_piece2" || gameObject.name == "pitPiece(Clone)")
        {
            return;
        }
        screenPos = Camera.main.WorldToScreenPoint(transform.position);
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
    }

    void OnMouseDrag()
    {
        if (!TR_MultiplayerController.self.isMyTurn() || !this.enabled)
        {
            return;
        }
        if (gameObject.name == "pit_piece2" || gameObject.name == "pitPiece(Clone)")
        {
            return;
        }
        Vector3 curScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);
        // Projects the cursor back to the grab depth and re-applies the grab offset before
        // snapping.
        Vector3 newPos = Camera.main.ScreenToWorldPoint(curScreenPos) + offset;
        newPos = snapPosition(newPos, 0.01792f, 0.01554489f);
        this.transform.position = newPos;
        PositionNormalization();
    }

    void OnMouseUp()
    {
        if (!TR_MultiplayerController.self.isMyTurn() || !this.enabled)
        {
            return;
        }
        // The pit-name check is absent here, so pit pieces still reach PlaceTrackPiece on release.
        if (controller.PlaceTrackPiece())
        {
            TR_MultiplayerController.self.SendFixRequest(gameObject.transform.position.x,
                gameObject.transform.position.z,
                gameObject.transform.eulerAngles.y);
        }
    }

    /// <summary>
    /// Tints the renderer material under each direct child except the listed names; the names are
    /// checked only on direct children. Reading .material gives each renderer its own material
    /// instance.
    /// </summary>
    void changeColor(GameObject obj, Color color)
    {
        foreach (Transform child in obj.transform)
        {
            if (child.name == "gafTile"
                || child.name == "Carport00"
                || child.name == "Carport01"
                || child.name == "Carport02"
                || child.name == "Carport03"
                || child.name == "Carport04"
                || child.name == "Carport05")
            {
                continue;
            }
            foreach (MeshFilter meshFilter in child.GetComponentsInChildren<MeshFilter>())
            {
                meshFilter.GetComponent<Renderer>().material.color = color;
            }
        }
    }

    void changeColorToRed()
    {
        // If any marker child is missing, Find returns null, the exception is swallowed, and the
        // remaining markers are left as they were.
        try
        {
            transform.Find("red").gameObject.SetActive(true);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(false);
        }
        catch (System.Exception)
        {
        }
    }

    void changeColorToYellow()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(true);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Snaps only when the position changed since the last call, sends only when the snapped result
    /// differs from the last one sent, and then always re-validates. Any exception is swallowed, so
    /// a failing send or check does not break dragging.
    /// </summary>
    public void PositionNormalization()
    {
        try
        {
            angleObj.transform.position = transform.position;
            if (LastChangedPosition != transform.position)
            {
                transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
                LastChangedPosition = transform.position;
                if (LastSanppedPos != transform.position)
                {
                    TR_MultiplayerController.self.SendTrackPiecePosition(transform.position.x,
                        transform.position.z,
                        transform.eulerAngles.y);
                    LastSanppedPos = transform.position;
                }
            }
            validateTrackPiece();
        }
        catch (System.Exception)
        {
        }
    }

    void changeColorToGreen()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(true);
            transform.Find("yellow").gameObject.SetActive(false);
        }
        catch (System.Exception)
        {
        }
    }

    public void resetColor()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(false);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Checks the overlap results in order: an "outerTile" tile gives false and a "trackArea"
    /// collider gives true, whichever comes first. With neither present the result is false.
    /// </summary>
    bool isValidPitPiece()
    {
        bool valid = false;
        SphereCollider CheckSphere = (SphereCollider)gameObject.GetComponent("SphereCollider");
        Collider[] objectCol = Physics.OverlapSphere(this.transform.position, CheckSphere.radius);
        foreach (Collider Col in objectCol)
        {
            if (Col.name == "tile" && Col.transform.parent.name == "outerTile")
            {
                valid = false;
                break;
            }
            if (Col.name == "trackArea")
            {
                valid = true;
                break;
            }
        }
        return valid;
    }

    /// <summary>
    /// Valid when some "gridLanePiece" collider, rounded to x multiples of 0.00896 (half the x
    /// step, so both row offsets fit) and z multiples of the z step, equals this exact position.
    /// Valid shows yellow and invalid shows red; pit pieces are left uncoloured.
    /// </summary>
    public void validateTrackPiece()
    {
        SphereCollider CheckSphere = (SphereCollider)gameObject.GetComponent("SphereCollider");
        Collider[] objectCol = Physics.OverlapSphere(this.transform.position, CheckSphere.radius);
        bool valid = false;
        foreach (Collider Col in objectCol)
        {
            if (Col.tag != "gridLanePiece")
            {
                continue;
            }
            Vector3 position = new Vector3(
                Mathf.Round(Col.transform.position.x / 0.00896f) * 0.00896f,
                transform.position.y,
                Mathf.Round(Col.transform.position.z / 0.01554489f) * 0.01554489f
            );
            if (transform.position == position)
            {
                valid = true;
            }
        }
        if (transform.name != "pitPiece(Clone)")
        {
            if (!valid)
            {
                changeColorToRed();
            }
            else
            {
                changeColorToYellow();
            }
        }
    }

    /// <summary>
    /// Each collider can overwrite isValid, so the last one that decides wins, except that
    /// "FixedOld" ends the loop as invalid. Touching a fixed sector piece hands the whole check to
    /// validateSectorPiece. A valid result hides all markers and an invalid one shows red.
    /// </summary>
    void validateLanePiece()
    {
        SphereCollider CheckSphere = GetComponent<SphereCollider>();
        Collider[] objectCol = Physics.OverlapSphere(this.transform.position, CheckSphere.radius);
        isValid = false;
        foreach (Collider Col in objectCol)
        {
            GameObject objectColObject = Col.gameObject;
            if (objectColObject.name == "tile" && objectColObject.transform.parent.name == "normalTile")
            {
                isValid = true;
            }
            if (objectColObject.tag == "FixedOld")
            {
                isValid = false;
                break;
            }
            if (objectColObject.tag == "Fixed")
            {
                if (objectColObject.name == "sectorPiece2(Clone)")
                {
                    validateSectorPiece();
                    return;
                }
                Vector2 dotPos = new Vector2(objectColObject.transform.position.x, objectColObject.transform.position.z);
                Vector2 curTrackPos = new Vector2(transform.position.x, transform.position.z);
                float dist = Vector3.Distance(dotPos, curTrackPos);
                // A fixed piece at exactly the same spot leaves the earlier result unchanged.
                if (dist != 0)
                {
                    angleObj.transform.LookAt(objectColObject.transform.position);
                    // Rounded yaw in 0..360 from this piece toward the fixed piece.
                    float curAngle = Mathf.Round(angleObj.transform.eulerAngles.y);
                    // additional valid points for straight lane pieces
                    if (dist <= 0.05382685f && dist >= 0.05375995f)
                    {
                        // In this distance band only multiples of 30 degrees pass; for example,
                        // 120 passes and 125 does not.
                        if (curAngle % 30 == 0)
                        {
                            isValid = true;
                        }
                    }
                    else if (dist <= 0.04748765f && dist >= 0.04742025f)
                    {
                        //sector piece for 2 player
                        if (transform.name == "sectorPiece2(Clone)" &&
                        curAngle != 349f &&
                        curAngle != 169 &&
                        curAngle != 191f &&
                        curAngle != 11f)
                        {
                            isValid = false;
                        }
                        else if (curAngle == 349f ||
                        curAngle == 169 ||
                        curAngle == 191f ||
                        curAngle == 131f ||
                        curAngle == 229f ||
                        curAngle == 49f ||
                        curAngle == 311f ||
                        curAngle == 109f ||
                        curAngle == 71f ||
                        curAngle == 251f ||
                        curAngle == 289f ||
                        curAngle == 11f)
                        {
                            isValid = true;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                }
            }
        }
        if (!isValid)
        {
            changeColorToRed();
        }
        else
        {
            resetColor();
        }
    }

    /// <summary>
    /// Applies the same distance bands and angle lists against every "Fixed" collider, each
    /// overwriting the result, and logs each distance and angle. After the band check, 71, 79 or 90
    /// degrees always gives invalid, even though 71 is in the accepted list.
    /// </summary>
    void validateSectorPiece()
    {
        SphereCollider CheckSphere = GetComponent<SphereCollider>();
        Collider[] objectCol = Physics.OverlapSphere(this.transform.position, CheckSphere.radius);
        isValid = false;
        foreach (Collider Col in objectCol)
        {
            GameObject objectColObject = Col.gameObject;
            if (objectColObject.tag == "Fixed")
            {
                Vector2 dotPos = new Vector2(objectColObject.transform.position.x, objectColObject.transform.position.z);
                Vector2 curTrackPos = new Vector2(transform.position.x, transform.position.z);
                float dist = Vector3.Distance(dotPos, curTrackPos);
                angleObj.transform.LookAt(objectColObject.transform.position);
                float curAngle = Mathf.Round(angleObj.transform.eulerAngles.y);
                Debug.Log("Dist : " + dist + " ==== Angle : " + curAngle);
                if (dist <= 0.05382685f && dist >= 0.05375995f)
                {
                    if (curAngle % 30 == 0)
                    {
                        isValid = true;
                    }
                }
                else if (dist <= 0.04748765f && dist >= 0.04742025f)
                {
                    if (curAngle == 349f ||
                    curAngle == 169 ||
                    curAngle == 191f ||
                    curAngle == 131f ||
                    curAngle == 229f ||
                    curAngle == 49f ||
                    curAngle == 311f ||
                    curAngle == 109f ||
                    curAngle == 71f ||
                    curAngle == 251f ||
                    curAngle == 289f ||
                    curAngle == 11f)
                    {
                        isValid = true;
                    }
                }
                else
                {
                    isValid = false;
                }

                //Wrong Piece Placments
                if (curAngle == 71f ||
                    curAngle == 90 ||
                    curAngle == 79f)
                {
                    isValid = false;
                }
            }
        }
        if (!isValid)
        {
            changeColorToRed();
        }
        else
        {
            resetColor();
        }
    }

    float offsetAngle(float angle, float offset)
    {
        // Wraps the sum with C# %, which keeps the sign: 350 + 20 gives 10, but -30 + 10 stays
        // -20.
        return (angle + offset) % 360;
    }
}
