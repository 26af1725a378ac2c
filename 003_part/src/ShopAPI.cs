/*
 * Buys gift cards from an external shop service for the player's cc and shows the resulting redeem
 * code. A purchase chains three requests: Order posts the order JSON, FinalizeOrder posts a fixed
 * invoice payment for the returned OrderId, and GetOrderStatus reads the value codes for the
 * returned OrderToken after a one-second delay. All requests share sessionID, which is fetched
 * from the auth endpoint when needed and sent as the ss-id cookie. authSerivce only marks that an
 * auth attempt has finished, however it ended. Panels are reached by child index, so the UI
 * hierarchy order must match.
 */
using System.Collections;
using System.Collections.Generic;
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
using System.Text;

public class ShopAPI : MonoBehaviour
{
    private string shopURL = "http://api.external-testing.giftshop.example";
    private string username = "YOUR_SHOP_USERNAME";
    private string password = "YOUR_SHOP_PASSWORD";
    private string format = "json";
    /// <summary>
    /// Product id sent in every order item.
    /// </summary>
    private int superGiftCardID = 100160;

    /// <summary>
    /// Set false when Authenticate starts and true when its request finishes, on success or
    /// failure, so it says nothing about whether a session was obtained.
    /// </summary>
    bool authSerivce = false;

    [Header("Panels")]
    public Transform loadingPanel;
    public Transform productsListPanel;
    public Transform productsDetailsPanel;
    public Transform productsConfirmPanel;

    /// <summary>
    /// Empty means no session; every request path checks this before calling the shop.
    /// </summary>
    private string sessionID = "";

    void Start()
    {
    }

    public void BtnProductDetails(int dkkPrice)
    {
        // The cc price is 20000 per dkk, so 100 dkk shows as 2,000,000 cc.
        int ccAmount = (int)(dkkPrice * 20000);
        productsDetailsPanel.gameObject.SetActive(true);
        productsDetailsPanel.GetChild(3).GetChild(1).GetComponent<Text>().text = "Current Balance: " + FormatNumber(Communication.InfoControl.ChaseCredits) + " cc";
        productsDetailsPanel.GetChild(3).GetChild(2).GetComponent<Text>().text = "Product: <b>Supergavekartet" + dkkPrice.ToString() + "dkk</b>\nPrice: " + FormatNumber(ccAmount) + "cc\nEquals to: " + dkkPrice.ToString() + " dkk";

        // The terms toggle is cleared each time details open, so agreement must be given for every
        // product.
        productsDetailsPanel.GetChild(3).GetChild(3).GetComponent<Toggle>().isOn = false;

        int price = dkkPrice;

        // Removing old listeners stops a product shown earlier from also being ordered on the same
        // click.
        productsDetailsPanel.GetChild(3).GetChild(4).GetComponent<Button>().onClick.RemoveAllListeners();
        productsDetailsPanel.GetChild(3).GetChild(4).GetComponent<Button>().onClick.AddListener(delegate
        {
            // Without the toggle on, the click does nothing.
            if (productsDetailsPanel.GetChild(3).GetChild(3).GetComponent<Toggle>().isOn)
                BtnPlaceOrder(price);
        });
    }

    public void BtnPlaceOrder(int dkkPrice)
    {
        loadingPanel.gameObject.SetActive(true);

        // Same 20000 rate as the details view; it is used only in the confirmation text.
        int ccAmount = (int)(dkkPrice * 20000);

        var orderItem = new GoGiftOrderItem
        {
            RecipientInformation = new OrderRecipientInformation
            {
                Name = Communication.InfoControl.UserName,
                Attention = "",
                Street = "Lahore, Pakistan",
                Street2 = "",
                Zip = "",
                City = "",
                CountryCode = "",
                Auxiliary = ""
            },
            GiftwrapQuantity = 0,
            ItemValue = dkkPrice,
            Quantity = 1,
            OrderItemReference = "ChaseRaceAPI",
            Product = new OrderProduct
            {
                ProductId = superGiftCardID,
                DeliveryMethod = "Api"
            },

        };

        var newShopSchema = new GoGiftOrderSchema();
        newShopSchema.OrderItems.Add(orderItem);

        Debug.Log(JsonUtility.ToJson(newShopSchema));

        // Each step starts only after the previous one succeeds; any failure hides the loading
        // panel and logs the response body.
        Order(newShopSchema, delegate (string response)
        {
            Debug.Log(response);

            // The numeric order id is needed to build the finalize url.
            var orderID = int.Parse(JSON.Parse(response)["OrderId"].Value);

            FinalizeOrder(orderID, delegate (string respSuccess)
             {
                 Debug.Log(respSuccess);

                 var orderToken = JSON.Parse(respSuccess)["OrderToken"].Value;

                 // An empty token ends the chain here, and no further request is sent.
                 if (!string.IsNullOrEmpty(orderToken))
                 {
                     GetOrderStatus(orderToken, delegate (string respSuccessDet)
                      {

                          productsDetailsPanel.gameObject.SetActive(false);
                          productsConfirmPanel.gameObject.SetActive(true);

                          Debug.Log(respSuccessDet);

                          // Every value code overwrites the same texts and redeem listener, so
                          // with several codes the last one is what the panel shows.
                          foreach (JSONNode code in JSON.Parse(respSuccessDet)["ValueCodes"].Values)
                          {
                              productsConfirmPanel.GetChild(3).GetChild(1).GetComponent<Text>().text = " Purchased Supergavekartet" + dkkPrice.ToString() + "dkk\nAmount in cc: " + FormatNumber(ccAmount);
                              productsConfirmPanel.GetChild(3).GetChild(2).GetComponent<Text>().text = "Redeem Code: " + code["ValueCode"].Value;

                              // Copied into a local so the button opens this code's url.
                              var url = code["ValueUrl"].Value;

                              productsConfirmPanel.GetChild(3).GetChild(4).GetComponent<Button>().onClick.RemoveAllListeners();
                              productsConfirmPanel.GetChild(3).GetChild(4).GetComponent<Button>().onClick.AddListener(delegate
                             {
                                 Application.OpenURL(url);
                             });
                          }

                          loadingPanel.gameObject.SetActive(false);
                      }, delegate (string responseErrorDet)
                      {

                          loadingPanel.gameObject.SetActive(false);
                          Debug.LogError(responseErrorDet);

                      }, delay: 1.0f);
                 }

             }, delegate (string responseError)
             {

                 loadingPanel.gameObject.SetActive(false);
                 Debug.LogError(responseError);

             });

        }, delegate (string responseError)
        {

            loadingPanel.gameObject.SetActive(false);
            Debug.LogError(responseError);
        });
    }

