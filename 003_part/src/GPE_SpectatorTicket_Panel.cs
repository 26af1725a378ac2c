/*
 * Lets a player get a spectator ticket for a Grand Prix room with a given name, either by buying
 * it with ChaseCredits through the web API or by watching a rewarded ad. getGPE_SpectatorTicket
 * loads all tournaments and creates one GPE_SpectatorTorunamentInfo item per tournament; each item
 * fetches its rooms and calls back roomServiceCall, which finds the named room's IDs and asks the
 * server whether the player already holds a ticket. BuyStatus records whether the last request was
 * that check (0) or a purchase (1), and the shared success handler reads it to interpret the
 * reply.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

using static Communication;
using SimpleJSON;

public class GPE_SpectatorTicket_Panel : MonoBehaviour
{

    /// <summary>
    /// Panel OnEnable(): reset GPE_tID, GPE_rID, GPE_tName, GPE_rName;
    /// </summary>


    public GameObject LoadingScreen;
    public Text infoText;
    public GameObject tItem;                                    // GPE torunament / room info item (Buy Ticket View)
    public List<GameObject> tInfoItems = new List<GameObject>();    // maintain GPE torunament / room info item (Buy Ticket View)
    public int GPE_tID;
    public string GPE_tName;
    public int GPE_rID;
    public string GPE_rName;
    /// <summary>
    /// Room name searched for in every tournament's room list.
    /// </summary>
    public string checkRoom;
    /// <summary>
    /// 0 for a ticket check, 1 for a purchase; set just before each API call.
    /// </summary>
    int BuyStatus;

    private void OnEnable()
    {
        GPE_tID = 0;
        GPE_rID = 0;
        GPE_tName = "";
        GPE_rName = "";
    }

    void UpdateInfoText()
    {
        // The price in this text is fixed here, not read from the server.
        string infoTxt = 
            "Buy Ticket to watch the Race:" +
            "\nTournament: <color=lime>" + GPE_tName + "</color>" +
            "\nRoom: <color=lime>" + GPE_rName + "</color>" +
            "\nPrice: <color=orange>150000 CC</color>" +
            "\nCurrunt Balance: <color=orange>"+ InfoControl.ChaseCredits.ToString() + "</color>";
        infoText.text = infoTxt;
    }

    public void BuyButton_RewardedAd()
    {
        Advertisement.Show("rewardedVideo", result =>
        {
            if (result == ShowResult.Finished)
                RewardPlayer();
        });
    }

    /// <summary>
    /// The ad reward only updates local state on MultiplayerController and saves; no purchase
    /// request is sent.
    /// </summary>
    void RewardPlayer() {
        MultiplayerController.self.UI_Interface.availableTicketsSpectator++;
        MultiplayerController.self.IsTicketPurchased = true;
        InfoControl.Save();
        LoadingScreen.SetActive(false);
        gameObject.SetActive(false);
    }

    public void BuyButton()
    {
        Debug.Log("GPE Spectator Buy Ticket Button Call. tID: " + GPE_tID.ToString() + ", rID: " + GPE_rID.ToString());
        // Both IDs stay 0 until roomServiceCall finds the room, so before that the button does
        // nothing.
        if (GPE_tID > 0 && GPE_rID > 0) {
            LoadingScreen.SetActive(true);
            BuyStatus = 1;
            InfoControl.webAPIServives.GPE_SpectatorTicket_Call(BuyStatus, GPE_tID, GPE_rID, gpeSpectatorTicketCheckSuccess, gpeSpectatorTicketCheckFail);
        }
    }

    public void getGPE_SpectatorTicket(string roomName)
    {
        checkRoom = roomName;
        // Items from an earlier search are destroyed first, so each search holds only the newly
        // loaded tournaments.
        if (tInfoItems.Count > 0) {
            foreach (GameObject c in tInfoItems) {
                Destroy(c.gameObject);
            }
            tInfoItems.Clear();
        }
        LoadingScreen.SetActive(true);
        InfoControl.webAPIServives.GPE_Tournament_Call(gpeTourSuccess, gpeTourFail);
    }

    void gpeTourSuccess(string response)
    {
        JSONNode data = JSON.Parse(response);

        if (data["status"].Value == "success")
        {
            // Each item asks for its rooms at once, and each room reply runs roomServiceCall
            // again.
            foreach (JSONNode o in data["data"].Values)
            {
                GameObject item = Instantiate(tItem, transform);
                item.GetComponent<GPE_SpectatorTorunamentInfo>().tID = int.Parse(o["tournament_id"].Value);
                item.GetComponent<GPE_SpectatorTorunamentInfo>().tTitle = o["tournament_title"].Value;
                item.GetComponent<GPE_SpectatorTorunamentInfo>().pSrc = this;
                item.GetComponent<GPE_SpectatorTorunamentInfo>().GetRooms();
                tInfoItems.Add(item);
            }
        }
        else
        {
            Debug.Log("Status: " + data["status"].Value + " , Messages: " + data["messages"].Value);
        }
    }

    void gpeTourFail(string response)
    {
        Debug.Log("gpeTourFail(): " + response);
    }

    /// <summary>
    /// Scans every tournament item; when the room name appears more than once, the last match wins,
    /// and if none matches the IDs keep their earlier values (0 after OnEnable). It runs once per
    /// tournament whose rooms load, so the check request can go out several times.
    /// </summary>
    public void roomServiceCall()
    {
        foreach (GameObject c in tInfoItems) {
            List<string> R_Name = c.GetComponent<GPE_SpectatorTorunamentInfo>().RoomsName;
            for (int i = 0; i < R_Name.Count; i++) {
                if (R_Name[i] == checkRoom) {
                    GPE_tID = c.GetComponent<GPE_SpectatorTorunamentInfo>().tID;
                    GPE_rID = c.GetComponent<GPE_SpectatorTorunamentInfo>().RoomsID[i];
                    GPE_tName = c.GetComponent<GPE_SpectatorTorunamentInfo>().tTitle;
                    GPE_rName = c.GetComponent<GPE_SpectatorTorunamentInfo>().RoomsName[i];
                }
            }
        }

        BuyStatus = 0;
        InfoControl.webAPIServives.GPE_SpectatorTicket_Call(BuyStatus, GPE_tID, GPE_rID, gpeSpectatorTicketCheckSuccess, gpeSpectatorTicketCheckFail);
        UpdateInfoText();
    }

    void gpeSpectatorTicketCheckSuccess(string response) {
        JSONNode data = JSON.Parse(response);
        string statusText;
        // In check mode an "error" status means the player already holds a ticket, so the panel
        // closes; otherwise the purchase info is shown.
        if (BuyStatus == 0) {
            if (data["status"].Value == "error") {
                Debug.Log("already have ticket");
                gameObject.SetActive(false);
            } else {
                Debug.Log("No Ticket. Buy!");
                UpdateInfoText();
            }
        }

        // After a purchase the panel closes whether or not it succeeded; the server message is
        // only logged.
        if (BuyStatus == 1) {
            if (data["status"].Value == "error") {
                statusText = data["message"].Value;
                Debug.Log("ticket buy fail: "+ statusText);
            } else {
                statusText = data["message"].Value;
                // int.Parse throws if availableBalance is not a whole number.
                int bal = int.Parse(data["availableBalance"].Value);
                Debug.Log("ticket buy success: " + statusText + ", CC: " + bal.ToString());
            }
            gameObject.SetActive(false);
        }
        // The loading screen is hidden only on this success path.
        LoadingScreen.SetActive(false);
    }

    void gpeSpectatorTicketCheckFail(string response) {
        Debug.Log("GPE Spectator Ticket Check Fail: " + response);
    }
}
