/*
 * Lets a player drag a track piece across a staggered grid during their own multiplayer turn, and
 * checks whether the piece can be placed there. Each drag frame snaps the piece to the grid
 * through snapPosition, then PositionNormalization sends any new snapped position to the
 * multiplayer controller and re-runs validateTrackPiece. Validation tests what the piece's
 * SphereCollider overlaps and shows the result by switching the "red", "green" and "yellow" child
 * objects. Every piece shares one "AngleCalculator" GameObject, which the validators aim with
 * LookAt to get the heading to a neighbour. On mouse release the building controller decides
 * placement, and only on success is a fix request sent.
 */
using UnityEngine;
public class GPE_LanePiece : MonoBehaviour
{
    public bool flag;
    private Vector3 screenPos;
    private Vector3 offset;
    private Vector3 currentScreenPos;
    private Vector3 currentPos;
    public bool change_in_position;
    /// <summary>
    /// Last position PositionNormalization handled, so it does nothing extra when the piece has not
    /// moved.
    /// </summary>
    private Vector3 LastChangedPosition;
    /// <summary>
    /// Last position sent to the multiplayer controller, so an unchanged snap is never sent again.
    /// </summary>
    private Vector3 LastSanppedPos;
    /// <summary>
    /// One scene-wide helper shared by every piece, found by name or created once; it is moved and
    /// rotated on each validation.
    /// </summary>
    private GameObject angleObj;
    bool isValid;
    private GPE_MultiplayerTrackBuildingController controller;
    public GameObject spectatorCircle;
    [SerializeField] private bool isSpectator;
    void Start()
    {
        // LastSanppedPos keeps the unsnapped start position, while LastChangedPosition gets the
        // snapped one below, so the PositionNormalization call in Start neither re-snaps nor
        // sends.
        flag = true;
        LastSanppedPos = transform.position;
        if (GameObject.Find("AngleCalculator") == null)
        {
            angleObj = new GameObject("AngleCalculator");
        }
        else
        {
            angleObj = GameObject.Find("AngleCalculator");
        }
        transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
        LastChangedPosition = transform.position;
        angleObj.transform.position = transform.position;
        controller = (GameObject.Find("GPE_Scripts")).GetComponent<GPE_MultiplayerTrackBuildingController>();
        PositionNormalization();
        // The spectator circle must be the last child of the piece.
        spectatorCircle = transform.GetChild(transform.childCount - 1).gameObject;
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
    /*  start
         about: supporting functions.
    */
    private Vector3 snapPosition(Vector3 position, float xStep, float zStep)
    {
        // Rounds down to the grid cell, then shifts even rows by half a step. Example with steps
        // 0.01792 and 0.01554489: x 0.05 floors to 2 steps, 0.03584; z 0.04 floors to row 2,
        // 0.03108978; row 2 is even, so x becomes 0.0448. With z 0.02 the row is 1 and x stays
        // 0.03584. Height is fixed at 0.02.
        float xPosition = Mathf.Floor(position.x / xStep) * xStep;
        float zPosition = Mathf.Floor(position.z / zStep) * zStep;

        // Rounding before the int cast stops a float error such as 1.9999 from flipping the row
        // parity.
        if ((int)Mathf.Round(zPosition / zStep) % 2 == 0)
        {
            xPosition += xStep / 2.0f;
        }
        return new Vector3(xPosition, 0.02f, zPosition);
    }
    /// <summary>
    /// Same staggered snap, but the caller supplies the height instead of the fixed 0.02.
    /// </summary>
    private Vector3 snapPosition(Vector3 position, float xStep, float zStep, float y)
    {
        float xPosition = Mathf.Floor(position.x / xStep) * xStep;
        float zPosition = Mathf.Floor(position.z / zStep) * zStep;

        if ((int)Mathf.Round(zPosition / zStep) % 2 == 0)
        {
            xPosition += xStep / 2.0f;
        }
        return new Vector3(xPosition, y, zPosition);
    }
    private void Update()
    {
    }
    /* end supporting functions.*/
    void OnMouseDown()
    {
        // Input is ignored when it is not this client's turn or the component is disabled.
        if (!GPE_MultiplayerController.self.isMyTurn() || !this.enabled)
        {
            return;
        }
        // Pieces with these names cannot be dragged, although OnMouseUp still runs for them.
        if (this.name == "pit_piece2" || this.name == "pitPiece(Clone)")
        {
            return;
        }
        screenPos = Camera.main.WorldToScreenPoint(transform.position);
        // Keeps the grab point's offset from the piece's centre and the camera depth, so dragging
        // does not jump the piece's centre to the cursor.
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
    }
    void OnMouseDrag()
    {
        if (!GPE_MultiplayerController.self.isMyTurn() || !this.enabled)
        {
            return;
        }
        if (this.name == "pit_piece2" || this.name == "pitPiece(Clone)")
        {
            return;
        }
        // Uses the depth saved on mouse down, so the cursor maps onto the same plane on every
        // frame.
        Vector3 mousePoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(mousePoint) + offset;
        // Snapping here and again in PositionNormalization gives the same result, because a
        // snapped point floors back to itself.
        mousePosition = snapPosition(mousePosition, 0.01792f, 0.01554489f);
        transform.position = (mousePosition);
        PositionNormalization();

    }
    void OnMouseUp()
    {
        if (!GPE_MultiplayerController.self.isMyTurn() || !this.enabled)
        {
            return;
        }
        // The building controller decides whether the piece is placed, and only on success is the
        // final x, z and yaw sent.
        if (controller.PlaceTrackPiece())
        {
            GPE_MultiplayerController.self.SendFixRequest(transform.position.x, transform.position.z, transform.eulerAngles.y);
        }
    }
    /// <summary>
    /// Sets the material color on every mesh below each direct child, except the tile and carport
    /// children named here. Reading Renderer.material gives each renderer its own material
    /// instance.
    /// </summary>
    private void changeColor(GameObject obj, Color color)
    {
        foreach (Transform child in obj.transform)
        {
            if (!(child.name == "gafTile" || child.name == "Carport00" || child.name == "Carport01" || child.name == "Carport02" || child.name == "Carport03" || child.name == "Carport04" || child.name == "Carport05"))
            {
                foreach (MeshFilter filter in child.GetComponentsInChildren<MeshFilter>())
                {
                    filter.GetComponent<Renderer>().material.color = color;
                }
            }
        }
    }
    void changeColorToRed()
    {
        // A missing indicator child throws, and the exception is swallowed. Any toggles after the
        // missing child are then skipped.
        try
        {
            transform.Find("red").gameObject.SetActive(true);
            transform.Find("green").gameObject.SetActive(false
            );
            transform.Find("yellow").gameObject.SetActive(false);
        }
        catch (System.Exception e) { }
    }
    void changeColorToYellow()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false
            );
            transform.Find("yellow").gameObject.SetActive(true);
        }
        catch (System.Exception e) { }
    }
    /// <summary>
    /// Runs from Start and from every drag frame. Validation runs each time, even when nothing
    /// moved.
    /// </summary>
    public void PositionNormalization()
    {
        if (angleObj != null)
        {
            angleObj.transform.position = transform.position;
        }
        // Vector3 == is Unity's approximate equality, so tiny float drift does not count as
        // movement.
        if (LastChangedPosition != transform.position)
        {
            transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
            LastChangedPosition = transform.position;
            if (LastSanppedPos != transform.position)
            {
                // Sends the yaw with the position, so other clients see both.
                GPE_MultiplayerController.self.SendTrackPiecePosition(transform.position.x, transform.position.z, transform.eulerAngles.y);
                LastSanppedPos = transform.position;
            }
        }
        validateTrackPiece();
    }
    void changeColorToGreen()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(true);
            transform.Find("yellow").gameObject.SetActive(false);
        }
        catch (System.Exception e) { }
    }
    public void resetColor()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(false
            );
        }
        catch (System.Exception e) { }
    }
    /// <summary>
    /// The first matching collider in OverlapSphere order decides: an outer-tile "tile" gives
    /// false, "trackArea" gives true, and no match gives false.
    /// </summary>
    bool isValidPitPiece()
    {
        bool returnValue = false;
        SphereCollider colliderOfModel = (SphereCollider)transform.gameObject.GetComponent("SphereCollider");
        Vector3 center = transform.position;
        float radius = colliderOfModel.radius;
        Collider[] hitColliders = Physics.OverlapSphere(center, radius);
        foreach (var hitCollider in hitColliders)
        {
            if (hitCollider.name == "tile" && hitCollider.transform.parent.name == "outerTile")
            {
                returnValue = false;
                break;
            }
            if (hitCollider.name == "trackArea")
            {
                returnValue = true;
                break;
            }
        }
        return returnValue;
    }
    public void validateTrackPiece()
    {
        SphereCollider colliderOfModel = (SphereCollider)transform.gameObject.GetComponent("SphereCollider");
        Vector3 center = transform.position;
        float radius = colliderOfModel.radius;
        Collider[] hitColliders = Physics.OverlapSphere(center, radius);
        // Set when any grid lane piece under the sphere rounds to exactly this piece's position.
        bool tileIdenified = false;//Track Piece is on a Tile container.
        foreach (var hitCollider in hitColliders)
        {
            if (hitCollider.tag == "gridLanePiece")
            {
                // 0.00896 is half the x step used in snapPosition, so half-step-shifted rows also
                // line up. The height comes from this piece, so only x and z are compared.
                Vector3 correctLocation = new Vector3(Mathf.Round(hitCollider.transform.position.x / 0.00896f) * 0.00896f,
                                                      transform.position.y,
                                                      Mathf.Round(hitCollider.transform.position.z / 0.01554489f) * 0.01554489f);
                if (transform.position == correctLocation)
                {
                    tileIdenified = true;
                }

            }
        }
        // Pieces with this name keep their indicator state; all others turn red off-grid and
        // yellow on it.
        if (transform.name != "pitPiece(Clone)")
        {
            if (!tileIdenified)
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
    /// Validity is a flag that later colliders can overwrite, so the overlap order matters. A
    /// "normalTile" tile sets it, a "FixedOld" hit ends the loop as invalid, and "Fixed" hits are
    /// tested by distance and heading.
    /// </summary>
    void validateLanePiece()
    {
        SphereCollider colliderOfModel = transform.GetComponent<SphereCollider>();
        Vector3 center = transform.position;
        float radius = colliderOfModel.radius;
        Collider[] hitColliders = Physics.OverlapSphere(center, radius);
        isValid = false;
        foreach (var hitCollider in hitColliders)
        {
            var value = hitCollider.gameObject;
            if (value.name == "tile" && value.transform.parent.name == "normalTile")
            {
                isValid = true;
            }
            if (value.tag == "FixedOld")
            {
                isValid = false;
                break;

            }
            if (value.tag == "Fixed")
            {
                //Calculate Distance Between Two locations..
                if (value.name == "sectorPiece2(Clone)")
                {
                    validateSectorPiece();
                    // Returns without setting a color here, since validateSectorPiece sets its
                    // own.
                    return;
                }

                Vector2 location1 = new Vector2(value.transform.position.x, value.transform.position.z);
                Vector2 location2 = new Vector2(transform.position.x, transform.position.z);
                float distance;
                // The Vector2 values widen to Vector3 with z 0, so this is the distance in the
                // world x-z plane.
                distance = Vector3.Distance(location1, location2);
                // A fixed piece at the same spot is skipped and leaves the flag as it was.
                if (distance != 0)
                {
                    float angle;
                    angleObj.transform.LookAt(value.transform.position);   //Then calculate with this vector
                    // The rounded yaw, 0 to 359, of the direction from this piece to the fixed
                    // one.
                    angle = Mathf.Round(angleObj.transform.eulerAngles.y);
                    if (distance <= 0.05382685f && distance >= 0.05375995f)
                    {
                        // In the far band, only headings that are multiples of 30 pass, for
                        // example 0, 30 or 330.
                        if (angle % 30 == 0)
                        {
                            isValid = true;
                        }
                    }
                    else if (distance <= 0.04748765f && distance >= 0.04742025f)
                    {
                        // In the near band, a heading that matches neither rule leaves the flag
                        // unchanged instead of clearing it.
                        if (transform.name == "sectorPiece2(Clone)" && angle != 349 && angle != 169 && angle != 191 && angle != 11)
                        {
                            isValid = false;
                        }
                        else if (angle == 349 || angle == 169 || angle == 191 || angle == 131 || angle == 229 || angle == 49 || angle == 311 || angle == 109 || angle == 71 || angle == 251 || angle == 289 || angle == 11)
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
        if (isValid == false)//select the colour
        {
            changeColorToRed();
        }
        else
        {
            resetColor();
        }
    }
    /// <summary>
    /// Each "Fixed" neighbour overwrites the flag, so the last one in overlap order decides the
    /// color.
    /// </summary>
    void validateSectorPiece()
    {
        SphereCollider colliderOfModel = transform.GetComponent<SphereCollider>();
        Vector3 center = transform.position;
        float radius = colliderOfModel.radius;
        Collider[] hitColliders = Physics.OverlapSphere(center, radius);
        isValid = false;
        foreach (var hitCollider in hitColliders)
        {
            var value = hitCollider.gameObject;
            if (value.tag == "Fixed")
            {
                //Calculate Distance Between Two locations..

                Vector2 location1 = new Vector2(value.transform.position.x, value.transform.position.z);
                Vector2 location2 = new Vector2(transform.position.x, transform.position.z);
                float distance;
                distance = Vector3.Distance(location1, location2);
                angleObj.transform.LookAt(value.transform.position);   //Then calculate with this vector
                float angle;
                angle = Mathf.Round(angleObj.transform.eulerAngles.y);
                Debug.Log("Dist : " + distance.ToString() + " ==== Angle : " + angle.ToString());
                if (distance <= 0.05382685f && distance >= 0.05375995f)
                {
                    if (angle % 30 == 0)
                    {
                        isValid = true;
                    }
                }
                else if (distance <= 0.04748765f && distance >= 0.04742025f)
                {
                    if (angle == 349 || angle == 169 || angle == 191 || angle == 131 || angle == 229 || angle == 49 || angle == 311 || angle == 109 || angle == 71 || angle == 251 || angle == 289 || angle == 11)
                    {
                        isValid = true;
                    }
                }
                else
                {
                    isValid = false;
                }
                // Applied after the band checks, so a near-band hit at heading 71 still ends
                // invalid.
                if (angle == 71 || angle == 90 || angle == 79)
                {
                    isValid = false;
                }
            }
        }
        if (isValid == false)//select the colour
        {
            changeColorToRed();
        }
        else
        {
            resetColor();
        }
    }
    /// <summary>
    /// Adds and wraps, for example 350 plus 20 gives 10. Negative sums stay negative under C# %,
    /// for example -30 plus 10 gives -20.
    /// </summary>
    float offsetAngle(float angle, float offset)
    {
        return (angle + offset) % 360;
    }
}
