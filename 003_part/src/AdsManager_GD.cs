using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Unity.Services.PushNotifications;

/// <summary>
/// Rewarded-ad events plus an internet check used by the ad flow.
/// </summary>
public class AdsManager_GD : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent OnRewardPlayer;
    public UnityEngine.Events.UnityEvent OnAdFail;

    public delegate void Action(bool response);

    // This method check internet connection
    // @ a page on server, to determine whether the game can connect to internet and send & receive data from the server
    // If the game connect with the sever page then we assume that the game have internet connection.
    IEnumerator Internet_CheckWEB(Action action) {
        string URL = "https://admin.example/api/notifications/list";
        UnityWebRequest uwr = UnityWebRequest.Post(URL, new WWWForm());

        yield return uwr.SendWebRequest();
        Debug.Log("Responce Code: " + uwr.responseCode.ToString());

        // Only HTTP 200 counts as online; any other code or a failed connection reports no
        // internet.
        if (uwr.responseCode == 200) {
            Debug.Log("Internet Available");
            action.Invoke(true);
        } else {
            Debug.Log("No Internet");
            action.Invoke(false);
        }
    }
}
