/*
 * Tests internet connectivity from buttons and writes each result both to the console and to an
 * optional on-screen text. One path reads Unity's reachability setting; the other sends a web
 * request and reports through a bool callback.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class Web_Internet_Check : MonoBehaviour
{
    [SerializeField] private TMP_Text logText;
    /// <summary>
    /// Appends rather than replaces, so the on-screen log keeps every line until the scene is
    /// reloaded.
    /// </summary>
    void DebugLog(string message)
    {
        Debug.Log(message);
        if (logText != null)
        {
            logText.text += "\n" + message;
        }
    }
    public void ButtonReload()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    public void ButtonTest(bool isUnity) 
    {
        DebugLog("ButtonTest: isUnity: " + isUnity);
        if (isUnity)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                DebugLog("Internet Not Reachable");
            }
            else
            {
                DebugLog("Internet Reachable");
            }

            // The three checks are independent, so every press logs three lines; on a local
            // network it logs reachable, not reachable via data, and reachable via the local
            // network.
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                DebugLog("Internet Reachable Via Carrier Data Network");
            }
            else
            {
                DebugLog("Internet Not Reachable via Data network");
            }
            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                DebugLog("Internet Reachable Via Local Area Network");
            }
            else
            {
                DebugLog("Internet Not Reachable via Local network");
            }
        }
        else 
        {
            StartCoroutine(Internet_CheckWEB(delegate (bool isConnected) {
                DebugLog("Internet Check: " + isConnected);
            }));
        }
        
    }

    private System.Collections.IEnumerator Internet_CheckWEB(Action action) 
    {
        string URL_String = "https://admin.game-service.example/api/notifications/list";
        // Posts an empty form to a fixed address. Only status 200 counts as connected, so any
        // other status, or a request that got no response, reports false.
        UnityWebRequest uwr = UnityWebRequest.Post(URL_String, new WWWForm());
        yield return uwr.SendWebRequest();
        DebugLog("Responce Code: " + uwr.responseCode);
        if (uwr.responseCode == 200)
        {
            DebugLog("Internet Available");
            action.Invoke(true);
        }
        else 
        {
            DebugLog("No Internet");
            action.Invoke(false);
        }
    }

    public IEnumerator InternetCheckWEB(Action action)
    {
        // Judges success by uwr.error being null rather than by the status code.
        UnityWebRequest uwr = new UnityWebRequest("http://google.com");

        yield return uwr.SendWebRequest();

        DebugLog("InternetCheckWEB Response Code: " + uwr.responseCode);

        if (uwr.error != null)
        {
            DebugLog("No Internet");
            action.Invoke(false);
        }
        else
        {
            DebugLog("Internet Available");
            action.Invoke(true);
        }
    }
    /// <summary>
    /// Declared inside this class, so Action here means this bool callback and not a library
    /// delegate.
    /// </summary>
    public delegate void Action(bool response);// A variable to hold an action which is a valid method
}
