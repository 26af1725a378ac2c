/*
 * Turns one strategy-part menu button into a select/deselect toggle, driven by Pressed, which both
 * a tap and the number keys in GalsaBex_StratParts.KeyMapping reach. Selecting hides the sibling
 * buttons, writes the part and this button into GalsaBex_StratParts' shared selection state, and
 * runs OnSelectAction to apply the part's effect. Deselecting ends in CancelSelection, which shows
 * the menu again, undoes the effect with CancelStratPart, clears the shared selection and restores
 * what REMOVE_CURB retextured or hid. Update eases the selected button toward a fixed position
 * whose target depends on whether the car controller reports the inner view.
 */
using static Communication;
using TMPro;
using UnityEngine;

/// <summary>
/// One button in the strategy-part menu. Tapping it toggles selection: selecting hides its siblings
/// and applies the part's select-time effect, deselecting restores the menu and undoes the effect
/// through GalsaBex_StratParts.CancelStratPart.
/// </summary>
public class GalsaBex_StratPartButton : MonoBehaviour
{
    /// <summary>
    /// Part this button stands for; GalsaBex_StratParts.CreateStratPartButton assigns it right
    /// after instantiating the button.
    /// </summary>
    public StratPiece stratpart;
    /// <summary>
    /// Container whose children are hidden on select, except this button, and all shown again in
    /// CancelSelection.
    /// </summary>
    public GameObject parentObject;

    /// <summary>
    /// Resting local position taken in Start; in the outer view an unselected button snaps back to
    /// it every frame.
    /// </summary>
    private Vector3 myPosition;
    /// <summary>
    /// Flipped by Pressed and forced back to false by CancelSelection; it decides whether Update
    /// animates the button.
    /// </summary>
    public bool isSelected = false;

    private void Start()
    {
        myPosition = GetComponent<RectTransform>().localPosition;
    }

    private void Update() {
        // Lerp with factor deltaTime * 10 covers a fraction of the remaining gap each frame, so
        // the button eases in. At 60 fps that is about a sixth of the distance per frame.
        if (GalsaBex_CarController.ins.IsInnerView)
        {
          if (isSelected)
           GetComponent<RectTransform>().localPosition = Vector3.Lerp(GetComponent<RectTransform>().localPosition, new Vector3(550f, -150, 0), Time.deltaTime * 10);
        }
        else
        {
            if (isSelected) {
            // Outer view: only x slides toward 800, and the current y is kept.
            GetComponent<RectTransform>().localPosition = Vector3.Lerp(GetComponent<RectTransform>().localPosition, new Vector3(800, GetComponent<RectTransform>().localPosition.y, 0), Time.deltaTime * 10);
            }
            else{
            // Snapping here undoes any earlier slide once the button is deselected.
            GetComponent<RectTransform>().localPosition = myPosition;
            }
        }
    }

    public void Pressed() {
        // One call selects and the next deselects; there is no separate deselect entry point.
        isSelected = !isSelected;
        Debug.Log("Selected Stratpart Button Pressed : " + isSelected.ToString() + " " + GalsaBex_CarController.ins.IsInnerView.ToString());
        if (isSelected) {
            // The equality test skips this button's own transform, so only its siblings disappear.
            foreach (Transform child in parentObject.transform) {
                if (!child.Equals(transform))
                {
                    (child as Transform).gameObject.SetActive(false);
                }
            }
            // This shared state must be set before OnSelectAction, which switches on
            // selectedStratPart, and before ReduceStratPart, which hides or destroys
            // selectedButtonObject.
            GalsaBex_StratParts.self.selectedStratPart = stratpart;
            GalsaBex_StratParts.selectedButtonObject = gameObject;
            if (GalsaBex_CarController.ins.IsInnerView)
            {
                // The button leaves its container for the container's parent before the loop below
                // destroys every top-view child. Destroy only takes effect after the current
                // Update loop, so a button still under topViewArea would be removed as well.
                gameObject.transform.parent = parentObject.transform.parent.transform;
                foreach (object child in GalsaBex_StratParts.self.topViewArea.transform)
                {
                    Destroy((child as Transform).gameObject);
                }
            }

            OnSelectAction();
        }
        else {
            // Inner-view deselect: the button goes back under topViewArea, then
            // ShowStratpartButtons destroys all of that area's children and toggles the menu flag.
            // This button is destroyed too.
            if (GalsaBex_CarController.ins.IsInnerView)
            {
                gameObject.transform.parent = GalsaBex_StratParts.self.topViewArea.transform;
                GalsaBex_StratParts.self.ShowStratpartButtons();
                GalsaBex_GameController.ins.TopView_Control_Btn("SP");             
                Destroy(gameObject);
            }
            // Runs in both views. In the inner view the object is only marked for destruction, so
            // this call still completes on the same frame.
            CancelSelection();

        }
    }

