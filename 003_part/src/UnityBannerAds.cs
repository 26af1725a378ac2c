/*
 * Holds per-platform game and banner IDs from the Inspector and, one second after each enable,
 * calls InitializeAds by name through Invoke, so renaming that method stops the call.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityBannerAds : MonoBehaviour
{
    [SerializeField] private string _androidGameId;
    [SerializeField] private string _iOSGameId;
    [SerializeField] private bool _testMode = true;
    [SerializeField] private string android_BannerID = "Android_Banner";
    [SerializeField] private string iOS_BannerID = "iOS_Banner";
    private string _gameId;
    private string bannerAdID;

    void OnEnable() {
        Invoke("InitializeAds", 1);
    }

    private void InitializeAds() {
        Ini();
    }

    void Ini() {
    }
}
