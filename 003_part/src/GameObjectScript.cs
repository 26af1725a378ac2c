/*
 * Lets a track piece be dragged with the mouse across a staggered grid and shows whether its spot
 * is valid by switching marker children on or off. Start snaps the piece to the grid, finds or
 * creates a shared helper object for measuring angles, and caches the TrackBuildingController.
 * OnMouseDown stores where the cursor grabbed the piece, and OnMouseDrag moves and snaps it before
 * calling PositionNormalization, which runs validateTrackPiece. validateLanePiece and
 * validateSectorPiece test the distance and bearing to nearby "Fixed" objects. Dragging happens
 * only while TrackBuildingController.turn is 1 and the component is enabled.
 */
using UnityEngine;
using System;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Pun;

public class GameObjectScript : MonoBehaviour
{
    public bool flag;

    Vector3 screenPos;
    Vector3 offset;
    Vector3 currentScreenPos;
    Vector3 currentPos;

    public bool change_in_position = false;
    /// <summary>
    /// The last snapped position; PositionNormalization snaps again only when the transform has
    /// moved away from it.
    /// </summary>
    private Vector3 LastChangedPosition;
    /// <summary>
    /// A helper object named "AngleCalculator" that every instance finds by name and shares. It is
    /// moved onto a piece and turned with LookAt to read the bearing to a neighbour.
    /// </summary>
    private GameObject angleObj;
    /// <summary>
    /// The result of the last lane or sector check; validateSectorPiece overwrites it when
    /// validateLanePiece hands off to it.
    /// </summary>
    private bool isValid;

    private TrackBuildingController controller;

    // Use this for initialization
    void Start()
    {
        flag = true;
        LastChangedPosition = transform.position;
        // Reusing an existing helper keeps the scene to one AngleCalculator however many pieces
        // start.
        if (GameObject.Find("AngleCalculator") == null)
        {
            angleObj = new GameObject("AngleCalculator");
        }
        else
        {
            angleObj = GameObject.Find("AngleCalculator");
        }
        transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
        // Needs an object named "Scripts" that carries a TrackBuildingController; without it, Find
        // returns null and GetComponent throws.
        controller = GameObject.Find("Scripts").GetComponent<TrackBuildingController>();
    }

    /// <summary>
    /// Floors x to a column, rounds z to the nearest row and fixes y at 0.02; even rows shift x by
    /// half a step to form a staggered grid. Example: x 0.05, z 0.031 gives column 2 (0.03584) and
    /// row 2 (0.03109); the row is even, so x becomes 0.0448.
    /// </summary>
    Vector3 snapPosition(Vector3 position, float xStep, float zStep)
    {
        float xCoord = Mathf.Floor(position.x / xStep) * xStep;
        float zCoord = Mathf.Round(position.z / zStep) * zStep;
        if(Mathf.Round(zCoord/zStep) % 2 == 0)
        {
            xCoord += xStep/2f;
        }
        return new Vector3 (xCoord, 0.02f, zCoord);
    }

    /// <summary>
    /// Unlike the overload above, this floors z and takes y as an argument, so the same input can
    /// snap to a lower row.
    /// </summary>
    Vector3 snapPosition(Vector3 position, float xStep, float zStep, float y)
    {
        float xCoord = Mathf.Floor(position.x / xStep) * xStep;
        float zCoord = Mathf.Floor(position.z / zStep) * zStep;
        if (Mathf.Round(zCoord / zStep) % 2 == 0)
        {
            xCoord += xStep / 2f;
        }
        return new Vector3(xCoord, y, zCoord);
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnMouseDown()
    {
        // Pieces with these pit names ignore dragging, as does every piece whenever the turn is
        // not 1.
        if (this.name == "pit_piece2" || this.name == "pitPiece(Clone)" || TrackBuildingController.turn != 1 || !this.enabled)
        {
            return;
        }
        screenPos = Camera.main.WorldToScreenPoint(transform.position);
        // The offset keeps the grab point under the cursor so the piece does not jump. screenPos.z
        // supplies the depth for converting the cursor back to world space.
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
    }

    void OnMouseDrag()
    {
        if (this.name == "pit_piece2" || this.name == "pitPiece(Clone)" || TrackBuildingController.turn != 1 || !this.enabled)
        {
            return;
        }
        // These locals hide the fields of the same name, so the fields keep their old values.
        Vector3 currentScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);
        Vector3 currentPos = Camera.main.ScreenToWorldPoint(currentScreenPos) + offset;
        // Snapping on every drag event makes the piece move in whole grid steps.
        currentPos = snapPosition(currentPos, 0.01792f, 0.01554489f);
        transform.position = currentPos;
        PositionNormalization();
    }