    public void CancelSelection() {
        // Every child is reactivated, this button included.
        foreach (Transform child in parentObject.transform)
        {
            (child as Transform).gameObject.SetActive(true);
        }
        // Undo the effect before the selection is cleared, since CancelStratPart needs the
        // selected part to know what to revert.
        GalsaBex_StratParts.CancelStratPart(GalsaBex_StratParts.self.selectedStratPart);
        GalsaBex_StratParts.self.selectedStratPart = StratPiece.NONE;
        GalsaBex_StratParts.selectedButtonObject = null;
        isSelected = false;
        // Puts back the tarmac textures and billboards that REMOVE_CURB changed.
        GalsaBex_StratParts.self.ResetBoundaries();
    }

    /// <summary>
    /// Applies the effect that happens on selection. EXTRA_FUEL and REPAIR_MOTOR are consumed here.
    /// The other parts are counted later through GalsaBex_StratParts.UseStratPiece.
    /// </summary>
    public void OnSelectAction() {
        // TURBO_SPEED, TURBO_BRAKE and WEATHER have no case, so selecting them does nothing until
        // GalsaBex_StratParts.StratPieceAction runs.
        switch (GalsaBex_StratParts.self.selectedStratPart) {
            case StratPiece.EXTRA_TURN:
                {
                    // Only a message here; the count of this part is reduced later through
                    // StratPieceAction.
                    Information_PopUp.Instance.ShowMessage("Added Extra Turn", true);
                }
                break;
            case StratPiece.DOUBLE_TURN:
                {
                    // Steering button 2 is called with false here; both CancelStratPart and
                    // StratPieceAction call it with true, reversing this on cancel or use.
                    GalsaBex_CarController.ins.Deativate_Steering_Btn(2, false);
                }
                break;
            case StratPiece.EXTRA_FUEL:
                {
                    // Adds 5 moves and caps the total at 55. Example: 52 becomes 57 and is clamped
                    // to 55, while 40 simply becomes 45.
                    GalsaBex_CarController.ins.Allowed_Move_Count = GalsaBex_CarController.ins.Allowed_Move_Count + 5;
                    if (GalsaBex_CarController.ins.Allowed_Move_Count > 55)
                        GalsaBex_CarController.ins.Allowed_Move_Count = 55;
                    GalsaBex_GameController.ins.FuelText(GalsaBex_CarController.ins.Allowed_Move_Count.ToString());
                    // Consumed at once, with no later use step, and logged against the current
                    // lap.
                    GalsaBex_StratParts.self.ReduceStratPart();
                    Communication.InfoControl.gameStats.AddExtraFuel(GalsaBex_CarController.ins.ActualLap);
                    GalsaBex_StratParts.self.IsFuelUsed = true;
                    // Clearing showStratParts stops GalsaBex_StratParts.Update from spawning more
                    // buttons.
                    GalsaBex_StratParts.self.showStratParts = false;
                    Information_PopUp.Instance.ShowMessage("Added Extra Fuel", true);
                }
                break;
            case StratPiece.REPAIR_MOTOR:
                {
                    // A repair only applies after at least one crash. Otherwise the selection is
                    // cancelled and nothing is consumed.
                    if (GalsaBex_CarController.ins.CrashCount > 0)
                    {
                        GalsaBex_GameController.ins.GearBox_UI(0);
                        // The crash count is sent before it is zeroed on the next line.
                        MultiplayerGamePlay.self.SetPlayerParam("motor", GalsaBex_CarController.ins.CrashCount);
                        GalsaBex_CarController.ins.CrashCount = 0;

                        GalsaBex_StratParts.self.ReduceStratPart();
                        Communication.InfoControl.gameStats.AddRepairMotor(GalsaBex_CarController.ins.ActualLap);

                        // Steering button 1 is always re-enabled. Button 0 is re-enabled only when
                        // the gear is neither NG nor PG.
                        GalsaBex_CarController.ins.Deativate_Steering_Btn(1, true);
                        if (GalsaBex_CarController.ins.Gear_Multiplyer != GalsaBex_CarController.ins.NG &&
                            GalsaBex_CarController.ins.Gear_Multiplyer != GalsaBex_CarController.ins.PG)
                        {
                            GalsaBex_CarController.ins.Deativate_Steering_Btn(0, true);
                        }
                        GalsaBex_StratParts.self.showStratParts = false;
                        Information_PopUp.Instance.ShowMessage("Motor Repaired", true);
                    }
                    else
                    {
                        Debug.Log("cancel stratpart due to non usability ");
                        // In the inner view the button is moved back under topViewArea before
                        // CancelSelection restores the menu.
                        if (GalsaBex_CarController.ins.IsInnerView)
                        {
                            this.gameObject.transform.parent = GalsaBex_StratParts.self.topViewArea.transform;
                        }
                        CancelSelection();
                    }

                }
                break;
            case StratPiece.REMOVE_CURB:
                {
                    Debug.Log("StratPiece REMOVE CURB");
                    GalsaBex_StratParts.self.removedBoundaries.Clear();
                    // The car's current polygon is matched to a path node within 0.2 units. Every
                    // range check below compares against that node's ParentNumber.
                    Node currentNode = GalsaBex_GameController.ins.AI.findNodeWithPosition(GalsaBex_CarController.ins.CurruntPolygon.transform.position, 0.2f);

                    // For this level every GPE_TrackPieceSettings piece is scanned without a
                    // piece-number filter. The other branch only scans TrackPieceSettings pieces 0
                    // to 2 ahead; both still filter each hit with BoundaryInRange.
                    if (Communication.InfoControl.DS_LVL == 22)
                    {
                        GPE_TrackPieceSettings[] trackPieces = (GPE_TrackPieceSettings[])FindObjectsOfType(typeof(GPE_TrackPieceSettings));
                        foreach (GPE_TrackPieceSettings piece in trackPieces)
                        {
                            Debug.Log("trackPiece pieceNumber: " + piece.pieceNumber);
                            Debug.Log("currentNode ParentNumber: " + currentNode.ParentNumber);
                            // The first renderer sets the bounds and later ones are folded in with
                            // Encapsulate. With no renderers the bounds keep their default,
                            // centred at the origin.
                            Bounds pieceBounds = new Bounds();
                            int childCOunt = 0;
                            Renderer[] children = piece.gameObject.GetComponentsInChildren<Renderer>();
                            if (children.Length > 0)
                            {
                                foreach (Renderer childRenderer in children)
                                {
                                    if (childCOunt++ == 0)
                                    {
                                        pieceBounds = childRenderer.bounds;
                                    }
                                    else
                                    {
                                        pieceBounds.Encapsulate(childRenderer.bounds);
                                    }
                                }
                            }

                            // Collects every collider within 2.1 units of the piece's combined
                            // centre.
                            Collider[] hitColliders = Physics.OverlapSphere(pieceBounds.center, 2.1f);
                            foreach (Collider col in hitColliders)
                            {
                                // Colliders whose names start with Cube or pit_collider are
                                // skipped even when tagged boundry.
                                if (col.tag == "boundry" && !col.name.StartsWith("Cube") && !col.name.StartsWith("pit_collider"))
                                {
                                      if(!BoundaryInRange(col.transform.position,currentNode.ParentNumber)) continue;
                                    try {
                                    GalsaBex_StratParts.self.removedBoundaries.Add(col.gameObject);
                                    // The object is listed before its Tarmac descendant is
                                    // retextured, so it stays listed even if the lookup throws.
                                    // ResetBoundaries later swaps boundTexture back in.
                                    GalsaBex_StratParts.self.findChild(col.transform, "Tarmac").GetComponent<MeshRenderer>().materials[0].mainTexture = GalsaBex_StratParts.self.tileTexture;
                                    }
                                    catch (System.Exception e) {
                                    }
                                    Debug.Log("Boundry found!");
                                }
                                else if (col.tag == "billboard")
                                {
                                    // Billboards are deactivated whole and re-enabled by
                                    // ResetBoundaries.
                                    if(!BoundaryInRange(col.transform.position,currentNode.ParentNumber)) continue;
                                    GalsaBex_StratParts.self.hiddenBillboards.Add(col.gameObject);
                                    col.gameObject.SetActive(false);
                                }
                                else if (col.tag == "bigbill")
                                {
                                    if(!BoundaryInRange(col.transform.position,currentNode.ParentNumber)) continue;
                                    // For bigbill only the first two children are hidden; the
                                    // tagged object itself stays active.
                                    GalsaBex_StratParts.self.hiddenBigBills.Add(col.gameObject);
                                    col.transform.GetChild(0).gameObject.SetActive(false);
                                    col.transform.GetChild(1).gameObject.SetActive(false);
                                }
                            }
                        }
                    }
                    else {
                        TrackPieceSettings[] trackPieces = (TrackPieceSettings[])FindObjectsOfType(typeof(TrackPieceSettings));
                        foreach (TrackPieceSettings piece in trackPieces)
                        {
                            // Piece numbers 0 to 2 ahead of the current node pass. Example: with
                            // ParentNumber 10, pieces 10, 11 and 12 are scanned, but 9 and 13 are
                            // not.
                            int dif = piece.pieceNumber - currentNode.ParentNumber;
                            if (dif <= 2 && dif >= 0)
                            {
                                Bounds pieceBounds = new Bounds();
                                int childCOunt = 0;
                                Renderer[] children = piece.gameObject.GetComponentsInChildren<Renderer>();
                                if (children.Length > 0)
                                {
                                    foreach (Renderer childRenderer in children)
                                    {
                                        if (childCOunt++ == 0)
                                        {
                                            pieceBounds = childRenderer.bounds; 
                                        }
                                        else
                                        {
                                            pieceBounds.Encapsulate(childRenderer.bounds);
                                        }
                                    }
                                }

                                // Same sphere query and tag handling as the other branch, limited
                                // to the pieces that passed the filter above.
                                Collider[] hitColliders = Physics.OverlapSphere(pieceBounds.center, 2.1f);
                                foreach (Collider col in hitColliders)
                                {
                                    if (col.tag == "boundry" && !col.name.StartsWith("Cube") && !col.name.StartsWith("pit_collider"))
                                    {
                                         if(!BoundaryInRange(col.transform.position,currentNode.ParentNumber)) continue;
                                        try{
                                        GalsaBex_StratParts.self.removedBoundaries.Add(col.gameObject);
                                        GalsaBex_StratParts.self.findChild(col.transform, "Tarmac").GetComponent<MeshRenderer>().materials[0].mainTexture = GalsaBex_StratParts.self.tileTexture;
                                        }
                                        catch(System.Exception e) {
                                        }
                                        Debug.Log("Boundry found!");
                                    }
                                    else if (col.tag == "billboard")
                                    {
                                        if(!BoundaryInRange(col.transform.position,currentNode.ParentNumber)) continue;
                                        GalsaBex_StratParts.self.hiddenBillboards.Add(col.gameObject);
                                        col.gameObject.SetActive(false);
                                    }
                                    else if (col.tag == "bigbill")
                                    {
                                        if(!BoundaryInRange(col.transform.position,currentNode.ParentNumber)) continue;
                                        GalsaBex_StratParts.self.hiddenBigBills.Add(col.gameObject);
                                         col.transform.GetChild(0).gameObject.SetActive(false);
                                        col.transform.GetChild(1).gameObject.SetActive(false);
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            case StratPiece.TURBO_GEAR:
            {
                // Steering button 0 is enabled only while the gear is NG or PG; CancelStratPart
                // calls it with false under the same condition.
                if (GalsaBex_CarController.ins.Gear_Multiplyer == GalsaBex_CarController.ins.NG ||
                        GalsaBex_CarController.ins.Gear_Multiplyer == GalsaBex_CarController.ins.PG)
                {
                    GalsaBex_CarController.ins.Deativate_Steering_Btn(0, true);
                }
            }
              break;
        }
    }
    /// <summary>
    /// Searches a 1-unit sphere around the object for colliders tagged wp and maps each one to a
    /// node. It returns false at the first node whose ParentNumber is outside 0 to 2 ahead of
    /// currentNum. It returns true when no wp collider or node is found.
    /// </summary>
    private bool BoundaryInRange(Vector3 bPos, int currentNum) {

        bool inRange = true;
        Collider[] hitColliders = Physics.OverlapSphere(bPos, 1f);
        foreach (Collider col in hitColliders)
        {
            if (col.tag == "wp") {
                Debug.Log("Checking : " + col.name);
                Node node = AIController.self.findNodeWithPosition(col.transform.position,0.2f);
                if (node != null)
                {
                    int dif = node.ParentNumber - currentNum;
                    if (dif <= 2 && dif >= 0)
                    {

                    }
                        else {
                        inRange = false;
                        break;
                    }
                }
            }
        }
        return inRange;
    }
}
