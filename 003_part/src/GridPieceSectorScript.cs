/*
 * Does the same cell bookkeeping as GridPieceScript, but for sector pieces. At level 7, Check adds
 * a trigger sphere. On contact with a waypoint, the owning track piece's number is read, and piece
 * 0 at level 6 or 7 is passed to TrackBuildingController.self.LastPeiceCheck in every scene,
 * including 22. isValidLanePiece accepts only locked neighbours at corner spacing, and rejects
 * blocking tags, old fixed pieces and the garage.
 */
using System;
using UnityEngine;


public class GridPieceSectorScript : MonoBehaviour
{
    public bool flag;
    private Vector3 screenPos;
    private Vector3 offset;
    private Vector3 currentScreenPos;
    private Vector3 currentPos;
    public bool change_in_position;
    private Vector3 LastChangedPosition;
    private bool isValid;
    private GameObject movingObject;
    [SerializeField] SphereCollider tempSC;
    /// <summary>
    /// Set from Communication.InfoControl.sceneIndex. A value of 22 selects GPE_TrackPieceSettings
    /// instead of TrackPieceSettings.
    /// </summary>
    [SerializeField] private int sceneID;
    // Start is called before the first frame update
    void Start()
    {
        sceneID = Communication.InfoControl.sceneIndex;
        flag = true;
        LastChangedPosition = transform.position;
        movingObject = GameObject.FindGameObjectWithTag("Moveable");
        if (Communication.InfoControl.DS_LVL == 7)
        {
            Invoke("Check", 0.1f);
        }
    }
    public void Check()
    {
        tempSC = this.gameObject.AddComponent<SphereCollider>();
        tempSC.isTrigger = true;
        tempSC.radius = 0.03f;
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "wp")
        {
            // Climbs from the waypoint to its track piece: three parents up, plus one more if that
            // object's name contains "Startfield".
            Transform trackGO = other.transform.parent.parent.parent;
            if (trackGO.name.Contains("Startfield"))
            {
                trackGO = trackGO.parent;
            }
            Debug.Log("trackGO: " + trackGO.name);
            int x;
            if (sceneID == 22)
            {
                x = trackGO.GetComponent<GPE_TrackPieceSettings>().pieceNumber;
            }
            else
            {
                x = trackGO.GetComponent<TrackPieceSettings>().pieceNumber;
            }
            Debug.Log(trackGO.name + ", PieceNumber: " + x);

            if (trackGO != null)
            {
                Debug.Log("collided FixedOld: " + x);
                if (x == 0)
                {
                    Debug.Log("Found Last Token");
                    if (Communication.InfoControl.DS_LVL == 6 || Communication.InfoControl.DS_LVL == 7)
                    {
                        TrackBuildingController.self.LastPeiceCheck(this.gameObject);
                    }
                }
            }
        }
        // Removes the sphere added by Check after any trigger contact, whatever the other
        // collider's tag.
        Destroy(tempSC);
    }
    public bool isValidLanePiece()
    {
        bool valid = false;
        if (movingObject == null)
        {
            movingObject = GameObject.FindGameObjectWithTag("Moveable");
        }
        // When the dragged piece is a sector piece, outer tiles or pit tiles within 2.5 times the
        // sphere radius only log an angle. Unlike GridPieceScript, waypoints are not checked here.
        if (movingObject.name == "sectorPiece2(Clone)")
        {
            Collider[] wpHit = Physics.OverlapSphere(this.transform.position, this.gameObject.GetComponent<SphereCollider>().radius * 2.5f);
            GameObject checker = new GameObject("Temp Angle Calculator");
            checker.transform.position = transform.position;
            foreach (Collider col in wpHit)
            {
                if ((col.name == "tile" && col.transform.parent.name == "outerTile") || (col.name == "tile" && col.transform.parent.parent.name == "pit_piece2(Clone"))
                {
                    checker.transform.LookAt(col.transform.position);
                    Debug.Log("Angle Calc: " + checker.transform.eulerAngles.y + ", " + movingObject.transform.eulerAngles.y);
                    valid = false;
                    break;
                }
            }
            Destroy(checker);
        }
        // This object must carry a SphereCollider, and its radius sets how far neighbours are
        // searched.
        SphereCollider thisSC = this.transform.GetComponent<SphereCollider>();
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, thisSC.radius);
        // Collider order matters. Blocking tags, outer tiles, "FixedOld" and the garage end the
        // scan with false. A locked piece at corner spacing with a listed angle sets valid true,
        // and one at any other spacing resets it to false.
        foreach (Collider pieces in hitColliders)//Do a distance check to nearby pieces
        {
            GameObject otherPiece = pieces.gameObject;
            if (otherPiece.tag == "upgradelap" || otherPiece.tag == "allowlap" || otherPiece.tag == "blockedCell" || (pieces.name == "tile" && pieces.transform.parent.name == "outerTile"))
            {
                valid = false;
                break;
            }
            else if (otherPiece.tag == "FixedOld" || otherPiece.name == "garage")
            {
                valid = false;
                break;
            }
            else
            {
                if (otherPiece.tag == "Fixed")//only care if the other pieces are locked in
                {
                    var otherPos = new Vector2(otherPiece.transform.position.x, otherPiece.transform.position.z);
                    var myPos = new Vector2(this.transform.position.x, this.transform.position.z);
                    // The Vector2 values widen to Vector3 with z set to 0, giving the x-z distance
                    // between the two positions.
                    float distance = Vector3.Distance(otherPos, myPos);
                    if (distance != 0)
                    {
                        Vector3 direction = pieces.transform.position - transform.position;
                        Vector3 dir2 = transform.forward;
                        float angle = Vector3.Angle(direction, dir2);
                        angle = Mathf.Round(angle);
                        // Only corner spacing, about 0.0475 units, passes, and only at one of the
                        // listed rounded angles. For example, a distance of 0.04745 with angle 49
                        // sets valid true, while angle 50 at that distance leaves it unchanged.
                        if (distance <= .04748765f && distance >= .04742f) //corners
                        {
                            if (angle == 349 || angle == 169 || angle == 191 || angle == 131 || angle == 229 || angle == 49 || angle == 311 || angle == 109 || angle == 71 || angle == 251 || angle == 289 || angle == 11)
                            {
                                valid = true;
                                continue;
                            }
                        }
                        else
                        {
                            // Straight spacing, which GridPieceScript accepts, counts as invalid
                            // here.
                            valid = false;
                        }
                        if (otherPiece.tag == "gridLanePiece")
                        {
                            valid = true;
                            continue;
                        }
                    }
                }
            }
        }
        return valid;
    }
}