    /// <summary>
    /// Formats a whole number with thousands separators in the UI language, dropping any fraction:
    /// 2000000 becomes 2.000.000 in Danish and 2,000,000 in English.
    /// </summary>
    private string FormatNumber(float num)
    {
        string language = "da-DK";
        if (Communication.InfoControl.IsEnglish)
            language = "en-US";

        System.Globalization.CultureInfo defaultCultureInfo = new System.Globalization.CultureInfo(language);
        return num.ToString("N0", defaultCultureInfo);
    }

    public void Authenticate()
    {
        // Reset first so that LoadProducts can poll for this attempt's completion.
        authSerivce = false;
        Debug.Log("Authenticating...");

        // Returns at once; the result arrives later through sessionID and authSerivce.
        StartCoroutine(SendAuthRequest(delegate (string response)
        {
            var jsonData = JSON.Parse(response);

            // A response without SessionId leaves sessionID empty, which later counts as no
            // session.
            sessionID = jsonData["SessionId"].Value;
            authSerivce = true;

        }, delegate (string response)
        {
            Debug.LogError(response);
            authSerivce = true;
        }));
    }

    IEnumerator SendAuthRequest(ResponseFunction FuncResponse, ResponseFunction ErrorResponse)
    {
        string url = shopURL + "/auth?format=" + format;

        // The credentials are sent as form fields in a POST.
        var form = new WWWForm();
        form.AddField("UserName", username);
        form.AddField("Password", password);

        var www = UnityWebRequest.Post(url, form);

        yield return www.SendWebRequest();

        // On failure the error callback gets the response body, not the error description.
        if (www.isNetworkError || www.isHttpError)
        {
            if (ErrorResponse != null)
            {
                ErrorResponse(www.downloadHandler.text);
            }
        }
        else
        {
            if (FuncResponse != null)
            {
                FuncResponse(www.downloadHandler.text);
            }
        }
    }

    public delegate void ResponseFunction(string response);

    public void GetProducts(ResponseFunction respSuccess = null, ResponseFunction respFail = null)
    {
        StartCoroutine(LoadProducts(respSuccess, respFail));
    }

    IEnumerator LoadProducts(ResponseFunction respSuccess = null, ResponseFunction respFail = null)
    {
        // Makes up to three auth attempts and stops at the first one that yields a session.
        for (int i = 0; i < 3; i++)
        {

            Authenticate();

            // Polls every 0.1 s until the auth request started above reports completion.
            while (!authSerivce)
                yield return new WaitForSeconds(0.1f);

            if (sessionID != "")
                break;
        }


        Debug.Log(sessionID != "" ? "Session established" : "No session");

        if (sessionID != "")
        {
            string url = shopURL + "/products?format=" + format;

            Dictionary<string, string> headersData = new Dictionary<string, string>();
            headersData.Add("Cookie", "ss-id=" + sessionID);

            // With no post data, WWW sends a GET.
            var www = new WWW(url, null, headersData);

            yield return www;

            if (www.error != null)
            {
                if (respFail != null)
                {
                    Debug.LogError(www.error);
                    // respFail receives the body text, which may be empty; the error string is
                    // only logged.
                    respFail(www.text);
                }
            }
            else
            {
                if (respSuccess != null)
                {
                    respSuccess(www.text);
                }
            }
        }
        else
        {
            if (respFail != null)
            {
                respFail("Authentication failed");
            }
        }
    }

