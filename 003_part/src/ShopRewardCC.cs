/*
 * Shows a panel offering ChaseCredits for a rewarded ad; a finished ad adds 5000 credits to the
 * local balance, records them in the game stats, saves, and rewrites the panel text with the new
 * balance. OnEnable restores the offer text each time the panel opens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using static Communication;

public class ShopRewardCC : MonoBehaviour
{
    [SerializeField] Button watchAdButton;
    [SerializeField] Text titleText;
    [SerializeField] Text discriptionText;

    private void OnEnable() {
        titleText.text = "Watch Ads & Win ChaseCredits";
        discriptionText.text = "No need to worry If you are low in chasecredits. You can win chasecredits by just watching a reward ad.\n" +
           "Watch a reward ad now and win upto <color=lime>5000</color> ChaseCredits.";
    }

    public void Btn_WatchAds()
    {
        Debug.Log("Watch Ad button Clicked");
        // Any result other than Finished gives nothing and leaves the text as it is.
        Advertisement.Show("rewardedVideo", result =>
        {
            if (result == ShowResult.Finished)
                RewardPlayer();
        });
    }

    System.Collections.IEnumerator waitForAd() {
        // Integer Random.Range excludes the upper bound, so the button is disabled for 2 to 4
        // seconds of real time.
        int wTime = Random.Range(2, 5);
        watchAdButton.interactable = false;
        yield return new WaitForSecondsRealtime(wTime);
        watchAdButton.interactable = true;
    }

    public void CloseBtn() {
        // The scene is unloaded by build index, so this depends on the build settings order.
        SceneManager.UnloadSceneAsync(25);
    }

    void RewardPlayer() {
        int rewardCC = 5000;
        InfoControl.ChaseCredits += rewardCC;
        InfoControl.gameStats.AddRewardedChaseCredits(rewardCC);
        InfoControl.Save();
        titleText.text = "ChaseCredits Rewarded!";
        discriptionText.text = "Congratulations, You have been rewarded with " + rewardCC.ToString() + " ChaseCredits on successfully watching a Video Ad.\nYour Account Ballacne: " + InfoControl.ChaseCredits.ToString();

    }
}
