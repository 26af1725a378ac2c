/*
 * Drives the eSports event screens: Start fetches upcoming events from the web API and fills a
 * list with one row per event. Joining opens the heats menu directly when the free-ticket flag is
 * set or the ticket query succeeds, otherwise the ticket purchase menu, whose successful purchase
 * also leads to the heats menu. The heats menu builds three heat rows whose buttons are enabled
 * from a separate sublevel request, and buying or rejoining hands off to MultiplayerController to
 * start a session. Menu switches go through OffAllMenus, and loadingPanel covers the web requests.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;
using SimpleJSON;
using System.Globalization;
using UnityEngine.Events;

public class RaceEvents : MonoBehaviour
{
    [Header("Event List")]
    public Transform eventsMenu;
    /// <summary>
    /// Row template cloned per event; clones use child 1 for time text, child 2 for title text and
    /// child 3 for the join button.
    /// </summary>
    public Transform eventsContainer;
    public Transform eventRow;

    [Header("Ticket")]
    public Transform ticketMenu;
    /// <summary>
    /// Rebuy panel for one heat, reached from a heat row's rejoin button; child 2 is its buy button
    /// and child 3 its price text.
    /// </summary>
    public Transform ticketRejoin;

    [Header("Heats")]
    public Transform  heatsMenu;
    public Transform heatsContainer;
    /// <summary>
    /// Heat row template; clones use child 1 as the rejoin button, children 2 to 4 as text and
    /// child 5 as the buy button.
    /// </summary>
    public Transform heatRow;

    [Header("Panels")]
    public Transform loadingPanel;

    /// <summary>
    /// MultiplayerController.self must already be set here, since OffAllMenus hides its
    /// PlayerInHeat_Panel.
    /// </summary>
    private void Start()
    {
        OffAllMenus();
        eventsMenu.gameObject.SetActive(true);

        // The list is filled only in the success callback; on error the message is logged and the
        // events menu stays as it was.
        Communication.InfoControl.webAPIServives.UpcomingEvents((response) => {
            Debug.Log(response);
            FetchEvents(response);
        }, (responseError) => {
            Debug.Log(responseError);
        });
    }

    void FetchEvents(string jsonString)
    {
        //Delete all rows
        foreach (Transform child in eventsContainer)
        {
            // Only active children are removed, so inactive children, such as a template kept in
            // the container, survive repeated fetches.
            if (child.gameObject.activeSelf)
                Destroy(child.gameObject);
        }


        JSONNode parseNode = JSON.Parse(jsonString);
        int count = 0;
        // Values walks the top-level JSON entries, whether the response is an array or an object.
        foreach (JSONNode elem in parseNode.Values)
        {
            var row = Instantiate(eventRow.gameObject, eventsContainer);
            row.SetActive(true);
            //Time & Title
            var time = row.transform.GetChild(1).GetComponent<Text>();
            var title = row.transform.GetChild(2).GetComponent<Text>();
            var button = row.transform.GetChild(3);
            // The time slot shows the event's end_date, and a non-empty location is appended to
            // the title, e.g. "Cup | City".
            time.text = elem["end_date"].Value;
            title.text = elem["title"].Value;
            string location = elem["location"].Value;
            if (location != "")
                title.text = title.text + " | " + location;

            //Join / Rejoin
            string canJoin = elem["can_join"].Value;
            // Only the exact text yes makes the row joinable; any other value becomes the label of
            // a grey button with no listeners.
            if (canJoin == "yes")
            {
                button.GetComponent<Image>().color = Color.white;
                button.GetChild(0).GetComponent<Text>().text = "Join";

                button.GetComponent<Button>().onClick.AddListener(() => {
                    // A held free-ticket reward skips the ticket check entirely.
                    if (Communication.InfoControl.reward_gpTicket)
                    {
                        OpenHeatsMenu(elem);
                        return;
                    }

                    loadingPanel.gameObject.SetActive(true);
                    Communication.InfoControl.webAPIServives.LoadAvailableTickets((response) => {
                        Debug.Log("<color=teal>LoadAvailableTickets :</color>" + response);
                        loadingPanel.gameObject.SetActive(false);
                        // A success status means a ticket for this event is available; any other
                        // status sends the player to the ticket purchase menu.
                        var parseNode = JSON.Parse(response);

                        //If tickets are available // could contain multiple heats
                        if (parseNode["status"].Value == "success")
                        {
                            OpenHeatsMenu(elem);
                        }
                        else //If no ticket purchased
                        {
                            OpenTicketMenu(elem);
                        }
                    }, (response) => {
                        // A failed request only hides the loading panel, leaving the player on the
                        // events list; the event id passed last comes from the row's JSON.
                        loadingPanel.gameObject.SetActive(false);                        
                    }, int.Parse(elem["id"].Value));

                });
            }
            else
            {
                button.GetComponent<Image>().color = Color.grey;
                //As Click event
                button.GetComponent<Button>().onClick.RemoveAllListeners();

                button.GetChild(0).GetComponent<Text>().text = elem["can_join"].Value;
            }

            //End of Join / Rejoin


            count++;
        }

        // With no events, one placeholder row shows a message and hides its button.
        if(count == 0)
        {
            var row = Instantiate(eventRow.gameObject, eventsContainer);
            row.SetActive(true);
            row.transform.GetChild(1).GetComponent<Text>().text = "";
            row.transform.GetChild(2).GetComponent<Text>().text = "No event going on at this time!";
            row.transform.GetChild(3).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the heats menu for one event at once, then sets which heat buttons are usable when the
    /// sublevel response arrives.
    /// </summary>
    void OpenHeatsMenu(JSONNode eventData)
    {
        //Begin add new
        loadingPanel.gameObject.SetActive(true);
        // Set before any server answer, including on the free-ticket path from FetchEvents.
        MultiplayerController.self.IsTicketPurchased = true;
        // The callback sets button states on rows built further down in this method, so it depends
        // on the response arriving after that rebuild.
        Communication.InfoControl.webAPIServives.GetSubLevel(int.Parse(eventData["id"].Value), (respSuccess) => {
            Debug.Log(respSuccess);
            var parseNode = JSON.Parse(respSuccess);

            // Stays at heat 1 when the status is not success.
            int level = 1;
            if(parseNode["status"].Value == "success")
            {
                level = int.Parse(parseNode["mySublevel"].Value);
            }

            //Check To Show/Hide BUttons and GameObjects.
            int itemId = 0;
            // From level 2 on, earlier results are scanned in order and the first with a race
            // position worse than 3 sets itemId to that entry's sub_level.
            if (level > 1)
            {
                foreach (JSONNode row in parseNode["pervious"].Values)
                {
                    int rowId = 0;
                    int position = 0;
                    
                    int.TryParse(row["sub_level"].Value, out rowId);
                    int.TryParse(row["position_in_race"].Value, out position);
                    Debug.Log("Pos: " + position);

                    if (position > 3)
                    {    
                        itemId = rowId;
                        break;
                    }
                }
            }

            // Example: level 2 with no bad result unlocks buying heats 1 and 2 and locks heat 3; a
            // prior sub_level 1 finish in position 5 instead locks all three buy buttons and
            // unlocks rejoin for heat 1 only. Rows are reached as children 1 to 3, so one other
            // child must sit ahead of them in the container.
            if (itemId == 0)
            {
                for (int i = 0; i < level; i++)
                {
                    heatsContainer.GetChild(i + 1).GetChild(5).GetComponent<Button>().interactable = true;
                }

                for (int i = level; i < 3; i++)
                {
                    heatsContainer.GetChild(i + 1).GetChild(5).GetComponent<Button>().interactable = false;
                }
            }
            else
            {
                for (int i = 1; i <= 3; i++)
                {
                    heatsContainer.GetChild(i).GetChild(5).GetComponent<Button>().interactable = false;

                    if (i <= itemId)
                        heatsContainer.GetChild(i).GetChild(1).GetComponent<Button>().interactable = true;
                }
            }

            loadingPanel.gameObject.SetActive(false);
        }, (respError) => {
            // If the sublevel request fails, BtnBack finds the heats menu active and returns to
            // the events list.
            loadingPanel.gameObject.SetActive(false);
            BtnBack();
        });
        //End add new

        OffAllMenus();
        heatsMenu.gameObject.SetActive(true);

        //Delete all rows
        foreach (Transform child in heatsContainer)
        {
            if (child.gameObject.activeSelf)
                Destroy(child.gameObject);
        }

        string title = eventData["title"].ToString();
        int eventId;
        int.TryParse(eventData["id"].ToString(), out eventId);
        // Stored in Communication.InfoControl.eventID; TryParse leaves 0 when the text does not
        // parse.
        Communication.InfoControl.eventID = eventId;
        heatsMenu.GetChild(0).GetComponent<Text>().text = "eSports event" + " | " + title;


        // Always three heats, named by HeatName as Quali, Semi-Finals and Finals.
        int heatCount = 3;
        for (int i = 0; i < heatCount; i++)
        {
            var row = Instantiate(heatRow.gameObject, heatsContainer);
            row.SetActive(true);

            //Button Rejoin
            //As it grows
            row.transform.GetChild(1).GetComponent<Button>().interactable = false;
            //Clear any name listeners
            row.transform.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
            // A per-iteration copy, so each rejoin listener gets its own heat number from 1 to 3
            // rather than the loop variable's final value.
            int heat = i + 1;
            //AddListener
            row.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => {
                BtnRejoin(eventId, heat);
            });

            row.transform.GetChild(2).GetComponent<Text>().text = HeatName(i);
            row.transform.GetChild(3).GetComponent<Text>().text = "";
            row.transform.GetChild(4).GetComponent<Text>().text = "";

            //Button Buy
            row.transform.GetChild(5).GetComponent<Button>().onClick.RemoveAllListeners();
            int subLvl = i + 1;
            // Buying a heat records the sublevel, names the lobby after the event id, e.g. "event
            // 12", fills the heat panel with the event's title and message, and starts the
            // multiplayer session.
            row.transform.GetChild(5).GetComponent<Button>().onClick.AddListener(() => {
                heatsMenu.gameObject.SetActive(false);
                Communication.InfoControl.DS_SUB_LVL = subLvl;
                MultiplayerController.self.lobbyName = "event " + eventData["id"].Value;
                MultiplayerController.self.PlayerInHeat_Panel.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = eventData["title"].Value;
                MultiplayerController.self.PlayerInHeat_Panel.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = eventData["message"].Value;
                MultiplayerController.self.StartMultiplayerSession();

                //Check if user has a free ticket coupen and then mark it as used
                if (Communication.InfoControl.reward_gpTicket)
                {
                    // The free ticket is used up here, after the session start, and stored through
                    // Save.
                    Communication.InfoControl.reward_gpTicket = false;
                    Communication.InfoControl.Save();
                }
            });
        }
    }

    /// <summary>
    /// Opens the purchase screen for the qualifying heat at a fixed price of 100000, with the
    /// event's start and end dates shown in green.
    /// </summary>
    void OpenTicketMenu(JSONNode eventData)
    {
        OffAllMenus();
        ticketMenu.gameObject.SetActive(true);

        string title = eventData["title"].ToString();
        int eventId = 0;
        int.TryParse(eventData["id"].ToString(), out eventId);
        Debug.Log("Event ID: " + eventId);
        ticketMenu.GetChild(0).GetComponent<Text>().text = "eSports event" + " | " + title;
        ticketMenu.GetChild(1).GetComponent<Text>().text = "The warm-up for this tournament starts on\n" + "<color=#00ff00>" + (string)eventData["start_date"] + "</color>" + " and ends on " + "<color=#00ff00>" + (string)eventData["end_date"] + "</color>";
        // FormatNumber(100000) yields 100.000 in Danish and 100,000 in English.
        ticketMenu.GetChild(3).GetComponent<Text>().text = "Price: " + FormatNumber(100000);

        //As it grows
        ticketMenu.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
        // Listeners are cleared first because the menu is reused for every event and each opening
        // adds one.
        ticketMenu.GetChild(2).GetComponent<Button>().onClick.AddListener(() => {

            //Begin Add new
            loadingPanel.gameObject.SetActive(true);
            // Buys sublevel 1; any non-success status leaves the ticket menu open with the loading
            // panel hidden.
            Communication.InfoControl.webAPIServives.BuyTicket(int.Parse((string)eventData["id"]), 1, (respSuccess) => { //Sub Level 1, For Quali.
                loadingPanel.gameObject.SetActive(false);

                var parseNode = JSON.Parse(respSuccess);
                if(parseNode["status"].Value == "success")
                {
                    OpenHeatsMenu(eventData);
                }
            }, (respFail)=> {
                loadingPanel.gameObject.SetActive(false);
            });
            //End  Add new

        });
    }
    /// <summary>
    /// Maps heat indexes 0, 1 and 2 to display names; any other index gives an empty string.
    /// </summary>
    string HeatName(int num)
    {
        string title = "";
        switch (num)
        {
            case 0: title = "Quali";break;
            case 1: title = "Semi-Finals"; break;
            case 2: title = "Finals"; break;

        }
        return title;
    }

    /// <summary>
    /// Formats with group separators and no decimals, in Danish style unless the English setting is
    /// on.
    /// </summary>
    string FormatNumber(float num)
    {
        string localeString = "da-DK";
        if (Communication.InfoControl.IsEnglish)
            localeString = "en-US";
        CultureInfo cultures = new CultureInfo(localeString);
        string result = num.ToString("N0", cultures);
        return result;
    }

    /// <summary>
    /// Opens the rebuy panel for a heat whose price scales with the heat number, e.g. heat 2 costs
    /// 200,000 CC in English format.
    /// </summary>
    public void BtnRejoin(int eventID, int heat)
    {
        heatsMenu.gameObject.SetActive(false);
        ticketRejoin.gameObject.SetActive(true);
        ticketRejoin.GetChild(3).GetComponent<Text>().text = "Price: " + FormatNumber(heat * 100000) + " CC";

        //Create purchase event
        ticketRejoin.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
        ticketRejoin.GetChild(2).GetComponent<Button>().onClick.AddListener(() => {
            loadingPanel.gameObject.SetActive(true);
            // On success the session starts for that heat and ChaseCredits takes the
            // remaining_balance from the response.
            Communication.InfoControl.webAPIServives.ReBuyTicket(eventID, heat, (response) => {
                loadingPanel.gameObject.SetActive(false);
                var parseNode = JSON.Parse(response);
                if (parseNode["status"].Value == "success")
                {
                    heatsMenu.gameObject.SetActive(false);
                    ticketRejoin.gameObject.SetActive(false);

                    Communication.InfoControl.DS_SUB_LVL = heat;
                    MultiplayerController.self.lobbyName = "event " + eventID.ToString();
                    MultiplayerController.self.PlayerInHeat_Panel.transform.GetChild(0).GetComponent<Text>().text = "";
                    MultiplayerController.self.StartMultiplayerSession();

                    float chase = Communication.InfoControl.ChaseCredits;
                    // Parsed with the invariant culture so a dot decimal separator reads correctly
                    // whatever the device locale.
                    float.TryParse(parseNode["remaining_balance"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out chase);
                    Communication.InfoControl.ChaseCredits = chase;
                }
                else if (parseNode["status"].Value == "error")
                {
                    // An error status only logs the server message and leaves the rebuy panel
                    // open.
                    Debug.LogError("Error: " + parseNode["message"].Value);
                }
            }, (responseFail) =>
            {
                loadingPanel.gameObject.SetActive(false);
                Debug.LogError(responseFail);
            });
        });
    }

    /// <summary>
    /// Returns to scene 0, going through Photon when connected so the network session is closed
    /// first.
    /// </summary>
    public void BtnHome()
    {
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.LoadLevel(0);
            return;
        }        

        LoadingScreenManager.LoadScene(0);
    }

    /// <summary>
    /// Picks the menu to return to: the heats menu or the in-heat panel lead back to events,
    /// disconnecting Photon for the panel, and the rebuy panel leads back to heats; every other
    /// case falls back to events.
    /// </summary>
    public void BtnBack()
    {
        var prevMenu = eventsMenu.gameObject;

        if (heatsMenu.gameObject.activeSelf)
            prevMenu = eventsMenu.gameObject;
        else if (MultiplayerController.self.PlayerInHeat_Panel.activeSelf)
        {
            PhotonNetwork.Disconnect();
            prevMenu = eventsMenu.gameObject;
        }
        else if (ticketRejoin.gameObject.activeSelf)
            prevMenu = heatsMenu.gameObject;


        // Return to Home Screen
        if (eventsMenu.gameObject.activeSelf)
            BtnHome();

        // When the events menu was showing, BtnHome has already started the scene change, yet the
        // menus are still switched here.
        OffAllMenus();
        if (prevMenu != null)
            prevMenu.SetActive(true);
    }

    /// <summary>
    /// Hides every menu this screen manages, including MultiplayerController's in-heat panel, so
    /// callers can then show exactly one.
    /// </summary>
    private void OffAllMenus()
    {
        heatsMenu.gameObject.SetActive(false);
        eventsMenu.gameObject.SetActive(false);
        ticketMenu.gameObject.SetActive(false);
        ticketRejoin.gameObject.SetActive(false);

        //Multiplayer
        MultiplayerController.self.PlayerInHeat_Panel.SetActive(false);
    }
}
