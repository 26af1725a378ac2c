/*
 * Marks a grid cell and judges whether a lane piece may be placed on it. At level 7, Start
 * schedules Check, which adds a small trigger sphere. On the first trigger contact with a
 * waypoint, the script reads the piece number of that waypoint's track piece. For piece 0, outside
 * scene 22, at level 6 or 7, it passes this cell to TrackBuildingController.self.LastPeiceCheck,
 * then removes the sphere. Separately, isValidLanePiece scans colliders within this object's
 * SphereCollider radius, looking for blocking tags or for locked pieces at straight or corner
 * spacing.
 */
using System;
using UnityEngine;


public class GridPieceScript : MonoBehaviour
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
    /// Copied from Communication.InfoControl.sceneIndex in Start. Scene 22 switches which settings
    /// component supplies piece numbers.
    /// </summary>
    [SerializeField] private int sceneID;
    // Start is called before the first frame update
    void Start()
    {
        sceneID = Communication.InfoControl.sceneIndex;
        flag = true;
        LastChangedPosition = transform.position;
        movingObject = GameObject.FindGameObjectWithTag("Moveable");
        if(Communication.InfoControl.DS_LVL == 7)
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
            // A waypoint sits three levels below its track piece, or four when that ancestor's
            // name contains "Startfield". A waypoint with fewer parents throws here.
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
            Debug.Log("collided FixedOld: " + x);
            if (x == 0)
            {
                Debug.Log("Found Last Token");
                if(sceneID != 22)
                {
                    if (Communication.InfoControl.DS_LVL == 6 || Communication.InfoControl.DS_LVL == 7)
                    {
                        TrackBuildingController.self.LastPeiceCheck(this.gameObject);
                    }
                }
            }
        }
        // Runs for every trigger contact, not only waypoints, so the sphere added by Check is
        // removed after its first contact.
        Destroy(tempSC);
    }
    public bool isValidLanePiece()
    {
        // Starts false and becomes true only through a locked neighbour at a matching spacing and
        // angle. With no such neighbour the result stays false.
        bool valid = false;
        if (movingObject == null)
        {
            movingObject = GameObject.FindGameObjectWithTag("Moveable");
        }
        // When the dragged piece is a sector piece, waypoints or outer tiles within 2.5 times the
        // sphere radius only produce an angle log and leave valid false.
        if(movingObject.name == "sectorPiece(Clone)")
        {
            Collider[] wpHit = Physics.OverlapSphere(this.transform.position, this.gameObject.GetComponent<SphereCollider>().radius * 2.5f);
            GameObject checker = new GameObject("Temp Angle Calculator");
            checker.transform.position = transform.position;
            foreach(Collider col in wpHit)
            {
                if(col.tag == "wp" || (col.name == "tile" && col.transform.parent.name == "outerTile") || (col.name == "tile" && col.transform.parent.parent.name == "pit_piece2(Clone"))
                {
                    checker.transform.LookAt(col.transform.position);
                    Debug.Log("Angle Calc: " + checker.transform.eulerAngles.y + ", " + movingObject.transform.eulerAngles.y);
                    valid = false;
                    break;
                }
            }
            Destroy(checker);
        }
        // This object must carry a SphereCollider, and its radius bounds the neighbour search.
        SphereCollider thisSC = this.transform.GetComponent<SphereCollider>();
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, thisSC.radius);
        // The result depends on collider order. A blocking tag stops the scan at once. A locked
        // piece at an unmatched spacing resets valid to false. A matched one sets it true and
        // moves on, so a later unmatched piece can still undo it.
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
                Debug.Log("Old fix or garage");
                valid = false;
                break;
            }
            else
            {
                if (otherPiece.tag == "Fixed")//only care if the other pieces are locked in
                {
                    var otherPos = new Vector2(otherPiece.transform.position.x, otherPiece.transform.position.z);
                    var myPos = new Vector2(this.transform.position.x, this.transform.position.z);
                    // Both Vector2 values widen to Vector3 with z set to 0, so this is the
                    // distance in the x-z plane. The angle below uses full 3D positions.
                    float distance = Vector3.Distance(otherPos, myPos);
                    if (distance != 0)
                    {
                        Vector3 direction = pieces.transform.position - transform.position;
                        Vector3 dir2 = transform.forward;
                        float angle = Vector3.Angle(direction, dir2);
                        angle = Mathf.Round(angle);
                        // Two narrow distance bands are accepted: about 0.0538 for straights and
                        // about 0.0475 for corners. For instance, a piece 0.0538 away at a rounded
                        // angle of 60 passes, because 60 is a multiple of 30.
                        if (distance <= .05382685f && distance >= .05375995f) //straights
                        {
                            if (angle % 30 == 0)
                            {
                                valid = true;
                                continue;
                            }
                        }
                        else if (distance <= .04748765f && distance >= .04742025f) //corners
                        {
                            // A corner passes only when the rounded angle between the neighbour
                            // and this cell's forward axis is one of the listed values.
                            if (angle == 349 || angle == 169 || angle == 191 || angle == 131 || angle == 229 || angle == 49 || angle == 311 || angle == 109 || angle == 71 || angle == 251 || angle == 289 || angle == 11)
                            {
                                valid = true;
                                continue;
                            }
                        }
                        else
                        {
                            valid = false;
                        }
                    }
                }
                else
                {
                    Debug.Log("Just fixed");
                }
               
            }
        }
        Debug.Log("GridPeiceScript: isValidLanePiece() :" + valid.ToString());
        return valid;
    }
}
