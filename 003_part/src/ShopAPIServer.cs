/*
 * Sells gift cards for cc through the game's own web API service instead of calling the shop
 * directly. BtnProductDetails shows the price and rewires the order button so that it orders only
 * once the terms toggle is on. BtnPlaceOrder sends the usd amount to
 * Communication.InfoControl.webAPIServives.PlaceGogiftOrder. On success the new balance is stored
 * and the player's orders are loaded to fill the confirmation panel, and errors from either call
 * appear in the message panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using System;
using SimpleJSON;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Pun;
using UnityEngine.Networking;

public class ShopAPIServer : MonoBehaviour
{

    [Header("Panels")]
    public Transform loadingPanel;
    public Transform productsListPanel;

    [Space(10)]
    [SerializeField] Transform productsDetailsPanel;
    [SerializeField] Text productTitle;
    [SerializeField] Text productDescription;
    [SerializeField] Toggle productToggle;
    [SerializeField] Button productPlaceOrderButton;

    [Space(10)]
    [SerializeField] Transform productsConfirmPanel;
    [SerializeField] Text confirmMessageText;
    [SerializeField] Text confirmPinText;
    [SerializeField] Button redeemButton;
    [Space(10)]
    [SerializeField] Transform messagePanel;
    [SerializeField] Text messageDescription;

    int ccAmount;
    int usdAmount;
    /// <summary>
    /// Number of cc per usd, used for every price except the 150 case in CC_Price.
    /// </summary>
    float CC_USD = 166666.67f;

    public Text[] buyBtnTxts;

    private void OnEnable()
    {
        // Switches the decimal separator in the buy button labels to the UI language, so 4,99
        // becomes 4.99 in English and goes back to 4,99 in Danish.
        if(buyBtnTxts.Length > 0)
        foreach (Text btnTM in buyBtnTxts)
        {
                if (Communication.InfoControl.IsEnglish)
                    btnTM.text = btnTM.text.Replace(",", ".");
                else 
                    btnTM.text = btnTM.text.Replace(".", ",");
                Debug.Log(btnTM.text);
        }
    }
    private int CC_Price(int usd)
    {
        // 150 usd is fixed at 25,000,000 cc. Other amounts use the rate, so 10 usd gives
        // round(1,666,666.7) = 1,666,667 cc.
        switch (usd)
        {
            case 150:
                usd = 25000000;
                break;
            default:
                usd = (int)Mathf.Round(usd * CC_USD);
                break;
        }
        return usd;
    }

    public void BtnProductDetails(int usdPrice)
    {
        int ccAmount = CC_Price(usdPrice);
        int price = usdPrice;

        productsDetailsPanel.gameObject.SetActive(true);


        productTitle.text = "Current Balance: <color=orange>" + FormatNumber(Communication.InfoControl.ChaseCredits) + "</color> cc";
        productDescription.text = "Product: <b>GlobalGiftCard" + usdPrice.ToString() + "USD</b>\nPrice: <color=orange>" + FormatNumber(ccAmount) + "</color>cc\nEquals to: <color=lime><b>" + usdPrice.ToString() + "</b></color> usd";

        productToggle.isOn = false;

        // Old listeners are removed so that only the product shown now can be ordered.
        productPlaceOrderButton.onClick.RemoveAllListeners();
        productPlaceOrderButton.onClick.AddListener(delegate
        {
            if (productToggle.isOn)
                BtnPlaceOrder(price);
            else
                ShowMessage("You have to agree GoGift terms to get voucher code.");
        });
    }

    public void BtnPlaceOrder(int price)
    {
        usdAmount = price;
        // Uses the plain rate, without the 150 case of CC_Price.
        ccAmount = (int)Mathf.Round(price * CC_USD);

        // Without internet, nothing is sent and a message is shown instead.
        if (Communication.InfoControl.isInternet)
        {

            loadingPanel.gameObject.SetActive(true);
            Communication.InfoControl.webAPIServives.PlaceGogiftOrder(usdAmount, placeOrderSuccess, placeOrderFail);
        }
        else
            ShowMessage("No internet connection");
    }
    private void placeOrderSuccess(string response)
    {
        var jsonData = JSON.Parse(response);

        if (jsonData["status"].Value == "success") // if success
        {
            try
            {

                // The balance is parsed with the invariant culture, so a dot decimal reads the
                // same in either language. A parse failure is caught below and only logged.
                Communication.InfoControl.ChaseCredits = float.Parse(jsonData["balance"].Value, System.Globalization.CultureInfo.InvariantCulture);

                // The server balance replaces the local one before the orders are loaded, so the
                // message shows the new amount.
                Communication.InfoControl.webAPIServives.LoadMyOrders(delegate (string respSuccess)
                {
                    var jData = JSON.Parse(respSuccess);

                    if (jData["status"].Value == "success") // if success
                    {
                        // Each order overwrites the same texts and redeem listener, so the panel
                        // shows the last order in the list.
                        foreach (JSONNode l in jData["orders"].Values)
                        {
                            string orderId = l["orderId"].Value;
                            string expiryDate = l["expiresAt"].Value;
                            string redeemURL = l["giftcardUri"].Value;
                            string pinCode = l["pin"].Value;

                            // Only the first ten characters of expiresAt are shown.
                            string msg = "Available Balance: <color=orange><b>" + FormatNumber(Communication.InfoControl.ChaseCredits) + "</b></color>CC\nPurchased GlobalGiftCard" + usdAmount.ToString() + "USD" + "\nOrder ID: " + orderId + "\nExpiry Date: " + expiryDate.Substring(0, 10);
                            
                            confirmMessageText.text = msg;
                            confirmPinText.text = "PIN Code: " + pinCode;

                            redeemButton.onClick.RemoveAllListeners();
                            redeemButton.onClick.AddListener(delegate
                            {
                                Application.OpenURL(redeemURL);
                            });
                        }

                        productsDetailsPanel.gameObject.SetActive(false);
                        productsConfirmPanel.gameObject.SetActive(true);
                    }
                    else
                    {
                        Debug.Log(response);
                    }

                }, delegate (string respFail)
                {

                    Debug.LogError(respFail);
                    ShowMessage("ERROR: connecting to gogift server\n" + respFail);

                });
            }
            catch (Exception e)
            {
                Debug.Log("Gogift Error Parsing Balance: " + e.StackTrace);
            }

        }
        else if (jsonData["status"].Value == "error") // if error
        {
            ShowMessage(jsonData["message"].Value);
        }


        // Runs after whichever branch was taken; a status other than success or error only hides
        // the loading panel.
        loadingPanel.gameObject.SetActive(false);
    }
    private void placeOrderFail(string response)
    {
        loadingPanel.gameObject.SetActive(false);
        ShowMessage("ERROR: connecting to gogift server\n" + response);
        Debug.LogError(response);
    }
    private string FormatNumber(float num)
    {
        string language = "da-DK";
        if (Communication.InfoControl.IsEnglish)
            language = "en-US";

        System.Globalization.CultureInfo defaultCultureInfo = new System.Globalization.CultureInfo(language);
        return num.ToString("N0", defaultCultureInfo);
    }
    void ShowMessage(string msg)
    {
        messageDescription.text = msg;
        messagePanel.gameObject.SetActive(true);
    }
}
