/*
 * Drives the multiplayer room lobby UI. In each LateUpdate it reads the current turn player's
 * Photon custom properties "color" and "team" and pushes a name, colour, avatar, win rate, team
 * logo and sponsor name to the shared TrackBuilding_UI. Track buttons write the room property "C4"
 * (-1 for track building, otherwise a spriteTrack index) and sync the whole room table. Team
 * selection opens the colour panel, and picking a colour writes the local player's "color" and
 * "team" properties. Start must run first, because it fills the static trackUI_Src that LateUpdate
 * dereferences.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;

public class TR_Interface : MonoBehaviour
{
    /// <summary>
    /// Static, so the value set before this scene loads is what Start uses to show the spectator
    /// chat; while true, LateUpdate skips the periodic colour-box refresh.
    /// </summary>
    public static bool isSpectatorMode = false;

    [Header("Menus")]
    public GameObject TrackBuildingUI;
    public GameObject roomSettings;
    public GameObject inRoomMenu;
    public GameObject roomInfoPanel;
    public GameObject errorMessagePanel;
    public GameObject expectedRewardsPanel;

    [Space(10f)]
    public UnityEngine.UI.ToggleGroup raceTicket;
    public UnityEngine.UI.ToggleGroup numLaps;
    public GameObject trackButtons;
    public UnityEngine.UI.Image trackImgArea;
    public Sprite spriteBuildTrack;
    public Sprite[] spriteTrack;

    [Space(10f)]
    public UnityEngine.UI.Text roomHeading;
    public UnityEngine.UI.Text roomInfo;

    [Space(10f)]
    public GameObject colorSelectionPanel;
    public GameObject Team_Selection_Panel;
    public GameObject SingleTeam;
    /// <summary>
    /// Logo returned by TeamLogoAt for team ids of 0 or less.
    /// </summary>
    [SerializeField] Texture2D defaultTeam;

    private void Start()
    {

        trackButtons.SetActive(false);
        // Cached in a static field, so every user of trackUI_Src shares the component of the last
        // TR_Interface that started.
        trackUI_Src = TrackBuildingUI.GetComponent<TrackBuilding_UI>();

        trackUI_Src.spectatorChat.SetActive(isSpectatorMode);

        // Copied once as ints, so later changes to the counters in InfoControl are not reflected
        // in the win rate shown by LateUpdate.
        gamesWon = Communication.InfoControl.Games_Won;
        totalGames = Communication.InfoControl.Games_Played;


    }

    static public TrackBuilding_UI trackUI_Src;
    /// <summary>
    /// Frame threshold for the colour refresh; LateUpdate resets it to 60 on each refresh, so it
    /// stays 60.
    /// </summary>
    private int maxDelay = 60;
    private int gamesWon, totalGames;

    /// <summary>
    /// Returns the percentage of games won, clamped to 0..100, and 0 unless both counts are
    /// positive. Example: 3 won of 12 played gives 100 * (3 / 12) = 25. The float parameters keep
    /// the division from truncating.
    /// </summary>
    private float WinRate(float gamesWon, float totalGames)
    {
        float wr = 0;
        if (gamesWon > 0 && totalGames > 0)
        {
            // The nested conditional clamps the percentage to 100 above and 0 below.
            wr = (100 * (gamesWon / totalGames)) > 100 ? 100 : (((100 * (gamesWon / totalGames)) > 0) ? (100 * (gamesWon / totalGames)) : 0);
        }

        return wr;
    }

    private void LateUpdate()
    {
        if (!isSpectatorMode)
        {
            // Counts frames: starting from 0, the refresh first runs on the 61st call, when
            // updateDelay exceeds 60.
            ++updateDelay;
            if (updateDelay > maxDelay)
            {
                maxDelay = 60;
                UpdateColorBox();
                updateDelay = 0;
            }
        }

        // When no turn player is returned, the turn panel is left unchanged for this frame.
        Player player = TR_MultiplayerController.self.GetTurnProcessor();

        if (player != null)
        {
            int ColorNo = 0;
            // A missing or non-int property makes the cast throw; the exception is logged and
            // ColorNo stays 0, which ColorAt maps to blue.
            try { ColorNo = (int)player.CustomProperties["color"]; } catch (Exception ex) { Debug.Log("<color=red>" + ex + "</color>"); }

            int teamNo = 0;
            // On failure teamNo stays 0, so TeamLogoAt returns defaultTeam.
            try { teamNo = (int)player.CustomProperties["team"]; } catch (Exception ex) { Debug.Log("<color=red>" + ex + "</color>"); }

            string Nname = TR_MultiplayerController.self.TurnProcessor();

            Color color = ColorAt(ColorNo);

            // The avatar, game count and win rate come from the local InfoControl, not from the
            // turn player's properties.
            Sprite texture = Communication.InfoControl.playerAvatar;
            float wr = WinRate(gamesWon, totalGames);

            Texture2D logo = TeamLogoAt(teamNo);
            Sprite sLogo = Communication.InfoControl.TextureToSpriteConversion(logo);

            // Fallback name, kept when the sponsor lookup below throws.
            string teamName = "ChaseRace";

            try
            {
                teamName = Communication.InfoControl.teamSponsors.GetSponsorWithID(teamNo).name;
            }catch (Exception ex) { Debug.Log("<color=red>" + ex + "</color>"); }
            

            trackUI_Src.UI_Update(Nname, color, texture, totalGames, wr, sLogo, teamName);

            
        }
    }

    /// <summary>
    /// Looks up the sponsor logo only for positive ids; 0 or negative ids give the default logo.
    /// </summary>
    private Texture2D TeamLogoAt(int tID)
    {
        Texture2D temp = defaultTeam;

        if(tID > 0)
        {
            temp = Communication.InfoControl.teamSponsors.GetSponsorWithID(tID).logo;
        }

        return temp;
    }
    /// <summary>
    /// Maps a colour index to a display colour; indexes outside 0..11 fall through to white, and
    /// several indexes share a colour (4 and 6 are both red; 3 and 10 are both orange).
    /// </summary>
    private Color ColorAt(int ColorNo)
    {
        Color Col_temp = Color.white;

        switch (ColorNo)
        {
            case 0:
                Col_temp = Color.blue;
                break;
            case 1:
                Col_temp = Color.green;
                break;
            case 2:
                Col_temp = Color.gray;
                break;
            case 3:
                Col_temp = new Color(1.0f, 0.5f, 0.0f);
                break;
            case 4:
                Col_temp = Color.red;
                break;
            case 5:
                Col_temp = Color.white;
                break;
            case 6:
                Col_temp = Color.red;
                break;
            case 7:
                Col_temp = Color.black;
                break;
            case 8:
                Col_temp = Color.white;
                break;
            case 9:
                Col_temp = Color.blue;
                break;
            case 10:
                Col_temp = new Color(1.0f, 0.5f, 0.0f);
                break;
            case 11:
                Col_temp = Color.blue;
                break;
        }



        return Col_temp;
    }

    public void Btn_Play_InfoSpeech(int clipNo)
    {
        Communication.InfoControl.infoSP.Play_InfoSpeech(clipNo);
    }

    public void Btn_Stop_InfoSpeech()
    {
        Communication.InfoControl.infoSP.Stop_InfoSpeech();
    }

    public void LoadLevel(int ID)
    {
        LoadingScreenManager.LoadScene(ID);
    }

    /// <summary>
    /// Stops speech, disconnects from Photon, removes the "Track" object, reports datapoint 96 and
    /// loads scene 0, in that order.
    /// </summary>
    public void LeaveMultiplayer()
    {
        Btn_Stop_InfoSpeech();
        PhotonNetwork.Disconnect();

        try
        {
            // A failure here is only logged, so leaving continues to the scene load.
            Destroy(GameObject.Find("Track"));
        }
        catch(Exception ex) { Debug.Log(ex.StackTrace); }
        

        GameTester_DP(96);

        LoadLevel(0);
    }

    public void GameTester_DP(int dp)
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
    }

    public void BtnShowRoomSettings()
    {
        Btn_Stop_InfoSpeech();
        roomSettings.SetActive(true);
    }

    public void UpdateRoomHeading(string headingText)
    {
        roomHeading.text = headingText;
    }

    public void UpdateRoomInfo(string price, string laps)
    {
        // Example: price "50" and laps "3" produce "Ticket: 50 CC" and "Laps: 3" on two lines.
        roomInfo.text = "Ticket: " + price + " CC\nLaps: " + laps;
    }

    /// <summary>
    /// Shows the build-track image and stores -1 under "C4"; UpdateTrackImage uses the same -1
    /// convention.
    /// </summary>
    public void BtnSelectTrackBuilding()
    {
        trackImgArea.sprite = spriteBuildTrack;
        // Photon's Hashtable is a dictionary, so Add would throw if "C4" already existed; hence
        // the branch.
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
        {
            PhotonNetwork.CurrentRoom.CustomProperties["C4"] = -1;
        }
        else
        {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C4", -1);
        }
        // Sends the whole edited table, so the change reaches the other clients in the room.
        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    public void BtnSelectTrack(int trackID)
    {
        // trackID must be a valid spriteTrack index; otherwise this line throws before "C4" is
        // written.
        trackImgArea.sprite = spriteTrack[trackID];

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
        {
            PhotonNetwork.CurrentRoom.CustomProperties["C4"] = trackID;
        }
        else
        {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C4", trackID);
        }
        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    /// <summary>
    /// Updates the image on the track-image-area. 
    /// <br/>
    /// Use -1 for building or number from the spriteTrack array corresponding to the track.
    /// </summary>
    public void UpdateTrackImage(int imgID)
    {
        if(imgID >= 0)
        {
            trackImgArea.sprite = spriteTrack[imgID];
        }
        else
        {
            trackImgArea.sprite = spriteBuildTrack;
        }
        
    }

    /// <summary>
    /// Frames counted since the last colour-box refresh.
    /// </summary>
    private int updateDelay;

    #region Team Selection Panel

    /// <summary>
    /// Clears the active team entries from the container, then adds one button per qualifying team.
    /// </summary>
    public void ShowTeamSelectionPanel()
    {
        Team_Selection_Panel.SetActive(true);

        foreach (Transform child in Team_Selection_Panel.transform.GetChild(0).GetChild(0))
        {
            // Inactive children are kept, so only entries created earlier are removed.
            if (child.gameObject.activeSelf)
            {
                Destroy(child.gameObject);
            }
        }

        foreach (Team team in Communication.InfoControl.teamSponsors.teams)
        {
            // A team is listed only when DS_LVL is 20, the team has a carMap and team_bootcamp
            // equals 1.
            if (Communication.InfoControl.DS_LVL == 20 && team.carMap != null && team.team_bootcamp == 1)
            {
                GameObject singleTeam = Instantiate(SingleTeam, Team_Selection_Panel.transform.GetChild(0).GetChild(0));
                singleTeam.GetComponent<Image>().sprite = Sprite.Create(team.logo, new Rect(0, 0, team.logo.width, team.logo.height), new Vector2(0, 0));
                singleTeam.SetActive(true);

                // Copied to a local so each listener captures its own id rather than the loop
                // variable.
                int teamID = team.id;
                singleTeam.GetComponent<Button>().onClick.AddListener(delegate { Btn_Team_Selection(teamID); });
            }
        }
    }

    /// <summary>
    /// Stores the chosen team, hides the team panel and opens the colour panel.
    /// </summary>
    public void Btn_Team_Selection(int TeamNo)
    {
        Communication.InfoControl.Team_No = TeamNo;
        Team_Selection_Panel.SetActive(false);
        ShowColorPanel();
    }

    #endregion

    /// <summary>
    /// Stores the index and its colour in InfoControl, hides the panel, then publishes both "color"
    /// and "team" for the local player. An index outside 0..11 leaves My_Color unchanged.
    /// </summary>
    public void BtnColorSelection(int ColorNo)
    {
        Communication.InfoControl.Color_No = ColorNo;

        switch (ColorNo)
        {
            case 0:
                Communication.InfoControl.My_Color = Color.blue;
                break;
            case 1:
                Communication.InfoControl.My_Color = Color.green;
                break;
            case 2:
                Communication.InfoControl.My_Color = Color.black;
                break;
            case 3:
                Communication.InfoControl.My_Color = new Color(1.0f, 0.5f, 0.0f);
                break;
            case 4:
                Communication.InfoControl.My_Color = Color.red;
                break;
            case 5:
                Communication.InfoControl.My_Color = Color.white;
                break;
            case 6:
                Communication.InfoControl.My_Color = Color.red;
                break;
            case 7:
                Communication.InfoControl.My_Color = Color.black;
                break;
            case 8:
                Communication.InfoControl.My_Color = Color.white;
                break;
            case 9:
                Communication.InfoControl.My_Color = Color.blue;
                break;
            case 10:
                Communication.InfoControl.My_Color = new Color(1.0f, 0.5f, 0.0f);
                break;
            case 11:
                Communication.InfoControl.My_Color = Color.blue;
                break;
        }


        colorSelectionPanel.SetActive(false);

        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("color"))
        {
            PhotonNetwork.LocalPlayer.CustomProperties["color"] = Communication.InfoControl.Color_No;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("color", Communication.InfoControl.Color_No);
        }
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team"))
        {
            PhotonNetwork.LocalPlayer.CustomProperties["team"] = Communication.InfoControl.Team_No;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("team", Communication.InfoControl.Team_No);
        }
        // Pushes the whole local property table, so other clients receive both the colour and the
        // team.
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);

    }

    void ShowColorPanel()
    {

        colorSelectionPanel.SetActive(true);

        UpdateColorBox();

    }
    /// <summary>
    /// Re-enables colour buttons at children 1..6, then hides the button for each colour held by
    /// another player. Example: another player with colour 2 hides child 3. Child 0 is never
    /// touched.
    /// </summary>
    private void UpdateColorBox()
    {
        colorSelectionPanel.transform.GetChild(1).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(2).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(3).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(4).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(5).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(6).gameObject.SetActive(true);

        foreach (Player p in PhotonNetwork.PlayerListOthers)
        {
            // Players who have not chosen a colour yet hide nothing.
            if (!p.CustomProperties.ContainsKey("color")) continue;
            // Assumes the stored value is an int; any other type throws here, outside the try
            // below.
            int ColorNo = (int)p.CustomProperties["color"];

            if(ColorNo >=0 )
            {
                try
                {
                    // Hides the button at child ColorNo + 1; an index beyond the child count
                    // throws, and the exception is logged.
                    colorSelectionPanel.transform.GetChild(ColorNo + 1).gameObject.SetActive(false);
                }
                catch (Exception ex) { Debug.Log("Color: " + ex.StackTrace); }
            }
           
        }


    }

    #region Error Handling
    /// <summary>
    /// Expects child 1 to hold the title Text and child 2 the message Text.
    /// </summary>
    public void ShowErrorMessage(string title, string msg)
    {
        errorMessagePanel.SetActive(true);
        errorMessagePanel.transform.GetChild(1).GetComponent<Text>().text = title;
        errorMessagePanel.transform.GetChild(2).GetComponent<Text>().text = msg;
    }
    #endregion

    #region Expected Rewards

    public void UpdateExpectedRewards()
    {
        int playerCnt = PhotonNetwork.CurrentRoom.PlayerCount;
        if (playerCnt <= 1)
        {
            expectedRewardsPanel.SetActive(false);
        }
        else
        {
            expectedRewardsPanel.SetActive(true);
            Text rewardsTxt = expectedRewardsPanel.transform.GetChild(0).GetChild(1).GetComponent<Text>();
            int pos = 1;
            string text = "";
            foreach (Player p in PhotonNetwork.PlayerList)
            {
                // Adds a newline before every line except the first.
                if(text != "")
                {
                    text += "\n";
                }
                text += pos.ToString() + ".\t\t" + TR_Rewards.CalculateReward(pos, playerCnt).ToString() + " CC";
                pos++;
            }
            rewardsTxt.text = text;
        }
    }

    #endregion
}
