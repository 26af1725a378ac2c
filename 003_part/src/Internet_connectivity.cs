/*
 * Polls network reachability once at start and then every 10 seconds after a 5-second delay. Each
 * poll swaps an icon sprite and records the result in the shared InfoControl.isInternet flag.
 * While Photon is connected, it also tints the icon by round-trip ping.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class Internet_connectivity : MonoBehaviour
{
    public Image Source;
    public Sprite Internet_Available;
    public Sprite Internet_Disable;
    
    // Start is called before the first frame update
    void Start()
    {
        Check();
        // InvokeRepeating looks up Check by its name string, so renaming the method stops the
        // polling without any compile error.
        InvokeRepeating("Check",5f, 10f);
    }

    void Check()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            Source.sprite = Internet_Disable;
            Debug.LogWarning("No Internet Available!");
            Communication.InfoControl.isInternet = false;
            return;
        }
        Communication.InfoControl.isInternet = true;
        Source.sprite = Internet_Available;

        if (PhotonNetwork.IsConnected) {
            int tempPing = PhotonNetwork.GetPing();
            // Ping bands are: above 499 red, 151 to 499 yellow, 1 to 150 green; a ping of 0 or
            // less keeps the previous colour. For example, 200 gives yellow.
            if (tempPing > 499) {
                Source.color = Color.red;
            }
            else if (tempPing > 150) {
                Source.color = Color.yellow;
            }
            else if (tempPing > 0) {
                Source.color = Color.green;
            }
            Debug.LogWarning("PING : " + tempPing);
        }
    }
}