    void OnMouseUp()
    {
        // There is no pit-name check here, so pit pieces are still snapped on release during turn
        // 1.
        if (TrackBuildingController.turn != 1 || !this.enabled)
        {
            return;
        }
        transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
    }

    public void PositionNormalization()
    {
        // Moves the helper onto this piece before any check uses it as the origin for LookAt.
        angleObj.transform.position = this.transform.position;
        if (LastChangedPosition != transform.position)
        {
            transform.position = snapPosition(transform.position, 0.01792f, 0.01554489f);
            LastChangedPosition = transform.position;
        }
        validateTrackPiece();
    }

    /// <summary>
    /// Tints every mesh under each direct child except the named tile and carport children. Reading
    /// Renderer.material makes a separate material instance for each renderer.
    /// </summary>
    void changeColor(GameObject obj, Color color)
    {
        foreach (Transform child in obj.transform)
        {
            if (child.name == "gafTile" || child.name == "Carport00" || child.name == "Carport01" || child.name == "Carport02" || child.name == "Carport03" || child.name == "Carport04" || child.name == "Carport05")
            {
                continue;
            }
            foreach (MeshFilter mr in child.GetComponentsInChildren<MeshFilter>())
            {
                mr.GetComponent<Renderer>().material.color = color;
            }
        }
    }

    /// <summary>
    /// Expects children named "red", "green" and "yellow". If one is missing, the exception is
    /// swallowed and the SetActive calls made before it still apply.
    /// </summary>
    void changeColorToRed()
    {
        try{
            transform.Find("red").gameObject.SetActive(true);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(false);
        }catch(Exception){}
    }

    void changeColorToYellow()
    {
        try{
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(true);
        }catch(Exception){}
    }

    void changeColorToGreen()
    {
        try{
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(true);
            transform.Find("yellow").gameObject.SetActive(false);
        }catch(Exception){}
    }

    void resetColor()
    {
        try{
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
            transform.Find("yellow").gameObject.SetActive(false);
        }catch(Exception){}
    }

    /// <summary>
    /// The first deciding collider wins: an outer tile gives false and a trackArea gives true. When
    /// neither is found, the result is false.
    /// </summary>
    bool isValidPitPiece()
    {
        bool valid = false;
        SphereCollider sphereCollider = transform.gameObject.GetComponent("SphereCollider") as SphereCollider;
        Collider[] colliders = Physics.OverlapSphere(transform.position, sphereCollider.radius);
        foreach (Collider c in colliders)
        {
            if(c.name == "tile" && c.transform.parent.name == "outerTile"){
                valid = false;
                break;
            }
            if(c.name == "trackArea"){
                valid = true;
                break;
            }
        }
        return valid;
    }

