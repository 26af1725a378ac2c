/*
 * Builds a horizontally scrolling row of strategy piece cards from the inspector array and lets
 * the player pick pieces into a shared count table capped per piece type. Start lays out one card
 * per entry, sizes the content and works out the normalized scroll step one card occupies; Update
 * then eases the view toward a snapped target that dragging or the arrow buttons move. Picking a
 * card goes through AddStratPiece, which maps the card title to a StratPiece, raises its count in
 * the static myStratParts and rebuilds the small icon strip, whose icons call RemoveStratPiece
 * when clicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class L15_Garage_StratParts : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// Set in Start to the most recently started instance, giving other code a static handle to it.
    /// </summary>
    public static L15_Garage_StratParts self;

    public GameObject stratPieceArea;
    public GameObject stratPieceBlock;
    public GameObject availableSPs;
    public GameObject smallObj;

    public StratPieces[] stratpieces;

    private List<GameObject> addedSPs;
    private List<GameObject> addedSmallSPs;
    /// <summary>
    /// Cards created in Start, in layout order.
    /// </summary>
    private List<GameObject> availableStratPieces;
    /// <summary>
    /// Highest count a piece may reach in myStratParts; AddStratPiece refuses further adds at this
    /// count.
    /// </summary>
    private Dictionary<StratPiece, int> stratPieceLimits;

    [Header("Icons")]
    public Sprite doubleTurnIcon;
    public Sprite extraFuelIcon;
    public Sprite extraTurnIcon;
    public Sprite removeCurbIcon;
    public Sprite weatherIcon;
    public Sprite turboSpeedIcon;
    public Sprite turboBrakeIcon;
    public Sprite turboGearIcon;
    public Sprite repairMotorIcon;

    /// <summary>
    /// Static, so the picked counts are shared by all instances and outlive this component, for
    /// example across scene loads; maps each picked piece to how many times it was picked.
    /// </summary>
    public static Dictionary<StratPiece, int> myStratParts = new Dictionary<StratPiece, int>();

    /// <summary>
    /// Card width in UI units, set to 833 in the constructor; both the card layout and the scroll
    /// step depend on it.
    /// </summary>
    private float width;
    private float offset;
    private ScrollRect scrollRect;
    private bool dragging = false;
    /// <summary>
    /// Target normalized horizontal position that Update eases toward; snapped to a card while
    /// dragging and moved one step at a time by SwipeBtn.
    /// </summary>
    private float currentPos;
    /// <summary>
    /// Normalized scroll distance between neighboring cards; normThresholdDistance is half of it
    /// and decides when the view counts as resting on the first or last card.
    /// </summary>
    private float normalizedPosStep;
    private float normThresholdDistance;

    public GameObject arrowLeft;
    public GameObject arrowRight;
    

    public L15_Garage_StratParts()
    {
        this.addedSPs = new List<GameObject>();
        this.addedSmallSPs = new List<GameObject>();
        this.availableStratPieces = new List<GameObject>();

        // Per-piece caps: WEATHER may be picked six times, DOUBLE_TURN and REMOVE_CURB twice,
        // every other listed piece once.
        this.stratPieceLimits = new Dictionary<StratPiece, int>
        {
            { StratPiece.DOUBLE_TURN, 2},
            { StratPiece.EXTRA_FUEL, 1 },
            { StratPiece.EXTRA_TURN, 1 },
            { StratPiece.REMOVE_CURB, 2 },
            { StratPiece.REPAIR_MOTOR, 1 },
            { StratPiece.TURBO_BRAKE, 1 },
            { StratPiece.TURBO_GEAR, 1 },
            { StratPiece.TURBO_SPEED, 1 },
            { StratPiece.WEATHER, 6 }
        };

        this.width = 833f;
    }

    void Start()
    {
        //If this script is attach with this object
        self = this;

        // Counts only cards whose setup finished without an exception, so it fixes both the x
        // position of the next card and the final content width.
        int i = 0;
        foreach (StratPieces sp in this.stratpieces)
        {
            GameObject obj = Instantiate(this.stratPieceBlock);

            try
            {
                obj.transform.SetParent(this.stratPieceArea.transform);
                obj.transform.Find("pieceImage").GetComponent<Image>().sprite = sp.icon;
                obj.transform.Find("pieceTitle").GetComponent<Text>().text = sp.title;
                obj.transform.Find("pieceDesc").GetComponent<Text>().text = sp.description;
                obj.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                // Cards sit side by side at x = i * (width + offset); with offset left at zero,
                // the third card (i = 2) lands at 1666.
                obj.GetComponent<RectTransform>().localPosition = new Vector3(i * (this.width + this.offset), -330f, 0f);
                obj.SetActive(true);
                this.availableStratPieces.Add(obj);

                i++;

            }
            catch (System.Exception ex)
            {

                Debug.Log(ex.StackTrace);
            }
        }

        if (i > 0)
        {
            // Content width covers exactly the laid-out cards, e.g. four cards give 3332 by 270.
            this.stratPieceArea.GetComponent<RectTransform>().sizeDelta = new Vector2(i * (this.width + this.offset), 270f);
        }

        this.LoadMyStratPieces();
        this.scrollRect = this.gameObject.GetComponent<ScrollRect>();
        if (this.stratpieces.Length > 0)
        {
            // One card in normalized scroll units: the scrollable range is the content width minus
            // one card width, so four cards give 833 / 2499 = 1/3, making the card targets 0, 1/3,
            // 2/3 and 1.
            this.normalizedPosStep = this.width / (this.stratPieceArea.GetComponent<RectTransform>().sizeDelta.x - this.width);
            this.normThresholdDistance = this.normalizedPosStep / 2f;
        }
    }

    private void Update()
    {
        // While the user drags, the target is only re-snapped to the nearest card, and the early
        // return leaves the arrows unchanged until the drag ends.
        if (this.dragging)
        {
            // Rounds to a whole number of steps, e.g. position 0.45 with step 1/3 gives
            // round(1.35) = 1, so the target becomes 1/3.
            this.currentPos = Mathf.Round(this.scrollRect.horizontalNormalizedPosition / this.normalizedPosStep) * this.normalizedPosStep;
            return;
        }
        else
            this.scrollRect.horizontalNormalizedPosition = Mathf.Lerp(this.scrollRect.horizontalNormalizedPosition, this.currentPos, Time.deltaTime * 10f);

        // After easing toward the target at ten times the frame time, the current position picks
        // the arrows: within half a step of the start only the right arrow shows, within half a
        // step of the end only the left, otherwise both.
        float num = this.scrollRect.horizontalNormalizedPosition;
        if (num <= this.normalizedPosStep - this.normThresholdDistance)
        {
            this.arrowLeft.SetActive(false);
            this.arrowRight.SetActive(true);
        }
        else if (num >= 1f - this.normalizedPosStep + this.normThresholdDistance)
        {
            this.arrowLeft.SetActive(true);
            this.arrowRight.SetActive(false);
        }
        else
        {
            this.arrowLeft.SetActive(true);
            this.arrowRight.SetActive(true);
        }

    }

    /// <summary>
    /// Draws the strip from myStratParts at startup, so counts picked earlier and kept in the
    /// static table show up again.
    /// </summary>
    private void LoadMyStratPieces()
    {
        this.UpdateMyStratPieces();
    }

    /// <summary>
    /// Expects a card object and reads its pieceTitle text, so the shown title must match one of
    /// the names GetStratPiece knows.
    /// </summary>
    public void AddStratPiece(GameObject parentObj)
    {
        Debug.Log("I am pressed");
        try
        {
            string pieceName = parentObj.transform.Find("pieceTitle").GetComponent<Text>().text;
            StratPiece sp = this.GetStratPiece(pieceName);
            Debug.Log(sp);
            if (myStratParts.ContainsKey(sp))
            {
                // At the cap the method returns without rebuilding; e.g. WEATHER goes from 1 to 6
                // over the next five presses and a further press does nothing.
                if (myStratParts[sp] < this.stratPieceLimits[sp])
                {
                    myStratParts[sp]++;
                    Debug.Log(sp + " : " + myStratParts[sp]);
                }
                else
                {
                    return;
                }
            }
            else
            {
                // The first pick of a piece starts its count at 1 without a cap check.
                myStratParts.Add(sp, 1);
            }
            this.UpdateMyStratPieces();
        }
        catch (System.Exception ex)
        {

            // Exceptions, such as a missing pieceTitle child, are only logged.
            Debug.Log(ex.StackTrace);
        }
    }

    /// <summary>
    /// Rebuilds the whole icon strip from myStratParts each time rather than changing icons in
    /// place.
    /// </summary>
    private void UpdateMyStratPieces()
    {
        //This is alternative version of doing it ..Currently doing full delete 

        foreach (object obj in this.availableSPs.transform)
        {
            // Destroy takes effect at the end of the frame, so the old icons remain in the
            // hierarchy alongside the new ones until then.
            GameObject.Destroy(((Transform)obj).gameObject);
        }

        int i = 0;
        foreach (KeyValuePair<StratPiece, int> mySP in myStratParts)
        {
            GameObject obj = Instantiate(this.smallObj);
            obj.GetComponent<Image>().sprite = this.GetIcon(mySP.Key);
            obj.transform.SetParent(this.availableSPs.transform);
            obj.SetActive(true);
            obj.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
            // Icons are placed 170 units apart in the dictionary's enumeration order, e.g. the
            // third at x = 340.
            obj.GetComponent<RectTransform>().localPosition = new Vector3(i * 170f, 0f, 0f);
            obj.transform.Find("numberText").GetComponent<Text>().text = mySP.Value.ToString();
            i++;
            // obj and mySP belong to this iteration, so each listener removes its own piece.
            obj.GetComponent<Button>().onClick.AddListener(delegate ()
            {
                this.RemoveStratPiece(obj, mySP.Key);
            });
        }
    }

    /// <summary>
    /// Lowers a piece's count, deleting the entry instead when the count is 1, then redraws the
    /// strip, which replaces the clicked icon either way.
    /// </summary>
    private void RemoveStratPiece(GameObject obj, StratPiece piece)
    {
        if (myStratParts[piece] > 1)
        {
            myStratParts[piece]--;
        }
        else
        {
            myStratParts.Remove(piece);
            GameObject.Destroy(obj);
        }
        this.UpdateMyStratPieces();
    }

    /// <summary>
    /// Lower-cases the title before matching, so "Turbo Gear" and "TURBO GEAR" both map to
    /// TURBO_GEAR; any other text yields NONE.
    /// </summary>
    public StratPiece GetStratPiece(string pieceName)
    {
        StratPiece sp = StratPiece.NONE;

        switch (pieceName.ToLower())
        {
            case "double turn":
                sp = StratPiece.DOUBLE_TURN;
                break;

            case "remove curb":
                sp = StratPiece.REMOVE_CURB;
                break;

            case "extra fuel":
                sp = StratPiece.EXTRA_FUEL;
                break;

            case "extra turn":
                sp = StratPiece.EXTRA_TURN;
                break;

            case "repair motor":
                sp = StratPiece.REPAIR_MOTOR;
                break;

            case "turbo brake":
                sp = StratPiece.TURBO_BRAKE;
                break;

            case "turbo gear":
                sp = StratPiece.TURBO_GEAR;
                break;

            case "turbo speed":
                sp = StratPiece.TURBO_SPEED;
                break;

            case "weather":
                sp = StratPiece.WEATHER;
                break;
        }

        return sp;
    }

    /// <summary>
    /// Returns the inspector sprite for a piece, or null for NONE or any value without a case.
    /// </summary>
    private Sprite GetIcon(StratPiece stratPiece)
    {
        Sprite sprite = null;
        switch (stratPiece)
        {
            case StratPiece.DOUBLE_TURN:
                sprite = this.doubleTurnIcon;
                break;

            case StratPiece.REMOVE_CURB:
                sprite = this.removeCurbIcon;
                break;

            case StratPiece.EXTRA_FUEL:
                sprite = this.extraFuelIcon;
                break;

            case StratPiece.EXTRA_TURN:
                sprite = this.extraTurnIcon;
                break;

            case StratPiece.REPAIR_MOTOR:
                sprite = this.repairMotorIcon;
                break;

            case StratPiece.TURBO_BRAKE:
                sprite = this.turboBrakeIcon;
                break;

            case StratPiece.TURBO_GEAR:
                sprite = this.turboGearIcon;
                break;

            case StratPiece.TURBO_SPEED:
                sprite = this.turboSpeedIcon;
                break;

            case StratPiece.WEATHER:
                sprite = this.weatherIcon;
                break;
        }

        return sprite;
    }

    /// <summary>
    /// Pausing the easing in Update during a drag keeps it from pulling against the user's pointer.
    /// </summary>
    public void OnBeginDrag(PointerEventData data)
    {
        this.dragging = true;
    }

    public void OnEndDrag(PointerEventData data)
    {
        this.dragging = false;
    }

    /// <summary>
    /// Moves the target one card left or right, clamped to 0..1; with step 1/3 a right press from
    /// 2/3 reaches 1 and further presses stay at 1, and Update then eases the view there.
    /// </summary>
    public void SwipeBtn(bool IsLeft)
    {
        if (IsLeft)
        {
            this.currentPos -= this.normalizedPosStep;
            if (this.currentPos < 0f)
            {
                this.currentPos = 0f;
            }
        }
        else
        {
            this.currentPos += this.normalizedPosStep;
            if (this.currentPos > 1f)
            {
                this.currentPos = 1f;
            }
        }
    }
}
