/*
 * Initializes Unity Ads one second after start with the game and rewarded placement IDs for the
 * running platform, then shows a rewarded ad on request. OnRewardPlayer is raised only when the ad
 * is watched to the end, OnAdFail on any other result. ShowRewardAd relies on InitializeAds having
 * set rewardAdID first.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsManager : MonoBehaviour
{
    [SerializeField] private string _androidGameId;
    [SerializeField] private string _iOSGameId;
    [SerializeField] private bool _testMode = true;
    [SerializeField] private string android_RewardedID = "Android_Rewarded";
    [SerializeField] private string iOS_RewardedID = "iOS_Rewarded";
    private string _gameId;
    private string rewardAdID;

    public UnityEngine.Events.UnityEvent OnRewardPlayer;
    public UnityEngine.Events.UnityEvent OnAdFail;

    [SerializeField] UnityEngine.UI.Text logText;

    [SerializeField] bool isFirstRun;

    void Start()
    {
        isFirstRun = true;
        Invoke("InitializeAds", 1);
    }

    public void InitializeAds()
    {
        // Only the iPhone player counts as iOS; every other platform, the editor included, uses
        // the Android IDs.
        bool iOS = Application.platform == RuntimePlatform.IPhonePlayer;
        _gameId = iOS ? _iOSGameId : _androidGameId;
        rewardAdID = iOS ? iOS_RewardedID : android_RewardedID;
        Advertisement.Initialize(_gameId, _testMode);
    }

    void DebugLog(string log, int lineNo) {
        string logTxt = "UnityAds: " + log + " : " + lineNo;
        if (logText != null) {
            logText.text += logTxt + "\n";
        }
        Debug.Log(logTxt);
    }

    int GetLineNumber()
    {
        // Frame 1 is the caller of this method; -1 is returned when no frame is available.
        var frame = new System.Diagnostics.StackTrace(true).GetFrame(1);
        return frame != null ? frame.GetFileLineNumber() : -1;

    }

    public void ShowRewardAd()
    {
        DebugLog("Show Reward Ad", GetLineNumber());
        Advertisement.Show(rewardAdID, result =>
        {
            if (result == ShowResult.Finished)
                OnRewardPlayer.Invoke();
            else
                OnAdFail.Invoke();
        });
    }
}
