using UnityEngine;
using UnityEngine.EventSystems;
using static Communication;

/// <summary>
/// Marks a placed track piece so it can be tapped to undo back to it while the active track
/// builder's undo mode is on.
/// </summary>
public class GPE_TrackPieceSettings : TrackPieceSettings
{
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

        // Level 20 reads the undo flag from TR_Trackbuilding, level 22 from the multiplayer or
        // single-player builder; other levels keep the inspector value.
        if (InfoControl.DS_LVL == 20) {
            undo = TR_Trackbuilding.undo;
        }

        if (InfoControl.DS_LVL == 22) {
            if (GPE_MultiplayerController.IsMultiplayerEnabled) {
                undo = GPE_MultiplayerTrackBuildingController.undo;
            } else {
                undo = TrackBuildingController.undo;
            }
        }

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
                            if (InfoControl.DS_LVL == 20) {
                                // The builder's undo flag is cleared before UndoAt so the next
                                // frame sees undo switch off and leaves undo mode.
                                TR_Trackbuilding.undo = false;
                                TR_Trackbuilding.self.UndoAt(pieceNumber);
                            }
                            if (InfoControl.DS_LVL == 22) {
                                if (GPE_MultiplayerController.IsMultiplayerEnabled) {
                                    GPE_MultiplayerTrackBuildingController.undo = false;
                                    // Looks up GPE_Scripts by name on every tap; the scene needs
                                    // exactly that object name carrying the matching builder
                                    // component.
                                    GameObject.Find("GPE_Scripts").GetComponent<GPE_MultiplayerTrackBuildingController>().UndoAt(pieceNumber);
                                } else {
                                    TrackBuildingController.undo = false;
                                    GameObject.Find("GPE_Scripts").GetComponent<TrackBuildingController>().UndoAt(pieceNumber);
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
