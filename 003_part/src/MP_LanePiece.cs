/*
 * Lets the player whose turn it is drag a lane piece over a grid of staggered rows, where every
 * even row is shifted half a column. Mouse down records the grab offset. Each drag step snaps the
 * piece to a cell and calls PositionNormalization. PositionNormalization sends the position to the
 * other players when the cell changes, then reruns validateTrackPiece to show a red or yellow
 * marker. Mouse up asks MultiplayerTrackBuildingController to place the piece and, if it accepts,
 * sends a fix request. Every piece shares one scene object named AngleCalculator, which the
 * validators move onto the piece and aim with LookAt to measure yaw. Start must run before the
 * mouse handlers, since it sets up that helper and the controller reference.
 */
using System;
using UnityEngine;



public class MP_LanePiece : MonoBehaviour
{		
	public bool flag;
    /// <summary>
    /// Screen-space position of the piece captured on mouse down; its z (camera depth) is reused
    /// during the drag so the cursor maps onto the same depth plane.
    /// </summary>
    private Vector3 screenPos;
    /// <summary>
    /// World-space gap between the piece and the cursor's world point at mouse down, added back
    /// while dragging so the piece does not jump to the cursor.
    /// </summary>
    private Vector3 offset;

    private Vector3 currentScreenPos;
    private Vector3 currentPos;
    public bool change_in_position;
    /// <summary>
    /// Position after the most recent snap in PositionNormalization, compared with the current
    /// position to decide whether a new snap is needed.
    /// </summary>
    private Vector3 LastChangedPosition;
    /// <summary>
    /// Last position sent to the other players; it starts as the unsnapped spawn position.
    /// </summary>
    private Vector3 LastSanppedPos;
    /// <summary>
    /// Helper named AngleCalculator, created by the first piece to start and found by name by later
    /// ones, so all pieces share and move the same object.
    /// </summary>
    private GameObject angleObj;
    
    /// <summary>
    /// Result of the last validateLanePiece or validateSectorPiece pass.
    /// </summary>
    private bool isValid;

    private MultiplayerTrackBuildingController controller;
    /// <summary>
    /// Reassigned in Start to the last child of this piece, replacing any inspector value.
    /// </summary>
    public GameObject spectatorCircle;

    [SerializeField] private bool isSpectator;

    private void Start()
    {
          flag = true;
          LastSanppedPos = transform.position;
          // Find returns null when no active AngleCalculator exists, in which case a new one is
          // created.
          if (GameObject.Find("AngleCalculator") == null)
        {
            angleObj = new GameObject("AngleCalculator");
        }
        else
        {
            angleObj = GameObject.Find("AngleCalculator");
        }

        //normalizing position
        transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
        // Recording the snapped position here means the PositionNormalization call below sees no
        // change, so it sends nothing and only runs validateTrackPiece.
        LastChangedPosition = transform.position;
        angleObj.transform.position = transform.position;
        // Needs a scene object named Scripts carrying MultiplayerTrackBuildingController;
        // OnMouseUp relies on this reference.
        controller = GameObject.Find("Scripts").GetComponent<MultiplayerTrackBuildingController>();
        PositionNormalization();

        spectatorCircle = transform.GetChild(transform.childCount - 1).gameObject; //spectator circle is always the last child of lane pieces
        // The circle's first child is hidden for spectators and shown for players, while the
        // circle itself is enabled either way.
        if(L9_Interface.isSpectatorMode)
		{
            spectatorCircle.transform.GetChild(0).gameObject.SetActive(false);
		}
		else
		{
            spectatorCircle.transform.GetChild(0).gameObject.SetActive(true);
        }
        spectatorCircle.SetActive(true);    //will always be turned on while building.
    }

  /// <summary>
  /// Floors x and z to the step sizes, then moves x half a step right on rows whose index is even;
  /// y is fixed at 0.02. Example with steps 0.01792 and 0.01554489: z = 0.035 gives row floor(2.25)
  /// = 2, which is even, so x = 0.05 becomes 2×0.01792 + 0.00896 = 0.0448 and z becomes 0.03108978.
  /// Row -1 gives -1 % 2 = -1, so negative odd rows also count as odd.
  /// </summary>
  private Vector3 snapPosition(Vector3 position, float xStep, float zStep)
  {
      float sx = Mathf.Floor(position.x / xStep) * xStep;
    
      float sz = Mathf.Floor(position.z / zStep) * zStep;

      // Rounding before the cast keeps a float result just below a whole row number from
      // truncating to the row beneath.
      if ((int)Mathf.Round(sz / zStep) % 2 == 0)
      {
          sx += xStep/2;
      }

      return new Vector3(sx, 0.02f, sz);
  }

