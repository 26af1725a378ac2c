/*
 * Lists fourteen store product ids, passes them to InAppStore for setup, and runs purchases by
 * short code. BuyConsumable_IAP maps a code to a product and waits for the store to report
 * payment. It then asks the web API to grant a race licence or event ticket, or invokes the
 * UnityEvent bound to that product. Server replies are parsed as JSON and shown through
 * Message_Handler, which picks the shop UI for the current scene. The pIndex and GPET_RoomID
 * fields carry a purchase's state into its callbacks.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using static Communication;

public class Purchaser : MonoBehaviour {

    public static string raceLicense = "com.chaserace.license";
    public static string GPET = "com.chaserace.gpticket";

    public static string CC3M = "com.chaserace.cc.3m";
    public static string CC3M_20DC = "com.chaserace.cc.3m20";
    public static string CC6M = "com.chaserace.cc.6m";
    public static string CC6M_20DC = "com.chaserace.cc.6m20";

    public static string TeamShare = "com.chaserace.1teamshare";
    public static string TeamShare_20DC = "com.chaserace.1teamshare20";
    public static string TeamShare_30DC = "com.chaserace.1teamshare30";
    public static string TeamShare_40DC = "com.chaserace.1teamshare40";

    public static string AllStratparts = "com.chaserace.stratparts";
    public static string AllStratparts_20DC = "com.chaserace.stratparts20";
    public static string AllStratparts_30DC = "com.chaserace.stratparts30";
    public static string AllStratparts_40DC = "com.chaserace.stratparts40";
    
    int pIndex;


    /// <summary>
    /// The room of the ticket bought in the store, also printed next to the response.
    /// </summary>
    int GPET_RoomID = 0;
    string _temp;
    List<string> d_temp = new List<string>();

    [Header("Purchase Events")]
    public UnityEngine.Events.UnityEvent CC3M_Event;
    public UnityEngine.Events.UnityEvent CC3M_20DC_Event;
    public UnityEngine.Events.UnityEvent CC6M_Event;
    public UnityEngine.Events.UnityEvent CC6M_20DC_Event;

    public UnityEngine.Events.UnityEvent TeamShare_Event;
    public UnityEngine.Events.UnityEvent TeamShare_20DC_Event;
    public UnityEngine.Events.UnityEvent TeamShare_30DC_Event;
    public UnityEngine.Events.UnityEvent TeamShare_40DC_Event;

    public UnityEngine.Events.UnityEvent AllStratparts_Event;
    public UnityEngine.Events.UnityEvent AllStratparts_20DC_Event;
    public UnityEngine.Events.UnityEvent AllStratparts_30DC_Event;
    public UnityEngine.Events.UnityEvent AllStratparts_40DC_Event;
    // Start is called before the first frame update
    void Start() {
    }


    private void AppsFlyerOnRequestResponse(object sender, EventArgs e)
    {

    }

    public void InitializePurchasing() {
        InAppStore.Initialize(Products());
    }

    /// <summary>
    /// The order of this array is the index the short codes in BuyConsumable_IAP rely on.
    /// </summary>
    string[] Products()
    {
        return new[] { raceLicense, GPET, CC3M, CC3M_20DC, CC6M, CC6M_20DC, TeamShare, TeamShare_20DC, TeamShare_30DC, TeamShare_40DC, AllStratparts, AllStratparts_20DC, AllStratparts_30DC, AllStratparts_40DC };
    }

    /// <summary>
    /// Always returns false, whatever the store holds.
    /// </summary>
    public bool hasRaceLicenseReceipt()
    {
        return false;
    }

    /// <summary>
    /// A paid licence or ticket is granted through the server; any other product raises its event.
    /// </summary>
    public void BuyConsumable_IAP(string iap, int roomID = 0)
    {
        // codes, Products() and paidEvents are parallel arrays, so index i of each names the same
        // product. For example, "ts20" is index 7, which is TeamShare_20DC and
        // TeamShare_20DC_Event. A new product must go at the same position in all three.
        string[] codes = { "rl", "gpet", "3m", "3m20", "6m", "6m20", "ts", "ts20", "ts30", "ts40", "sp", "sp20", "sp30", "sp40" };
        UnityEngine.Events.UnityEvent[] paidEvents = { null, null, CC3M_Event, CC3M_20DC_Event, CC6M_Event, CC6M_20DC_Event, TeamShare_Event, TeamShare_20DC_Event, TeamShare_30DC_Event, TeamShare_40DC_Event, AllStratparts_Event, AllStratparts_20DC_Event, AllStratparts_30DC_Event, AllStratparts_40DC_Event };
        // An unknown code gives an index of -1, and Products()[-1] throws IndexOutOfRangeException
        // before the store is called.
        pIndex = Array.IndexOf(codes, iap);
        // The room id is kept in a field because GPET_Service_Success reads it later; starting
        // another purchase before the reply arrives overwrites it.
        GPET_RoomID = roomID;
        string product = Products()[pIndex];
        // The callback gets whether the store completed the payment; the server grants and events
        // run only after a true result.
        InAppStore.Purchase(product, paid =>
        {
            if (!paid)
            {
                PurchaseFail(product + " was not paid.");
                Message_Handler(true, "Purchase Fail", "The store purchase was not completed.");
            }
            else if (iap == "rl")
            {
                InfoControl.webAPIServives.PurchaseLicense(false, PurchaseSuccess, PurchaseFail);
            }
            else if (iap == "gpet")
            {
                InfoControl.webAPIServives.AfterPayment_Buy_GPET(0, GPET_RoomID.ToString(), GPET_Service_Success, GPET_Service_Fail);
            }
            else
            {
                // Entries 0 and 1 of paidEvents are null, but the "rl" and "gpet" branches above
                // catch those codes, so only indexes 2 to 13 reach this call.
                paidEvents[pIndex].Invoke();
            }
        });
    }


    public void onConversionDataSuccess(string conversionData)
    {
      
    }

    public void onConversionDataFail(string error)
    {
      
    }

    public void onAppOpenAttribution(string attributionData)
    {
     
    }

    public void onAppOpenAttributionFailure(string error)
    {
       
    }

    public void didFinishValidateReceipt(string result)
    {
      
    }

    public void didFinishValidateReceiptWithError(string error)
    {
       
    }




    void PurchaseSuccess(string response) {
        Debug.Log(response);

        var res = JSON.Parse(response);
        // The licence reply's status is compared with the string "True". TotalBalance is parsed
        // with the invariant culture, so "12.5" reads the same in any locale, and a non-numeric
        // value throws FormatException.
        if (res["status"].Value == "True")
        {
            float TotalBalance = float.Parse(res["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
            Message_Handler(true, "Race Licence Purchase Success", "Congratulation you have purchased Race License Successfully");
            // The licence flag is set and persisted with Save only on a "True" status.
            Communication.InfoControl.Has_Race_Licence = true;
            Communication.InfoControl.Save();
        }
        else
        {
            string ErrorMessage = res["error"].Value;
            Message_Handler(true, "Race Licence  Purchase Fail", "ERROR: You can also purchase driving license from In game Chase Credits");
        }

    }

    void PurchaseFail(string response) {
        Debug.LogError(response);
    }

    /// <summary>
    /// Follows the same pattern as PurchaseSuccess: a "True" status shows a success message,
    /// anything else shows a failure message, and nothing is saved.
    /// </summary>
    void Purchase_GP_Success(string response)
    {

        Debug.Log(response);

        var res = JSON.Parse(response);
        if (res["status"].Value == "True")
        {
            float TotalBalance = float.Parse(res["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);            
            Message_Handler(true, "GrandPrix Purchase Success", "Congratulation you have purchased GP License Successfully");
        }
        else
        {
            string ErrorMessage = res["error"].Value;
            
            Message_Handler(true, "GrandPrix Purchase Fail", "ERROR: You can also purchase driving license from In game Chase Credits");
        }

    }

    void Purchase_GP_Fail(string response)
    {
        Debug.LogError(response);
    }

    void GPET_Service_Success(string response)
    {
        Debug.Log(GPET_RoomID.ToString() + "<color=teal>" + response + "</color>");
        var res = JSON.Parse(response);
        // Here the status must be lowercase "success"; any other reply is only logged.
        if (res["status"].Value == "success")
        {
            string Mssg = res["messages"].Value;
            
            d_temp.Clear();
            // The data object's values are taken in order as strings, and the first three become
            // ticket code, room title and event format; fewer than three values throws
            // ArgumentOutOfRangeException.
            foreach (JSONNode x in res["data"].Values)
            {
                d_temp.Add(x);
            }
            _temp = "Ticket Code: <b><color=lime>" + d_temp[0] + "</color></b>\nRoom Title: <b><color=lime>" + d_temp[1] + "</color></b>\nEvent Format: <b><color=lime>" + d_temp[2] + "</color></b>\nAlso check your email for Ticket Code";
            Message_Handler(true, "GP Event Ticket Buy Success", Mssg + "\n" + _temp);
        }
    }

    void GPET_Service_Fail(string resp)
    {
        Debug.Log("GPET Buy Failed: " + resp);

    }

    void On_Service_Success(string txt)
    {
        var res = JSON.Parse(txt);
        if (res["status"].Value == "success")
        {
            string message = res["message"].Value;
            string Balance = res["balance"].Value;
            float _Balance = 0;
            // TryParse leaves _Balance at 0 when the balance is missing or non-numeric, so the
            // message then shows an abbreviated 0.
            float.TryParse(Balance, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _Balance);
            string data = "Purchase Successful \n" + message + " \n <color=lime>Total Account Balance: </color>" + AbbrevationUtility.AbbreviateNumber(_Balance);
            Message_Handler(true, "CONGRATULATIONS", data);
            Debug.Log("<color=lime>Purchase Successful</color>");
        }
        else
            Debug.Log("<color=teal>" + txt + "</color>");
    }

    void On_Service_Fail(string txt)
    {

        Debug.Log("<color=teal>" + txt + "</color>");
        // The raw reply text is shown to the player as the failure message.
        Message_Handler(true, "Fail", txt);
    }

    /// <summary>
    /// Sends the message to the shop UI of the current scene, using scene indexes 0, 7, 10 and 9. Any
    /// other index shows nothing.
    /// </summary>
    void Message_Handler(bool activate,string title,string message)
    {
        switch (Communication.InfoControl.sceneIndex)
        {
            case 0:
                MainMenu_Controller.ins.Shop_Message_UI(activate, title, message);
                // On the main menu the shop's loading panel is also hidden, so the spinner stops
                // once a result arrives.
                MainMenu_Controller.ins.Shop_Panel.GetComponent<ShopController>().loadingPanel.SetActive(false);
                break;
            case 7:
            case 10:
                DS_L6_GameController.ins.Shop_Message_UI(activate,title,message);
                break;
            case 9:
                TrackBuildingController.self.GetComponent<L8_GPController>().Shop_Message_UI(activate, title, message);
                break;
        }
    }
}