    void validateTrackPiece()
    {

        bool validLane = false;
        // The piece counts as on a lane when it lies within 0.015 on both x and z of any object
        // tagged "gridLanePiece".
        GameObject[] piecesArray = GameObject.FindGameObjectsWithTag("gridLanePiece");
        foreach(GameObject lane in piecesArray)
        {
            if(Mathf.Abs(lane.transform.position.x - transform.position.x) < 0.015f && Mathf.Abs(transform.position.z - lane.transform.position.z) < 0.015f)
            {
                validLane = true;
                break;
            }
        }
        // A piece named "pitPiece(Clone)" gets no marker change; any other piece shows yellow on a
        // lane and red off one.
        if (transform.name != "pitPiece(Clone)")
        {
            if (!validLane)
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
    /// Later colliders overwrite isValid, so the last deciding one sets the result. A "FixedOld"
    /// object forces false and stops the loop. A sector neighbour hands the whole check, including
    /// the marker colours, to validateSectorPiece.
    /// </summary>
    void validateLanePiece()
    {

        SphereCollider sphereCollider = transform.GetComponent<SphereCollider>();
        Collider[] colliders = Physics.OverlapSphere(transform.position, sphereCollider.radius);
        isValid = false;
        foreach (Collider c in colliders)
        {
            GameObject childObject = c.gameObject;
                    if(childObject.name == "tile" && childObject.transform.parent.name == "normalTile"){
                        isValid = true;
                    }
                    if (childObject.tag == "FixedOld")
            {
                isValid = false;
                break;
            }
            if (childObject.tag != "Fixed")
            {
                continue;
            }
            if(childObject.name == "sectorPiece2(Clone)")
            {
                validateSectorPiece();
                return;

            }


            Vector2 point1 = new Vector2(childObject.transform.position.x, childObject.transform.position.z);
            Vector2 point2 = new Vector2(transform.position.x, transform.position.z);
            // The Vector2 arguments become Vector3 values with z set to 0, so this is the distance
            // across the ground plane (x and z).
            float dist = Vector3.Distance(point1, point2);
            // A zero distance, such as this piece's own collider, is skipped so that LookAt gets
            // no direction of zero length.
            if (dist == 0)
            {
                continue;
            }
            angleObj.transform.LookAt(childObject.transform.position);
            // eulerAngles.y is a yaw from 0 to 360; rounding it to whole degrees lets the exact
            // comparisons below work.
            float angle = Mathf.Round(angleObj.transform.eulerAngles.y);

            // A straight neighbour about 0.0538 away must sit at a multiple of 30 degrees; for
            // example 120 passes and 125 fails.
            if (dist <= 0.05382685f && dist >= 0.05375995f) //straight pieces
            {
                if (angle % 30 == 0)  //30 is angle circle / 12
                {
                    isValid = true;
                }
            }
            else if (dist <= 0.04748765f && dist >= 0.04742025f) //curve pieces
            {
                // When this piece is itself a sector piece, a curve neighbour passes only at four
                // of the twelve listed bearings.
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
                // A Fixed neighbour at any other distance sets the result back to false.
                isValid = false;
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
    /// Works like the lane check but does not skip zero distances and has no "FixedOld" or tile
    /// rules.
    /// </summary>
    void validateSectorPiece()
    {
        SphereCollider sphereCollider = transform.GetComponent<SphereCollider>();
        Collider[] colliders = Physics.OverlapSphere(transform.position, sphereCollider.radius);
        isValid = false;
        foreach (Collider c in colliders)
        {
            GameObject childObject = c.gameObject;
            if (childObject.tag != "Fixed")
            {
                continue;
            }
            Vector2 point1 = new Vector2(childObject.transform.position.x, childObject.transform.position.z);
            Vector2 point2 = new Vector2(transform.position.x, transform.position.z);
            float dist = Vector3.Distance(point1, point2);
            angleObj.transform.LookAt(childObject.transform.position);
            float angle = Mathf.Round(angleObj.transform.eulerAngles.y);
            // Writes each neighbour's distance and bearing to the console.
            print("Dist : " + dist.ToString() + " ==== Angle : " + angle.ToString());
            if (dist <= 0.05382685f && dist >= 0.05375995f) //straight pieces
            {
                if (angle % 30 == 0)  //30 is angle circle / 12
                {
                    isValid = true;
                }
            }
            else if (dist <= 0.04748765f && dist >= 0.04742025f) //curve pieces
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
            // This runs after the distance tests, so bearings 71, 79 and 90 always fail; a
            // straight neighbour at 90 degrees is rejected here.
            if (angle == 71 || angle == 90 || angle == 79)
            {
                isValid = false;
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
    /// C#'s % keeps the sign of the sum, so a negative total stays negative; for example, (10 +
    /// -30) % 360 gives -20.
    /// </summary>
    float offsetAngle(float angle, float offset){
        return (angle + offset) % 360;
    }
}
