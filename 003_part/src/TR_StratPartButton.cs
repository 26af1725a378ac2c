/*
 * Drives one strategy-part button. Pressing it toggles a selection that is stored in the shared
 * TR_StratParts singleton, hides the sibling buttons and applies the piece's immediate effect on
 * TR_CarController. Cancelling shows the siblings again and undoes the effects through
 * TR_StratParts.CancelStratPart. Each frame, Update eases a selected button toward a fixed side
 * position, and outside the inner view it snaps an unselected button back to where it started.
 * TR_StratParts creates these buttons and also calls Pressed from number keys, so mouse and
 * keyboard go through the same toggle. REMOVE_CURB records the curbs and billboards it changes in
 * TR_StratParts lists so that ResetBoundaries can restore them.
 */
using UnityEngine;

public class TR_StratPartButton : MonoBehaviour
{
    /// <summary>
    /// Piece this button stands for. Pressed copies it into TR_StratParts.selectedStratPart, and
    /// OnSelectAction switches on that copy rather than on this field.
    /// </summary>
    public StratPiece stratpart;
    /// <summary>
    /// Container whose children are the sibling buttons. They are hidden on select and all shown
    /// again on cancel. In the inner view, the parent of this container receives the selected
    /// button.
    /// </summary>
    public GameObject parentObject;
    /// <summary>
    /// Rest position used to snap the button back outside the inner view when it is not selected.
    /// </summary>
    private Vector3 myPosition;
    public bool isSelected;

    void Start()
    {
        // Read in Start, which runs after CreateStratPartButton has set the anchored position, so
        // the saved rest spot is the position the layout gave the button.
        myPosition = GetComponent<RectTransform>().localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        // A Lerp factor of Time.deltaTime * 10 covers a share of the remaining gap each frame,
        // about 0.167 at 60 fps, so the button eases in and slows as it nears the target. In the
        // inner view an unselected button is left where it is.
        if (TR_CarController.ins.IsInnerView)
        {
            if (isSelected)
            {
                // The target depends on whether the top-view panel is showing: (700, 320) when it
                // is, (800, 0) when it is not.
                if (TR_GameController.ins.TopView_Pannel.activeSelf)
                {
                    GetComponent<RectTransform>().localPosition = Vector3.Lerp(GetComponent<RectTransform>().localPosition, new Vector3(700, 320, 0), Time.deltaTime * 10f);
                }
                else
                {
                    GetComponent<RectTransform>().localPosition = Vector3.Lerp(GetComponent<RectTransform>().localPosition, new Vector3(800, 0, 0), Time.deltaTime * 10f);
                }
            }
        }
        else
        {
            if (isSelected)
            {
                // Only x is driven toward 800. The current y is fed back in, so the button slides
                // sideways along its own row.
                GetComponent<RectTransform>().localPosition = Vector3.Lerp(GetComponent<RectTransform>().localPosition, new Vector3(800, GetComponent<RectTransform>().localPosition.y, 0), Time.deltaTime * 10f);
            }
            else
            {
                // Snapped back to the cached start position, not eased.
                GetComponent<RectTransform>().localPosition = myPosition;
            }
        }
    }

    /// <summary>
    /// Toggle handler for clicks and for TR_StratParts.KeyMapping keys 1 to 9. Selecting records
    /// this button as the shared selection and runs OnSelectAction; pressing it again cancels the
    /// selection.
    /// </summary>
    public void Pressed()
    {
        isSelected = !isSelected;
        TR_StratParts.self.TopView_UI_OnSP(isSelected);
        if (isSelected)
        {
            // Siblings are hidden before any reparenting, while this button is still a child of
            // parentObject, so the Equals check is what keeps this button visible.
            foreach (Transform child in parentObject.transform)
            {
                if (!child.Equals(transform))
                {
                    child.gameObject.SetActive(false);
                }
            }
            // Must be set before OnSelectAction, which switches on selectedStratPart.
            TR_StratParts.self.selectedStratPart = stratpart;
            TR_StratParts.selectedButtonObject = gameObject;
            if (TR_CarController.ins.IsInnerView)
            {
                // The button moves up one level before topViewArea is switched off, so it stays on
                // screen if it was inside that area.
                transform.parent = parentObject.transform.parent.transform;
                TR_StratParts.self.topViewArea.SetActive(false);
            }
            OnSelectAction();
            Debug.Log("Stratpart Action");
        }
        else
        {
            // Reverses the select path: the area comes back first and the button returns under it,
            // then cancellation runs.
            if (TR_CarController.ins.IsInnerView)
            {
                TR_StratParts.self.topViewArea.SetActive(true);
                transform.parent = TR_StratParts.self.topViewArea.transform;
            }
            CancelSelection();
            Debug.Log("Stratpart Cancel");
        }
    }

