/*
 * Runs the shop screen. The public Button_ methods check InfoControl.isInternet, and all except
 * the strat-part purchase also check InfoControl.IsSignedIn. Each then calls an
 * InfoControl.webAPIServives endpoint, or plays a Unity rewarded video whose Finished result
 * triggers one of the private Reward_ methods. Server replies are JSON strings parsed with
 * SimpleJSON; on success the InfoControl balance or inventory is updated and persisted with
 * InfoControl.Save. Every outcome is reported through the one shared message panel via
 * ShowMessage, while ShowLoading and the response callbacks share loadingPanel. The tab methods
 * colour the selected Tab_Item apart from idle and hovered ones.
 */
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using static Communication;

public class GD_ShopController : MonoBehaviour
{
    [SerializeField]
    private StratPieces_Paid []allStratParts;
    /// <summary>
    /// Maximum number of each paid strat piece a player may own, compared with the owned count in
    /// MyStratpartsPaid before a purchase request is sent; StratPiece_Paid.NONE has no entry, so
    /// only the nine listed pieces can be looked up.
    /// </summary>
    private Dictionary<StratPiece_Paid, int> stratPieceLimits = new Dictionary<StratPiece_Paid, int>()
    {
        {StratPiece_Paid.DOUBLE_TURN,   2},
        {StratPiece_Paid.EXTRA_FUEL,    1},
        {StratPiece_Paid.EXTRA_TURN,    1},
        {StratPiece_Paid.REMOVE_CURB,   2},
        {StratPiece_Paid.REPAIR_MOTOR,  1},
        {StratPiece_Paid.TURBO_BRAKE,   1},
        {StratPiece_Paid.TURBO_GEAR,    1},
        {StratPiece_Paid.TURBO_SPEED,   1},
        {StratPiece_Paid.WEATHER,       6}
    };
    /// <summary>
    /// Ticket cost in ChaseCredits: it is checked against the local balance, sent to the server
    /// with the purchase, and subtracted locally after a successful reply.
    /// </summary>
    [SerializeField]
    private float GPET_Price = 18000000;
    [SerializeField]
    private GameObject Shop_Buy_GPET_Panel;
    [SerializeField]
    private GameObject GPET_Row_Item;
    /// <summary>
    /// Reusable buffer for the values of a ticket purchase reply; it is cleared on each success,
    /// and positions 0, 1 and 2 are read as ticket code, room title and event format.
    /// </summary>
    private List<string> gpet_temp = new List<string>();

    [SerializeField]
    private GameObject loadingPanel;
    [SerializeField]
    private GameObject MessagePanel;
    [SerializeField]
    private TMP_Text titleText;
    [SerializeField]
    private TMP_Text descriptionText;

    #region tabs properties
    [SerializeField]
    private List<Tab_Item> tabs = new List<Tab_Item>();
    [SerializeField]
    private Color tabIdle;
    [SerializeField]
    private Color tabHover;
    [SerializeField]
    private Color tabSelected;
    [SerializeField]
    private Tab_Item selectedTab;
    #endregion


    void OnEnable()
    {
        // Selecting the default tab is delayed by 0.2 s, so tabs added through Subscribe in that
        // time are also considered.
        Invoke("DefaultTab", 0.2f);
    }
    void DefaultTab()
    {
        if (tabs.Count > 0)
        {
            foreach (Tab_Item tab in tabs)
            {
                // Every tab with buttonID 0 is selected in turn, so if several match, the last one
                // in the list stays selected.
                if (tab.buttonID == 0)
                {
                    OnTabSelected(tab);
                }
            }
        }
    }