  /// <summary>
  /// Same staggered snapping as the overload above, except the caller chooses the height instead of
  /// 0.02.
  /// </summary>
  private Vector3 snapPosition(Vector3 position, float xStep, float zStep, float y)
  {
      float sx = Mathf.Floor(position.x / xStep) * xStep;
    
      float sz = Mathf.Floor(position.z / zStep) * zStep;

      if ((int)Mathf.Round(sz / zStep) % 2 == 0)
      {
          sx += xStep/2;
      }
  
      return new Vector3(sx, y, sz);
  }
  // Update is called once per frame
    void Update()
    {
        
    }

    private void OnMouseDown()
    {
        // Only the player whose turn it is can start a drag, and pit pieces, recognised by these
        // two names, are never dragged.
        if (!MultiplayerController.self.isMyTurn() || !enabled)
        {
            return;
        }

        if (this.name == "pit_piece2" || this.name == "pitPiece(Clone)")
        {
            return;
        }

        screenPos = Camera.main.WorldToScreenPoint(transform.position);
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
    }

    private void OnMouseDrag()
    {
        if (!MultiplayerController.self.isMyTurn() || !enabled)
        {
            return;
        }

        if (this.name == "pit_piece2" || this.name == "pitPiece(Clone)")
        {
            return;
        }

        // Projects the cursor at the depth stored on mouse down and restores the grab offset, then
        // snaps and normalizes, so the piece moves cell by cell rather than smoothly.
        Vector3 curScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);
        Vector3 newPos = Camera.main.ScreenToWorldPoint(curScreenPos) + offset;