    /// <summary>
    /// Undo path shared by Pressed and by REPAIR_MOTOR when there is nothing to repair.
    /// CancelStratPart must receive the still-selected piece, so it runs before selectedStratPart
    /// becomes NONE; in the other order nothing would be undone. ResetBoundaries then restores
    /// anything REMOVE_CURB changed.
    /// </summary>
    public void CancelSelection()
    {
        foreach (Transform child in parentObject.transform)
        {
            child.gameObject.SetActive(true);
        }
        TR_StratParts.CancelStratPart(TR_StratParts.self.selectedStratPart);
        TR_StratParts.self.selectedStratPart = StratPiece.NONE;
        TR_StratParts.selectedButtonObject = null;
        isSelected = false;
        TR_StratParts.self.ResetBoundaries();
    }

    /// <summary>
    /// Applies the effect that happens on selection, before TR_StratParts.UseStratPiece runs
    /// StratPieceAction. EXTRA_FUEL and a successful REPAIR_MOTOR are consumed here through
    /// ReduceStratPart. The other pieces only prepare controls here and are consumed in
    /// StratPieceAction.
    /// </summary>
    public void OnSelectAction()
    {
        switch (TR_StratParts.self.selectedStratPart)
        {
            case StratPiece.DOUBLE_TURN:
                {
                    // Paired with CancelStratPart and StratPieceAction, which both make the same
                    // call with true.
                    TR_CarController.ins.Deativate_Steering_Btn(2, false);
                    break;
                }
            case StratPiece.TURBO_GEAR:
                {
                    // Acts only when Gear_Multiplyer equals NG or PG. CancelStratPart reverses
                    // this under the same test with (0, false).
                    if (TR_CarController.ins.Gear_Multiplyer == TR_CarController.ins.NG || TR_CarController.ins.Gear_Multiplyer == TR_CarController.ins.PG)
                    {
                        if (TR_CarController.ins.IsInnerView)
                        {
                            TR_StratParts.self.TopView_UI_OnSP(false);
                        }
                        TR_CarController.ins.Deativate_Steering_Btn(0, true);
                    }
                    break;
                }
            case StratPiece.EXTRA_FUEL:
                {
                    // Fuel is capped at 55. From 52 it becomes 57 and is clamped back to 55, and
                    // the clamped value is what the fuel text shows.
                    TR_CarController.ins.Allowed_Move_Count += 5f;
                    if (TR_CarController.ins.Allowed_Move_Count > 55)
                    {
                        TR_CarController.ins.Allowed_Move_Count = 55f;
                    }
                    TR_GameController.ins.FuelText(TR_CarController.ins.Allowed_Move_Count.ToString());

                    TR_StratParts.self.ReduceStratPart();
                    Communication.InfoControl.gameStats.AddExtraFuel(TR_CarController.ins.ActualLap);
                    // IsFuelUsed stops TR_StratParts.Update from recreating the time-trial fuel
                    // button, and clearing showStratParts stops further button creation.
                    TR_StratParts.self.IsFuelUsed = true;
                    TR_StratParts.self.showStratParts = false;
                    if (TR_CarController.ins.IsInnerView)
                    {
                        TR_StratParts.self.TopView_UI_OnSP(false);
                    }
                    break;
                }
            case StratPiece.REPAIR_MOTOR:
                {
                    // The repair applies only after at least one crash.
                    if (TR_CarController.ins.CrashCount > 0)
                    {
                        TR_GameController.ins.GearBox_UI(0);
                        // The crash count is sent before it is reset to 0, so the multiplayer side
                        // receives the value from before the repair.
                        TR_MultiplayerGameplay.self.SetPlayerParam("motor", TR_CarController.ins.CrashCount);
                        TR_CarController.ins.CrashCount = 0;
                        TR_StratParts.self.ReduceStratPart();
                        Communication.InfoControl.gameStats.AddRepairMotor(TR_CarController.ins.ActualLap);
                        TR_CarController.ins.Deativate_Steering_Btn(1, true);
                        // Steering button 0 is re-enabled only when the gear multiplier is neither
                        // NG nor PG.
                        if (TR_CarController.ins.Gear_Multiplyer != TR_CarController.ins.NG && TR_CarController.ins.Gear_Multiplyer != TR_CarController.ins.PG)
                        {
                            TR_CarController.ins.Deativate_Steering_Btn(0, true);
                        }
                        if (TR_CarController.ins.IsInnerView)
                        {
                            TR_StratParts.self.TopView_UI_OnSP(false);
                        }
                    }
                    else
                    {
                        // With no crashes, the selection is undone the same way as a second press:
                        // the area is restored, the button is reparented, then CancelSelection
                        // runs.
                        if (TR_CarController.ins.IsInnerView)
                        {
                            TR_StratParts.self.topViewArea.SetActive(true);
                            transform.parent = TR_StratParts.self.topViewArea.transform;
                            TR_StratParts.self.TopView_UI_OnSP(false);
                        }
                        CancelSelection();
                    }
                    break;
                }
            case StratPiece.REMOVE_CURB:
                {
                    // Starts a fresh record of the curbs changed by this use; ResetBoundaries
                    // later walks this list to put boundTexture back.
                    TR_StratParts.self.removedBoundaries.Clear();
                    TrackPieceSettings[] trackPieces = GameObject.FindObjectsOfType<TrackPieceSettings>() as TrackPieceSettings[];
                    // Node at the car's current polygon, matched within 0.2 units. Its
                    // ParentNumber is the reference piece number for every range check below.
                    Node driverNode = TR_GameController.ins.AI.findNodeWithPosition(TR_CarController.ins.CurruntPolygon.transform.position, 0.2f);
                    foreach (TrackPieceSettings piece in trackPieces)
                    {
                        int diff = piece.pieceNumber - driverNode.ParentNumber;
                        // Only the driver's piece and the next two qualify: with ParentNumber 10,
                        // that is pieces 10, 11 and 12.
                        if (diff <= 2 && diff >= 0)
                        {
                            Bounds bounds = new Bounds();
                            Renderer[] renderers = piece.gameObject.GetComponentsInChildren<Renderer>();
                            // The piece's bounds are the union of all child renderer bounds. With
                            // no renderers they stay the default zero-size box at the origin.
                            if (renderers.Length > 0)
                            {
                                //Start from the first renderer and encapsulate the rest
                                int i = 0;
                                foreach (Renderer render in renderers)
                                {
                                    if (++i == 1) bounds = render.bounds; else
                                    {
                                        bounds.Encapsulate(render.bounds);
                                    }
                                }
                            }
                            // Colliders within 2.1 units of the piece centre are the candidates.
                            Collider[] cols = Physics.OverlapSphere(bounds.center, 2.1f);
                            foreach (Collider col in cols)
                            {
                                // Colliders whose names start with Cube or pit_collider are
                                // excluded even when tagged boundry.
                                if (col.transform.tag == "boundry" && !col.name.StartsWith("Cube") && !col.name.StartsWith("pit_collider"))
                                {
                                    if (!BoundaryInRange(col.transform.position, driverNode.ParentNumber))
                                    {
                                        continue;
                                    }
                                    // The collider is recorded before the texture swap, so it is
                                    // listed even if the swap throws, for example when findChild
                                    // finds no Tarmac child and returns null.
                                    try
                                    {
                                        TR_StratParts.self.removedBoundaries.Add(col.gameObject);
                                        TR_StratParts.self.findChild(col.transform, "Tarmac").GetComponent<MeshRenderer>().materials[0].mainTexture = TR_StratParts.self.tileTexture;
                                    }
                                    catch (System.Exception)
                                    {
                                    }

                                    Debug.Log("Boundry found!");
                                }
                                if (col.transform.tag == "billboard")
                                {
                                    // Billboards are switched off completely and recorded so that
                                    // ResetBoundaries can turn them back on.
                                    if (!BoundaryInRange(col.transform.position, driverNode.ParentNumber)) continue;
                                    TR_StratParts.self.hiddenBillboards.Add(col.gameObject);
                                    col.gameObject.SetActive(false);
                                }
                                if (col.transform.tag == "bigbill")
                                {
                                    if (!BoundaryInRange(col.transform.position, driverNode.ParentNumber)) continue;
                                    TR_StratParts.self.hiddenBigBills.Add(col.gameObject);
                                    // For bigbill objects only the first two children are hidden;
                                    // the object itself stays active.
                                    col.transform.GetChild(0).gameObject.SetActive(false);
                                    col.transform.GetChild(1).gameObject.SetActive(false);
                                }
                            }
                        }
                    }
                    if (TR_CarController.ins.IsInnerView)
                    {
                        TR_StratParts.self.TopView_UI_OnSP(false);
                    }
                    break;
                }
            case StratPiece.EXTRA_TURN:
                {
                    // Adds one allowed move at once; the piece itself is consumed later in
                    // StratPieceAction through UseStratPiece.
                    TR_CarController.ins.Move_Indicator_Activate();
                    TR_CarController.ins.Allowed_Move_Count += 1f;
                    Information_PopUp.Instance.ShowMessage("Added Extra Turn", true);
                    if (TR_CarController.ins.IsInnerView)
                    {
                        TR_StratParts.self.TopView_UI_OnSP(false);
                    }
                    Debug.Log("<color=lime>EXTRA_TURN</color>");
                    break;
                }
            case StratPiece.TURBO_BRAKE:
                {
                    // Apart from TopView_UI_OnSP, which only logs, this case changes nothing on
                    // selection; the piece is consumed in StratPieceAction.
                    if (TR_CarController.ins.Gear_Multiplyer == TR_CarController.ins.NG || TR_CarController.ins.Gear_Multiplyer == TR_CarController.ins.PG)
                    {
                        if (TR_CarController.ins.IsInnerView)
                        {
                            TR_StratParts.self.TopView_UI_OnSP(false);
                        }
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
    }
    /// <summary>
    /// Rejects an object if any waypoint collider within 1 unit of it belongs to a node outside
    /// currentNum to currentNum + 2. With currentNum 10, a waypoint whose ParentNumber is 13 or 9
    /// makes the result false. Objects with no nearby waypoint, or whose waypoint has no node
    /// within 0.2, are accepted.
    /// </summary>
    private bool BoundaryInRange(Vector3 bPos, int currentNum)
    {
        bool result = true;
        Collider[] cols = Physics.OverlapSphere(bPos, 1);
        foreach (Collider col in cols)
        {
            if (col.tag == "wp")
            {
                Debug.Log("Checking : " + col.name);
                // The waypoint is looked up through AIController.self, while OnSelectAction finds
                // the driver node through TR_GameController.ins.AI.
                Node waypoint = AIController.self.findNodeWithPosition(col.transform.position, 0.2f);
                if (waypoint != null)
                {
                    var diff = waypoint.ParentNumber - currentNum;
                    if (diff > 2 || diff < 0)
                    {
                        result = false;
                        break;
                    }
                }
            }
        }
        return result;
    }
}
