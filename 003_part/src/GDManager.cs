/*
 * Runs a reward panel: a button shows a rewarded video ad, and when it finishes the player gets
 * either a Grand Prix ticket flag or a discount coupon requested from the web API. The clicked
 * button's isGP value is stored in isGP_Button and read later by RewardPlayer, so Btn_WatchAds
 * must run first. Results appear in a message panel and the player data is saved through
 * InfoControl.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;     // DownloadHandler, UnityWebRequest
using UnityEngine.Advertisements;
using System.Collections.Generic;

using static Communication;
using SimpleJSON;

public class GDManager : MonoBehaviour
{
    [SerializeField] GameObject messagePanel;
    [SerializeField] Text titleText;
    [SerializeField] Text messageText;
    [SerializeField] Text logText;
    [SerializeField] Button[] adBtns;
    bool isGP_Button;

    private void Awake() {
        Activte_AdButton(true);

    }

    void Activte_AdButton(bool isActive) {
        if (adBtns.Length > 0) {
            foreach (Button b in adBtns) {
                b.interactable = isActive;
            }
        }
    }

    /// <summary>
    /// Only a Finished result rewards; a skipped or failed ad ends without any message.
    /// </summary>
    public void Btn_WatchAds(bool isGP) {
        Debuglog("Watch Ad button Clicked");
        isGP_Button = isGP;
        Advertisement.Show("rewardedVideo", result =>
        {
            if (result == ShowResult.Finished)
                RewardPlayer();
        });
    }

    public void Btn_NoThanks() {
        // Unloads by build index, so it depends on the scene order in the build settings.
        SceneManager.UnloadSceneAsync(24);
    }

    public void RewardPlayer() {
        // The GP ticket is only a local flag; no server call is made for it.
        if (isGP_Button) {
            InfoControl.reward_gpTicket = true;
            ShowMessage(
                "GP Ticket Rewarded", 
                "To: " + InfoControl.UserName +
                "\nYour sponsor has provided a free Grand Prix ticket.\n" +
                "You can use it in the menu Grand Prix and win ChaseCredits which you can redeem to giftcard vouchers in our shop menu."
            );

        } else {
            // 获取优惠券
            InfoControl.webAPIServives.GPEvent_Buy_DiscountCoupon_Call(0, 
            (respSuccess) =>{

                JSONNode data = JSON.Parse(respSuccess);
                string msgTxt, couponCode, balance;

                if (data["status"].Value == "success") {

                    msgTxt = data["messages"].Value;
                    couponCode = data["coupon_code"].Value;
                    balance = data["total_balance"].Value;

                    ShowMessage(
                         "Discount Coupon Rewarded",
                         "To: " + InfoControl.UserName + 
                         "\nYour sponsor has provided you with a discount coupon to be used in our webshop. It will be send to your e-mail adress.\n" + msgTxt
                    );
                    InfoControl.CouponCodes.Add(couponCode);
                    // The local balance is replaced by the server's total, parsed with the
                    // invariant culture so a dot decimal separator works under any device locale;
                    // a non-numeric value makes float.Parse throw.
                    InfoControl.ChaseCredits = float.Parse(balance, System.Globalization.CultureInfo.InvariantCulture);
                    InfoControl.Save();

                } else {
                    string errorTxt = data["messages"].Value;
                    ShowMessage("Discount Coupon Error", errorTxt);
                }

            },
            (respError) => {
                // Only logged; the player sees no message.
                Debug.Log("Coupon Error: " + respError);
            });
        }

        // Save Info
        InfoControl.Save();
    }

    void ShowMessage(string title, string message) {
        titleText.text = title;
        messageText.text = message;
        messagePanel.SetActive(true);
    }

    void Debuglog(string log) {
        logText.text += "\n\n" + log;
        Debug.Log(log);
    }

    System.Collections.IEnumerator waitForAd() {
        // Integer Random.Range excludes the upper bound, so the buttons stay off for 2 to 4
        // seconds of real time, unaffected by Time.timeScale.
        int wTime = Random.Range(2, 5);
        Activte_AdButton(false);
        yield return new WaitForSecondsRealtime(wTime);
        Activte_AdButton(true);
    }

}
