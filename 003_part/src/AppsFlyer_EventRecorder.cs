/*
 * Sends AppsFlyer analytics events for login and purchase, passing every event value as a string
 * under AppsFlyer's af_ keys plus store, transaction and payload keys. PurchaseTest sends a fixed
 * sample purchase whose store label depends only on whether the app runs as the iPhone player.
 */
using System.Collections.Generic;
using AppsFlyerSDK;
using UnityEngine;
using static Communication;

public class AppsFlyer_EventRecorder : MonoBehaviour
{

    private void PurchaseTest() {
        string estimatedRevenue = "0.01";
        string currencyCode = "USD";
        string numberOfItems = "1";
        string itemID = "000-000";
        string transactionID = "000-000";
        string purchasepayload = "purchase test";
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            string store = "Appstore";
            AFEvent_PurchaseSuccess(estimatedRevenue, currencyCode, numberOfItems, itemID, store, transactionID, purchasepayload);
        } else {
            string store = "Playstore";
            AFEvent_PurchaseSuccess(estimatedRevenue, currencyCode, numberOfItems, itemID, store, transactionID, purchasepayload);
        }
    }

    /// <summary>
    /// The user ID goes with the af_login event under af_customer_user_id.
    /// </summary>
    public void AFEvent_LoginSuccess(string id)
    {
        AppsFlyer.sendEvent("af_login", new Dictionary<string, string> { { "af_customer_user_id", id } });
    }
    public void AFEvent_PurchaseSuccess(string estimatedRevenue, string currencyCode, string numberOfItems,
        string itemID, string store, string transactionID, string payload)
    {
        // Revenue and quantity travel as strings, so callers format them; PurchaseTest, for
        // example, sends "0.01" in USD with quantity "1".
        Dictionary<string, string> eventValues = new Dictionary<string, string>
        {
            { "af_revenue", estimatedRevenue },
            { "af_currency", currencyCode },
            { "af_quantity", numberOfItems },
            { "af_content_id", itemID },
            { "store", store },
            { "transaction_id", transactionID },
            { "payload", payload }
        };
        AppsFlyer.sendEvent("af_purchase", eventValues);
    }

}
