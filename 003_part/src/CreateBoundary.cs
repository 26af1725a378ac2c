/*
 * Lays boundary tiles around a built track. For each waypoint tagged "wp", placeBoundaryTiles
 * finds which of six directions, 60 degrees apart, already hold a track or boundary collider, and
 * calls placeTile for each direction that is open. It then adds two hidden tiles for each sector
 * piece tagged "FixedOld". placeTile offsets each tile from its anchor, skips a spot that is
 * already taken, and parents the tile under a shared "bounds" object attached to the track. The
 * static self reference is set in Start.
 */
using UnityEngine;

public class CreateBoundary : MonoBehaviour
{
    public GameObject boundaryObj;
    /// <summary>
    /// Shared parent for all tiles: found or created on the first call, then reused on later calls.
    /// </summary>
    private Transform boundParent;
    public static CreateBoundary self;
    private GameObject track;

    // Start is called before the first frame update
    void Start()
    {
        self = this;
    }
    // Update is called once per frame
    void Update()
    {
    }
    /// <summary>
    /// A passed track replaces the cached one. With no argument the cached track is kept, or an
    /// object named "Track" is looked up. If none is found, track stays null and the SetParent call
    /// below throws.
    /// </summary>
    public void placeBoundaryTiles(GameObject trackObj = null)
    {
        if(trackObj != null)
        {
            track = trackObj;
        }
        if(track == null)
        {
            track = GameObject.Find("Track");
        }
        if (boundParent ==null)
        {
           GameObject boundsObj = GameObject.Find("bounds");
           if (boundsObj != null)
           {
               boundParent = boundsObj.transform;
           }
        }
        if (boundParent == null)
        {
            boundParent = new GameObject("bounds").transform;
        }
        boundParent.SetParent(track.transform);
        foreach (GameObject x in GameObject.FindGameObjectsWithTag("wp"))
        {
            Collider[] hitColliders = Physics.OverlapSphere(x.transform.position, 0.02f);
            bool right = false;
            bool up = false;
            bool rup = false;
            bool down = false;
            bool lup = false;
            bool ldown = false;
            // A temporary object at the waypoint is turned toward each hit collider, so its yaw
            // gives that neighbour's direction. It is destroyed after the scan.
            GameObject obj = new GameObject("RotationDetectObject");
            obj.transform.position = x.transform.position;
            foreach (Collider xC in hitColliders)
            {
                if (xC.tag == "boundry" || xC.tag == "wp" || xC.tag == "wpgoline" || xC.tag == "pit_r" || xC.tag == "pit_f" || xC.tag == "bigbill")
                {
                    obj.transform.LookAt(xC.transform.position);
                    float raw = Mathf.Round(obj.transform.eulerAngles.y);
                    // A neighbour fills a slot when its rounded yaw is within 10 degrees of 30,
                    // 90, 150, 210, 270 or 330. For example, a yaw of 87 sets up, while a yaw of
                    // 60 fills no slot.
                    float angleError = 10f;
                    if(Mathf.Abs(30f-raw) < angleError)
                    {
                        right = true;
                    }
                    else if (Mathf.Abs(90f - raw) < angleError)
                    {
                        up = true;
                    }
                    else if (Mathf.Abs(150f - raw) < angleError)
                    {
                        rup = true;
                    }
                    if (Mathf.Abs(210f - raw) < angleError)
                    {
                        down = true;
                    }
                    else if (Mathf.Abs(270f - raw) < angleError)
                    {
                        lup = true;
                    }
                    else if (Mathf.Abs(330f - raw) < angleError)
                    {
                        ldown = true;
                    }
                }
            }
            Destroy(obj);
            // Each open slot gets a tile whose angle is the slot yaw plus 270, modulo 360: slot 30
            // gives 300 and slot 90 gives 0. The 0.05 height is ignored, because placeTile uses
            // only x and z.
            if (!right)
            {
                placeTile(300,new Vector3(x.transform.position.x,0.05f,x.transform.position.z));
            }
            if (!up)
            {
                placeTile(0,new Vector3(x.transform.position.x,0.05f,x.transform.position.z));
            }
            if (!rup)
            {
                placeTile(60,new Vector3(x.transform.position.x, 0.05f, x.transform.position.z));
            }
            if (!down)
            {
                placeTile(120, new Vector3(x.transform.position.x, 0.05f, x.transform.position.z));
            }
            if (!lup)
            {
                placeTile(180, new Vector3(x.transform.position.x, 0.05f, x.transform.position.z));
            }
            if (!ldown)
            {
                placeTile(240, new Vector3(x.transform.position.x, 0.05f, x.transform.position.z));
            }
        }
        GameObject[] sectors = GameObject.FindGameObjectsWithTag("FixedOld");
        Debug.Log("Placing sector tiles");
        foreach (GameObject pieces in sectors)
        {
            // Each sector piece with this name gets one tile along its own yaw and one facing the
            // opposite way. Both are placed at double distance, with no duplicate check and with
            // hidden meshes.
            if (pieces.name == "sectorPiece2(Clone)" || pieces.name == "sectorPiece2")
            {
                Debug.Log("Can place");
                placeTile(pieces.transform.eulerAngles.y, new Vector3(pieces.transform.position.x, 0.05f, pieces.transform.position.z),true);
                placeTile(pieces.transform.eulerAngles.y+180, new Vector3(pieces.transform.position.x, 0.05f, pieces.transform.position.z),true);
            }
        }
    }
    void placeTile(float angle, Vector3 position, bool ignoreOveride = false)
    {
        bool allowed = true;
        bool noMesh = false;
        // The offset is subtracted from the anchor. For angle 0, newAngle is 270, sin gives -1 and
        // cos about 0, so the tile lands 0.0179 units toward +x. With ignoreOveride the distance
        // doubles to 0.0358.
        float newAngle = angle + 270f;
        float piecePlaceModifier = 0.0179f;
        if (ignoreOveride)
        {
            piecePlaceModifier *= 2f;
        }
        float x = Mathf.Sin(newAngle * (Mathf.PI /180)) * piecePlaceModifier;
        float z = Mathf.Cos(newAngle * (Mathf.PI / 180)) * piecePlaceModifier;
        if (!ignoreOveride)
        {
            // The tile is skipped when any collider tagged "boundary" lies within 0.05 of its
            // target spot.
            Collider[] overlaps = Physics.OverlapSphere(new Vector3(position.x - x, 0.01f, position.z - z), 0.05f);
            foreach (Collider d in overlaps)
            {
                if (d.tag == "boundary")
                {
                    Debug.Log("Found duplicate");
                    allowed = false;
                    break;
                }
            }
        }
        else
        {
            noMesh = true;
        }
        if (allowed)
        {
            GameObject newBoundary = Instantiate(boundaryObj);
            // Height is set to 0 here and then lowered by 0.0016 in the parent's local space after
            // parenting, so the final height depends on the bounds transform.
            newBoundary.transform.position = new Vector3(position.x - x, 0, position.z - z);
            newBoundary.AddComponent<BoxCollider>();
            newBoundary.GetComponent<BoxCollider>().size = new Vector3(0.01f, 0.01f, 0.01f);
            newBoundary.transform.SetParent(boundParent);
            newBoundary.transform.localPosition -= new Vector3(0, 0.0016f, 0);
            if (noMesh)
            {
                // Hiding disables the Renderer on each direct child, so every child is expected to
                // carry one.
                foreach (Transform n in newBoundary.transform)
                {
                    n.gameObject.GetComponent<Renderer>().enabled = false;
                }
            }
        }
    }
}
