/*
 * Runs a horizontally scrolling shop of paid strategy parts. Start builds one card per catalogue
 * entry, then asks the server which parts the player owns and replays each owned copy through
 * isPurchased and AddStratPiece while isLoading holds back server calls. Clicking a card goes
 * through isPurchased, which records the choice in pieceName, stp and selectedPiece: unpaid pieces
 * open the purchase panel, where CheckForPriceAndBalance and BuyStratPart handle price and
 * payment, and already paid copies are added at once. Communication.MyStratpartsPaid holds the
 * chosen counts, capped by stratPieceLimits, and UpdateMyStratPieces redraws it as a row of icons
 * that remove a copy when clicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Implements the drag interfaces so Update knows when the user is dragging this GameObject's
/// ScrollRect and can pause the snapping.
/// </summary>
public class StratPartsShop : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{

    #region Initialise Properties

    [SerializeField]
    GameObject stratPieceArea, stratPieceBlock, availableSPs, smallObj;

    [SerializeField]
    StratPieces_Paid[] stratpieces;

    List<GameObject> addedSPs = new List<GameObject>();
    List<GameObject> addedSmallSPs = new List<GameObject>();
    /// <summary>
    /// Filled in Start with each catalogue card that was built without an exception.
    /// </summary>
    List<GameObject> availableStratPieces = new List<GameObject>();

    [Header("Icons")]
    [SerializeField]
    private Sprite doubleTurnIcon, extraFuelIcon, extraTurnIcon, removeCurbIcon, weatherIcon, turboSpeedIcon, turboBrakeIcon, turboGearIcon, repairMotorIcon;

    /// <summary>
    /// The most copies of each piece allowed in Communication.MyStratpartsPaid; AddStratPiece
    /// returns early at this count, and when a piece's stp.quantity reaches it, purchased becomes
    /// true.
    /// </summary>
    Dictionary<StratPiece_Paid, int> stratPieceLimits = new Dictionary<StratPiece_Paid, int>()
    {
        { StratPiece_Paid.DOUBLE_TURN,2},
        { StratPiece_Paid.EXTRA_FUEL,1},
        {StratPiece_Paid.EXTRA_TURN,1},
        {StratPiece_Paid.REMOVE_CURB,2},
        {StratPiece_Paid.REPAIR_MOTOR,1},
       { StratPiece_Paid.TURBO_BRAKE,1},
        { StratPiece_Paid.TURBO_GEAR,1},
        {StratPiece_Paid.TURBO_SPEED,1},
        {StratPiece_Paid.WEATHER,6 }
    };

    /// <summary>
    /// Width of one catalogue card in the area's local units; it sets the card spacing, the content
    /// width and the scroll step.
    /// </summary>
    float width = 833;

    /// <summary>
    /// Gap added between cards; nothing here assigns it, so cards sit exactly width apart.
    /// </summary>
    float offset;

    ScrollRect scrollRect;
    bool dragging;

    /// <summary>
    /// Normalized scroll position that Update eases toward, always a whole number of steps.
    /// </summary>
    float currentPos;

    /// <summary>
    /// Share of the normalized scroll range that moves the view by one card.
    /// </summary>
    float normalizedPosStep;

    static StratPartsShop self;

    /// <summary>
    /// Half a step; sets how close to either end the view must be before an arrow is hidden.
    /// </summary>
    float normThresholdDistance;

    #endregion

    private void Start()
    {
        self = this;
        balance = -1;

        //Decorate panel with Strats inventory.
        int i = 0;

        foreach (StratPieces_Paid stratp in stratpieces)
        {
            GameObject newStratPiece = Instantiate(stratPieceBlock);

            try
            {

                //Show Strat's display panel.
                newStratPiece.transform.SetParent(stratPieceArea.transform);
                newStratPiece.transform.Find("pieceImage").GetComponent<Image>().sprite = stratp.icon;
                newStratPiece.transform.Find("pieceTitle").GetComponent<Text>().text = stratp.title;
                newStratPiece.transform.Find("pieceDesc").GetComponent<Text>().text = stratp.description;
                newStratPiece.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                // Card i is placed at i * (width + offset), so with offset 0 the third card (i =
                // 2) starts at x = 1666.
                newStratPiece.GetComponent<RectTransform>().localPosition = new Vector3(i * (width + offset), -330, 0);
                newStratPiece.SetActive(true);
                availableStratPieces.Add(newStratPiece);
                i++;
            }
            catch (Exception e)
            { Debug.Log(e.StackTrace); }
        }

        if (i > 0)
        {
            // Widens the content to hold all cards in one row; with 4 cards it becomes 3332 units
            // wide.
            stratPieceArea.GetComponent<RectTransform>().sizeDelta = new Vector2(i * (width + offset), 270);
        }

        scrollRect = gameObject.GetComponent<ScrollRect>();

        if (stratpieces.Length != 0)
        {
            // Scrollable distance is the content width minus one visible card, so 4 cards give 833
            // / (3332 - 833) ≈ 0.333, one step per card.
            normalizedPosStep = width / (stratPieceArea.GetComponent<RectTransform>().sizeDelta.x - (width));
            normThresholdDistance = normalizedPosStep / 2;
        }

        // Emptied first because LoadMyStratPieces rebuilds the counts by adding each owned copy
        // again.
        Communication.MyStratpartsPaid.Clear();
        ui_loading.SetActive(true);
        Communication.InfoControl.webAPIServives.GetMyStratParts(LoadMyStratPieces);
        ConfermPanel.SetActive(false);
    }

    void Update()
    {
        if (dragging)
        {
            // While dragging, only the snap target moves, to the nearest whole step: with step
            // 0.333, a position of 0.45 gives round(1.35) = 1, so 0.333. The early return leaves
            // the arrows unchanged during the drag.
            currentPos = Mathf.Round(scrollRect.horizontalNormalizedPosition / normalizedPosStep) * normalizedPosStep;
            return;
        }
        else
        {
            // Moves a tenth of the remaining gap per unit of frame time, slowing as the view nears
            // currentPos.
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, currentPos, Time.deltaTime * 10);
        }

        float pos = scrollRect.horizontalNormalizedPosition;
        // Hides the left arrow within half a step of 0 and the right arrow within half a step of
        // 1; between those, both are shown.
        if (pos <= normalizedPosStep - normThresholdDistance)
        {
            arrowLeft.SetActive(false);
            arrowRight.SetActive(true);
        }
        else if (pos >= 1 - normalizedPosStep + normThresholdDistance)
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

    [SerializeField]
    GameObject arrowLeft, arrowRight;

    [SerializeField] GameObject purchasePanel;

    [SerializeField] GameObject ui_loading;
    [SerializeField] GameObject ConfermPanel; 
    string pieceName;

    /// <summary>
    /// Reads TotalBalance and price from the server reply, then shows them through setPrice.
    /// </summary>
    private void stratPartPriceHandler(string data)
    {
        SimpleJSON.JSONNode userInfo = SimpleJSON.JSON.Parse(data);
        Debug.Log("<color=teal>data"+data+" json"+userInfo+"</color>");
        balance = int.Parse(userInfo["TotalBalance"].Value);
        price = int.Parse(userInfo["price"].Value);
        setPrice();
        ui_loading.SetActive(false);
    }
    /// <summary>
    /// Reply to AddStratPartOnServer; it replaces the locally reduced balance with the server's
    /// TotalBalance.
    /// </summary>
    private void saveStratParts(string data)
    {
        SimpleJSON.JSONNode userInfo = SimpleJSON.JSON.Parse(data);
        Debug.Log("<color=teal>data" + data + " json" + userInfo + "</color>");
        balance = int.Parse(userInfo["TotalBalance"].Value);
        setPrice();
        ui_loading.SetActive(false);
    }
    /// <summary>
    /// True until the owned parts have loaded; while true, AddStratPiece neither calls the server
    /// nor reduces balance.
    /// </summary>
    bool isLoading=true;
    /// <summary>
    /// The reply maps each catalogue title to an owned count; every owned copy goes through
    /// isPurchased(null), so the limits and stp's quantity and purchased flag are rebuilt the same
    /// way a live add would do it.
    /// </summary>
    void LoadMyStratPieces(string data)
    {
        Debug.Log("<color=teal>" + data + "</color>");
        SimpleJSON.JSONNode userInfo = SimpleJSON.JSON.Parse(data);

       foreach (StratPieces_Paid stratp in stratpieces)
        {
            for (int i = 1; i <= int.Parse(userInfo[stratp.title].Value); i++)
            {
                pieceName = stratp.title;
                // With a null object, isPurchased skips the purchase panel and calls AddStratPiece
                // directly.
                isPurchased(null);
            }
                

        }
        // Cleared only after the replay, so later adds reach the server.
        isLoading = false;
        UpdateMyStratPieces();
        ui_loading.SetActive(false);
    }

    #region Buy And Publish Strat Part

    /// <summary>
    /// Price of the selected piece, set by stratPartPriceHandler.
    /// </summary>
    [SerializeField] int price=1;
    /// <summary>
    /// Starts at -1, so setPrice shows the balance in red against a price of 1 until the server
    /// replies.
    /// </summary>
    [SerializeField] int balance=-1;
    /// <summary>
    /// Catalogue entry for the current selection, set by isPurchased or RemoveStratPiece;
    /// AddStratPiece and BuyStratPart rely on it having been set first.
    /// </summary>
    StratPieces_Paid stp;
    StratPiece_Paid selectedPiece;
    /// <summary>
    /// Adds one copy of the piece named by pieceName to the player's set. stp.quantity counts paid
    /// copies and the dictionary counts chosen copies; a server add happens only when stp.purchased
    /// is false, that is, when no paid but unused copy is left.
    /// </summary>
    public void AddStratPiece()
    {
        Debug.Log("calling : AddStratPiece()");
        try
        {
            
            selectedPiece = GetStratPiece(pieceName);
            Debug.Log("<color=green>" + selectedPiece.ToString() + "</color>");
            if (Communication.MyStratpartsPaid.ContainsKey(selectedPiece))
            {
                // At the limit, nothing changes: for REMOVE_CURB, limit 2, a third add returns
                // here.
                if (Communication.MyStratpartsPaid[selectedPiece] >= stratPieceLimits[selectedPiece])
                {
                    return;
                }

                if (stp.purchased==false)
                {
                    stp.quantity++;
                    if (!isLoading)
                    {
                        ui_loading.SetActive(true);
                        Communication.InfoControl.webAPIServives.AddStratPartOnServer(pieceName, saveStratParts);
                        // Local estimate only; saveStratParts overwrites it with the server's
                        // TotalBalance.
                        balance -= price;
                    }
                    
                }

                Communication.MyStratpartsPaid[selectedPiece]++;
                Debug.Log(selectedPiece.ToString() + " : " + Communication.MyStratpartsPaid[selectedPiece].ToString());
            }
            else
            {
                // The first copy of a piece always enters the dictionary with count 1, and it is
                // charged on the server only if none has been paid yet.
                Communication.MyStratpartsPaid.Add(selectedPiece, 1);
                if (stp.quantity == 0)
                {
                    stp.quantity++;
                    if (!isLoading) 
                    {
                        ui_loading.SetActive(true);
                        Communication.InfoControl.webAPIServives.AddStratPartOnServer(pieceName, saveStratParts);
                       
                    }
                }
            }

            // When every allowed copy is paid, further adds reuse paid copies without charging.
            if(stp.quantity==stratPieceLimits[selectedPiece])
            {
                stp.purchased = true;
            }
            else if(stp.quantity<stratPieceLimits[selectedPiece] && stp.quantity == Communication.MyStratpartsPaid[selectedPiece])
            {
                 // Paid and chosen counts match, so the next add must buy a new copy.
                 stp.purchased = false;
                if (!isLoading)
                { 
                    balance -= price;
                }
            }
               
            UpdateMyStratPieces();
        }
        catch (Exception e)
        {
            Debug.Log(e.StackTrace);
        }
    }

    #region check if strat part already purchased
    /// <summary>
    /// Entry point for card clicks and for the load replay; parentObj is the clicked card, or null
    /// when replaying.
    /// </summary>
    public void isPurchased(GameObject parentObj)
    {
        
        if (parentObj != null)
        {
            // The card's title becomes the shared pieceName, and its image is copied to the
            // purchase panel.
            pieceName = parentObj.transform.Find("pieceTitle").GetComponent<Text>().text;
            pieceImage.sprite = parentObj.transform.Find("pieceImage").GetComponent<Image>().sprite;
        }
            selectedPiece = GetStratPiece(pieceName);

        foreach (StratPieces_Paid stratp in stratpieces)
        {
            // If no title matches, stp keeps its previous value.
            if (pieceName == stratp.title)
            {
                stp = stratp;
                break;
            }
        }
        Debug.Log("<b>"+stp.title+" </b>"+stp.purchased);
        if (!stp.purchased)
        {
            // The replay adds without asking; a click on an unpaid piece opens the purchase panel
            // and waits for BuyStratPart.
            if (parentObj == null) 
            {
                AddStratPiece();
                return;
            }
            purchasePanel.SetActive(true);
            return;
        }
        else
        {
            // Paid copies are available, so the piece is added with no panel and no charge.
            if (stp.purchased == true)
            {
                AddStratPiece();
            }

        }
    }

    public void closePurchasePanel()
    {
        ConfermPanel.SetActive(false);
        purchasePanel.SetActive(false);
    }
    #endregion



    #region calling webservice to check balance and price.
    public void CheckForPriceAndBalance()
    {
        Debug.Log("checking balance and price");
        ui_loading.SetActive(true);
        // Asks the server for the price of pieceName; stratPartPriceHandler receives the reply.
        Communication.InfoControl.webAPIServives.GetStratPartPrice(pieceName, new ServicesHandler.ResponseFunction(stratPartPriceHandler));
    }

    [SerializeField] private Text balanceTxt, priceTxt;

    [SerializeField]Image pieceImage;

    /// <summary>
    /// Shows balance and price, turning the balance red when it is less than the price.
    /// </summary>
    public void setPrice()
    {
        balanceTxt.text = balance+"";
        priceTxt.text = price+"";

        if (balance < price)
        {
            balanceTxt.color = Color.red;
            return;
        }
        balanceTxt.color = Color.white;
    }

    /// <summary>
    /// Does nothing when the balance is short, for example a balance of 3 against a price of 5.
    /// </summary>
    public void BuyStratPart()
    {
      
        if (balance >= price)
        {
            Debug.Log("<color=green>Adding strat part"+balance+" "+price+"</color>");
          
            //for backend
            AddStratPiece();
            // Fetches the balance and price again so the display follows the purchase.
            CheckForPriceAndBalance();
            // Shows the value balance holds right after AddStratPiece; stratPartPriceHandler
            // changes it only when its reply arrives.
            ConfermPanel.transform.GetChild(1).GetComponent<Text>().text = "Successfully Purchased Strat part : "+ stp.title+"\n Remaining Balence is : "+balance+"CC";
            ConfermPanel.SetActive(true);
        }
        else
        {
            Debug.Log("<color=red>You donot have sufficient balance</color>");
        }

    }
    #endregion

    #endregion

    #region update my strat parts
    /// <summary>
    /// Rebuilds the row of owned icons from the dictionary, placing each new icon 170 units to the
    /// right of the one before.
    /// </summary>
    void UpdateMyStratPieces()
    {
        //Update My strat part
        foreach (Transform t in availableSPs.transform)
        {
            // Unity carries out Destroy after the current frame's update, so the children can be
            // enumerated while they are scheduled for removal.
            Destroy(t.gameObject);
        }

        int i = 0;

        foreach (KeyValuePair<StratPiece_Paid, int> mySP in Communication.MyStratpartsPaid)
        {
            GameObject myStratPiece = Instantiate(smallObj);
            myStratPiece.GetComponent<Image>().sprite = GetIcon(mySP.Key);
            myStratPiece.transform.SetParent(availableSPs.transform);
            myStratPiece.SetActive(true);
            myStratPiece.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
            myStratPiece.GetComponent<RectTransform>().localPosition = new Vector3(i * 170, 0, 0);
            myStratPiece.transform.Find("numberText").GetComponent<Text>().text = mySP.Value.ToString();
            i++;

            // Each loop pass has its own mySP and myStratPiece, so every button removes its own
            // piece.
            myStratPiece.GetComponent<Button>().onClick.AddListener(delegate { RemoveStratPiece(myStratPiece, mySP.Key); });
        }
    }
    #endregion
    /// <summary>
    /// Takes away one chosen copy. Nothing is sent to the server; a paid copy that is no longer
    /// chosen can be added again for free.
    /// </summary>
    void RemoveStratPiece(GameObject obj, StratPiece_Paid piece)
    {
        foreach (StratPieces_Paid stratp in stratpieces)
        {
            Debug.Log("piece1: " + piece.ToString()+ "item: " + stratp.title);
            // The enum name WEATHER differs from its catalogue title WEATHER_PART, so that pair is
            // matched by hand.
            if (piece.ToString() == stratp.title  || (stratp.title == "WEATHER_PART" && piece.ToString()=="WEATHER"))
            {
                Debug.Log("piece: " + piece.ToString() + "item: " + stratp.title);
                stp = stratp;
                break;
            }
        }
        Debug.Log(stp.title);
        if (Communication.MyStratpartsPaid[piece] > 1)
        {
            Communication.MyStratpartsPaid[piece]--;
        }
        else
        {
            Communication.MyStratpartsPaid.Remove(piece);
            Destroy(obj);
        }
         
        #region buying the strat part bought but not published
        // With some copies paid but fewer than the limit, the next add of this piece reuses a paid
        // copy through isPurchased's direct path.
        if (stp.quantity>0 && stp.quantity<stratPieceLimits[piece 
            ])
        {
            Debug.Log("spt:"+stp.title);
            stp.purchased = true;
        }
        #endregion

        UpdateMyStratPieces();
    }

    #region Convert pieceString to pieceEnum and Icon(Sprite)

    /// <summary>
    /// Maps a catalogue title to its enum value; an unmatched title gives NONE, which
    /// stratPieceLimits does not list.
    /// </summary>
    public StratPiece_Paid GetStratPiece(string pieceName)
    {
        StratPiece_Paid typeOfPiece = StratPiece_Paid.NONE;
        switch (pieceName)
        {
            case "DOUBLE_TURN":
                typeOfPiece = StratPiece_Paid.DOUBLE_TURN;
                break;
            case "REMOVE_CURB":
                typeOfPiece = StratPiece_Paid.REMOVE_CURB;
                break;
            case "EXTRA_FUEL":
                typeOfPiece = StratPiece_Paid.EXTRA_FUEL;
                break;
            case "EXTRA_TURN":
                typeOfPiece = StratPiece_Paid.EXTRA_TURN;
                break;
            case "REPAIR_MOTOR":
                typeOfPiece = StratPiece_Paid.REPAIR_MOTOR;
                break;
            case "TURBO_BRAKE":
                typeOfPiece = StratPiece_Paid.TURBO_BRAKE;
                break;
            case "TURBO_GEAR":
                typeOfPiece = StratPiece_Paid.TURBO_GEAR;
                break;
            case "TURBO_SPEED":
                typeOfPiece = StratPiece_Paid.TURBO_SPEED;
                break;
            // The catalogue title WEATHER_PART maps to the enum value WEATHER.
            case "WEATHER_PART":
                typeOfPiece = StratPiece_Paid.WEATHER;
                break;
        }
        return typeOfPiece;
    }

    /// <summary>
    /// Returns the Inspector sprite for a piece, or null for NONE.
    /// </summary>
    Sprite GetIcon(StratPiece_Paid stratPiece)
    {
        Sprite icon = null;

        switch (stratPiece)
        {
            case StratPiece_Paid.DOUBLE_TURN:
                icon = doubleTurnIcon;
                break;
            case StratPiece_Paid.REMOVE_CURB:
                icon = removeCurbIcon;
                break;
            case StratPiece_Paid.EXTRA_FUEL:
                icon = extraFuelIcon;
                break;
            case StratPiece_Paid.EXTRA_TURN:
                icon = extraTurnIcon;
                break;
            case StratPiece_Paid.REPAIR_MOTOR:
                icon = repairMotorIcon;
                break;
            case StratPiece_Paid.TURBO_BRAKE:
                icon = turboBrakeIcon;
                break;
            case StratPiece_Paid.TURBO_GEAR:
                icon = turboGearIcon;
                break;
            case StratPiece_Paid.TURBO_SPEED:
                icon = turboSpeedIcon;
                break;
            case StratPiece_Paid.WEATHER:
                icon = weatherIcon;
                break;
            default:
                break;
        }
        return icon;
    }
    #endregion

    #region drag Section
    /// <summary>
    /// Update stops easing the view and only tracks the nearest snap point until OnEndDrag.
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
    /// Moves the snap target by one card and keeps it within 0 to 1: with step 0.333, going left
    /// from 0.333 gives 0, and going left again stays at 0.
    /// </summary>
    public void SwipeBtn(bool IsLeft)
    {
        if (IsLeft)
        {
            // Left
            currentPos -= normalizedPosStep;
            if (currentPos < 0)
            {
                currentPos = 0;
            }

        }
        else
        {
            // Right
            currentPos += normalizedPosStep;
            if (currentPos > 1)
            {
                currentPos = 1;
            }
        }

    }
    #endregion
}
#region strat_class
/// <summary>
/// Catalogue entry edited in the Inspector. Its title must match a GetStratPiece case and the key
/// in the server's owned-parts reply.
/// </summary>
[System.Serializable]
public class StratPieces_Paid
{

    public string title;
    public Sprite icon;
    public Sprite Lock;
    /// <summary>
    /// Runtime flag: true when paid copies remain that are not chosen, or when every allowed copy
    /// is paid.
    /// </summary>
    public bool purchased=false;
    /// <summary>
    /// Number of paid copies of this piece counted during this session, the replay included.
    /// </summary>
    public int quantity=0;
    [TextArea(3, 10)]
    public string description;
}
#endregion