    public void Order(GoGiftOrderSchema order, ResponseFunction respSuccess = null, ResponseFunction respFail = null)
    {
        StartCoroutine(OrderRequest(order, respSuccess, respFail));
    }

    IEnumerator OrderRequest(GoGiftOrderSchema order, ResponseFunction respSuccess, ResponseFunction respFail)
    {
        string url = shopURL + "/orders?format=" + format;

        // The order is serialized with JsonUtility, so only fields it can serialize are sent.
        byte[] formData = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(order));

        yield return SendRequest(url, formData, respSuccess, respFail);
    }

    IEnumerator SendRequest(string url, byte[] formData, ResponseFunction respSuccess, ResponseFunction respFail)
    {
        // Unlike LoadProducts, this waits on the auth coroutine directly with yield, so it does
        // not depend on authSerivce.
        if (sessionID == "")
        {

            for (int i = 0; i < 3; i++)
            {

                Debug.Log("Authenticating...");

                yield return SendAuthRequest(delegate (string response)
                    {
                        var jsonData = JSON.Parse(response);

                        sessionID = jsonData["SessionId"].Value;
                        authSerivce = true;

                    }, delegate (string response)
                    {
                        Debug.LogError(response);
                        authSerivce = true;
                    });

                if (sessionID != "")
                    break;

                // Short pause between failed attempts.
                yield return new WaitForSeconds(0.1f);
            }
        }

        if (sessionID != "")
        {
            Dictionary<string, string> headersData = new Dictionary<string, string>();
            headersData.Add("Cookie", "ss-id=" + sessionID);
            // The body is JSON; because data is present, WWW sends a POST.
            headersData.Add("Content-Type", "application/json");

            var www = new WWW(url, formData, headersData);

            yield return www;

            if (www.error != null)
            {
                if (respFail != null)
                {
                    Debug.LogError(www.error);
                    respFail(www.text);
                }
            }
            else
            {
                if (respSuccess != null)
                {
                    respSuccess(www.text);
                }
            }
        }
        else
        {
            if (respFail != null)
            {
                respFail("Authentication failed");
            }
        }
    }

    public void FinalizeOrder(int orderID, ResponseFunction respSuccess, ResponseFunction respFail)
    {
        StartCoroutine(FinalizeOrderRequest(orderID, respSuccess, respFail));
    }

    IEnumerator FinalizeOrderRequest(int orderID, ResponseFunction respSuccess, ResponseFunction respFail)
    {
        string url = shopURL + "/orders/" + orderID.ToString() + "/finalize?format=" + format;

        // A fixed payment body, the same for every order.
        byte[] formData = System.Text.Encoding.UTF8.GetBytes("{\"PaymentType\": \"Invoice\", \"DirectInvoicePayment\": 1}");

        yield return SendRequest(url, formData, respSuccess, respFail);
    }


    public void GetOrderStatus(string orderToken, ResponseFunction respSuccess, ResponseFunction respFail, float delay = 0)
    {
        StartCoroutine(RequestOrderStatus(orderToken, respSuccess, respFail, delay));
    }

    IEnumerator RequestOrderStatus(string orderToken, ResponseFunction respSuccess, ResponseFunction respFail, float delay)
    {
        // Waits delay seconds first; BtnPlaceOrder passes 1.
        yield return new WaitForSeconds(delay);

        // Same three-attempt session setup as SendRequest.
        if (sessionID == "")
        {

            for (int i = 0; i < 3; i++)
            {

                Debug.Log("Authenticating...");

                yield return SendAuthRequest(delegate (string response)
                    {
                        var jsonData = JSON.Parse(response);

                        sessionID = jsonData["SessionId"].Value;
                        authSerivce = true;

                    }, delegate (string response)
                    {
                        Debug.LogError(response);
                        authSerivce = true;
                    });

                if (sessionID != "")
                    break;

                yield return new WaitForSeconds(0.1f);
            }
        }

        Debug.Log("Session: " + (sessionID != "" ? "established" : "none"));

        if (sessionID != "")
        {
            // The status resource is addressed by the order token, not by the numeric order id.
            string url = shopURL + "/orders/" + orderToken + "/status?format=" + format;

            Debug.Log(url);

            Dictionary<string, string> headersData = new Dictionary<string, string>();
            headersData.Add("Cookie", "ss-id=" + sessionID);

            var www = new WWW(url, null, headersData);

            yield return www;

            if (www.error != null)
            {
                if (respFail != null)
                {
                    Debug.LogError(www.error);
                    respFail(www.text);
                }
            }
            else
            {
                if (respSuccess != null)
                {
                    respSuccess(www.text);
                }
            }
        }
        else
        {
            if (respFail != null)
            {
                respFail("Authentication failed");
            }
        }
    }
}