        newPos = snapPosition(newPos, 0.01792f, 0.01554489f);
        transform.position = newPos;
        PositionNormalization();
    }

    private void OnMouseUp()
    {
        // Unlike the drag handlers, this does not exclude pit pieces by name, so releasing one
        // still attempts placement.
        if(!MultiplayerController.self.isMyTurn() || !enabled)
		{
			return;
		}
        // Only a placement the controller accepts is broadcast, carrying the piece's x, z and yaw.
        if (controller.PlaceTrackPiece())
        {
            MultiplayerController.self.SendFixRequest(transform.position.x, transform.position.z, transform.eulerAngles.y);
        }
    }
    /// <summary>
    /// Tints every mesh under each direct child except the listed names; Unity's Renderer.material
    /// gives each renderer its own material instance, so the tint does not spread to objects
    /// sharing that material.
    /// </summary>
    private void changeColor(GameObject obj, Color color)
    {
        foreach (Transform child in obj.transform)
        {
            if (child.name == "gafTile" ||
                child.name == "Carport00" ||
                child.name == "Carport01" ||
                child.name == "Carport02" ||
                child.name == "Carport03" ||
                child.name == "Carport04" ||
                child.name == "Carport05")
                continue;
            MeshFilter[] mesh = child.GetComponentsInChildren<MeshFilter>();
            foreach (var item in mesh)
            {
                item.GetComponent<Renderer>().material.color = color;
            }
        }
    }
    /// <summary>
    /// Shows only the red marker child. If any of the three children is missing, Find returns null,
    /// the exception is swallowed, and the remaining toggles in the block are skipped.
    /// </summary>
    private void changeColorToRed()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(true);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(false);
        }
        catch (Exception e) { }
    }
    /// <summary>
    /// Shows only the yellow marker, with the same silent handling of a missing child as
    /// changeColorToRed.
    /// </summary>
    private void changeColorToYellow()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(true);
        }
        catch (Exception e) { }
    }

    /// <summary>
    /// Re-snaps only when the position changed since the last call, and sends it only when the
    /// snapped cell differs from the last one sent, so moving within one cell sends nothing.
    /// Validation runs on every call.
    /// </summary>
    public void PositionNormalization()
    {
        if (angleObj != null)
        {
            // The validators aim this helper with LookAt, so it must sit on this piece for the yaw
            // to be measured from here.
            angleObj.transform.position = transform.position;
        }
      if(LastChangedPosition != transform.position)
      {
            transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
            LastChangedPosition = transform.position;
            if (LastSanppedPos != transform.position)
            {
                MultiplayerController.self.SendTrackPiecePosition(transform.position.x, transform.position.z, transform.eulerAngles.y);
                LastSanppedPos = transform.position;
            }
        }
        validateTrackPiece();
    }
    private void changeColorToGreen()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(true);
            transform.Find("yellow").gameObject.SetActive(false);
        }
        catch (Exception e) { }
    }

    public void resetColor()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(false);
        }
        catch (Exception e) { }
    }

    /// <summary>
    /// Needs a SphereCollider on the piece, otherwise reading its radius throws. Whichever of the
    /// two cases comes first in the returned array decides; no match means invalid.
    /// </summary>
    private bool isValidPitPiece()
    {
        bool validity = false;
        SphereCollider objCollider = gameObject.GetComponent("SphereCollider") as SphereCollider;
        Collider[] hitColliders;
        hitColliders = Physics.OverlapSphere(transform.position, objCollider.radius);

        foreach (Collider collider in hitColliders)
        {
            if (collider.name == "tile" && collider.transform.parent.name == "outerTile")
            {
                validity = false;   //pit piece can't be plced off the track
                break;
            }
            else if (collider.name == "trackArea")
            {
                validity = true;    //pit piece must be placed on track suface
                break;
            }
        }
        return validity;
    }

    /// <summary>
    /// Looks for an overlapping gridLanePiece whose rounded position equals this piece's position,
    /// using Unity's Vector3 equality, which tolerates tiny float differences. A match shows yellow
    /// and no match shows red; pit pieces keep their markers unchanged.
    /// </summary>
    public void validateTrackPiece()
    {
        SphereCollider sc = gameObject.GetComponent("SphereCollider") as SphereCollider;
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, sc.radius);
        bool isOutside = false;

        foreach (var collider in hitColliders)
        {
            if (collider.tag == "gridLanePiece")
            {
                // The x rounding uses 0.00896 because odd-row centres are 2k×0.00896 and even-row
                // centres are (2k+1)×0.00896, so both row kinds land on this grid; y is copied so
                // height is ignored.
                Vector3 snappedPosition = new Vector3(Mathf.Round(collider.transform.position.x / 0.00896f) * 0.00896f, transform.position.y, Mathf.Round(collider.transform.position.z / 0.01554489f) * 0.01554489f);
                if (transform.position == snappedPosition)
                {
                    isOutside = true;
                }
            }
        }

        if (transform.name != "pitPiece(Clone)")
        {
            if (!isOutside)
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
    /// Starts invalid and becomes valid over a normal tile; each Fixed piece is then judged by its
    /// planar distance and yaw from here. A later collider can overwrite an earlier result, but
    /// FixedOld ends the loop as invalid.
    /// </summary>
    private void validateLanePiece()
    {
        SphereCollider objCollider = gameObject.GetComponent<SphereCollider>() as SphereCollider;
        Collider[] hitColliders;
        hitColliders = Physics.OverlapSphere(transform.position, objCollider.radius);
        isValid = false;

        foreach (Collider collider in hitColliders)
        {
            GameObject collidedPiece = collider.gameObject;

            if(collidedPiece.name == "tile" && collidedPiece.transform.parent.name == "normalTile")
			{
                isValid = true; //lane piece may be placed above a normal tile
			}

            if (collidedPiece.tag == "FixedOld")
            {
                isValid = false;
                break;
            }
            else if (collidedPiece.tag == "Fixed")
            {
                // Hands the pass to validateSectorPiece, which sets isValid and the marker itself,
                // so the rest here is skipped.
                if (collidedPiece.name == "sectorPiece2(Clone)")
                {
                    validateSectorPiece();
                    return;
                }
                else
                {
                    Vector2 p1 = new Vector2(collidedPiece.transform.position.x, collidedPiece.transform.position.z);
                    Vector2 p2 = new Vector2(transform.position.x, transform.position.z);
                    float dist = Vector2.Distance(p1, p2);
                    // Pieces at exactly this x and z are skipped, which also keeps LookAt from
                    // aiming at its own position.
                    if (dist != 0)
                    {
                        angleObj.transform.LookAt(collidedPiece.transform.position);
                        // Rounding to whole degrees lets the modulo and equality tests below match
                        // exactly; eulerAngles.y lies between 0 and 360.
                        float angle = Mathf.Round(angleObj.transform.eulerAngles.y);
                        // Farther distance band: valid only at yaws that are multiples of 30, such
                        // as 60 or 330 but not 45.
                        if (dist <= 0.05382685f && dist >= 0.05375995f)
                        {
                            if (angle % 30 == 0)
                            {
                                isValid = true;
                            }
                        }
                        else if (dist <= 0.04748765f && dist >= 0.04742025f)
                        {

                            // When this piece is itself a sector piece, only four of the listed
                            // yaws are accepted in this band.
                            if (transform.name == "sectorPiece2(Clone)" && angle != 349 && angle != 169 && angle != 191 && angle != 11)
                            {
                                isValid = false;
                            }
                            else if (angle == 349 ||
                                angle == 169 ||
                                angle == 191 ||
                                angle == 131 ||
                                angle == 229 ||
                                angle == 49 ||
                                angle == 311 ||
                                angle == 109 ||
                                angle == 71 ||
                                angle == 251 ||
                                angle == 289 ||
                                angle == 11)
                            {
                                isValid = true;
                            }

                        }
                        else
                        {
                            // A Fixed piece in neither band makes the placement invalid, even if
                            // an earlier collider had made it valid.
                            isValid = false;
                        }
                    }
                }
            }
        }
        // Invalid shows the red marker; valid hides every marker.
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
    /// Uses the same distance bands and yaw lists as validateLanePiece, but only Fixed pieces count
    /// and there is no zero-distance skip. The value left by the last Fixed collider decides the
    /// marker.
    /// </summary>
    private void validateSectorPiece()
    {
        SphereCollider objCollider = gameObject.GetComponent<SphereCollider>() as SphereCollider;
        Collider[] hitColliders;
        hitColliders = Physics.OverlapSphere(transform.position, objCollider.radius);
        isValid = false;

        foreach (Collider collider in hitColliders)
        {
            GameObject collidedPiece = collider.gameObject;
            if (collidedPiece.tag == "Fixed")
            {
                Vector2 p1 = new Vector2(collidedPiece.transform.position.x, collidedPiece.transform.position.z);
                Vector2 p2 = new Vector2(transform.position.x, transform.position.z);
                float dist = Vector2.Distance(p1, p2);
                // Aims the shared helper, which PositionNormalization placed on this piece, so the
                // yaw is measured from here toward the fixed piece.
                angleObj.transform.LookAt(collidedPiece.transform.position);
                float angle = Mathf.Round(angleObj.transform.eulerAngles.y);
                Debug.Log("Dist : " + dist + " ==== Angle : " + angle);

                if (dist <= 0.05382685f && dist >= 0.05375995f)
                {
                    if (angle % 30 == 0)
                    {
                        isValid = true;
                    }
                }
                else if (dist <= 0.04748765f && dist >= 0.04742025f)
                {
                    if (angle == 349 ||
                                angle == 169 ||
                                angle == 191 ||
                                angle == 131 ||
                                angle == 229 ||
                                angle == 49 ||
                                angle == 311 ||
                                angle == 109 ||
                                angle == 71 ||
                                angle == 251 ||
                                angle == 289 ||
                                angle == 11)
                    {
                        isValid = true;
                    }
                }
                else
                {
                    isValid = false;
                }

                if (angle == 71 || angle == 90 || angle == 79)//this is added to avoid +90 default rotation on L shape sector piece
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

    /// <summary>
    /// Adds the offset and wraps with %, so 350 + 20 gives 10; C#'s % keeps the sign of the sum, so
    /// -30 + 10 gives -20 rather than 340.
    /// </summary>
    private float offsetAngle(float angle, float offset)
    {
        float val = (angle + offset) % 360;
        return val;
    }
}
