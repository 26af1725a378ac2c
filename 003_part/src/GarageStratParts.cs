/*
 * Builds a horizontally scrolling row of strategy piece cards from stratpieces and snaps the
 * scroll to whole-card steps, using either a drag or the arrow buttons. Picked pieces are counted
 * in the static myStratParts dictionary and shown as a row of small icons with counts. Pressing a
 * card calls AddStratPiece, which maps the card's title text to a StratPiece, enforces the
 * per-piece limit, rebuilds the icon row and sends a tester datapoint. Clicking an icon removes
 * one of that piece and rebuilds the row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GarageStratParts : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public GameObject stratPieceArea;

    public GameObject stratPieceBlock;
    public GameObject availableSPs;
    public GameObject smallObj;

    public StratPieces[] stratpieces;

    private List<GameObject> addedSPs = new List<GameObject>();
    private List<GameObject> addedSmallSPs = new List<GameObject>();
    private List<GameObject> availableStratPieces = new List<GameObject>();

    /// <summary>
    /// Static, so the chosen counts outlive this component and are shared by every instance of it.
    /// </summary>
    public static Dictionary<StratPiece, int> myStratParts = new Dictionary<StratPiece, int>();
    /// <summary>
    /// Maximum count per piece; for example WEATHER can be added up to 6 times and most others
    /// once.
    /// </summary>
    private Dictionary<StratPiece, int> stratPieceLimits = new Dictionary<StratPiece, int>
    {
        {StratPiece.DOUBLE_TURN, 2}, 
        {StratPiece.EXTRA_FUEL, 1}, 
        {StratPiece.EXTRA_TURN, 1}, 
        {StratPiece.REMOVE_CURB, 2},
        {StratPiece.REPAIR_MOTOR, 1}, 
        {StratPiece.TURBO_BRAKE, 1}, 
        {StratPiece.TURBO_GEAR, 1}, 
        {StratPiece.TURBO_SPEED, 1}, 
        {StratPiece.WEATHER, 6}
    };

    [Header ("Icons")]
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
    /// Horizontal spacing between card slots in local units; offset adds an extra gap and is 0
    /// here.
    /// </summary>
    private float width = 833;
    private float offset = 0;

    private ScrollRect scrollRect;
    private bool dragging = false;
    private float currentPos;

    /// <summary>
    /// One card's width as a fraction of the scrollable range, used as the snap step.
    /// </summary>
    private float normalizedPosStep;

    private static GarageStratParts self;

    private void Start()
    {
        self = this;

        int stratPieceCount = 0;

        // When a card throws during setup, the error is logged and the count is not advanced, so
        // the next card takes its slot.
        foreach (StratPieces sp in stratpieces)
        {
            GameObject newBlock = Instantiate(stratPieceBlock);

            try
            {
                newBlock.transform.SetParent(stratPieceArea.transform);

                newBlock.transform.Find("pieceImage").GetComponent<Image>().sprite = sp.icon;
                newBlock.transform.Find("pieceTitle").GetComponent<Text>().text = sp.title;
                newBlock.transform.Find("pieceDesc").GetComponent<Text>().text = sp.description;

                newBlock.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                // Cards are laid out left to right, so the third card (count 2) sits at x = 2 *
                // 833 = 1666, y = -330.
                newBlock.GetComponent<RectTransform>().localPosition = new Vector3(stratPieceCount * (width + offset), -330, 0);

                newBlock.SetActive(true);

                availableStratPieces.Add(newBlock);

                stratPieceCount++;
            }
            catch(System.Exception e)
            {
                Debug.Log(e.StackTrace);
            }
        }

        if (stratPieceCount > 0)
        {
            // Content width equals the total of the slots, for example 4 cards give 3332 by 270.
            stratPieceArea.GetComponent<RectTransform>().sizeDelta = new Vector2((stratPieceCount * (width + offset)), 270);
        }

        LoadMyStratPieces();

        scrollRect = this.gameObject.GetComponent<ScrollRect>();

        if (stratpieces.Length != 0)
        {
            // With 4 cards the step is 833 / (3332 - 833) ≈ 0.333, so positions 0, 1/3, 2/3 and 1
            // each line up with a card, and the threshold is half a step (≈ 0.167).
            normalizedPosStep = width / (stratPieceArea.GetComponent<RectTransform>().sizeDelta.x - width);
            normThresholdDistance = normalizedPosStep / 2;
        }

        // The info text is shown only on level 5, and it is hidden again by the first
        // AddStratPiece call.
        if(Communication.InfoControl.DS_LVL == 5)
        {
            Info_text.SetActive(true);
        }
        else
        {
            Info_text.SetActive(false);
        }
    }

    private void Update()
    {
        if (dragging)
        {
            // While dragging, the target is set to the nearest step, so 0.4 with a step of 0.333
            // rounds 1.2 to 1 and gives 0.333; releasing then snaps there.
            currentPos = Mathf.Round(scrollRect.horizontalNormalizedPosition / normalizedPosStep) * normalizedPosStep;
           
        }
        else
        {
            // The view eases toward the target by a fraction of deltaTime * 10 each frame, slowing
            // as it gets close.
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, currentPos, Time.deltaTime * 10);
            var posTest = scrollRect.horizontalNormalizedPosition;

            // With a step of 1/3, positions up to ≈ 0.167 hide the left arrow, positions from ≈
            // 0.833 hide the right arrow, and anything between shows both.
            if (posTest <= (normalizedPosStep - normThresholdDistance))
            {
                arrowLeft.SetActive(false);
                arrowRight.SetActive(true);

            }
            else if (posTest >= (1 - normalizedPosStep + normThresholdDistance))
            {
                arrowLeft.SetActive(true);
                arrowRight.SetActive(false);
            }
            else
            {
                arrowLeft.SetActive(true);
                arrowRight.SetActive(true);
            }
        }

    }

    private float normThresholdDistance;

    public GameObject arrowLeft;
    public GameObject arrowRight;
    public GameObject Info_text;

    /// <summary>
    /// Public entry point for sending a tester datapoint; Add_GametesterDP also routes through it.
    /// </summary>
    public void GameTester_DP(int dp)
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
    }

    private void LoadMyStratPieces()
    {
        UpdateMyStratPieces();
    }

    /// <summary>
    /// Expects the pressed card object, whose "pieceTitle" child text identifies the piece. At the
    /// limit it returns without refreshing or sending a datapoint. Any exception, such as a missing
    /// child, is logged and swallowed.
    /// </summary>
    public void AddStratPiece(GameObject parentObj)
    {
        Debug.Log("I am pressed");
        Info_text.SetActive(false);
        try
        {
            string pieceName = parentObj.transform.Find("pieceTitle").GetComponent<Text>().text;

            StratPiece piece = GetStratPiece(pieceName);

            Debug.Log(piece);

            if (myStratParts.ContainsKey(piece))
            {
                if (myStratParts[piece] >= stratPieceLimits[piece])
                {
                    return;
                }
                myStratParts[piece]++;

                Debug.Log(piece.ToString()+" : "+ myStratParts[piece].ToString());
            }
            else
            {
                // A first pick starts at 1 without a limit check, which cannot exceed any listed
                // limit because each is at least 1.
                myStratParts.Add(piece, 1);
            }

           UpdateMyStratPieces();
            Add_GametesterDP(piece);
        }
        catch (System.Exception e)
        {
            Debug.Log(e.StackTrace);
        }
    }

    private void Add_GametesterDP(StratPiece sp)
    {
        // A piece with no listed case, such as NONE, leaves the value at 0, and 0 is still sent.
        int DP = 0;

        switch (sp)
        {
            case StratPiece.WEATHER:
                DP = 56;
                break;
            case StratPiece.REMOVE_CURB:
                DP = 57;
                break;
            case StratPiece.TURBO_GEAR:
                DP = 58;
                break;
            case StratPiece.DOUBLE_TURN:
                DP = 59;
                break;
            case StratPiece.TURBO_BRAKE:
                DP = 60;
                break;
            case StratPiece.TURBO_SPEED:
                DP = 61;
                break;
            case StratPiece.EXTRA_FUEL:
                DP = 62;
                break;
            case StratPiece.EXTRA_TURN:
                DP = 63;
                break;
            case StratPiece.REPAIR_MOTOR:
                DP = 64;
                break;
        }
        GameTester_DP(DP);
    }
    
    private void UpdateMyStratPieces()
    {
        // Destroy takes effect at the end of the frame, but the new icons are positioned by their
        // own index, so the old ones do not shift them.
        foreach (Transform child in availableSPs.transform)
        {
            Destroy(child.gameObject);
        }

        int piecesAdded = 0;
        // Icons follow the dictionary's enumeration order and are placed at x = index * 170, so
        // the third entry sits at 340.
        foreach (KeyValuePair<StratPiece, int> mySP in myStratParts)
        {
            GameObject smallSP = Instantiate(smallObj);

            smallSP.GetComponent<Image>().sprite = GetIcon(mySP.Key);
            smallSP.transform.SetParent(availableSPs.transform);
            smallSP.SetActive(true);
            smallSP.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            smallSP.GetComponent<RectTransform>().localPosition = new Vector3(piecesAdded * 170, 0, 0); 
            smallSP.transform.Find("numberText").GetComponent<Text>().text = mySP.Value.ToString();

            piecesAdded++;

            // The lambda captures this iteration's icon and key, so each button removes its own
            // piece.
            smallSP.GetComponent<Button>().onClick.AddListener(() => { RemoveStratPiece(smallSP, mySP.Key); });
        }
    }

    /// <summary>
    /// Decrements the count, or removes the entry once it would drop below 1. The icon is destroyed
    /// in that case, although the rebuild below clears all icons anyway.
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

            Destroy(obj);
        }

        UpdateMyStratPieces();
    }

    /// <summary>
    /// Matches the card title case-insensitively, so "Turbo Gear" and "TURBO GEAR" both map to
    /// TURBO_GEAR; any unmatched title returns NONE.
    /// </summary>
    public StratPiece GetStratPiece(string pieceName)
    {
        StratPiece piece = StratPiece.NONE;

        switch (pieceName.ToLower())
        {
            case "double turn":
                piece = StratPiece.DOUBLE_TURN;
                break;
            case "remove curb":
                piece = StratPiece.REMOVE_CURB;
                break;
            case "extra fuel":
                piece = StratPiece.EXTRA_FUEL;
                break;
            case "extra turn":
                piece = StratPiece.EXTRA_TURN;
                break;
            case "repair motor":
                piece = StratPiece.REPAIR_MOTOR;
                break;
            case "turbo brake":
                piece = StratPiece.TURBO_BRAKE;
                break;
            case "turbo gear":
                piece = StratPiece.TURBO_GEAR;
                break;
            case "turbo speed":
                piece = StratPiece.TURBO_SPEED;
                break;
            case "weather":
                piece = StratPiece.WEATHER;
                break;
        }

        return piece;
    }

    /// <summary>
    /// Returns null for a piece without an assigned case, such as NONE.
    /// </summary>
    private Sprite GetIcon(StratPiece stratPiece)
    {
        Sprite icon = null;

        switch (stratPiece)
        {
            case StratPiece.DOUBLE_TURN:
                icon = doubleTurnIcon;
                break;
            case StratPiece.REMOVE_CURB:
                icon = removeCurbIcon;
                break;
            case StratPiece.EXTRA_FUEL:
                icon = extraFuelIcon;
                break;
            case StratPiece.EXTRA_TURN:
                icon = extraTurnIcon;
                break;
            case StratPiece.REPAIR_MOTOR:
                icon = repairMotorIcon;
                break;
            case StratPiece.TURBO_BRAKE:
                icon = turboBrakeIcon;
                break;
            case StratPiece.TURBO_GEAR:
                icon = turboGearIcon;
                break;
            case StratPiece.TURBO_SPEED:
                icon = turboSpeedIcon;
                break;
            case StratPiece.WEATHER:
                icon = weatherIcon;
                break;
        }

        return icon;
    }

    /// <summary>
    /// The drag flag switches Update between tracking the nearest step and easing toward it.
    /// </summary>
    public void OnBeginDrag(PointerEventData data)
    {
        dragging = true;
    }

    public void OnEndDrag(PointerEventData data)
    {
        dragging = false;
    }

    /// <summary>
    /// Moves the target one card left or right, clamped to the range 0 to 1, and Update then
    /// animates the scroll.
    /// </summary>
    public void SwipeBtn( bool IsLeft)
    {
        if (IsLeft)
        {
            currentPos -= normalizedPosStep;
            if (currentPos < 0)
            {
                currentPos = 0;
            }
        }
        else
        {
            currentPos += normalizedPosStep;
            if (currentPos > 1)
            {
                currentPos = 1;
            }
        }
    }

}
