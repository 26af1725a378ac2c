using UnityEngine;

/// <summary>
/// Marks a placed track piece with its number along the track, and takes a tap on it while its
/// builder's undo mode is on as an undo back to it: the single-player builder's here,
/// GPE_TrackPieceSettings names the builders of its levels. A search for TrackPieceSettings finds
/// those pieces too.
/// </summary>
public class TrackPieceSettings : MonoBehaviour
{
    public int pieceNumber;
    public bool destroy;

    RaycastHit hit;
    private Camera cam;

    public bool undo;
    private bool lastUndoStatus;

    // Start is called before the first frame update
    void Start()
    {
        cam = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        // Captured before undo is refreshed so the frame where undo mode switches on or off is
        // skipped; piece handling starts the frame after.
        lastUndoStatus = undo;

        undo = BuilderUndo();

        if (undo != lastUndoStatus) {
            return;
        }

        if (!undo) {
            return;
        }

        // Destroy only takes effect at end of frame, so the rest of this Update still runs once
        // for this piece.
        if (destroy) {
            Destroy(gameObject);
        }

        if (undo) {
            // Pieces 0 to 2 never get the green highlight and can never be picked as an undo
            // point.
            if (pieceNumber > 2) {
                try {
                    transform.Find("red").gameObject.SetActive(false);
                    transform.Find("green").gameObject.SetActive(true);
                } catch (System.Exception) { }
            }
        } else {
            try {
                transform.Find("red").gameObject.SetActive(false);
                transform.Find("green").gameObject.SetActive(false);
            } catch (System.Exception) { }
        }

        // Undo fires on mouse-button release over this piece's own collider, and only for pieces
        // tagged Fixed or FixedOld.
        if (pieceNumber > 2) {
            if (undo) {
                if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit)) {
                    if ((gameObject.tag == "FixedOld") || (gameObject.tag == "Fixed")) {
                        if ((hit.collider.gameObject == gameObject) && (Input.GetMouseButtonUp(0)) && (undo)) {
                            UndoAtThisPiece();
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// The undo mode of the builder that places these pieces: the single-player builder's.
    /// </summary>
    protected virtual bool BuilderUndo()
    {
        return TrackBuildingController.undo;
    }

    /// <summary>
    /// The builder's undo flag is cleared before UndoAt so the next frame sees undo switch off and
    /// leaves undo mode.
    /// </summary>
    protected virtual void UndoAtThisPiece()
    {
        TrackBuildingController.undo = false;
        TrackBuildingController.self.UndoAt(pieceNumber);
    }

    /// <summary>
    /// Sector pieces sit at piece 7 (sector 1) and piece 12 (sector 2); every other piece counts
    /// as the last sector, which the callers number 0.
    /// </summary>
    public int sectorNumber
    {
        get
        {
            if (pieceNumber == 7)
            {
                return 1;
            }
            if (pieceNumber == 12)
            {
                return 2;
            }
            return 0;
        }
    }

    public void SetPeice(GameObject track, Vector3 position)
    {
        transform.parent = track.transform;
        transform.position = position;
    }

    public void destroyMe()
    {
        destroy = true;
    }

    public void ResetColor()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
        }
        catch (System.Exception) { }
    }
}