    #region Other methods
    public void Button_TeamShare(int type)
    {
        if (InfoControl.isInternet)
        {
            if (InfoControl.IsSignedIn)
            {
                StartCoroutine(ShowLoading());
                // The first callback handles a server reply and the second a failed request; both
                // hide loadingPanel, often before ShowLoading's three-second timer ends.
                InfoControl.webAPIServives.TeamShare_Purchase(type, response => {

                    JSONNode result = JSON.Parse(response);
                    if (result["status"].Value == "success")
                    {
                        // The server echoes the purchased type; int.Parse throws if any of these
                        // three fields is missing or not numeric.
                        int t_type = int.Parse(result["type"].Value);
                        int totalTeamShare = int.Parse(result["totalTeamShare"].Value);
                        int totalBalance = int.Parse(result["totalBalance"].Value);

                        //update local data
                        InfoControl.teamShare = totalTeamShare;
                        InfoControl.ChaseCredits = totalBalance;
                        InfoControl.Save();

                        // Only types 0 to 3 have a text; any other type leaves it empty, and the
                        // message still reports success with the totals.
                        string typeText = "";
                        if (t_type == 0)
                        {
                            typeText = "100 Million ChaseCredits";
                        }
                        else if(t_type == 1)
                        {
                            typeText = "10.2 Million ChaseCredits & 40% Coupon Code";
                        }
                        else if (t_type == 2)
                        {
                            typeText = "11.9 Million ChaseCredits & 30% Coupon Code";
                        }
                        else if (t_type == 3)
                        {
                            typeText = "13.6 Million ChaseCredits & 20% Coupon Code";
                        }

                        string newMssg = "You've purchased ONE Team Share in exchange of\n" + typeText + "\n\nTotal Balance: " + InfoControl.FormatLargeNumber(totalBalance) + " cc\nTotal TeamShares: " + totalTeamShare.ToString();
                        ShowMessage("Purchase Success", newMssg);
                    }
                    else
                    {
                        ShowMessage("Purchase Error", result["messages"].Value);
                    }
                    loadingPanel.SetActive(false);
                }, response => 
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
    /// Shows loadingPanel for at most three seconds; the response callbacks also hide it, so
    /// whichever happens first ends the spinner.
    /// </summary>
    private IEnumerator ShowLoading()
    {
        loadingPanel.SetActive(true);
        yield return new WaitForSeconds(3f);
        loadingPanel.SetActive(false);
    }


    /// <summary>
    /// Reports an already-owned licence; without one, a watched rewarded ad grants it.
    /// </summary>
    public void Button_License()
    {
        if (InfoControl.isInternet)
        {
            if (InfoControl.IsSignedIn)
            {
                if (InfoControl.Has_Race_Licence)
                {
                    ShowMessage("License Already Exist", "The player has alrady got Race License.");
                }
                else
                {
                    // Only a fully watched ad (ShowResult.Finished) grants the licence; skipped or
                    // failed ads do nothing and show no message.
                    Advertisement.Show("rewardedVideo", result =>
                    {
                        if (result == ShowResult.Finished)
                            Reward_RaceLicense();
                    });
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


    /// <summary>
    /// Fetches the available GP event rooms, rebuilds one row per room that still has tickets, and
    /// wires each row's buy button to a ChaseCredits purchase for that room.
    /// </summary>
    public void Button_Buy_GPTicket()
    {
        if (InfoControl.isInternet)
        {
            if (InfoControl.IsSignedIn)
            {
                StartCoroutine(ShowLoading());
                InfoControl.webAPIServives.GPE_GetTickets_Call(response => {

                    JSONNode res = JSON.Parse(response);
                    if(res["status"].Value == "success")
                    {
                        // Child 2 of the panel is turned on here and turned off again below when
                        // the list ends up with no more than two children.
                        this.Shop_Buy_GPET_Panel.transform.GetChild(2).gameObject.SetActive(true);
                        Transform contentParent = this.Shop_Buy_GPET_Panel.transform.GetChild(3).GetChild(0).GetChild(0);
                        Debug.Log("contentParent : " + contentParent.name);

                        // Rows start at child index 2; the first two children are kept, and child
                        // 0 is the notice shown when the list is empty. Unity's Destroy takes
                        // effect at the end of the frame, so childCount does not shrink during
                        // this loop.
                        if (contentParent.childCount > 0) {
                            for (int i = 2; i < contentParent.childCount; i++) {
                                Destroy(contentParent.GetChild(i).gameObject);
                            }
                        }

                        contentParent.GetChild(0).gameObject.SetActive(false);

                        foreach (JSONNode elem in res["data"].Values)
                        {
                            // Rooms reporting zero tickets get no row.
                            if (int.Parse(elem["total_tickets"].Value) > 0)
                            {
                                var g = Instantiate(GPET_Row_Item);
                                // After reparenting, localScale is set to 1 so the row is not
                                // drawn with a scale inherited from the parent change.
                                g.transform.parent = contentParent;
                                g.transform.localScale = new Vector3(1, 1, 1);
                                // Text children 0 to 5 hold format name, room title, first, second
                                // and third price, and ticket count, in that order.
                                g.transform.GetChild(0).GetComponent<Text>().text = elem["format_name"].Value;
                                g.transform.GetChild(1).GetComponent<Text>().text = elem["room_title"].Value;
                                g.transform.GetChild(2).GetComponent<Text>().text = elem["first_price"].Value;
                                g.transform.GetChild(3).GetComponent<Text>().text = elem["second_price"].Value;
                                g.transform.GetChild(4).GetComponent<Text>().text = elem["third_price"].Value;
                                g.transform.GetChild(5).GetComponent<Text>().text = elem["total_tickets"].Value;

                                // The lambda captures this iteration's elem, so each button buys
                                // its own room; the room id is parsed only when the button is
                                // clicked.
                                g.transform.GetChild(6).GetComponent<Button>().onClick.AddListener(delegate 
                                {
                                    int r_ID = int.Parse(elem["room_id"].Value);
                                    Debug.Log("Buy Ticket Button Pressed");

                                    // Uses >=, so a balance exactly equal to GPET_Price is enough
                                    // for a ticket.
                                    if (InfoControl.ChaseCredits >= GPET_Price)
                                    {
                                        // The callback names say payment, but this request is sent
                                        // straight away and nothing else is charged first.
                                        InfoControl.webAPIServives.AfterPayment_Buy_GPET(GPET_Price, r_ID.ToString(), response_success => {

                                            Debug.Log(r_ID.ToString() + "<color=teal>" + response_success + "</color>");
                                            JSONNode resultPI = JSON.Parse(response_success);
                                            if (resultPI["status"].Value == "success")
                                            {
                                                string messagesPI = resultPI["messages"].Value;
                                                gpet_temp.Clear();
                                                foreach (JSONNode indx in resultPI["data"].Values)
                                                {
                                                    gpet_temp.Add(indx);
                                                }
                                                string tickstInfo = "Ticket Code: <b><color=lime>" + gpet_temp[0] + "</color></b>\n" +
                                                                    "Room Title: <b><color=lime>" + gpet_temp[1] + "</color></b>\n" +
                                                                    "Event Format: <b><color=lime>" + gpet_temp[2] + "</color></b>\n" +
                                                                    "Also check your email for Ticket Code";
                                                ShowMessage("GP Event Ticket Buy Success", messagesPI + "\n" + tickstInfo);

                                                // The local balance is reduced by the fixed price
                                                // here, instead of being replaced by a balance from
                                                // the server.
                                                InfoControl.ChaseCredits -= GPET_Price;
                                                InfoControl.Save();
                                            }
                                        }, response_error => 
                                        {
                                            // A failed request shows the raw error text; a reply
                                            // whose status is not "success" shows no message at
                                            // all.
                                            ShowMessage("GP Event Ticket Buy Fail", "\n" + response_error);
                                            Debug.Log(response_error);
                                        });
                                    }
                                    else
                                    {
                                        ShowMessage("GP Event Ticket Buy Fail", "\n" + "Not Enough Chase Credits to Buy GP Event Ticket");
                                    }
                                });
                                g.transform.GetChild(7).GetComponent<Text>().text = elem["end_date"].Value;
                            }
                        }
                        // Two or fewer children means only the fixed children remain, so the empty
                        // notice is shown and child 2 hidden.
                        if (contentParent.childCount <= 2)
                        {
                            contentParent.GetChild(0).gameObject.SetActive(true);
                            this.Shop_Buy_GPET_Panel.transform.GetChild(2).gameObject.SetActive(false);
                        }
                        this.Shop_Buy_GPET_Panel.SetActive(true);
                        loadingPanel.SetActive(false);
                    }
                    else
                    {
                        Debug.Log("Get Tickets Error: " + res["messages"].Value);
                        loadingPanel.SetActive(false);
                    }
                }, response => {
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


    public void Button_DiscountCoupon()
    {
        if (InfoControl.isInternet)
        {
            if (InfoControl.IsSignedIn)
            {
                // As with the licence, only ShowResult.Finished leads to the coupon request.
                Advertisement.Show("rewardedVideo", result =>
                {
                    if (result == ShowResult.Finished)
                        Reward_DiscountCupon();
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

    public void Button_ChaseCredits()
    {
        if (InfoControl.isInternet)
        {
            if (InfoControl.IsSignedIn)
            {
                Advertisement.Show("rewardedVideo", result =>
                {
                    if (result == ShowResult.Finished)
                        Reward_ChaseCredits();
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
    /// Hands over to MainMenu_Controller's "reward" shop menu, then hides this shop object.
    /// </summary>
    public void Button_GogiftReward()
    {
        if (InfoControl.isInternet)
        {
            if (InfoControl.IsSignedIn)
            {
                MainMenu_Controller.ins.Shop_Menu_Btn("reward");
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

    #region buy stratpart
    /// <summary>
    /// sNo must be 0 to 8; each case sets the price, the piece name sent to the server, and the
    /// enum key. Any other value leaves NONE, which has no entry in stratPieceLimits. Checks run in
    /// order: balance, internet, then owned count against the limit.
    /// </summary>
    public void Button_StratParts(int sNo)
    {
        string pieceName = "";
        int price = 0;
        int limitPieceTimes = 0;
        StratPiece_Paid selectedPiece = StratPiece_Paid.NONE;
        switch (sNo)
        {
            case 0:
                price = 1500000;
                pieceName = "REMOVE_CURB";
                selectedPiece = StratPiece_Paid.REMOVE_CURB;
                break;
            case 1:
                price = 600000;
                pieceName = "EXTRA_FUEL";
                selectedPiece = StratPiece_Paid.EXTRA_FUEL;
                break;
            case 2:
                price = 2400000;
                pieceName = "REPAIR_MOTOR";
                selectedPiece = StratPiece_Paid.REPAIR_MOTOR;
                break;
            case 3:
                price = 1800000;
                pieceName = "DOUBLE_TURN";
                selectedPiece = StratPiece_Paid.DOUBLE_TURN;
                break;
            case 4:
                price = 1500000;
                pieceName = "EXTRA_TURN";
                selectedPiece = StratPiece_Paid.EXTRA_TURN;
                break;
            case 5:
                price = 1200000;
                pieceName = "TURBO_SPEED";
                selectedPiece = StratPiece_Paid.TURBO_SPEED;
                break;
            case 6:
                price = 1200000;
                pieceName = "TURBO_BRAKE";
                selectedPiece = StratPiece_Paid.TURBO_BRAKE;
                break;
            case 7:
                price = 1200000;
                pieceName = "TURBO_GEAR";
                selectedPiece = StratPiece_Paid.TURBO_GEAR;
                break;
            case 8:
                price = 600000;
                pieceName = "WEATHER_PART";
                selectedPiece = StratPiece_Paid.WEATHER;
                break;
        }
        // The comparison is strict. For example, with EXTRA_FUEL at 600000, a balance of exactly
        // 600000 takes the insufficient-balance branch.
        if (InfoControl.ChaseCredits > price)
        {
            Debug.Log("Stratpart price: " + price.ToString());

            if (InfoControl.isInternet)
            {
                // For example, WEATHER allows 6; with 6 already in MyStratpartsPaid, the limit
                // message is shown and no request is sent.
                limitPieceTimes = this.stratPieceLimits[selectedPiece];
                // MyStratpartsPaid comes from the static import of Communication. Both branches
                // send the same request; they differ only in whether the owned count is
                // incremented or first added as 1.
                if (MyStratpartsPaid.ContainsKey(selectedPiece))
                {
                    Debug.Log("Stratpart already in database: " + pieceName + ", Limited to: " + limitPieceTimes);
                    if (MyStratpartsPaid[selectedPiece] < limitPieceTimes)
                    {
                        StartCoroutine(ShowLoading());
                        InfoControl.webAPIServives.AddStratPartOnServer(pieceName, response => {
                            JSONNode result = JSON.Parse(response);
                            // This endpoint reports success as the string "True", not the
                            // "success" used by the team share and ticket endpoints.
                            if (result["status"].Value == "True")
                            {
                                MyStratpartsPaid[selectedPiece] = MyStratpartsPaid[selectedPiece] + 1;

                                // Parsing with InvariantCulture reads the server's decimal point
                                // the same way whatever the device locale.
                                float totalBalance = float.Parse(result["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                ShowMessage("Purchase Success", pieceName + " stratpart is Successfully bought in " + price.ToString() + "cc.\nRemaing Account balance: " + InfoControl.FormatLargeNumber(totalBalance) + " cc");

                                // The server's balance replaces the local one, so the displayed
                                // price and the actual deduction need not match.
                                InfoControl.ChaseCredits = totalBalance;
                                InfoControl.Save();

                            }
                            else
                            {
                                string error = result["error"].Value;
                                ShowMessage("Purchase Fail", "Buying " + pieceName + " stratpart Failed due to following error:\n" + error);
                            }
                            loadingPanel.SetActive(false);
                        });
                    }
                    else
                    {
                        ShowMessage("Limit Reached!", "Can't add more " + pieceName + ".You can only it " + stratPieceLimits[selectedPiece].ToString() + " times.");
                    }
                }
                else
                {
                    StartCoroutine(ShowLoading());

                    InfoControl.webAPIServives.AddStratPartOnServer(pieceName, response => {

                        JSONNode result = JSON.Parse(response);
                        if (result["status"].Value == "True")
                        {
                            MyStratpartsPaid.Add(selectedPiece, 1);

                            float totalBalance = float.Parse(result["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                            ShowMessage("Purchase Success", pieceName + " stratpart is Successfully bought in " + price.ToString() + "cc.\nRemaing Account balance: " + InfoControl.FormatLargeNumber(totalBalance) + " cc");

                            InfoControl.ChaseCredits = totalBalance;
                            InfoControl.Save();

                        }
                        else
                        {
                            string error = result["error"].Value;
                            ShowMessage("Purchase Fail", "Buying " + pieceName + " stratpart Failed due to following error:\n" + error);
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
            ShowMessage("Insuficiant Balance!", "You will need " + price.ToString() + " ChaseCredits to buy " + pieceName + " stratpart.");
        }
    }
    #endregion

    private void Reward_RaceLicense()
    {
        // Called only after a finished rewarded ad; on a "True" status the licence flag is set
        // locally and saved.
        InfoControl.webAPIServives.PurchaseLicense(false, response => {
            JSONNode result = JSON.Parse(response);
            if (result["status"].Value == "True")
            {
                float totalBalance = float.Parse(result["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                ShowMessage("Race Licence Rewarded!", "Congreatulations you have been rewarded Race License Successfully");
                InfoControl.Has_Race_Licence = true;
                InfoControl.Save();
            }
            else
            {
                string error = result["error"].Value;
                ShowMessage("Race Licence Fail", "internal server Communication error\nYou can also purchase driving license from In game Chase Credits");
            }
            loadingPanel.SetActive(false);
        }, response => 
        {
            loadingPanel.SetActive(false);
            Debug.Log(response);
        });
    }

    private void Reward_DiscountCupon()
    {
        // A success reply carries the coupon code and the new balance; the code is appended to
        // InfoControl.CouponCodes and the balance replaced. Here total_balance is parsed with
        // float.Parse in the current culture.
        InfoControl.webAPIServives.GPEvent_Buy_DiscountCoupon_Call(0, response => {
            JSONNode result = JSON.Parse(response);
            if (result["status"].Value == "success")
            {
                string msg = "Congratulations, You have been rewarded with 20% Discount Coupon Successfully.\n" + result["messages"].Value;
                string couponCode = result["coupon_code"].Value;
                string totalBalanace = result["total_balance"].Value;
                ShowMessage("DiscountCupon Rewarded!", msg);
                InfoControl.CouponCodes.Add(couponCode);
                InfoControl.ChaseCredits = float.Parse(totalBalanace);
                InfoControl.Save();
            }
            else
            {
                string msg2 = result["messages"].Value;
                ShowMessage("Error", msg2);
            }
            loadingPanel.SetActive(false);
        }, response => 
        {
            loadingPanel.SetActive(false);
            Debug.Log(response);
        });
    }

    private void Reward_ChaseCredits()
    {
        // The reward is fixed at 10000 ChaseCredits. The transaction is recorded on the server
        // first, and the same amount is then added to the local balance rather than read back.
        int rewardAmount = 10000;
        InfoControl.webAPIServives.RecordTransaction("videoAd_reward_chasecredits", rewardAmount, 0, 0, response => {
            JSONNode result = JSON.Parse(response);
            if (result["status"].Value == "success")
            {
                Debug.Log("videoAd_reward_chasecredits" + result["message"].Value);
                InfoControl.ChaseCredits += rewardAmount;
                InfoControl.Save();

                string title = "ChaseCredits Rewarded!";
                string description = "Congratulations, You have been rewarded with <b>" + rewardAmount.ToString() + "</b> ChaseCredits on successfully watching a Video Ad.\nYour Account Ballacne: " + InfoControl.FormatLargeNumber(InfoControl.ChaseCredits) + " cc";
                ShowMessage(title, description);
            }
            else
            {
                // A reply without "success" is only logged; the player sees no message.
                Debug.Log("videoAd_reward_chasecredits" + result["message"].Value);
            }
            loadingPanel.SetActive(false);
        }, null);
    }

    /// <summary>
    /// There is a single message panel, so a later call overwrites the title and text of an earlier
    /// one.
    /// </summary>
    private void ShowMessage(string title, string description)
    {
        titleText.text = title;
        descriptionText.text = description;
        MessagePanel.SetActive(true);
    }


    #region buttons tab method
    /// <summary>
    /// Creates the list if it is null, then appends the button without checking whether it is
    /// already present.
    /// </summary>
    public void Subscribe(Tab_Item button)
    {
        if (tabs == null)
        {
            tabs = new List<Tab_Item>();
        }
        tabs.Add(button);
    }

    public void OnTabEnter(Tab_Item button)
    {
        // Every tab except the selected one returns to idle first, so only the tab under the
        // pointer shows the hover colour.
        ResetTabs();
        if (selectedTab == null || button != selectedTab)
        {
            button.bg.color = tabHover;
        }
    }

    public void OnTabExit(Tab_Item button)
    {
        ResetTabs();
    }

    public void OnTabSelected(Tab_Item button)
    {
        // The order matters: selectedTab must already be the new button when ResetTabs runs,
        // because ResetTabs skips it; its selected colour is then set last.
        if (selectedTab != null)
        {
            selectedTab.Deselect();
        }
        selectedTab = button;
        selectedTab.Select();
        ResetTabs();
        button.bg.color = tabSelected;
    }

    public void ResetTabs()
    {
        // The selected tab is skipped so it keeps the tabSelected colour; with no selection, every
        // tab turns idle.
        foreach (Tab_Item button in tabs)
        {
            if (selectedTab != null && button == selectedTab) { continue; }
            button.bg.color = tabIdle;
        }
    }
    #endregion
}
