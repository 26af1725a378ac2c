/*
 * Runs the in-game shop. Each public button handler first checks the isInternet and IsSignedIn
 * flags on Communication.InfoControl. It then either calls a webAPIServives endpoint directly, or
 * attaches a handler to one of the Purchaser UnityEvents and starts a store purchase with
 * BuyConsumable_IAP, leaving that handler to confirm the grant with the server. Every server reply
 * is parsed with SimpleJSON. Confirmed balances, team shares, stratpart counts and licence flags
 * are copied into Communication.InfoControl or Communication.MyStratpartsPaid, InfoControl.Save is
 * called, and the result is reported through ShowMessage while loadingPanel is toggled around the
 * request. Coupon purchases add two steps: the code typed into couponCodePanel is validated before
 * the store purchase starts, and it is sent again after a successful grant. The tab methods track
 * one selected ShopTabItem and recolour the others, and OnEnable schedules the default tab
 * selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using SimpleJSON;

/// <summary>
/// Keeps no balances or inventory of its own. Every purchase reads and writes the shared state on
/// Communication, so any change made here is visible to the rest of the game once the server
/// callback has run and InfoControl.Save has persisted it.
/// </summary>
public class ShopController : MonoBehaviour
{
    #region Variables

    #region ownpurchase

    [SerializeField] StratPieces_Paid[] allStratParts;

    /// <summary>
    /// Per-piece ownership cap for paid stratparts; Button_StratParts refuses a purchase once
    /// MyStratpartsPaid reaches the value here. Every all-stratparts purchase path writes these
    /// same nine numbers directly into MyStratpartsPaid, so after a bundle purchase each piece sits
    /// exactly at its cap (WEATHER at 6, DOUBLE_TURN at 2) and any later single purchase of that
    /// piece is refused. StratPiece_Paid.NONE has no entry.
    /// </summary>
    Dictionary<StratPiece_Paid, int> stratPieceLimits = new Dictionary<StratPiece_Paid, int>
    {
        {StratPiece_Paid.DOUBLE_TURN, 2 },
        {StratPiece_Paid.EXTRA_FUEL, 1 },
        {StratPiece_Paid.EXTRA_TURN, 1 },
        {StratPiece_Paid.REMOVE_CURB, 2 },
        {StratPiece_Paid.REPAIR_MOTOR, 1 },
        {StratPiece_Paid.TURBO_BRAKE, 1 },
        {StratPiece_Paid.TURBO_GEAR, 1 },
        {StratPiece_Paid.TURBO_SPEED, 1 },
        {StratPiece_Paid.WEATHER, 6 },
    };

    /// <summary>
    /// Ticket list filled by Button_Buy_GPTicket, which reaches into it by child index. Child 2 is
    /// switched on while rows exist, and child 3 → 0 → 0 is the row container, so reordering this
    /// hierarchy in the scene changes which objects the code touches.
    /// </summary>
    [SerializeField] GameObject Shop_Buy_GPET_Panel;
    /// <summary>
    /// Prefab cloned once per ticket row. Button_Buy_GPTicket reads its children by index: children
    /// 0–5 and 7 must carry a legacy UI Text and child 6 a Button, or GetComponent returns null for
    /// that child.
    /// </summary>
    [SerializeField] GameObject GPET_Row_Item;
    /// <summary>
    /// Scratch buffer for the values in the data array of a successful ticket purchase reply. It is
    /// cleared before each fill, and the success message reads indices 0 to 2, so it needs at least
    /// three entries when the message is built.
    /// </summary>
    List<string> gpet_temp = new List<string>();

    /// <summary>
    /// One panel shared by every coupon offer in the three purchase methods. Each time an offer
    /// opens it, the heading, description, input text and confirm listener are rewritten, so only
    /// the offer opened most recently is acted on when the player confirms.
    /// </summary>
    [SerializeField] GameObject couponCodePanel;
    [SerializeField] TMP_InputField couponCode_InputField;
    [SerializeField] TMP_Text couponCodePanelHeading;
    [SerializeField] TMP_Text couponCodePanelDescription;
    /// <summary>
    /// Its runtime listeners are replaced whenever a coupon case opens the panel, so confirm always
    /// runs the flow of the last offer that was opened, never a stale one.
    /// </summary>
    [SerializeField] Button couponCodePanelConfirmButton;

    /// <summary>
    /// Blocking overlay shown while a request is pending. Server callbacks hide it on both success
    /// and failure. ShowLoading also hides it after three seconds whether or not a reply has come
    /// back.
    /// </summary>
    public GameObject loadingPanel;
    /// <summary>
    /// Generic popup whose title and body are set only through ShowMessage.
    /// </summary>
    [SerializeField] GameObject MessagePanel;
    [SerializeField] TMP_Text titleText;
    [SerializeField] TMP_Text descriptionText;

    #endregion

    /// <summary>
    /// Tabs known to this controller: any entries assigned in the inspector, plus any added at
    /// runtime through Subscribe. ResetTabs recolours all of them and DefaultTab searches them for
    /// buttonID 0.
    /// </summary>
    [SerializeField] List<ShopTabItem> tabs = new List<ShopTabItem>();
    /// <summary>
    /// Background colours that the tab methods write to ShopTabItem.bg for the idle, hovered and
    /// selected states.
    /// </summary>
    [SerializeField] Color tabIdle, tabHover, tabSelected;
    /// <summary>
    /// The tab currently selected. It stays null until OnTabSelected first runs. ResetTabs skips
    /// this tab, so its selected colour is kept while other tabs are hovered.
    /// </summary>
    [SerializeField] ShopTabItem selectedTab;

    /// <summary>
    /// Source of every BuyConsumable_IAP call and owner of the UnityEvents that the IAP flows hook
    /// into. When the inspector field is empty, OnEnable fills it from InfoControl.purchaserSrc.
    /// </summary>
    [SerializeField] private Purchaser _purchaser;
    #endregion

    #region Unity Methods
    /// <summary>
    /// Runs every time the shop object becomes active, including after Button_GogiftReward has
    /// deactivated it. Each activation therefore repeats the purchaser fallback and the default tab
    /// selection.
    /// </summary>
    private void OnEnable()
    {
        // Only falls back when no Purchaser was serialized, so an inspector reference always takes
        // priority over InfoControl.purchaserSrc.
        if(_purchaser == null)
        {
            _purchaser = Communication.InfoControl.purchaserSrc;
        }
        // DefaultTab runs 0.1 s later rather than immediately, so any Subscribe calls made within
        // that delay are already in tabs when the default is chosen. Invoke finds the method by
        // its string name, so renaming DefaultTab without changing this string makes the call fail
        // at runtime rather than at compile time.
        Invoke("DefaultTab", .1f);
    }
    #endregion

    #region ChaseDimensions Online Methods
    /// <summary>
    /// Buys one TeamShare in one of five ways chosen by type. Type 0 is a store purchase and type 1
    /// is paid with ChaseCredits. Types 2, 3 and 4 are store purchases that start only after a 20,
    /// 30 or 40 percent coupon has been validated. Any other value does nothing, as does a failed
    /// isInternet or IsSignedIn check. In every path the server's team_share field, not a local
    /// increment, becomes InfoControl.teamShare, so the local count always mirrors the server after
    /// a success.
    /// </summary>
    public void Purchase_Btn_TeamShare(int type)
    {
        // Reassigned only in the coupon cases, where it becomes the coupon panel heading.
        string responseTitle = "Login Error";
        if (Communication.InfoControl.isInternet)
        {
            if (Communication.InfoControl.IsSignedIn)
            {
                switch (type)
                {
                    case 0:
                        {
                            // Shown before the store dialog opens and hidden only by the server
                            // callbacks inside the listener below. The overlay therefore covers
                            // the whole store step plus the confirmation request.
                            loadingPanel.SetActive(true);

                            // RemoveAllListeners drops the runtime handlers added by earlier
                            // presses. Tapping the button several times therefore leaves exactly
                            // one confirmation handler on TeamShare_Event, not one per tap.
                            _purchaser.TeamShare_Event.RemoveAllListeners();
                            // Attached before BuyConsumable_IAP is called, so the handler is
                            // already registered whenever _purchaser raises TeamShare_Event. When
                            // it runs, it asks the server to grant the share with Shop_TeamShare
                            // mode 0 and no code.
                            _purchaser.TeamShare_Event.AddListener(() =>
                            {
                                Communication.InfoControl.webAPIServives.Shop_TeamShare(0, "0", (string response) =>
                                {
                                    // A status of exactly "success" counts as granted. Any other
                                    // status falls to the error popup, and a transport failure
                                    // goes to the second callback.
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        // The server's total replaces the local value rather than
                                        // being added to it. For example, a reply of team_share 3
                                        // sets teamShare to 3 whatever the previous local count
                                        // was. int.Parse requires the field to be an integer
                                        // string.
                                        int _teamShare = int.Parse(parserNode["team_share"].Value);
                                        Communication.InfoControl.teamShare = _teamShare;
                                        // Save runs before the transaction is logged, so the new
                                        // total is persisted even if the logging request fails.
                                        Communication.InfoControl.Save();
                                        // Writes an entry to the server's transaction record. Its
                                        // reply is only written to the console and no error
                                        // callback is given, so this call never changes what the
                                        // player sees.
                                        Communication.InfoControl.webAPIServives.RecordTransaction("IAP: One TeamShare", 0, 17000000, 1, (string response) =>
                                        {
                                            JSONNode parserNode = JSON.Parse(response);
                                            if (parserNode["status"].Value == "success")
                                            {
                                                Debug.Log("IAP: One TeamShare: " + parserNode["message"].Value);
                                            }
                                            else
                                            {
                                                Debug.Log("IAP: One TeamShare: " + parserNode["message"].Value);
                                            }
                                        }, null);

                                        // The price line is fixed text. The totals line comes from
                                        // the server reply, so a team_share of 3 ends the message
                                        // with "Total TeamShares: 3".
                                        string notifDesp = "You've purchased ONE Team Share in exchange of\n" +
                                                            "99.9 USD" + "\n\nTotal TeamShares: " + _teamShare.ToString();
                                        ShowMessage("Purchase Success", notifDesp);
                                        loadingPanel.SetActive(false);
                                    }
                                    else
                                    {
                                        // Failure text is read from the messages field, whereas
                                        // most of the other replies handled in this class use
                                        // message.
                                        ShowMessage("Purchase Error", parserNode["messages"].Value);
                                        loadingPanel.SetActive(false);
                                    }
                                }, (string response) =>
                                {
                                    // Transport failure: the overlay is cleared and the response
                                    // is only logged, so no popup appears on this path.
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            // Starts the store purchase with identifier ts and a second argument
                            // of 0. The grant happens later, inside the TeamShare_Event handler
                            // registered above.
                            _purchaser.BuyConsumable_IAP("ts", 0);


                            break;
                        }
                    case 1:
                        {
                            loadingPanel.SetActive(true);
                            // Strict comparison, so a balance of exactly 100,000,000 takes the
                            // not-enough branch and no request is sent. When the request is sent,
                            // the server's total_balance replaces the local balance instead of the
                            // price being subtracted here.
                            if (Communication.InfoControl.ChaseCredits > 100000000)
                            {
                                // Mode 1 has no store step, so the request goes out as soon as the
                                // button is pressed.
                                Communication.InfoControl.webAPIServives.Shop_TeamShare(1, "0", (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        int _teamShare = int.Parse(parserNode["team_share"].Value);
                                        // InvariantCulture makes '.' the decimal separator
                                        // whatever the device locale, so a reply such as
                                        // 23500000.5 parses the same everywhere. The parsed value
                                        // overwrites ChaseCredits.
                                        float _cc = float.Parse(parserNode["total_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                        Communication.InfoControl.teamShare = _teamShare;
                                        Communication.InfoControl.ChaseCredits = _cc;
                                        Communication.InfoControl.Save();
                                        Communication.InfoControl.webAPIServives.RecordTransaction("IAP: One TeamShare with 100mill CC", 0, 100000000, 1, (string response) =>
                                        {
                                            JSONNode parserNode = JSON.Parse(response);
                                            if (parserNode["status"].Value == "success")
                                            {
                                                Debug.Log("IAP: One TeamShare with 100 mill: " + parserNode["message"].Value);
                                            }
                                            else
                                            {
                                                Debug.Log("IAP: One TeamShare with 100 mill: " + parserNode["message"].Value);
                                            }
                                        }, null);

                                        // FormatLargeNumber renders the new balance, and the team
                                        // share total is appended as a plain integer.
                                        string notifDesp = "You've purchased ONE Team Share in exchange of\n" +
                                                            "100 Million ChaseCredits" + "\n\nTotal Balance: " + Communication.InfoControl.FormatLargeNumber(_cc) + " cc\nTotal TeamShares: " + _teamShare.ToString();
                                        ShowMessage("Purchase Success", notifDesp);
                                        loadingPanel.SetActive(false);
                                    }
                                    else
                                    {
                                        ShowMessage("Purchase Error", parserNode["messages"].Value);
                                        loadingPanel.SetActive(false);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            }
                            else
                            {
                                // Built from the local balance only, without contacting the
                                // server. The overlay shown at the start of this case is hidden
                                // straight after the popup.
                                string notifDesp = "Not Enough ChaseCredits to Buy One TeamShare.\n\n" +
                                    "One TeamShare Price: " + Communication.InfoControl.FormatLargeNumber(100000000) + "\n\n" +
                                    "Total Balance: " + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits);
                                ShowMessage("Purchase Error", notifDesp);
                                loadingPanel.SetActive(false);
                            }

                            break;
                        }
                    case 2:
                        {
                            // Coupon flow at 20 percent. This only opens and prepares
                            // couponCodePanel; all network work waits for its confirm button.
                            // Cases 3 and 4 repeat the same steps with the 30 and 40 percent
                            // events, product identifiers and texts.
                            responseTitle = "Buy One Team share with 20% Discount Coupon";
                            couponCodePanel.SetActive(true);
                            // Clears any code left from an earlier attempt, so a code typed for
                            // one offer never carries over to another.
                            couponCode_InputField.text = "";
                            couponCodePanelHeading.text = responseTitle;
                            couponCodePanelDescription.text = "Kindly enter the coupon code of 20% you've below to proceed discounted in app purchase.";
                            // Replaces the confirm button's runtime listeners, so pressing confirm
                            // runs only this offer's flow.
                            couponCodePanelConfirmButton.onClick.RemoveAllListeners();
                            couponCodePanelConfirmButton.onClick.AddListener(() =>
                            {
                                // Read when confirm is pressed, not when the panel opens, and
                                // trimmed so stray spaces are not sent. The captured _code is then
                                // reused for validation, for the success text and for the mode 3
                                // call after the grant.
                                string _code = couponCode_InputField.text.Trim();

                                loadingPanel.SetActive(true);

                                // Mode 2 sends the code before any store purchase. Only a success
                                // reply leads to BuyConsumable_IAP, so a rejected code never opens
                                // the store dialog.
                                Communication.InfoControl.webAPIServives.Shop_TeamShare(2, _code, (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        // The coupon panel closes but the overlay stays on until
                                        // the grant callback inside the event handler finishes.
                                        couponCodePanel.SetActive(false);
                                        loadingPanel.SetActive(true);
                                        /////Buy IAP
                                        _purchaser.TeamShare_20DC_Event.RemoveAllListeners();
                                        // Same register-then-buy pattern as case 0, on the 20
                                        // percent event. The handler grants through mode 0, the
                                        // same request the plain store purchase uses, so the
                                        // coupon affects only which store product is bought.
                                        _purchaser.TeamShare_20DC_Event.AddListener(() =>
                                        {
                                            Communication.InfoControl.webAPIServives.Shop_TeamShare(0, "0", (string response) =>
                                            {
                                                JSONNode parserNode = JSON.Parse(response);
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    int _teamShare = int.Parse(parserNode["team_share"].Value);
                                                    Communication.InfoControl.teamShare = _teamShare;
                                                    Communication.InfoControl.Save();
                                                    // The code is echoed back to the player together
                                                    // with the server's new team share total.
                                                    string notifDesp = "Successfully Purchased One TeamShare with Code: " + _code + "\n\nTotal TeamShares: " + _teamShare.ToString();
                                                    ShowMessage("Purchase Success", notifDesp);
                                                    // Mode 3 with the same code is sent only after the
                                                    // grant succeeds, so it is never sent for a failed
                                                    // grant. Its reply is only logged as code consumed
                                                    // or not, and has no effect on the UI.
                                                    Communication.InfoControl.webAPIServives.Shop_TeamShare(3, _code, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("Code Consumed Success");
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("Code Consumed Fail");
                                                        }
                                                    }, null);

                                                    // Recorded with the code in the label. Unlike the
                                                    // case 0 record, all three numeric arguments except
                                                    // the last are 0.
                                                    Communication.InfoControl.webAPIServives.RecordTransaction("IAP: One TeamShare with " + _code, 0, 0, 1, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("IAP: One TeamShare with 20%: " + parserNode["message"].Value);
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("IAP: One TeamShare with 20%: " + parserNode["message"].Value);
                                                        }
                                                    }, null);
                                                    // Hidden after the success message and both
                                                    // follow-up requests are sent; the follow-ups
                                                    // complete in the background.
                                                    loadingPanel.SetActive(false);
                                                }
                                                else
                                                {
                                                    // This failure path reads message (singular), while
                                                    // the case 0 failure path reads messages.
                                                    string notifDesp = parserNode["message"].Value + "\nCannot Purchase TeamShare at this time try again Later.";
                                                    ShowMessage("Purchase Fail", notifDesp);
                                                    loadingPanel.SetActive(false);
                                                    Debug.Log(notifDesp);
                                                }
                                            }, (string response) =>
                                            {
                                                // The grant request did not reach the server after
                                                // the store step. The player is told to retry, and
                                                // no local value has changed.
                                                string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                                ShowMessage("Internal Server Error", notifDesp);
                                                loadingPanel.SetActive(false);
                                            });
                                        });
                                        // Starts the store purchase with identifier ts20. The
                                        // grant waits for TeamShare_20DC_Event.
                                        _purchaser.BuyConsumable_IAP("ts20", 0);
                                    }
                                    else
                                    {
                                        // Validation refused: the server's message is shown, the
                                        // overlay and coupon panel are closed, and no store
                                        // purchase starts.
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase TeamShare at this time try again Later.";
                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        couponCodePanel.SetActive(false);
                                        Debug.Log(parserNode["message"].Value);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            break;
                        }
                    case 3:
                        {
                            // Coupon flow at 30 percent. It matches case 2 except for
                            // TeamShare_30DC_Event, product identifier ts30 and the message texts.
                            responseTitle = "Buy One Team share with 30% Discount Coupon";
                            couponCodePanel.SetActive(true);
                            couponCode_InputField.text = "";
                            couponCodePanelHeading.text = responseTitle;
                            couponCodePanelDescription.text = "Kindly enter the coupon code of 30% you've below to proceed discounted in app purchase.";
                            couponCodePanelConfirmButton.onClick.RemoveAllListeners();
                            couponCodePanelConfirmButton.onClick.AddListener(() =>
                            {
                                string _code = couponCode_InputField.text.Trim();

                                loadingPanel.SetActive(true);

                                // Validation again uses mode 2 with the trimmed code, exactly as
                                // in case 2.
                                Communication.InfoControl.webAPIServives.Shop_TeamShare(2, _code, (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        couponCodePanel.SetActive(false);
                                        loadingPanel.SetActive(true);
                                        /////Buy IAP
                                        _purchaser.TeamShare_30DC_Event.RemoveAllListeners();
                                        // The handler grants through mode 0 and sends the code
                                        // with mode 3 only after a successful grant.
                                        _purchaser.TeamShare_30DC_Event.AddListener(() =>
                                        {
                                            Communication.InfoControl.webAPIServives.Shop_TeamShare(0, "0", (string response) =>
                                            {
                                                JSONNode parserNode = JSON.Parse(response);
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    int _teamShare = int.Parse(parserNode["team_share"].Value);
                                                    Communication.InfoControl.teamShare = _teamShare;
                                                    Communication.InfoControl.Save();
                                                    string notifDesp = "Successfully Purchased One TeamShare with Code: " + _code + "\n\nTotal TeamShare: " + _teamShare.ToString();
                                                    ShowMessage("Purchase Success", notifDesp);
                                                    Communication.InfoControl.webAPIServives.Shop_TeamShare(3, _code, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("Code Consumed Success");
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("Code Consumed Fail");
                                                        }
                                                    }, null);

                                                    Communication.InfoControl.webAPIServives.RecordTransaction("IAP: One TeamShare with " + _code, 0, 0, 1, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("IAP: One TeamShare with 30%: " + parserNode["message"].Value);
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("IAP: One TeamShare with 30%: " + parserNode["message"].Value);
                                                        }
                                                    }, null);
                                                    loadingPanel.SetActive(false);
                                                }
                                                else
                                                {
                                                    string notifDesp = parserNode["message"].Value + "\nCannot Purchase TeamShare with 30% Discount Coupon at this time try again Later.";
                                                    ShowMessage("Purchase Fail", notifDesp);
                                                    loadingPanel.SetActive(false);
                                                    Debug.Log(notifDesp);
                                                }
                                            }, (string response) =>
                                            {
                                                string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                                ShowMessage("Internal Server Error", notifDesp);
                                                loadingPanel.SetActive(false);
                                            });
                                        });
                                        // Starts the store purchase with identifier ts30.
                                        _purchaser.BuyConsumable_IAP("ts30", 0);
                                    }
                                    else
                                    {
                                        // Shows the server's refusal and hides the overlay.
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase TeamShare at this time try again Later.";
                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        Debug.Log(parserNode["message"].Value);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            break;
                        }
                    case 4:
                        {
                            // Coupon flow at 40 percent. It matches case 2 except for
                            // TeamShare_40DC_Event, product identifier ts40 and the message texts.
                            responseTitle = "Buy One Team share with 40% Discount Coupon";
                            couponCodePanel.SetActive(true);
                            couponCode_InputField.text = "";
                            couponCodePanelHeading.text = responseTitle;
                            couponCodePanelDescription.text = "Kindly enter the coupon code of 40% you've below to proceed discounted in app purchase.";
                            couponCodePanelConfirmButton.onClick.RemoveAllListeners();
                            couponCodePanelConfirmButton.onClick.AddListener(() =>
                            {
                                string _code = couponCode_InputField.text.Trim();

                                loadingPanel.SetActive(true);

                                // Mode 2 validation with the trimmed code; a store purchase
                                // follows only on success.
                                Communication.InfoControl.webAPIServives.Shop_TeamShare(2, _code, (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        couponCodePanel.SetActive(false);
                                        loadingPanel.SetActive(true);
                                        /////Buy IAP
                                        _purchaser.TeamShare_40DC_Event.RemoveAllListeners();
                                        // Grant through mode 0, then the code is sent with mode 3,
                                        // exactly as in case 2.
                                        _purchaser.TeamShare_40DC_Event.AddListener(() =>
                                        {
                                            Communication.InfoControl.webAPIServives.Shop_TeamShare(0, "0", (string response) =>
                                            {
                                                JSONNode parserNode = JSON.Parse(response);
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    int _teamShare = int.Parse(parserNode["team_share"].Value);
                                                    Communication.InfoControl.teamShare = _teamShare;
                                                    Communication.InfoControl.Save();
                                                    string notifDesp = "Successfully Purchased One TeamShare with Code: " + _code + "\n\nTotal TeamShare: " + _teamShare.ToString();
                                                    ShowMessage("Purchase Success", notifDesp);
                                                    Communication.InfoControl.webAPIServives.Shop_TeamShare(3, _code, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("Code Consumed Success");
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("Code Consumed Fail");
                                                        }
                                                    }, null);

                                                    Communication.InfoControl.webAPIServives.RecordTransaction("IAP: One TeamShare with " + _code, 0, 0, 1, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("IAP: One TeamShare with 40%: " + parserNode["message"].Value);
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("IAP: One TeamShare with 40%: " + parserNode["message"].Value);
                                                        }
                                                    }, null);
                                                    loadingPanel.SetActive(false);
                                                }
                                                else
                                                {
                                                    string notifDesp = parserNode["message"].Value + "\nCannot Purchase TeamShare with 40% Discount Coupon at this time try again Later.";
                                                    ShowMessage("Purchase Fail", notifDesp);
                                                    loadingPanel.SetActive(false);
                                                    Debug.Log(notifDesp);
                                                }
                                            }, (string response) =>
                                            {
                                                string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                                ShowMessage("Internal Server Error", notifDesp);
                                                loadingPanel.SetActive(false);
                                            });
                                        });
                                        // Starts the store purchase with identifier ts40.
                                        _purchaser.BuyConsumable_IAP("ts40", 0);
                                    }
                                    else
                                    {
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase TeamShare at this time try again Later.";
                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        couponCodePanel.SetActive(false);
                                        Debug.Log(parserNode["message"].Value);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            break;
                        }
                    // Types outside 0–4 fall through with no UI change.
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Buys the whole stratpart set. Type 0 is a store purchase and type 1 is paid with
    /// ChaseCredits. Types 2, 3 and 4 are store purchases that start after a 20, 30 or 40 percent
    /// coupon is validated. The server reply carries no counts, so success sets every
    /// MyStratpartsPaid entry to its cap locally. When offline or signed out, a popup titled Login
    /// Error says which requirement is missing.
    /// </summary>
    public void Purchase_Btn_Stratparts(int type)
    {
        string responseTitle = "Login Error";
        if (Communication.InfoControl.isInternet)
        {
            if (Communication.InfoControl.IsSignedIn)
            {
                switch (type)
                {
                    case 0:
                        {
                            responseTitle = "Buy All Stratparts";
                            loadingPanel.SetActive(true);

                            // Clears handlers from earlier presses, so one store completion grants
                            // the set once.
                            _purchaser.AllStratparts_Event.RemoveAllListeners();
                            // Registered before the store purchase starts. It confirms through
                            // Shop_AllStratparts mode 0.
                            _purchaser.AllStratparts_Event.AddListener(() =>
                            {
                                // The handler turns the overlay on itself, so it is visible during
                                // the confirmation request even if it was hidden after the store
                                // step.
                                loadingPanel.SetActive(true);
                                Communication.InfoControl.webAPIServives.Shop_AllStratparts(0, "0", (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        // Assigns the caps rather than adding to existing counts.
                                        // A player who owned one REMOVE_CURB ends with 2, not 3,
                                        // the same as a player who owned none. The indexer also
                                        // creates keys that are missing. The nine values match
                                        // stratPieceLimits entry for entry, so every piece reads
                                        // as at its limit afterwards.
                                        Communication.MyStratpartsPaid[StratPiece_Paid.DOUBLE_TURN] = 2;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_FUEL] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_TURN] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.REMOVE_CURB] = 2;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.REPAIR_MOTOR] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_BRAKE] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_GEAR] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_SPEED] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.WEATHER] = 6;

                                        // Persists the new counts. Unlike type 1, this path leaves
                                        // ChaseCredits untouched.
                                        Communication.InfoControl.Save();

                                        // Transaction record for the store purchase. The reply
                                        // only reaches the console.
                                        Communication.InfoControl.webAPIServives.RecordTransaction("IAP: All Stratparts", 0, 0, 0, (string response) =>
                                        {
                                            JSONNode parserNode = JSON.Parse(response);
                                            if (parserNode["status"].Value == "success")
                                            {
                                                Debug.Log("IAP: All Stratparts: " + parserNode["message"].Value);
                                            }
                                            else
                                            {
                                                Debug.Log("IAP: All Stratparts: " + parserNode["message"].Value);
                                            }
                                        }, null);

                                        // Fixed success text; nothing in it comes from the reply.
                                        string notifDesp = "You've purchased All Stratparts in exchange of\n\n17.9 USD";
                                        ShowMessage("Purchase Success", notifDesp);
                                        loadingPanel.SetActive(false);
                                    }
                                    else
                                    {
                                        // Shows the server's message field as the error text.
                                        ShowMessage("Purchase Error", parserNode["message"].Value);
                                        loadingPanel.SetActive(false);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            // Starts the store purchase with identifier sp. The grant waits for
                            // AllStratparts_Event.
                            _purchaser.BuyConsumable_IAP("sp", 0);


                            break;
                        }
                    case 1:
                        {
                            responseTitle = "Buy All Stratparts";
                            // Strict check against 18,000,000: a balance of exactly 18,000,000
                            // shows the not-enough popup without contacting the server, while
                            // 18,000,001 sends the request.
                            if (Communication.InfoControl.ChaseCredits > 18000000)
                            {
                                loadingPanel.SetActive(true);
                                // Mode 1 charges ChaseCredits on the server immediately; there is
                                // no store step.
                                Communication.InfoControl.webAPIServives.Shop_AllStratparts(1, "0", (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        // The same cap assignment as the store path, followed by
                                        // the balance update from the reply.
                                        Communication.MyStratpartsPaid[StratPiece_Paid.DOUBLE_TURN] = 2;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_FUEL] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_TURN] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.REMOVE_CURB] = 2;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.REPAIR_MOTOR] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_BRAKE] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_GEAR] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_SPEED] = 1;
                                        Communication.MyStratpartsPaid[StratPiece_Paid.WEATHER] = 6;
                                        // total_balance replaces the local balance, parsed with
                                        // InvariantCulture like the other float balances in this
                                        // class.
                                        float _cc = float.Parse(parserNode["total_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                        Communication.InfoControl.ChaseCredits = _cc;
                                        Communication.InfoControl.Save();

                                        // The 18,000,000 figure goes in the second numeric
                                        // argument, matching the placement used for the TeamShare
                                        // credit purchase.
                                        Communication.InfoControl.webAPIServives.RecordTransaction("IAP: All Stratparts with 18mill CC", 0, 18000000, 0, (string response) =>
                                        {
                                            JSONNode parserNode = JSON.Parse(response);
                                            if (parserNode["status"].Value == "success")
                                            {
                                                Debug.Log("IAP: All Stratparts: " + parserNode["message"].Value);
                                            }
                                            else
                                            {
                                                Debug.Log("IAP: All Stratparts: " + parserNode["message"].Value);
                                            }
                                        }, null);

                                        // The new balance comes from the reply and is formatted
                                        // with FormatLargeNumber.
                                        string notifDesp = "You've purchased All Stratparts in exchange of\n\n18 Million ChaseCredits\n\nTotal Balance: " + Communication.InfoControl.FormatLargeNumber(_cc);
                                        ShowMessage("Purchase Success", notifDesp);
                                        loadingPanel.SetActive(false);
                                    }
                                    else
                                    {
                                        ShowMessage("Purchase Error", parserNode["message"].Value);
                                        loadingPanel.SetActive(false);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            }
                            else
                            {
                                // No overlay was shown on this path, so nothing needs hiding; the
                                // balance in the text is the local one.
                                string notifDesp = "Not Enough ChaseCredits to Buy All Stratparts.\n\n" +
                                    "Price of All Stratparts is: 18 Million ChaseCredits" + "\n\n" +
                                    "Total Balance: " + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits);
                                ShowMessage("Purchase Fail", notifDesp);
                            }
                            break;
                        }
                    case 2:
                        {
                            // Coupon flow at 20 percent for the full set. It follows the same
                            // steps as the TeamShare coupon flow but uses Shop_AllStratparts and
                            // AllStratparts_20DC_Event.
                            responseTitle = "Buy All Stratparts with 20% Discount Coupon";
                            couponCodePanel.SetActive(true);
                            couponCode_InputField.text = "";
                            couponCodePanelHeading.text = responseTitle;
                            couponCodePanelDescription.text = "Kindly enter the coupon code of 20% you've below to proceed discounted in app purchase.";
                            couponCodePanelConfirmButton.onClick.RemoveAllListeners();
                            couponCodePanelConfirmButton.onClick.AddListener(() =>
                            {
                                string _code = couponCode_InputField.text.Trim();

                                loadingPanel.SetActive(true);

                                // Mode 2 validates the code. The store purchase sp20 starts only
                                // if the reply status is success.
                                Communication.InfoControl.webAPIServives.Shop_AllStratparts(2, _code, (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        // The panel closes while the overlay stays up through the
                                        // store step and the grant.
                                        couponCodePanel.SetActive(false);
                                        loadingPanel.SetActive(true);
                                        /////Buy IAP
                                        _purchaser.AllStratparts_20DC_Event.RemoveAllListeners();
                                        // Registered on the 20 percent event before
                                        // BuyConsumable_IAP, so the handler is ready when the
                                        // event is raised.
                                        _purchaser.AllStratparts_20DC_Event.AddListener(() =>
                                        {
                                            // Grant uses mode 0, the same request as the plain
                                            // store purchase, and then sets the same caps.
                                            Communication.InfoControl.webAPIServives.Shop_AllStratparts(0, "0", (string response) =>
                                            {
                                                JSONNode parserNode = JSON.Parse(response);
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    // Caps assigned as in case 0, so a coupon purchase
                                                    // leaves the same counts as a full-price one.
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.DOUBLE_TURN] = 2;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_FUEL] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_TURN] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.REMOVE_CURB] = 2;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.REPAIR_MOTOR] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_BRAKE] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_GEAR] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_SPEED] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.WEATHER] = 6;

                                                    Communication.InfoControl.Save();
                                                    string notifDesp = "Successfully Purchased All Stratparts with Code: " + _code;
                                                    ShowMessage("Purchase Success", notifDesp);
                                                    // Mode 3 with the code runs only after the grant
                                                    // succeeded; its result is only logged.
                                                    Communication.InfoControl.webAPIServives.Shop_AllStratparts(3, _code, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("Code Consumed Success");
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("Code Consumed Fail");
                                                        }
                                                    }, null);

                                                    // Recorded with the code in the label and a final
                                                    // numeric argument of 1, unlike the case 0 record,
                                                    // which passes 0 there.
                                                    Communication.InfoControl.webAPIServives.RecordTransaction("IAP: All Stratparts with " + _code, 0, 0, 1, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("IAP: All Stratparts with 20%: " + parserNode["message"].Value);
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("IAP: All Stratparts with 20%: " + parserNode["message"].Value);
                                                        }
                                                    }, null);
                                                    loadingPanel.SetActive(false);
                                                }
                                                else
                                                {
                                                    // Grant refused after the store step: the server's
                                                    // message is shown and no counts are changed.
                                                    string notifDesp = parserNode["message"].Value + "\nCannot Purchase All Stratparts at this time.\nTry again Later...";
                                                    ShowMessage("Purchase Fail", notifDesp);
                                                    loadingPanel.SetActive(false);
                                                    Debug.Log(notifDesp);
                                                }
                                            }, (string response) =>
                                            {
                                                // Transport failure on the grant. Counts and balance
                                                // stay as they were.
                                                string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                                ShowMessage("Internal Server Error", notifDesp);
                                                loadingPanel.SetActive(false);
                                            });
                                        });
                                        // Starts the store purchase with identifier sp20.
                                        _purchaser.BuyConsumable_IAP("sp20", 0);
                                    }
                                    else
                                    {
                                        // Validation refused: popup shown, overlay and coupon
                                        // panel closed, no store purchase started.
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase All Stratparts at this time.\nTry again Later...";
                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        couponCodePanel.SetActive(false);
                                        Debug.Log(parserNode["message"].Value);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            break;
                        }
                    case 3:
                        {
                            // Coupon flow at 30 percent for the full set. It matches case 2 except
                            // for AllStratparts_30DC_Event and identifier sp30.
                            responseTitle = "Buy All Strat Parts with 30% Discount Coupon";
                            couponCodePanel.SetActive(true);
                            couponCode_InputField.text = "";
                            couponCodePanelHeading.text = responseTitle;
                            couponCodePanelDescription.text = "Kindly enter the coupon code of 30% you've below to proceed discounted in app purchase.";
                            couponCodePanelConfirmButton.onClick.RemoveAllListeners();
                            couponCodePanelConfirmButton.onClick.AddListener(() =>
                            {
                                string _code = couponCode_InputField.text.Trim();

                                loadingPanel.SetActive(true);

                                // Mode 2 validation with the trimmed code.
                                Communication.InfoControl.webAPIServives.Shop_AllStratparts(2, _code, (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        couponCodePanel.SetActive(false);
                                        loadingPanel.SetActive(true);
                                        /////Buy IAP
                                        _purchaser.AllStratparts_30DC_Event.RemoveAllListeners();
                                        // Grant through mode 0 and cap assignment, then mode 3
                                        // with the code.
                                        _purchaser.AllStratparts_30DC_Event.AddListener(() =>
                                        {
                                            Communication.InfoControl.webAPIServives.Shop_AllStratparts(0, "0", (string response) =>
                                            {
                                                JSONNode parserNode = JSON.Parse(response);
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.DOUBLE_TURN] = 2;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_FUEL] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_TURN] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.REMOVE_CURB] = 2;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.REPAIR_MOTOR] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_BRAKE] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_GEAR] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_SPEED] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.WEATHER] = 6;

                                                    Communication.InfoControl.Save();
                                                    string notifDesp = "Successfully Purchased All Stratparts with Code: " + _code;
                                                    ShowMessage("Purchase Success", notifDesp);
                                                    Communication.InfoControl.webAPIServives.Shop_AllStratparts(3, _code, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("Code Consumed Success");
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("Code Consumed Fail");
                                                        }
                                                    }, null);

                                                    Communication.InfoControl.webAPIServives.RecordTransaction("IAP: All Stratparts with " + _code, 0, 0, 1, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("IAP: All Stratparts with 30%: " + parserNode["message"].Value);
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("IAP: All Stratparts with 30%: " + parserNode["message"].Value);
                                                        }
                                                    }, null);
                                                    loadingPanel.SetActive(false);
                                                }
                                                else
                                                {
                                                    string notifDesp = parserNode["message"].Value + "\nCannot Purchase All Stratparts with 30% Discount Coupon Code at this time try again Later.";
                                                    ShowMessage("Purchase Fail", notifDesp);
                                                    loadingPanel.SetActive(false);
                                                    Debug.Log(notifDesp);
                                                }
                                            }, (string response) =>
                                            {
                                                string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                                ShowMessage("Internal Server Error", notifDesp);
                                                loadingPanel.SetActive(false);
                                            });
                                        });
                                        // Starts the store purchase with identifier sp30.
                                        _purchaser.BuyConsumable_IAP("sp30", 0);
                                    }
                                    else
                                    {
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase All Stratparts at this time.\nTry again Later...";
                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        couponCodePanel.SetActive(false);
                                        Debug.Log(parserNode["message"].Value);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            break;
                        }
                    case 4:
                        {
                            // Coupon flow at 40 percent for the full set. It matches case 2 except
                            // for AllStratparts_40DC_Event and identifier sp40.
                            responseTitle = "Buy All Strat Parts with 40% Discount Coupon";
                            couponCodePanel.SetActive(true);
                            couponCode_InputField.text = "";
                            couponCodePanelHeading.text = responseTitle;
                            couponCodePanelDescription.text = "Kindly enter the coupon code of 40% you've below to proceed discounted in app purchase.";
                            couponCodePanelConfirmButton.onClick.RemoveAllListeners();
                            couponCodePanelConfirmButton.onClick.AddListener(() =>
                            {
                                string _code = couponCode_InputField.text.Trim();

                                loadingPanel.SetActive(true);

                                // Mode 2 validation with the trimmed code.
                                Communication.InfoControl.webAPIServives.Shop_AllStratparts(2, _code, (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        couponCodePanel.SetActive(false);
                                        loadingPanel.SetActive(true);
                                        /////Buy IAP
                                        _purchaser.AllStratparts_40DC_Event.RemoveAllListeners();
                                        // Grant through mode 0 and cap assignment, then mode 3
                                        // with the code.
                                        _purchaser.AllStratparts_40DC_Event.AddListener(() =>
                                        {
                                            Communication.InfoControl.webAPIServives.Shop_AllStratparts(0, "0", (string response) =>
                                            {
                                                JSONNode parserNode = JSON.Parse(response);
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.DOUBLE_TURN] = 2;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_FUEL] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.EXTRA_TURN] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.REMOVE_CURB] = 2;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.REPAIR_MOTOR] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_BRAKE] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_GEAR] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.TURBO_SPEED] = 1;
                                                    Communication.MyStratpartsPaid[StratPiece_Paid.WEATHER] = 6;

                                                    Communication.InfoControl.Save();
                                                    string notifDesp = "Successfully Purchased All Stratparts with Code: " + _code;
                                                    ShowMessage("Purchase Success", notifDesp);
                                                    Communication.InfoControl.webAPIServives.Shop_AllStratparts(3, _code, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("Code Consumed Success");
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("Code Consumed Fail");
                                                        }
                                                    }, null);

                                                    Communication.InfoControl.webAPIServives.RecordTransaction("IAP: All Stratparts with " + _code, 0, 0, 1, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("IAP: All Stratparts with 40%: " + parserNode["message"].Value);
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("IAP: All Stratparts with 40%: " + parserNode["message"].Value);
                                                        }
                                                    }, null);
                                                    loadingPanel.SetActive(false);
                                                }
                                                else
                                                {
                                                    string notifDesp = parserNode["message"].Value + "\nCannot Purchase All Stratparts with 40% Discount Coupon Code at this time try again Later.";
                                                    ShowMessage("Purchase Fail", notifDesp);
                                                    loadingPanel.SetActive(false);
                                                    Debug.Log(notifDesp);
                                                }
                                            }, (string response) =>
                                            {
                                                string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                                ShowMessage("Internal Server Error", notifDesp);
                                                loadingPanel.SetActive(false);
                                            });
                                        });
                                        // Starts the store purchase with identifier sp40.
                                        _purchaser.BuyConsumable_IAP("sp40", 0);
                                    }
                                    else
                                    {
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase All Stratparts at this time.\nTry again Later...";
                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        couponCodePanel.SetActive(false);
                                        Debug.Log(parserNode["message"].Value);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            break;
                        }
                    // Types outside 0–4 do nothing.
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                // Signed-out path. No case ran, so the title is still the initial Login Error.
                ShowMessage(responseTitle, "Please Sigin first to continue...");
            }
        }
        else
        {
            // Offline path, reported under the same initial title.
            ShowMessage(responseTitle, "connect to the internet first and login to continue . . .");
        }
    }

    /// <summary>
    /// Buys ChaseCredit packs. Types 0 and 2 are store purchases of the 3M and 6M packs. Types 1
    /// and 3 are the same packs bought after a 20 percent coupon is validated. Shop_ChaseCredits
    /// confirms the 3M pack with mode 0 and the 6M pack with mode 1; mode 2 validates a code and
    /// mode 3 sends it again after a grant. The new balance always comes from total_balance in the
    /// reply, never from adding the pack size locally.
    /// </summary>
    public void Purchase_Btn_ChaseCredits(int _type)
    {
        string responseTitle = "Login Error";
        if (Communication.InfoControl.isInternet)
        {
            if (Communication.InfoControl.IsSignedIn)
            {
                switch (_type)
                {
                    case 0:
                        {
                            /////Buy IAP
                            loadingPanel.SetActive(true);
                            // The title is assigned but this case shows no panel with it; messages
                            // below use their own titles.
                            responseTitle = "Buy 3 million ChaseCredits";
                            // Clears earlier CC3M_Event handlers so one store completion triggers
                            // one grant.
                            _purchaser.CC3M_Event.RemoveAllListeners();
                            // Registered before the store purchase. It confirms the 3M pack with
                            // Shop_ChaseCredits mode 0.
                            _purchaser.CC3M_Event.AddListener(() =>
                            {
                                Communication.InfoControl.webAPIServives.Shop_ChaseCredits(0, "0", (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        // total_balance replaces the local balance, parsed with
                                        // InvariantCulture.
                                        float _cc = float.Parse(parserNode["total_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                        Communication.InfoControl.ChaseCredits = _cc;
                                        Communication.InfoControl.Save();
                                        // Shows the balance with float ToString, while the other
                                        // credit messages here use FormatLargeNumber.
                                        string notifDesp = "Successfully Purchased 3 Million ChaseCredits\n\nTotal Available Baclance: " + _cc.ToString();
                                        ShowMessage("Purchase Success", notifDesp);

                                        // For credit packs the pack size goes in the first numeric
                                        // argument, whereas the TeamShare and stratpart records
                                        // put their figure in the second.
                                        Communication.InfoControl.webAPIServives.RecordTransaction("IAP: 3mill CC", 3000000, 0, 0, (string response) =>
                                        {
                                            JSONNode parserNode = JSON.Parse(response);
                                            if (parserNode["status"].Value == "success")
                                            {
                                                Debug.Log("iap_3mill_chasecredits: " + parserNode["message"].Value);
                                            }
                                            else
                                            {
                                                Debug.Log("iap_3mill_chasecredits: " + parserNode["message"].Value);
                                            }
                                        }, null);
                                        loadingPanel.SetActive(false);
                                    }
                                    else
                                    {
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchased 3 Million ChaseCredits at this time try again Later.";

                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        Debug.Log(notifDesp);
                                    }
                                }, (string response) =>
                                {
                                    string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                    ShowMessage("Internal Server Error", notifDesp);
                                    loadingPanel.SetActive(false);
                                });
                            });
                            // Starts the store purchase with identifier 3m.
                            _purchaser.BuyConsumable_IAP("3m", 0);
                            break;
                        }
                    case 1:
                        {
                            // Coupon flow at 20 percent for the 3M pack. Unlike the TeamShare and
                            // stratpart coupon flows, no overlay is shown while the code is
                            // validated; it appears only after validation succeeds.
                            responseTitle = "Buy 3 million ChaseCredits with 20% Discount Coupon";
                            couponCodePanel.SetActive(true);
                            couponCode_InputField.text = "";
                            couponCodePanelHeading.text = responseTitle;
                            couponCodePanelDescription.text = "Kindly enter the coupon code of 20% you've below to proceed discounted in app purchase.";
                            couponCodePanelConfirmButton.onClick.RemoveAllListeners();
                            couponCodePanelConfirmButton.onClick.AddListener(() =>
                            {
                                // Read and trimmed when confirm is pressed. The same value is used
                                // for validation, the success text and the mode 3 call.
                                string _code = couponCode_InputField.text.Trim();

                                // Mode 2 validates the code; only a success reply leads to the
                                // store purchase 3m20.
                                Communication.InfoControl.webAPIServives.Shop_ChaseCredits(2, _code, (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        // The overlay is switched on here, at the start of the
                                        // store step, and hidden by the grant callbacks.
                                        couponCodePanel.SetActive(false);
                                        loadingPanel.SetActive(true);
                                        /////Buy IAP
                                        _purchaser.CC3M_20DC_Event.RemoveAllListeners();
                                        // Registered before BuyConsumable_IAP. It grants through
                                        // mode 0, the same confirmation as the plain 3M pack.
                                        _purchaser.CC3M_20DC_Event.AddListener(() =>
                                        {
                                            Communication.InfoControl.webAPIServives.Shop_ChaseCredits(0, "0", (string response) =>
                                            {
                                                JSONNode parserNode = JSON.Parse(response);
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    float _cc = float.Parse(parserNode["total_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                                    Communication.InfoControl.ChaseCredits = _cc;
                                                    Communication.InfoControl.Save();
                                                    // Echoes the code and the server's balance formatted
                                                    // by FormatLargeNumber.
                                                    string notifDesp = "Successfully Purchased 3 Million ChaseCredits with Code: " + _code + "\n\nTotal Available Baclance: " + Communication.InfoControl.FormatLargeNumber(_cc);
                                                    ShowMessage("Purchase Success", notifDesp);

                                                    // Mode 3 with the code is sent only after a
                                                    // successful grant; its reply is only logged.
                                                    Communication.InfoControl.webAPIServives.Shop_ChaseCredits(3, _code, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("Code Consumed Success");
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("Code Consumed Fail");
                                                        }
                                                    }, null);

                                                    // Recorded with the code in the label and the pack
                                                    // size in the first numeric argument.
                                                    Communication.InfoControl.webAPIServives.RecordTransaction("IAP: 3mill CC with " + _code, 3000000, 0, 0, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("iap_3mill_chasecredits: " + parserNode["message"].Value);
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("iap_3mill_chasecredits: " + parserNode["message"].Value);
                                                        }
                                                    }, null);
                                                    loadingPanel.SetActive(false);
                                                }
                                                else
                                                {
                                                    string notifDesp = parserNode["message"].Value + "\nCannot Purchase 3 Million ChaseCredits at this time try again Later.";

                                                    ShowMessage("Purchase Fail", notifDesp);
                                                    loadingPanel.SetActive(false);
                                                    Debug.Log(notifDesp);
                                                }
                                            }, (string response) =>
                                            {
                                                string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                                ShowMessage("Internal Server Error", notifDesp);
                                                loadingPanel.SetActive(false);
                                            });
                                        });
                                        // Starts the store purchase with identifier 3m20.
                                        _purchaser.BuyConsumable_IAP("3m20", 0);
                                    }
                                    else
                                    {
                                        // Validation refused: popup, overlay and panel closed, no
                                        // store purchase.
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase 3 Million ChaseCredits at this time try again Later.";

                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        couponCodePanel.SetActive(false);
                                        Debug.Log(parserNode["message"].Value);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            break;
                        }
                    case 2:
                        {
                            loadingPanel.SetActive(true);
                            // 6M pack. It is confirmed with mode 1 instead of mode 0, which is the
                            // only request difference from case 0.
                            responseTitle = "Buy 6 Million ChaseCredits";
                            // Clears earlier CC6M_Event handlers before attaching the
                            // confirmation.
                            _purchaser.CC6M_Event.RemoveAllListeners();
                            _purchaser.CC6M_Event.AddListener(() =>
                            {
                                // Mode 1 confirms the 6M pack once the store purchase raises
                                // CC6M_Event.
                                Communication.InfoControl.webAPIServives.Shop_ChaseCredits(1, "0", (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        float _cc = float.Parse(parserNode["total_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                        Communication.InfoControl.ChaseCredits = _cc;
                                        Communication.InfoControl.Save();
                                        string notifDesp = "Successfully Purchased 6 Million ChaseCredits\n\nTotal Available Baclance: " + Communication.InfoControl.FormatLargeNumber(_cc);
                                        ShowMessage("Purchase Success", notifDesp);

                                        // Pack size 6,000,000 in the first numeric argument.
                                        Communication.InfoControl.webAPIServives.RecordTransaction("IAP: 6mill CC", 6000000, 0, 0, (string response) =>
                                        {
                                            JSONNode parserNode = JSON.Parse(response);
                                            if (parserNode["status"].Value == "success")
                                            {
                                                Debug.Log("IAP: 6mill CC: " + parserNode["message"].Value);
                                            }
                                            else
                                            {
                                                Debug.Log("IAP: 6mill CC: " + parserNode["message"].Value);
                                            }
                                        }, null);
                                        loadingPanel.SetActive(false);
                                    }
                                    else
                                    {
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase 6 Million ChaseCredits at this time try again Later.";

                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        Debug.Log(notifDesp);
                                    }
                                }, (string response) =>
                                {
                                    string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                    ShowMessage("Internal Server Error", notifDesp);
                                    loadingPanel.SetActive(false);
                                });
                            });
                            // Starts the store purchase with identifier 6m.
                            _purchaser.BuyConsumable_IAP("6m", 0);
                            break;
                        }
                    case 3:
                        {
                            // Coupon flow at 20 percent for the 6M pack. It matches case 1 except
                            // that the grant uses mode 1, the event is CC6M_20DC_Event and the
                            // identifier is 6m20.
                            responseTitle = "Buy 6 Million ChaseCredits with 20% Discount Coupon";
                            couponCodePanel.SetActive(true);
                            couponCode_InputField.text = "";
                            couponCodePanelHeading.text = responseTitle;
                            couponCodePanelDescription.text = "Kindly enter the coupon code of 20% you've below to proceed discounted in app purchase.";
                            couponCodePanelConfirmButton.onClick.RemoveAllListeners();
                            couponCodePanelConfirmButton.onClick.AddListener(() =>
                            {
                                string _code = couponCode_InputField.text.Trim();

                                // Mode 2 validation with the trimmed code. As in case 1, no
                                // overlay is shown until validation succeeds.
                                Communication.InfoControl.webAPIServives.Shop_ChaseCredits(2, _code, (string response) =>
                                {
                                    JSONNode parserNode = JSON.Parse(response);
                                    if (parserNode["status"].Value == "success")
                                    {
                                        couponCodePanel.SetActive(false);
                                        loadingPanel.SetActive(true);
                                        /////Buy IAP
                                        _purchaser.CC6M_20DC_Event.RemoveAllListeners();
                                        // Registered on the discounted 6M event before the store
                                        // purchase starts.
                                        _purchaser.CC6M_20DC_Event.AddListener(() =>
                                        {
                                            // Grant through mode 1, the same confirmation as the
                                            // plain 6M pack.
                                            Communication.InfoControl.webAPIServives.Shop_ChaseCredits(1, "0", (string response) =>
                                            {
                                                JSONNode parserNode = JSON.Parse(response);
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    float _cc = float.Parse(parserNode["total_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                                    Communication.InfoControl.ChaseCredits = _cc;
                                                    Communication.InfoControl.Save();
                                                    string notifDesp = "Successfully Purchased 6 Million ChaseCredits with Code: " + _code + "\n\nTotal Availabke Baclance: " + Communication.InfoControl.FormatLargeNumber(_cc);
                                                    ShowMessage("Purchase Success", notifDesp);

                                                    Communication.InfoControl.webAPIServives.Shop_ChaseCredits(3, _code, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("Code Consumed Success");
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("Code Consumed Fail");
                                                        }
                                                    }, null);

                                                    Communication.InfoControl.webAPIServives.RecordTransaction("IAP: 6mill CC with " + _code, 6000000, 0, 0, (string response) =>
                                                    {
                                                        JSONNode parserNode = JSON.Parse(response);
                                                        if (parserNode["status"].Value == "success")
                                                        {
                                                            Debug.Log("IAP: 6mill CC with: " + parserNode["message"].Value);
                                                        }
                                                        else
                                                        {
                                                            Debug.Log("IAP: 6mill CC with: " + parserNode["message"].Value);
                                                        }
                                                    }, null);
                                                    loadingPanel.SetActive(false);
                                                }
                                                else
                                                {
                                                    string notifDesp = parserNode["message"].Value + "\nCannot Purchased 6 Million ChaseCredits at this time try again Later.";

                                                    ShowMessage("Purchase Fail", notifDesp);
                                                    loadingPanel.SetActive(false);
                                                    Debug.Log(notifDesp);
                                                }
                                            }, (string response) =>
                                            {
                                                string notifDesp = "Communication error with server at this time try again Later.\nMake sure you are connected to the internet.";
                                                ShowMessage("Internal Server Error", notifDesp);
                                                loadingPanel.SetActive(false);
                                            });
                                        });
                                        // Starts the store purchase with identifier 6m20.
                                        _purchaser.BuyConsumable_IAP("6m20", 0);
                                    }
                                    else
                                    {
                                        string notifDesp = parserNode["message"].Value + "\nCannot Purchase 6 Million ChaseCredits at this time try again Later.";

                                        ShowMessage("Purchase Fail", notifDesp);
                                        loadingPanel.SetActive(false);
                                        couponCodePanel.SetActive(false);
                                        Debug.Log(parserNode["message"].Value);
                                    }
                                }, (string response) =>
                                {
                                    loadingPanel.SetActive(false);
                                    Debug.Log(response);
                                });
                            });
                            break;
                        }
                    // Types outside 0–3 do nothing.
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                // Signed-out path under the initial Login Error title.
                ShowMessage(responseTitle, "Please Sigin first to continue...");
            }
        }
        else
        {
            // Offline path under the same title.
            ShowMessage(responseTitle, "connect to the internet first and login to continue . . .");
        }
    }

    /// <summary>
    /// Shows the overlay for a fixed three seconds, then hides it. Callbacks that also hide the
    /// overlay may do so earlier. A request still pending after three seconds no longer has the
    /// overlay in front of it. Each StartCoroutine call runs its own timer, so an earlier timer can
    /// hide the panel during a later request.
    /// </summary>
    IEnumerator ShowLoading()
    {
        loadingPanel.SetActive(true);
        // WaitForSeconds uses scaled time, so the wait lasts longer than three real seconds, or
        // indefinitely, while Time.timeScale is below 1 or 0.
        yield return new WaitForSeconds(3);
        loadingPanel.SetActive(false);
    }

    #region Non-IAP Team Share
    /// <summary>
    /// Buys one TeamShare through TeamShare_Purchase, passing type through unchanged. The reply's
    /// type field, not the argument, picks the price wording. totalTeamShare and totalBalance
    /// overwrite the local values before saving.
    /// </summary>
    public void Button_TeamShare(int type)
    {
        if (Communication.InfoControl.isInternet)
        {
            if (Communication.InfoControl.IsSignedIn)
            {
                // Timed overlay. Both callbacks also hide it as soon as a reply arrives.
                StartCoroutine(ShowLoading());
                Communication.InfoControl.webAPIServives.TeamShare_Purchase(type, (string response) =>
                {
                    JSONNode parserNode = JSON.Parse(response);
                    if (parserNode["status"].Value == "success")
                    {
                        // Selects the price line below. int.Parse requires an integer string.
                        int payType = int.Parse(parserNode["type"].Value);
                        int _teamShare = int.Parse(parserNode["totalTeamShare"].Value);
                        // Parsed with int.Parse, so totalBalance must be a whole-number string;
                        // the int is then stored in the float ChaseCredits.
                        int _balance = int.Parse(parserNode["totalBalance"].Value);
                        Communication.InfoControl.teamShare = _teamShare;
                        Communication.InfoControl.ChaseCredits = _balance;
                        Communication.InfoControl.Save();

                        // Maps reply type 0–3 to a price line. For example, a reply type of 2
                        // produces the 11.9 million and 30 percent line. Any other type leaves the
                        // string empty, and the message then has a blank price line.
                        string price_str = "";
                        if (payType == 0) price_str = "17 Million ChaseCredits";
                        else if (payType == 1) price_str = "10.2 Million ChaseCredits & 40% Coupon Code";
                        else if (payType == 2) price_str = "11.9 Million ChaseCredits & 30% Coupon Code";
                        else if (payType == 3) price_str = "13.6 Million ChaseCredits & 20% Coupon Code";

                        // Combines the price line, the formatted balance and the share total from
                        // the reply.
                        string notifDesp = "You've purchased ONE Team Share in exchange of\n" +
                            price_str + "\n\nTotal Balance: " + Communication.InfoControl.FormatLargeNumber(_balance) + " cc\nTotal TeamShares: " + _teamShare.ToString();
                        ShowMessage("Purchase Success", notifDesp);
                        loadingPanel.SetActive(false);
                    }
                    else
                    {
                        // Failure text comes from the messages field.
                        ShowMessage("Purchase Error", parserNode["messages"].Value);
                        loadingPanel.SetActive(false);
                    }
                }, (string response) =>
                {
                    // Transport failure: the overlay is hidden and the response only logged.
                    loadingPanel.SetActive(false);
                    Debug.Log(response);
                });
            }
            else
            {
                ShowMessage("Login Error", "Please Sigin first to continue...");
            }
        }
        else
        {
            ShowMessage("Network Connection Error", "connect to the internet first and login to continue . . .");
        }
    }
    #endregion

    #region New Lines to buy race license
    /// <summary>
    /// Buys the race licence. When isCC is true it pays with ChaseCredits through PurchaseLicense;
    /// otherwise it starts a store purchase. Has_Race_Licence is checked first, so a player who
    /// already holds a licence never sends either request.
    /// </summary>
    public void Button_BuyRaceLicense(bool isCC)
    {
        if (Communication.InfoControl.isInternet)
        {
            if (Communication.InfoControl.IsSignedIn)
            {
                // Local flag check only; the server is not asked.
                if (Communication.InfoControl.Has_Race_Licence)
                {
                    ShowMessage("License Already Exist", "The player has alrady got Race License.");
                }
                else
                {
                    // true selects the ChaseCredits path, false the store path.
                    if (isCC)
                    {
                        // Strict comparison: the balance must exceed Race_Licence_Price, so an
                        // equal balance shows the Low Balance popup without contacting the server.
                        if (Communication.InfoControl.ChaseCredits > Communication.InfoControl.Race_Licence_Price)
                        {
                            // true marks this as the credit purchase; Reward_RaceLicense calls the
                            // same endpoint with false.
                            Communication.InfoControl.webAPIServives.PurchaseLicense(true, (string response) =>
                            {
                                JSONNode parserNode = JSON.Parse(response);
                                // This endpoint reports success with the string "True", not
                                // "success", so the comparison differs from the shop calls above.
                                if (parserNode["status"].Value == "True")
                                {
                                    // TotalBalance replaces the local balance. Has_Race_Licence is
                                    // set only after the server confirms.
                                    float _balance = float.Parse(parserNode["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                    Communication.InfoControl.Has_Race_Licence = true;
                                    Communication.InfoControl.ChaseCredits = _balance;
                                    Communication.InfoControl.Save();
                                    ShowMessage("Buy Race License Success", "Congratulations!\nYou have bought Race License." +
                                        "\nPlayer Account Balance: " + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc");
                                }
                                else
                                {
                                    string _error = parserNode["error"].Value;
                                    // Default colour; the two tests below always replace it,
                                    // because one or the other holds for any balance.
                                    string colorHex = "#000000";

                                    // Green when the local balance covers the price, red
                                    // otherwise. The balance line of the error popup is coloured
                                    // by this.
                                    if (Communication.InfoControl.ChaseCredits >= Communication.InfoControl.Race_Licence_Price) colorHex = "#009922";
                                    else if (Communication.InfoControl.ChaseCredits < Communication.InfoControl.Race_Licence_Price) colorHex = "#ff0000";

                                    // Rich-text body with the price, the coloured balance and the
                                    // server's error in red. The tab characters line up the two
                                    // labels.
                                    string _message =
                                        "Get your driving license:" + "\n\n" +
                                        "License Price: " + "\t\t\t\t" + Communication.InfoControl.Race_Licence_Price.ToString() + "\n" +
                                        "Available Balance: " + "\t\t" + "<color=" + colorHex + ">" + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc</color>\n<color=#ff0000>" + _error + "</color>";

                                    ShowMessage("Buy Race License Error", _message);
                                }
                            }, (string response) =>
                            {
                                // Transport failure. No overlay was shown on the credit path, so
                                // there is none to hide.
                                ShowMessage("Buy Race License Error", "Try again latter, failed to comunicate with server at the moment.");
                            });
                        }
                        else
                        {
                            // Insufficient local balance, shown with the formatted balance in
                            // orange.
                            ShowMessage("Buy Race License Error", "<color=#ff0000>Low Balance!</color>\nNot Enough ChaseCredits to Buy Race License.\nPlayer Account Balance: <color=orange>" + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc</color>");
                        }
                    }
                    else
                    {
                        /////Buy IAP
                        if (!_purchaser.hasRaceLicenseReceipt())
                        {
                            // Store path: this runs only when _purchaser reports no existing race
                            // licence receipt. The method attaches no handler and shows only the
                            // timed overlay before starting the purchase.
                            StartCoroutine(ShowLoading());
                            // Starts the store purchase with identifier rl and a second argument
                            // of 0.
                            _purchaser.BuyConsumable_IAP("rl", 0);
                        }
                        else
                        {
                            // Shown when _purchaser already holds a receipt, even though the local
                            // flag is still false.
                            ShowMessage("Buy Race License", "You already have Race License");
                        }
                    }
                }
            }
            else
            {
                ShowMessage("Login Error", "Please Sigin first to continue...");
            }
        }
        else
        {
            ShowMessage("Network Connection Error", "connect to the internet first and login to continue . . .");
        }
    }
    #endregion
    #endregion

    #region GP Event
    /// <summary>
    /// Fetches the GP event tickets, rebuilds the ticket rows in Shop_Buy_GPET_Panel and wires each
    /// row's buy button. isCC is captured by every row: true makes buy charge ChaseCredits through
    /// AfterPayment_Buy_GPET, and false starts a store purchase for that row's room.
    /// </summary>
    public void Button_Buy_GPTicket(bool isCC)
    {
        if (Communication.InfoControl.isInternet)
        {
            if (Communication.InfoControl.IsSignedIn)
            {
                // Timed overlay. The success path hides it once the panel is built.
                StartCoroutine(ShowLoading());
                // The endpoint receives no arguments; the reply's data array drives the whole
                // list.
                Communication.InfoControl.webAPIServives.GPE_GetTickets_Call((string response) =>
                {
                    JSONNode parserNode = JSON.Parse(response);
                    if (parserNode["status"].Value == "success")
                    {
                        // Panel child 2 is enabled while rows are being built and disabled again
                        // below if no rows end up in the container.
                        Shop_Buy_GPET_Panel.transform.GetChild(2).gameObject.SetActive(true);

                        // The row container is found by the fixed path child 3 → child 0 → child 0
                        // of the panel.
                        Transform contentParent = Shop_Buy_GPET_Panel.transform.GetChild(3).GetChild(0).GetChild(0);
                        Debug.Log("contentParent : " + contentParent.name);
                        // Clears rows from an earlier call, keeping children 0 and 1. Destroy
                        // takes effect at the end of the frame, so the indices do not shift while
                        // this loop runs.
                        if (contentParent.childCount > 0)
                        {
                            for (int i = 2; i < contentParent.childCount; i++)
                            {
                                Destroy(contentParent.GetChild(i).gameObject);
                            }
                        }
                        // Child 0 is hidden while rows are added and shown again below only when
                        // the container holds two or fewer children.
                        contentParent.GetChild(0).gameObject.SetActive(false);

                        // One pass per element of data, in reply order.
                        foreach (JSONNode elem in parserNode["data"].Values)
                        {
                            // Rooms with zero or fewer tickets left get no row. int.Parse requires
                            // total_tickets to be an integer string.
                            if (int.Parse(elem["total_tickets"].Value) > 0)
                            {
                                // A fresh clone per row, so its button starts with no runtime
                                // listeners.
                                GameObject newRowItem = Instantiate(GPET_Row_Item);
                                // Assigning transform.parent keeps the world transform, which can
                                // change localScale, so the scale is reset to 1 on the next line.
                                newRowItem.transform.parent = contentParent;
                                newRowItem.transform.localScale = new Vector3(1, 1, 1);

                                // Child texts are filled by position: 0 format, 1 room title, 2 to
                                // 4 the three prize fields, 5 tickets left.
                                newRowItem.transform.GetChild(0).GetComponent<Text>().text = elem["format_name"].Value; // format
                                newRowItem.transform.GetChild(1).GetComponent<Text>().text = elem["room_title"].Value; // gp title
                                newRowItem.transform.GetChild(2).GetComponent<Text>().text = elem["first_price"].Value; // first_price
                                newRowItem.transform.GetChild(3).GetComponent<Text>().text = elem["second_price"].Value; // second_price
                                newRowItem.transform.GetChild(4).GetComponent<Text>().text = elem["third_price"].Value; // third_price
                                newRowItem.transform.GetChild(5).GetComponent<Text>().text = elem["total_tickets"].Value; // tickets_left
                                // foreach gives each iteration its own elem, so every row's button
                                // reads its own room_id. A plain AddListener is enough because the
                                // clone has no earlier runtime handlers.
                                newRowItem.transform.GetChild(6).GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    // isCC is the value passed when the list was opened, not when
                                    // the row is pressed.
                                    if (isCC)
                                    {
                                        // Parsed at press time from the captured row element; it
                                        // must be an integer string.
                                        int r_ID = int.Parse(elem["room_id"].Value);
                                        Debug.Log("Buy Ticket Button Pressed");
                                        // Non-strict check: exactly 3,000,000 credits is enough
                                        // here, unlike the strict checks elsewhere in this class.
                                        if (Communication.InfoControl.ChaseCredits >= 3000000)
                                        {
                                            // Sends the fixed 3,000,000 and the room id as text.
                                            // The reply is logged in teal before parsing.
                                            Communication.InfoControl.webAPIServives.AfterPayment_Buy_GPET(3000000, r_ID.ToString(), (string response_success)=>{
                                                Debug.Log( r_ID.ToString()+ "<color=teal>"+ response_success + "</color>");
                                                JSONNode parserNode = JSON.Parse(response_success);
                                                // Only status "success" is handled on this callback;
                                                // the error callback below covers transport
                                                // failures.
                                                if (parserNode["status"].Value == "success")
                                                {
                                                    // The popup title line comes from the reply's
                                                    // messages field.
                                                    string title = parserNode["messages"].Value;
                                                    gpet_temp.Clear();
                                                    // Collects the data values in reply order. The
                                                    // message below takes index 0 as the ticket code, 1
                                                    // as the room title and 2 as the event format.
                                                    foreach (JSONNode elem in parserNode["data"].Values)
                                                    {
                                                        // SimpleJSON's string conversion gives each value's
                                                        // text.
                                                        gpet_temp.Add((string)elem);
                                                    }
                                                    // Rich-text summary of the first three data values.
                                                    string description = "Ticket Code: <b><color=lime>" + gpet_temp[0] + "</color></b>\n" +
                                                        "Room Title: <b><color=lime>" + gpet_temp[1] + "</color></b>\n" +
                                                        "Event Format: <b><color=lime>" + gpet_temp[2] + "</color></b>\n" +
                                                        "Also check your email for Ticket Code";
                                                    ShowMessage("GP Event Ticket Buy Success", title + "\n" + description);
                                                    // Unlike the other purchases, the balance is reduced
                                                    // locally by the same 3,000,000 rather than replaced
                                                    // by a server total. For example, 5,000,000 becomes
                                                    // 2,000,000 before Save.
                                                    Communication.InfoControl.ChaseCredits -= 3000000;
                                                    Communication.InfoControl.Save();
                                                }
                                            },(string response_error)=>{
                                                // Transport failure: the raw error text is shown in
                                                // the popup and logged.
                                                ShowMessage("GP Event Ticket Buy Fail", "\n"+response_error);
                                                Debug.Log( response_error);
                                            });
                                        }
                                        else
                                        {
                                            // Local balance below 3,000,000: no request is sent.
                                            ShowMessage("GP Event Ticket Buy Fail", "\nNot Enough Chase Credits to Buy GP Event Ticket");
                                        }
                                    }
                                    else
                                    {
                                        /////Buy IAP
                                        _purchaser.BuyConsumable_IAP("gpet", int.Parse(elem["room_id"].Value));
                                    }
                                });
                                // end_date goes into row child 7.
                                newRowItem.transform.GetChild(7).GetComponent<Text>().text = elem["end_date"].Value;   // end date
                            }
                        }
                        // With two or fewer children in the container, child 0 is shown and panel
                        // child 2 hidden, switching the panel to its empty state.
                        if (contentParent.childCount <= 2)
                        {
                            contentParent.GetChild(0).gameObject.SetActive(true);
                            Shop_Buy_GPET_Panel.transform.GetChild(2).gameObject.SetActive(false);
                        }
                        // The panel opens only on a success reply, whether or not any rows were
                        // added.
                        Shop_Buy_GPET_Panel.SetActive(true);
                        loadingPanel.SetActive(false);
                    }
                    else
                    {
                        // Failure status is only logged; the panel is not opened and no popup
                        // appears.
                        Debug.Log("Get Tickets Error: " + parserNode["messages"].Value);
                        loadingPanel.SetActive(false);
                    }
                }, (string response) =>
                {
                    loadingPanel.SetActive(false);
                    Debug.Log(response);
                });
            }
            else
            {
                ShowMessage("Login Error", "Please Sigin first to continue...");
            }
        }
        else
        {
            ShowMessage("Network Connection Error", "connect to the internet first and login to continue . . .");
        }
    }

    /// <summary>
    /// Buys the discount coupon numbered discNo. On success, the returned coupon_code is appended
    /// to InfoControl.CouponCodes and total_balance replaces the local balance before saving. The
    /// overlay is hidden after either status.
    /// </summary>
    public void Button_DiscountCoupon(int discNo)
    {
        if (Communication.InfoControl.isInternet)
        {
            if (Communication.InfoControl.IsSignedIn)
            {
                // Shown until one of the callbacks hides it; there is no timer on this path.
                loadingPanel.SetActive(true);
                // discNo is forwarded unchanged. Reward_DiscountCupon calls the same endpoint with
                // 0.
                Communication.InfoControl.webAPIServives.GPEvent_Buy_DiscountCoupon_Call(discNo, (string response) =>
                {
                    JSONNode parserNode = JSON.Parse(response);
                    if (parserNode["status"].Value == "success")
                    {
                        // messages is shown as the popup body on both success and failure.
                        string _messages = parserNode["messages"].Value;
                        string _coupon_code = parserNode["coupon_code"].Value;
                        string _CC_balance = parserNode["total_balance"].Value;

                        ShowMessage("success", _messages);
                        // Appended without a duplicate check, so the same code returned twice is
                        // stored twice.
                        Communication.InfoControl.CouponCodes.Add(_coupon_code);
                        // InvariantCulture parse of the server balance, which replaces the local
                        // value.
                        Communication.InfoControl.ChaseCredits = float.Parse(_CC_balance, System.Globalization.CultureInfo.InvariantCulture);
                        Communication.InfoControl.Save();
                    }
                    else
                    {
                        string _messages = parserNode["messages"].Value;
                        ShowMessage("Error", _messages);
                    }
                    // Hidden after either status; a transport failure is handled by the callback
                    // below.
                    loadingPanel.SetActive(false);
                }, (string response) =>
                {
                    loadingPanel.SetActive(false);
                    Debug.Log(response);
                });
            }
            else
            {
                ShowMessage("Login Error", "Please Sigin first to continue...");
            }
        }
        else
        {
            ShowMessage("Network Connection Error", "connect to the internet first and login to continue . . .");
        }
    }

    #region Gogift
    /// <summary>
    /// Requires internet and sign-in, then hands over to the main menu's reward screen.
    /// </summary>
    public void Button_GogiftReward()
    {
        if (Communication.InfoControl.isInternet)
        {
            if (Communication.InfoControl.IsSignedIn)
            {
                // Asks MainMenu_Controller.ins to open the shop menu keyed "reward".
                MainMenu_Controller.ins.Shop_Menu_Btn("reward");
                // Deactivating the shop means the next activation runs OnEnable again and
                // reselects the default tab.
                this.gameObject.SetActive(false);
            }
            else
            {
                ShowMessage("Login Error", "Please Sigin first to continue...");
            }
        }
        else
        {
            ShowMessage("Network Connection Error", "connect to the internet first and login to continue . . .");
        }
    }
    #endregion
    #endregion

    #region OwnBuyStratpart
    /// <summary>
    /// Buys one paid stratpart with ChaseCredits. sNo 0–8 picks the name, price and enum value, and
    /// the name string is what AddStratPartOnServer receives. The local count is compared with
    /// stratPieceLimits before sending, and only a "True" reply adds one to MyStratpartsPaid and
    /// replaces the balance.
    /// </summary>
    public void Button_StratParts(int sNo)
    {
        string pieceName = "";
        // t receives the piece's cap from stratPieceLimits.
        int price = 0, t = 0;

        // Stays NONE for an sNo outside 0–8. NONE has no entry in stratPieceLimits, so callers
        // must pass 0–8 for the limit lookup to find a key.
        StratPiece_Paid selectedPiece = StratPiece_Paid.NONE;

        // sNo order is not enum order: 0 is REMOVE_CURB, 3 is DOUBLE_TURN, 8 is WEATHER.
        switch (sNo)
        {
            case 0:
                {
                    price = 250000;
                    pieceName = "REMOVE_CURB";
                    selectedPiece = StratPiece_Paid.REMOVE_CURB;
                    break;
                }
            case 1:
                {
                    price = 100000;
                    pieceName = "EXTRA_FUEL";
                    selectedPiece = StratPiece_Paid.EXTRA_FUEL;
                    break;
                }
            case 2:
                {
                    price = 400000;
                    pieceName = "REPAIR_MOTOR";
                    selectedPiece = StratPiece_Paid.REPAIR_MOTOR;
                    break;
                }
            case 3:
                {
                    price = 300000;
                    pieceName = "DOUBLE_TURN";
                    selectedPiece = StratPiece_Paid.DOUBLE_TURN;
                    break;
                }
            case 4:
                {
                    price = 250000;
                    pieceName = "EXTRA_TURN";
                    selectedPiece = StratPiece_Paid.EXTRA_TURN;
                    break;
                }
            case 5:
                {
                    price = 200000;
                    pieceName = "TURBO_SPEED";
                    selectedPiece = StratPiece_Paid.TURBO_SPEED;
                    break;
                }
            case 6:
                {
                    price = 200000;
                    pieceName = "TURBO_BRAKE";
                    selectedPiece = StratPiece_Paid.TURBO_BRAKE;
                    break;
                }
            case 7:
                {
                    price = 200000;
                    pieceName = "TURBO_GEAR";
                    selectedPiece = StratPiece_Paid.TURBO_GEAR;
                    break;
                }
            case 8:
                {
                    price = 200000;
                    // The name sent to the server for WEATHER is WEATHER_PART, not the enum name.
                    pieceName = "WEATHER_PART";
                    selectedPiece = StratPiece_Paid.WEATHER;
                    break;
                }
            // Leaves price at 0, pieceName empty and selectedPiece NONE.
            default:
                break;
        }

        // The balance is checked before connectivity and is strict. For example, sNo 3 costs
        // 300,000, so a balance of 300,000 shows the insufficient-balance popup while 300,001
        // continues.
        if (Communication.InfoControl.ChaseCredits > price)
        {
            Debug.Log("Stratpart price: " + price);
            // Only internet is checked here; sign-in is not tested in this method.
            if (Communication.InfoControl.isInternet)
            {
                // The cap for the chosen piece, for example 2 for DOUBLE_TURN or 6 for WEATHER.
                t = stratPieceLimits[selectedPiece];

                // Two branches: an existing entry is incremented after a confirmed purchase, and a
                // missing entry is created with 1.
                if (Communication.MyStratpartsPaid.ContainsKey(selectedPiece))
                {
                    Debug.Log("Stratpart already in database: " + pieceName + ", Limited to: " + t);
                    // For example, DOUBLE_TURN owned once against a cap of 2 proceeds, while owned
                    // twice shows Limit Reached without a request.
                    if (Communication.MyStratpartsPaid[selectedPiece] < t)
                    {
                        // Timed overlay; the callback also hides it when the reply arrives.
                        StartCoroutine(ShowLoading());

                        // Only a success callback is supplied. Apart from that callback, the
                        // overlay is hidden only by ShowLoading's timer.
                        Communication.InfoControl.webAPIServives.AddStratPartOnServer(pieceName, (string response) =>
                        {
                            JSONNode parserNode = JSON.Parse(response);
                            // This endpoint signals success with "True".
                            if (parserNode["status"].Value == "True")
                            {
                                // Incremented only after the server confirms, so a refused
                                // purchase leaves the count unchanged.
                                Communication.MyStratpartsPaid[selectedPiece] += 1;
                                // int.Parse, so TotalBalance must be a whole-number string. It
                                // replaces the local balance two lines below.
                                int _balance = int.Parse(parserNode["TotalBalance"].Value);

                                ShowMessage("Purchase Success", pieceName + " stratpart is Successfully bought in " + price + "cc.\nRemaing Account balance: " +
                                Communication.InfoControl.FormatLargeNumber(_balance) + " cc");

                                Communication.InfoControl.ChaseCredits = _balance;
                                Communication.InfoControl.Save();
                            }
                            else
                            {
                                ShowMessage("Purchase Fail", "Buying " + pieceName + " stratpart Failed due to following error:\n" + parserNode["error"].Value);
                            }
                            // Hidden whatever the status.
                            loadingPanel.SetActive(false);
                        });
                    }
                    else
                    {
                        // The refusal text quotes the cap from stratPieceLimits.
                        ShowMessage("Limit Reached!", "Can't add more " + pieceName + ".You can only it " + stratPieceLimits[selectedPiece] + " times.");
                    }
                }
                else
                {
                    // The first purchase of this piece goes through the same server call.
                    StartCoroutine(ShowLoading());

                    Communication.InfoControl.webAPIServives.AddStratPartOnServer(pieceName, (string response) =>
                    {
                        JSONNode parserNode = JSON.Parse(response);
                        if (parserNode["status"].Value == "True")
                        {
                            // Creates the entry with count 1. This branch was chosen because the
                            // key was absent when the button was pressed.
                            Communication.MyStratpartsPaid.Add(selectedPiece, 1);
                            int _balance = int.Parse(parserNode["TotalBalance"].Value);

                            ShowMessage("Purchase Success", pieceName + " stratpart is Successfully bought in " + price + "cc.\nRemaing Account balance: " +
                            Communication.InfoControl.FormatLargeNumber(_balance) + " cc");

                            Communication.InfoControl.ChaseCredits = _balance;
                            Communication.InfoControl.Save();
                        }
                        else
                        {
                            ShowMessage("Purchase Fail", "Buying " + pieceName + " stratpart Failed due to following error:\n" + parserNode["error"].Value);
                        }
                        loadingPanel.SetActive(false);
                    });
                }
            }
            else
            {
                ShowMessage("Network Connection Error", "connect to the internet first and login to continue . . .");
            }
        }
        else
        {
            // Quotes the price from the switch; for an sNo outside 0–8 that is 0 with an empty
            // name.
            ShowMessage("Insuficiant Balance!", "You will need " + price + " ChaseCredits to buy " + pieceName + " stratpart.");
        }
    }
    #endregion

    #region OnePlugin Methods
    #region Buy Race_License
    /// <summary>
    /// Grants the race licence through PurchaseLicense with false, where the credit path passes
    /// true. On a "True" reply it sets Has_Race_Licence and saves. Every reply path ends by hiding
    /// the overlay.
    /// </summary>
    void Reward_RaceLicense()
    {
        // No internet or sign-in check happens here, unlike the public buttons.
        Communication.InfoControl.webAPIServives.PurchaseLicense(false, (string response) =>
        {
            JSONNode parserNode = JSON.Parse(response);
            // Success is signalled by "True", as in Button_BuyRaceLicense.
            if (parserNode["status"].Value == "True")
            {
                float _balance = float.Parse(parserNode["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                ShowMessage("Race Licence Rewarded!", "Congreatulations you have been rewarded Race License Successfully");
                // Only the licence flag is updated and saved; ChaseCredits keeps its local value.
                Communication.InfoControl.Has_Race_Licence = true;
                Communication.InfoControl.Save();
            }
            else
            {
                string _error = parserNode["error"].Value;
                // Fixed failure text that points the player at the ChaseCredits purchase instead.
                ShowMessage("Race Licence Fail", "internal server Communication error\nYou can also purchase driving license from In game Chase Credits");
            }
            loadingPanel.SetActive(false);
        }, (string response) =>
        {
            loadingPanel.SetActive(false);
            Debug.Log(response);
        });
    }
    #endregion

    #region Buy DiscountCupon
    /// <summary>
    /// Requests coupon 0 through the same call as Button_DiscountCoupon. The returned code and
    /// balance are stored the same way; only the popup title and text differ.
    /// </summary>
    void Reward_DiscountCupon()
    {
        // discNo is fixed at 0 here.
        Communication.InfoControl.webAPIServives.GPEvent_Buy_DiscountCoupon_Call(0, (string response) =>
        {
            JSONNode parserNode = JSON.Parse(response);
            if (parserNode["status"].Value == "success")
            {
                string _messages = parserNode["messages"].Value;
                string _coupon_code = parserNode["coupon_code"].Value;
                string _CC_balance = parserNode["total_balance"].Value;

                // The reward text is prepended to the server's messages.
                ShowMessage("DiscountCupon Rewarded!", "Congratulations, You have been rewarded with 20% Discount Coupon Successfully.\n" + _messages);
                Communication.InfoControl.CouponCodes.Add(_coupon_code);
                Communication.InfoControl.ChaseCredits = float.Parse(_CC_balance, System.Globalization.CultureInfo.InvariantCulture);
                Communication.InfoControl.Save();
            }
            else
            {
                string _messages = parserNode["messages"].Value;
                ShowMessage("Error", _messages);
            }
            loadingPanel.SetActive(false);
        }, (string response) =>
        {
            loadingPanel.SetActive(false);
            Debug.Log(response);
        });
    }
    #endregion

    #region ChaseCredits
    /// <summary>
    /// Records a 10,000 ChaseCredit reward with RecordTransaction. On success it adds the same
    /// 10,000 locally instead of reading a server balance. For example, a balance of 250,000
    /// becomes 260,000, and the popup shows it through FormatLargeNumber.
    /// </summary>
    void Reward_ChaseCredits()
    {
        // The same value is sent to the server and added locally, so the two stay in step only
        // while both use this variable.
        int rewardAmount = 10000;
        // The amount goes in the first numeric argument, the position the credit-pack records also
        // use. No error callback is passed.
        Communication.InfoControl.webAPIServives.RecordTransaction("videoAd_reward_chasecredits", rewardAmount, 0, 0, (string response) =>
        {
            JSONNode parserNode = JSON.Parse(response);
            if (parserNode["status"].Value == "success")
            {
                Debug.Log("videoAd_reward_chasecredits" + parserNode["message"].Value);

                // Added only after the server reports success; a refused record leaves the balance
                // unchanged.
                Communication.InfoControl.ChaseCredits += rewardAmount;
                Communication.InfoControl.Save();
                string header = "ChaseCredits Rewarded!";
                string desciption = "Congratulations, You have been rewarded with <b>" + rewardAmount + "</b>" + " ChaseCredits on successfully watching a Video Ad.\n" +
                    "Your Account Ballacne: " + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc";
                ShowMessage(header, desciption);
            }
            else
            {
                Debug.Log("videoAd_reward_chasecredits" + parserNode["message"].Value);
            }
            // Hidden after either status. With a null error callback, the success callback is the
            // only place the overlay is hidden.
            loadingPanel.SetActive(false);
        }, null);
    }
    #endregion
    #endregion

    #region Popup Message
    /// <summary>
    /// Every popup in this class goes through this method. Each call overwrites the previous title
    /// and body, so two messages in quick succession leave only the second visible. It never hides
    /// the panel.
    /// </summary>
    private void ShowMessage(string title, string description)
    {
        titleText.text = title;
        descriptionText.text = description;
        MessagePanel.SetActive(true);
    }
    #endregion

    #region Tabbing
    /// <summary>
    /// Adds a tab at runtime. There is no duplicate check, so a tab subscribed twice appears twice
    /// in tabs and is recoloured twice per ResetTabs, with the same result.
    /// </summary>
    public void Subscribe(ShopTabItem button)
    {
        // Recreates the list if serialization left it null, so Subscribe works before any
        // inspector data exists.
        if (tabs == null)
            tabs = new List<ShopTabItem>();

        tabs.Add(button);
    }
    /// <summary>
    /// Resets every unselected tab to idle, then paints the hovered one unless it is the selected
    /// tab, which keeps its selected colour.
    /// </summary>
    public void OnTabEnter(ShopTabItem button)
    {
        ResetTabs();
        // The null test lets hover work before any tab has been selected.
        if (selectedTab == null || button != selectedTab)
            button.bg.color = tabHover;
    }

    /// <summary>
    /// Leaving a tab returns all unselected tabs, the one just left included, to idle.
    /// </summary>
    public void OnTabExit(ShopTabItem button)
    {
        ResetTabs();
    }

    /// <summary>
    /// Deselects the previous tab, selects and stores the new one, resets the rest to idle and
    /// paints the new one with tabSelected. Choosing the tab that is already selected calls
    /// Deselect and then Select on the same item.
    /// </summary>
    public void OnTabSelected(ShopTabItem button)
    {
        // Skipped on the first selection, when no tab is stored yet.
        if (selectedTab != null)
            selectedTab.Deselect();

        selectedTab = button;
        selectedTab.Select();
        // Runs after selectedTab is updated, so the reset skips the new tab and idles the old one.
        ResetTabs();
        // Painted last so no earlier step can overwrite the selected colour.
        button.bg.color = tabSelected;
    }

    /// <summary>
    /// Sets every tab except the selected one to tabIdle; with no selection yet, all tabs are set.
    /// </summary>
    public void ResetTabs()
    {
        foreach (ShopTabItem button in tabs)
        {
            // Reference comparison, so only the exact stored ShopTabItem is skipped.
            if (selectedTab != null && button == selectedTab) continue;
            button.bg.color = tabIdle;
        }
    }

    /// <summary>
    /// Selects every tab whose buttonID is 0. If several match, each is selected in turn and the
    /// last in list order stays selected. With no tab of ID 0, the current selection is left as it
    /// is.
    /// </summary>
    private void DefaultTab()
    {
        // An empty list means no tab is selected.
        if (tabs.Count > 0)
        {
            foreach (ShopTabItem i in tabs)
            {
                // Tests every tab without stopping at the first match.
                if (i.buttonID == 0)
                {
                    OnTabSelected(i);
                }
            }
        }
    }
    #endregion
}
