/*
 * Tracks which numbered test datapoints the player has hit, briefly shows a percentage counter,
 * reports each hit to a remote test API, and asks that API to unlock the test once enough are
 * collected. SceneSwitch must run first in each scene, because it finds or creates the overlay and
 * caches the counter text and unlock panel that CheckDP and Unlock_GT_Test use. GT_Datapoint_Call
 * is the entry point: it resolves a readable name, records the id locally through CheckDP, then
 * sends it. Reporting and unlocking happen only while isGameTesterLogin is true, and a successful
 * unlock clears that flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameTester_Datapoints : MonoBehaviour
{
    /// <summary>
    /// SceneSwitch instantiates this when no object tagged for the overlay exists in the scene.
    /// </summary>
    public GameObject GTPrefab;
    /// <summary>
    /// Serialized for the inspector, but overwritten on every SceneSwitch call.
    /// </summary>
    [SerializeField] private GameObject gametesterUI, canvasParent;
    /// <summary>
    /// Cached from child 0 of the overlay and null until SceneSwitch has run, so CheckDP needs
    /// SceneSwitch to have run first.
    /// </summary>
    private Text dpCounter;
    /// <summary>
    /// Child 1 of the overlay, shown after a successful unlock; its own child 0 must hold the
    /// Button that receives the click listener.
    /// </summary>
    private GameObject unlockGO;
    /// <summary>
    /// Serves both as the denominator of the shown percentage and as the count of distinct
    /// datapoints that triggers an unlock attempt.
    /// </summary>
    public int totalDP;
    /// <summary>
    /// Unlock_GT_Test proceeds only when this is 2 or more; nothing in this class changes it, so it
    /// comes from the inspector or other code.
    /// </summary>
    public int sequenceCount;
    
    public string TESTS_AUTHENTICATION_TOKEN;

    /// <summary>
    /// Set as a side effect of GetDP_Name and read by the log lines in GT_Datapoint_Call.
    /// </summary>
    private string datapontName;
    
    /// <summary>
    /// Gates both reporting and unlocking; cleared after a successful unlock.
    /// </summary>
    public bool isGameTesterLogin;
   
    


    /// <summary>
    /// Distinct datapoint ids already hit; its Count drives both the percentage and the unlock
    /// threshold.
    /// </summary>
    public List<int> datapoints = new List<int>();
    
    /// <summary>
    /// Called after a scene loads to rebind to the overlay. It reuses an object tagged "gametester"
    /// if one exists; otherwise it instantiates GTPrefab under the first Canvas found. For that
    /// reason the scene needs a Canvas.
    /// </summary>
    public void SceneSwitch()
    {
        canvasParent = FindObjectOfType<Canvas>().gameObject;
        gametesterUI = GameObject.FindGameObjectWithTag("gametester");
        if (gametesterUI == null)
        {

            gametesterUI = Instantiate(GTPrefab, canvasParent.transform);
        }
        // The prefab layout is positional: child 0 must carry the Text counter and child 1 the
        // unlock panel.
        dpCounter = gametesterUI.transform.GetChild(0).GetComponent<Text>();
        unlockGO = gametesterUI.transform.GetChild(1).gameObject;
    }

   /// <summary>
   /// Records a datapoint id once and flashes the progress; a duplicate only logs. The threshold
   /// check below runs on every call, duplicates included. Once the threshold is met, each further
   /// hit retries Unlock_GT_Test while login stays true.
   /// </summary>
   public  void CheckDP(int dp)
    {
        
        Debug.Log("Checking Test DP");
        if (datapoints.Contains(dp))
        {
            Debug.Log("ID alreay added");
        }
        else
        {
            datapoints.Add(dp);
            // Float division avoids integer truncation. With totalDP 40 and 10 ids recorded, 10 /
            // 40f * 100 = 25, shown as "25%" because F0 formats with no decimals.
            float dptxt = (datapoints.Count / (float)totalDP) * 100.0f;

            dpCounter.text = "GT Test\n" + dptxt.ToString("F0") + "%";
            StartCoroutine(Txt());
        }

        // Uses >= so that counts beyond totalDP still trigger the check.
        if  (datapoints.Count >=  totalDP)
        {
            Debug.Log("All Datapoint Detedted, Unlocking Gametester Test");
            Unlock_GT_Test();
        }

    }

    /// <summary>
    /// Shows the counter for one second of game time, then hides it. Overlapping runs each hide it
    /// one second after their own start. A hit at 0.6 s after another is therefore hidden at 1.0 s.
    /// </summary>
    System.Collections.IEnumerator Txt()
    {
        dpCounter.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        // Catches and logs any exception from the hide, such as the counter having been destroyed
        // with the overlay during the wait.
        try
        {
            dpCounter.gameObject.SetActive(false);
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }

    
    /// <summary>
    /// Asks the API to unlock the test, but only while logged in and with sequenceCount at least 2;
    /// otherwise it returns silently. The request runs as a coroutine on this component, and the
    /// callback receives the parsed response.
    /// </summary>
    public void  Unlock_GT_Test()
    {
        if (!isGameTesterLogin)
        {
            return;
        }
        Debug.Log("Gametester Test Unlock Check");
        if (sequenceCount >= 2)
        {
            Debug.Log("All Sequence Detedted, Unlocking Gametester Test");
            StartCoroutine(GameTester.Api.UnlockTest(o =>
            {
                if (o.Code == GameTesterResponseCode.Success)
                {
                    Debug.Log("Test Unloacked Success");
                    // Clearing the flag stops further datapoint sends and unlock requests from
                    // this component.
                    isGameTesterLogin = false;
                    unlockGO.SetActive(true);
                    // The button opens the configured address with Application.OpenURL and then
                    // destroys the overlay. Afterward dpCounter and unlockGO refer to destroyed
                    // objects until SceneSwitch runs again.
                    unlockGO.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                    {
                        Application.OpenURL("app.gametester.gg");
                        Destroy(gametesterUI);
                    });
                }
                else
                {
                    Debug.Log("Test Unloacked Error");
                }
            }));
        }
    }
    
    /// <summary>
    /// Entry point for a UI hit carrying a datapoint id. The name is resolved first, so every log
    /// line, including the not-logged-in one, can show it.
    /// </summary>
    public void GT_Datapoint_Call(int dpID)
    {
        GetDP_Name(dpID);


        if (isGameTesterLogin)
        {
            // Local progress is updated before the send. The send still happens for an id already
            // recorded, since CheckDP does not report whether the id was new.
            CheckDP(dpID);


            // The callback only logs; a failed send leaves the id in the local list.
            StartCoroutine(GameTester.Api.Datapoint( dpID, o =>
                {
                    if (o.Code == GameTesterResponseCode.Success)
                    {


                        Debug.Log(datapontName + " completed");

                    }
                    else
                    {
                        Debug.Log(datapontName + " error: " + o.Code);
                    }
                }));

        }
        else
        {
            Debug.Log("<color=yellow>GameTester Not LOGIN : </color>" + datapontName);
        }

        
    }
    
    /// <summary>
    /// Maps ids 1 to 100 to readable labels, storing the label in datapontName as well as returning
    /// it; the caller here uses only the field. An id outside 1 to 100 matches no case, so the
    /// previous label is kept.
    /// </summary>
    string GetDP_Name(int dpID)
    {
        switch (dpID)
        {
            case 1:
                datapontName = "Hit on PLAY Button";
                break;

            case 2:
                datapontName = "Hit on SKIP Button";
                break;
            case 3:
                datapontName = "Hit on Quit Button";
                break;
            case 4:
                datapontName = "Hit on Level 1 Button";
                break;
            case 5:
                datapontName = "Hit on Level 2 Button";
                break;
            case 6:
                datapontName = "Hit on Level 3 Button";
                break;
            case 7:
                datapontName = "Hit on Level 4 Button";
                break;
            case 8:
                datapontName = "Hit on Level 5 Button";
                break;
            case 9:
                datapontName = "Hit on Level 6 Button";
                break;
            case 10:
                datapontName = "Hit on Level 7 Button";
                break;
            case 11:
                datapontName = "Hit on Level 8 Button";
                break;
            case 12:
                datapontName = "Hit on Room Menu Button";
                break;
            case 13:
                datapontName = "Hit on Ticket Room Button";
                break;
            case 14:
                datapontName = "Hit on Hall of Fame Button";
                break;
            case 15:
                datapontName = "Hit on fanclub Button";
                break;
            case 16:
                datapontName = "Hit on Shop Menu Button";
                break;
            case 17:
                datapontName = "Hit on Grand Prix Menu Button";
                break;
            case 18:
                datapontName = "Hit on GP Event Button";
                break;
            case 19:
                datapontName = "Hit on Profile Button";
                break;
            case 20:
                datapontName = "Hit on Drive Fast Button";
                break;
            case 21:
                datapontName = "Hit on Win the Race Button";
                break;
            case 22:
                datapontName = "Hit on Drive Far Button";
                break;
            case 23:
                datapontName = "Hit on Pit Stop Button";
                break;
            case 24:
                datapontName = "Hit on Stratpart Button";
                break;
            case 25:
                datapontName = "Hit on Build Track Button";
                break;
            case 26:
                datapontName = "Hit on Grand Prix Button";
                break;
            case 27:
                datapontName = "Hit on News Button";
                break;
            case 28:
                datapontName = "Hit on Invite friend Button";
                break;
            case 29:
                datapontName = "Hit on Garage Menu Button";
                break;
            case 30:
                datapontName = "Hit on Spectator Button in Rooms";
                break;
            case 31:
                datapontName = "Hit on Create Button in Rooms";
                break;
            case 32:
                datapontName = "Hit on Play Button in Ticket Rooms";
                break;
            case 33:
                datapontName = "Hit on 100K CC Button in Ticket Rooms";
                break;
            case 34:
                datapontName = "Hit on 200K CC Button in Ticket Rooms";
                break;
            case 35:
                datapontName = "Hit on 500K CC Button in Ticket Rooms";
                break;
            case 36:
                datapontName = "Hit on 1000K CC Button in Ticket Rooms";
                break;
            case 37:
                datapontName = "Hit on 5 Laps Button in Ticket Rooms";
                break;
            case 38:
                datapontName = "Hit on Engine Repair Button in Pitstop";
                break;
            case 39:
                datapontName = "Hit on Sun Tyer Button in Pitstop";
                break;
            case 40:
                datapontName = "Hit on Wet Tyer Button in Pitstop";
                break;
            case 41:
                datapontName = "Hit on Fuel Button in Pitstop";
                break;
            case 42:
                datapontName = "Hit on Drive Button in Pitstop";
                break;
            case 43:
                datapontName = "Hit on Crash Arrow Button";
                break;
            case 44:
                datapontName = "Hit on Weather Stratpart";
                break;
            case 45:
                datapontName = "Hit on Remove Curb Stratpart";
                break;
            case 46:
                datapontName = "Hit on Repair Motor Stratpart";
                break;
            case 47:
                datapontName = "Hit on Gear Turn Stratpart";
                break;
            case 48:
                datapontName = "Hit on Double Turn Stratpart";
                break;
            case 49:
                datapontName = "Hit on Turbo Speed Stratpart";
                break;
            case 50:
                datapontName = "Hit on Turbo Brake Stratpart";
                break;
            case 51:
                datapontName = "Hit on Fuel Stratpart";
                break;
            case 52:
                datapontName = "Hit on Extra Turn Stratpart";
                break;
            case 53:
                datapontName = "Hit on Top View Button";
                break;
            case 54:
                datapontName = "Hit on buttons off in topview";
                break;
            case 55:
                datapontName = "Hit on My Stats in Podio Menu";
                break;
            case 56:
                datapontName = "Hit on buy weather in garage";
                break;
            case 57:
                datapontName = "Hit on buy remove curb in garage";
                break;
            case 58:
                datapontName = "Hit on buy gear turn in garage";
                break;
            case 59:
                datapontName = "Hit on buy double turn in garage";
                break;
            case 60:
                datapontName = "Hit on buy turbo brake in garage";
                break;
            case 61:
                datapontName = "Hit on buy turbo speed in garage";
                break;
            case 62:
                datapontName = "Hit on buy fuel in garage";
                break;
            case 63:
                datapontName = "Hit on buy extra turn in garage";
                break;
            case 64:
                datapontName = "Hit on buy repair motor in garage";
                break;
            case 65:
                datapontName = "Hit on tutorial video in garage";
                break;
            case 66:
                datapontName = "Hit on Finances in Profile";
                break;
            case 67:
                datapontName = "Hit on Settings in profile";
                break;
            case 68:
                datapontName = "Hit on Assets in profile";
                break;
            case 69:
                datapontName = "Hit on Logout in profile";
                break;
            case 70:
                datapontName = "Hit on Gogift in shop";
                break;
            case 71:
                datapontName = "Hit on discount coupon in shop";
                break;
            case 72:
                datapontName = "Hit on mission in hall of fame";
                break;
            case 73:
                datapontName = "Hit on grand prix in hall of fame";
                break;
            case 74:
                datapontName = "Hit on AI in hall of fame";
                break;
            case 75:
                datapontName = "Hit on online in hall of fame";
                break;
            case 76:
                datapontName = "Hit on mission 2 in hall of fame";
                break;
            case 77:
                datapontName = "Hit on mission 3 in hall of fame";
                break;
            case 78:
                datapontName = "Hit on mission 4 in hall of fame";
                break;
            case 79:
                datapontName = "Hit on mission 5 in hall of fame";
                break;
            case 80:
                datapontName = "Hit on mission 6 in hall of fame";
                break;
            case 81:
                datapontName = "Hit on mission 7 in hall of fame";
                break;
            case 82:
                datapontName = "Hit on mission 8 in hall of fame";
                break;
            case 83:
                datapontName = "Hit on Redeem Gogift Vouture button in Assets";
                break;
            case 84:
                datapontName = "Hit on push notification in settings";
                break;
            case 85:
                datapontName = "Hit on Select Track in Rooms";
                break;
            case 86:
                datapontName = "Hit on Main Menu Button in school";
                break;
            case 87:
                datapontName = "Hit on in-game Main Menu Button";
                break;
            case 88:
                datapontName = "Hits of play button after trackbuilding in rooms";
                break;
            case 89:
                datapontName = "Created Codes in Rooms";
                break;
            case 90:
                datapontName = "Hits on Start Race in Rooms";
                break;
            case 91:
                datapontName = "Hits on Resume game button";
                break;
            case 92:
                datapontName = "Hits on SP button in cockpit view";
                break;
            case 93:
                datapontName = "Hits on SP button in Topview view ";
                break;
            case 94:
                datapontName = "Hits on mirrors in cockpit";
                break;
            case 95:
                datapontName = "Click on sure exit button in Rooms";
                break;
            case 96:
                datapontName = "Click on Main Menu button in Ticket Rooms Lobby";
                break;
            case 97:
                datapontName = "Hits on buy 3 mill ticket in shop";
                break;
            case 98:
                datapontName = "Clicks on join in rooms menu";
                break;
            case 99:
                datapontName = "Clicks on join in ticket rooms";
                break;
            // 100 is the highest labelled id; totalDP is set separately and need not match this
            // range.
            case 100:
                datapontName = "Clicks on choose winner";
                break;
        }



        // Returns the field, so an unmatched id yields the label left by the last matched call, or
        // null if none has matched yet.
        return datapontName;

    }

  

}
