/*
 * Logs in to the GameTester service with a player PIN typed into the UI. Start reads the developer
 * token from Communication.InfoControl.gameTesterDP and initializes the SDK. Submitting a PIN
 * initializes again, sets the PIN and runs the Auth coroutine. Its callback either stores the
 * player token and sets the shared login flag, or shows a message panel with the reason. The flag
 * lives in gameTesterDP, so OnEnable can show the success panel again after the object is
 * re-shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GameTesterUI : MonoBehaviour
{
    public string devToken;
    public InputField pin;
    public GameObject messagePanel;
    public GameObject loginSuccess;
    public Text messageText;

    public delegate void ResponseFunction(string response);

    // Use this for initialization
    void Start()
    {
        devToken = Communication.InfoControl.gameTesterDP.TESTS_AUTHENTICATION_TOKEN;

        messagePanel.SetActive(false);
        loginSuccess.SetActive(false);

        InitializeGameTester();
    }

    private void OnEnable()
    {
        // Reflects a login made earlier, because the flag outlives this component.
        loginSuccess.SetActive(Communication.InfoControl.gameTesterDP.isGameTesterLogin);
    }

    void InitializeGameTester()
    {
        GameTester.Initialize(GameTesterMode.Production, devToken, true);
    }

    public void ButtonPinSubmitted()
    {
        InitializeGameTester();

        // An empty PIN does nothing and shows no message.
        if (pin.text != string.Empty && pin.text.Length > 0)
        {
            GameTester.SetPlayerPin(pin.text);

            StartCoroutine(GameTester.Api.Auth((o) =>
            {
                if (o.Code == GameTesterResponseCode.Success)
                {
                    string outStr = "Gametester Login Success\n Player Name:" + o.PlayerName + "\n" + o.Message;

                    Debug.Log("Gametester Login Success: " + o.PlayerName + " : " + o.Message);

                    // Later SDK calls need the player token returned by a successful Auth.
                    GameTester.SetPlayerToken(o.PlayerToken);

                    loginSuccess.SetActive(true);
                    loginSuccess.transform.GetChild(0).GetComponent<Text>().text = outStr;

                    Communication.InfoControl.gameTesterDP.isGameTesterLogin = true;

                    // A fresh login starts with no pending datapoints and a sequence count of
                    // zero.
                    Communication.InfoControl.gameTesterDP.datapoints.Clear();
                    Communication.InfoControl.gameTesterDP.sequenceCount = 0;
                }
                else if (o.Code == GameTesterResponseCode.InvalidPlayerPin)
                {
                    // The player entered an incorrect pin.
                    Debug.Log("Gametester Invalid Player Pin");
                    messageText.text = o.Message + "\nGametester Invalid Player Pin.\nContact admin for more info";
                    messagePanel.SetActive(true);
                }
                else if (o.Code == GameTesterResponseCode.InvalidDeveloperToken)
                {
                    Debug.Log("Gametester Invalid Developer Token");
                    messageText.text = o.Message + "\nGametester Invalid Developer Token\nContact admin for more info";
                    messagePanel.SetActive(true);
                }
                else
                {
                    Debug.Log("Gametester Error");
                    messageText.text = o.Message + "\nGametester Error.\nContact admin for more info";
                    messagePanel.SetActive(true);
                }


            }));
        }

    }

    void TestUnlock()
    {
        // Only logs the outcome; on success it returns early, so the error line is skipped.
        StartCoroutine(GameTester.Api.UnlockTest((o) =>
        {
            if (o.Code == GameTesterResponseCode.Success)
            {
                Debug.Log("UnlockTest completed");
                return;
            }

            Debug.Log("UnlockTest error: " + o.Code);
        }));
    }

    IEnumerator _wait()
    {
        // Sends datapoints 1 to 99, one per second, about 99 seconds in all.
        for (int i = 1; i < 100; i++)
        {
            yield return new WaitForSeconds(1);

            Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(i);
        }
    }
}
