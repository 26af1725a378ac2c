using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using static Communication;
using SimpleJSON;
using Photon.Chat;
using Photon.Pun;
using Photon.Realtime;

public class L9_Interface : MonoBehaviourPunCallbacks
{

	[Header("Panels")]
	public GameObject TrackBuildingUI;

	public GameObject mainButtons;
	public GameObject roomsPanel;
	public GameObject roomsListPanel;
	public GameObject roomCreatePanel;

	public GameObject roomSpecatorPanel;
	public GameObject playersInHeat;
	public GameObject colorSelectionPanel;
	public GameObject Team_Selection_Panel;
	public GameObject SingleTeam;

	[SerializeField]
	Button shareButton;

	[Header("Room Creation")]
	public InputField roomNameField;
	public InputField roomPasswordField;
	string roomToJoin = "myroom";
	string roomPassword = "";

	public GameObject noRoomText;

	[Header("Components")]
	public GameObject listItem;



	[Header("Colors")]
	public Texture Blue_Color;
	public Texture Green_Color;
	public Texture Grey_Color;
	public Texture Orange_Color;
	public Texture Red_Color;
	public Texture White_Color;


	[Header("Tracks")]
	public Image trackImgArea;
	public Sprite spriteBuildTrack;
	public Sprite[] spriteTrack;


	[Header("Auth Dialog")]
	public GameObject authPanel;
	public InputField authPasswordField;
	public Text authDescription;
	public Text authError;
	public GameObject spectatorTicketDialog;
	string expectedPassword = "";

	[SerializeField]
	Texture2D defaultTeam;

	[Space(10)]
	public GameObject trackBtns;

	public GameObject SpectatorRoomWait_Panel;
	public static bool isSpectatorMode = false;
	public int availableTicketsSpectator = 0;


	[Header("Spectator_response")]
	public string room_name;
	public int player_index;
	public int allow_spectator;
	public int isSpectatorTicket;
	Coroutine spectatorWait;




	[Header("GPE Spectator Ticket")]
	public GameObject GPE_SpectatorTicket_Panel;





	public static TrackBuilding_UI trackUI_Src;
	int gamesWon;
	int totalGames;
	// Use this for initialization
	int speechID;
	void Start()
	{

		trackUI_Src = TrackBuildingUI.GetComponent<TrackBuilding_UI>(); ;
		speechID = 3;
		if (isSpectatorMode)//if spectator
		{
			speechID = 10;
			BtnSpectate();
		}
		Team_Selection_Panel.SetActive(false);
		if (PhotonNetwork.IsConnected)
		{
			Debug.Log(">> Connected to PUN");
		}

		shareButton = playersInHeat.transform.GetChild(playersInHeat.transform.childCount - 2).GetComponent<Button>();//<<<<--childCount-2
		shareButton.onClick.AddListener(() => Button_Share());
		shareButton.gameObject.SetActive(false);
		gamesWon = InfoControl.Games_Won;
		totalGames = InfoControl.Games_Played;
	}

	public void Button_Share()
	{
		Debug.Log("Share Button Call");
		
		string roomshare_info = "Multiplayer Race invitation from " + InfoControl.UserName;
		string shareMessage = InfoControl.UserName + " is inviting you to play ChaseRace.\nGoto \"Rooms\" menu & join the following room:\nRoom Name: " + PhotonNetwork.CurrentRoom.Name;
		if (roomPassword != "")
		{
			shareMessage += "\nRoom Password: " + roomPassword;

		}
		
		

	}

	IEnumerator NativeShare(string title, string message, string url)
	{
		yield return new WaitForEndOfFrame();
	}



	public void Btn_Play_InfoSpeech(int clipNo)
	{
		InfoControl.infoSP.Play_InfoSpeech(speechID);
	}
	public void Btn_Stop_InfoSpeech()
	{
		InfoControl.infoSP.Stop_InfoSpeech();
	}

	float WinRate(float gamesWon, float totalGames)
	{
		float Percent = 0.0f;
	
		if(gamesWon > 0.0f && totalGames>0.0f)
		{
			Percent =  (gamesWon / totalGames) * 100;
			Percent = Percent > 100 ? 100 : Percent > 0 ? Percent : 0;
		}
		return Percent;
	}

	int updateDelay;
	int maxDelay = 60;
	void LateUpdate()
	{
		if(!isSpectatorMode) //if spectator always previous profile is being displayed independant of current player.
		{
			updateDelay++;
			if(updateDelay > maxDelay)
			{
				maxDelay = 60;
				UpdateColorBox();
				updateDelay = 0;
			}
		}

		Player turnAt = MultiplayerController.self.GetTurnProcessor();

		if (turnAt != null)
		{

			int colorNo = 0; // default
			try
			{
				colorNo = (int)turnAt.CustomProperties["color"];
			}
			catch (System.Exception ex)
			{
				Debug.Log("<color=red>" + ex + "</color>");
			}

			int teamNo = 0;
			try
			{
				teamNo = (int)turnAt.CustomProperties["team"];
			}
			catch (System.Exception ex)
			{
				Debug.Log("<color=red>" + ex + "</color>");
			}

			string Turn = MultiplayerController.self.TurnProcessor();
			Color teamColor = ColorAt(colorNo);
			Sprite profilePhoto = InfoControl.playerAvatar; // used once game is registered + ONLY for player and not turn, might have to change it later for Multiple race, If yes, a call could be made to photon online profile of turn but will take a second or so to load.
			float winRate = WinRate(gamesWon, totalGames);

			Texture2D texTeamLogo = TeamLogoAt(teamNo);
			Sprite spriteTeamLogo = InfoControl.TextureToSpriteConversion(texTeamLogo);
			string teamName = "ChaseRace";
			try
			{
				teamName = InfoControl.teamSponsors.GetSponsorWithID(teamNo).name;
			}
			catch (System.Exception ex)
			{
				Debug.Log("<color=red>" + ex + "</color>");
			}

			trackUI_Src.UI_Update(Turn, teamColor, profilePhoto, totalGames, winRate, spriteTeamLogo, teamName);

		}
	}


	Texture2D TeamLogoAt(int tID)
	{
		Texture2D teamLogo = defaultTeam;
		if (tID > 0)
			teamLogo = InfoControl.teamSponsors.GetSponsorWithID(tID).logo;

		return teamLogo;
	}

	Color ColorAt(int ColorNo)
	{
		Color teamColor = Color.white;
		switch (ColorNo)
		{
			case 0:
				teamColor = Color.blue;
				break;
			case 1:
				teamColor = Color.green;
				break;
			case 2:
				teamColor = Color.grey;
				break;
			case 3:
				teamColor = new Color(1.0f, 0.5f, 0.0f);
				break;
			case 4:
				teamColor = Color.red;
				break;
			case 5:
				teamColor = Color.white;
				break;
			case 6:
				teamColor = Color.red;
				break;
			case 7:
				teamColor = Color.black;
				break;
			case 8:
				teamColor = Color.white;
				break;
			case 9:
				teamColor = Color.blue;
				break;
			case 10:
				teamColor = new Color(1.0f, 0.5f, 0.0f);
				break;
			case 11:
				teamColor = Color.blue;
				break;
		}
		return teamColor;
	}


	public void LoadLevel(int LevelNo)
	{
		Btn_Stop_InfoSpeech();
		LoadingScreenManager.LoadScene(LevelNo);
	}

	void ShowColorPanel()
	{
		colorSelectionPanel.SetActive(true);
		UpdateColorBox(); // show colors not used yet can used individually and joined individually as well


	}

	void UpdateColorBox()
	{
		colorSelectionPanel.transform.GetChild(1).gameObject.SetActive(true);
		colorSelectionPanel.transform.GetChild(2).gameObject.SetActive(true);
		colorSelectionPanel.transform.GetChild(3).gameObject.SetActive(true);
		colorSelectionPanel.transform.GetChild(4).gameObject.SetActive(true);
		colorSelectionPanel.transform.GetChild(5).gameObject.SetActive(true);
		colorSelectionPanel.transform.GetChild(6).gameObject.SetActive(true);

		foreach (Player p in PhotonNetwork.PlayerListOthers)
		{
			if (!p.CustomProperties.ContainsKey("color")) continue;
			int colorID = (int)p.CustomProperties["color"];
			if (colorID >= 0)
			{
				try
				{
					colorSelectionPanel.transform.GetChild(colorID + 1).gameObject.SetActive(false);
				}
				catch (System.Exception ex)
				{
					Debug.Log("Color: " + ex.StackTrace);
				}
			}
		}
	}

	public void BuySpectatorTicket()
	{
		spectatorTicketDialog.SetActive(false);
		MultiplayerController.self.loadingScreen.SetActive(true);
		InfoControl.webAPIServives.BuyTicket(2, (string response) => {
			Debug.Log(response);
			JSONNode JSONdata = JSON.Parse(response);
			if (JSONdata["status"].Value == "success")
			{
				availableTicketsSpectator = int.Parse(JSONdata["tickets"].Value);
				MultiplayerController.self.JoinRoomByName(roomToJoin, true);

				float remaining_balance = float.Parse(JSONdata["remaining_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
				InfoControl.ChaseCredits = remaining_balance;

			}
			else
			{
				MultiplayerController.self.loadingScreen.SetActive(false);
			}

		}, (string response) => {
			Debug.Log(response);
			MultiplayerController.self.loadingScreen.SetActive(false);
		});
	}



	public void InLobby()
	{
		roomsPanel.SetActive(true);
		MultiplayerController.self.loadingScreen.SetActive(false);
		if (isSpectatorMode)
		{
			if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
				PhotonNetwork.LocalPlayer.CustomProperties["type"] = 2;
			else
				PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 2);

			roomCreatePanel.SetActive(false);
			roomSpecatorPanel.SetActive(true);
			
			if (InfoControl.DS_LVL != 22)//if not in GP Event
			{
				MultiplayerController.self.loadingScreen.SetActive(true);
				InfoControl.webAPIServives.LoadAvailableTickets(
					(string responseSuccess) => {
					JSONNode JSONdata = JSON.Parse(responseSuccess);
					if (JSONdata["status"].Value == "success")
					{
						availableTicketsSpectator = int.Parse(JSONdata["tickets"].Value);

					}
					MultiplayerController.self.loadingScreen.SetActive(false);
				}, (string responseError) => {
					Debug.Log(responseError);
					MultiplayerController.self.loadingScreen.SetActive(false);
				}, 0);//type 0 for spectator
			}

		}
		else
		{
			

			if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
				PhotonNetwork.LocalPlayer.CustomProperties["type"] = 1;
			else
				PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 1);

			if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("totalGames"))
				PhotonNetwork.LocalPlayer.CustomProperties["totalGames"] = InfoControl.Games_Played;
			else
				PhotonNetwork.LocalPlayer.CustomProperties.Add("totalGames", InfoControl.Games_Played);

			if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("gamesWon"))
				PhotonNetwork.LocalPlayer.CustomProperties["gamesWon"] = InfoControl.Games_Won;
			else
				PhotonNetwork.LocalPlayer.CustomProperties.Add("gamesWon", InfoControl.Games_Won);

			roomCreatePanel.SetActive(true);
			roomSpecatorPanel.SetActive(false);

		}







		//upadate user id in custom property to recognized this player ID on other clients.
		if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("p_id"))
			PhotonNetwork.LocalPlayer.CustomProperties["p_id"] = InfoControl.UserID;
		else
			PhotonNetwork.LocalPlayer.CustomProperties.Add("p_id", InfoControl.UserID);

		PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
	}

	public void OnJoinRoom()
	{
		roomsPanel.SetActive(false);
		mainButtons.SetActive(false);
		playersInHeat.SetActive(true);
		if (PhotonNetwork.IsMasterClient)
		{
			InfoControl.webAPIServives.CreateGame(PhotonNetwork.CurrentRoom.Name, 9, 3, 1, (string respSuccess) => {
				JSONNode JSONdata = JSON.Parse(respSuccess);
				if (JSONdata["status"].Value == "success")
				{
					int gameID = int.Parse(JSONdata["game_id"].Value);
					if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
						PhotonNetwork.CurrentRoom.CustomProperties["C7"] = gameID;
					else
						PhotonNetwork.CurrentRoom.CustomProperties.Add("C7", gameID);

					PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);


					//call once the game registered, player can join.
					InfoControl.webAPIServives.AddPlayerInGame(gameID, (isSpectatorMode ? 2 : 1), (string response) => {
					}, null);
				}
			}, null);
		}
		else if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
		{
			
			InfoControl.webAPIServives.AddPlayerInGame((int)PhotonNetwork.CurrentRoom.CustomProperties["C7"], (isSpectatorMode ? 2 : 1), (string response) => 
			{
				JSONNode data = JSON.Parse(response);
				if (data["status"].Value != "success")
				{
				}
			}, (string errorResponse)=> 
			{
				PhotonNetwork.LeaveRoom();
			});
		}

		string roomPass = "";
		if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C6")) // if it has an other property e.g "own: 1" meaning player own this room.
			roomPass = PhotonNetwork.CurrentRoom.CustomProperties["C6"].ToString();


		if (roomPasswordField.text.Trim() != roomPass && authPasswordField.text.Trim() != roomPass)//if player not provided password (for private room)
		{
			if (!isSpectatorMode)
			{
				PhotonNetwork.LeaveRoom();
				return;
			}
		}

		if (isSpectatorMode)
		{
			if ((int)PhotonNetwork.CurrentRoom.CustomProperties["C2"] != 0) //If race in Progress (C2 - raceInProgress) NO need to select team NO selection panel
			{
				MultiplayerController.self.RequestStatus();//[to get the current position on track for spectators] 
			}
		}
		else
		{
			ShowTeamSelectionPanel();
		}

		if (PhotonNetwork.IsMasterClient)
		{
			MultiplayerController.self.btnPlay.SetActive(true);
		}

		TrackButtonsVisibility();
	}


	private void ShowTeamSelectionPanel()
	{
		// Spawn all teams for selection & contains car #
		Team_Selection_Panel.SetActive(true);


		foreach (Transform button in Team_Selection_Panel.transform.GetChild(0).GetChild(0))
		{
			if (button.gameObject.activeSelf)
			{
				Destroy(button.gameObject);
			}
		}

		//add buttons here
		if (InfoControl.teamSponsors.teams.Count > 0)
		{
			foreach (Team T in InfoControl.teamSponsors.teams)
			{
				if (InfoControl.DS_LVL == 8)//such CR* levels
				{
					if (T.carMap != null && T.team_room == 1)
					{
						GameObject team = Instantiate(SingleTeam, Team_Selection_Panel.transform.GetChild(0).GetChild(0));
						team.GetComponent<Image>().sprite = Sprite.Create(T.logo, new Rect(0, 0, T.logo.width, T.logo.height), new Vector2());
						team.SetActive(true);
						int teamID = T.id;
						team.GetComponent<Button>().onClick.AddListener(() => Btn_Team_Selection(teamID));
					}

				}
			}
		}
		else
		{
			Debug.Log("<color=red>No Active Sponsers Yet: </color>");
			InfoControl.teamSponsors.LoadTeamSponsers();
		}
	} // ShowTeamSelectionPanel





	public void OnRoomListUpdate()
	{
		UpdateRoomList();
	}

	public void UpdateRoomList()
	{
		List<RoomInfo> roomList = MultiplayerController.self.roomInfos;
		foreach (Transform room in roomsListPanel.transform)
		{
			if (room.gameObject.activeSelf)
			{
				Debug.Log("Clearing on UpdateRoomList: " + room.name);
				Destroy(room.gameObject);
			}
		}

		Debug.Log("PUN: Updating Room List" + roomList.Count);
		if (roomList.Count > 0)
		{

			noRoomText.SetActive(false);

			int roomCount = 0;


			foreach (RoomInfo room in roomList)
			{
				Debug.Log("RoomList > roomName: " + room.Name);
				int totalPlayers = 0;
				if (room.CustomProperties.ContainsKey("C8")) // (C8) user IDs //+
				{
					List<string> userIDs = new List<string>(room.CustomProperties["C8"].ToString().Split(','));//convert string to IDs, in order to get the total number of players in a room.
					totalPlayers = userIDs.Count;

					/*RULE: Once a player is already in a game-room (called room <Guest>), 
					* skip displaying current game-room (called room <Host>) to the room where this player is already in (in terms of ID not
					* in term of Photon game-room).
					* If a (C8) IDs  matched with current ID these rooms will be skipped.
					*/
					if (userIDs.Contains(InfoControl.UserID.ToString()))
						continue;	

				}

				
				if (isSpectatorMode || (totalPlayers < MultiplayerController.self.maxPlayersInRoom && (int)room.CustomProperties["C2"] == 0))//if specator mode no max players limit
				{
					GameObject item = Instantiate(listItem, listItem.transform.position, listItem.transform.rotation, roomsListPanel.transform);
					item.SetActive(true);
					item.transform.Find("name").GetComponent<Text>().text = room.Name;
					if (!isSpectatorMode)	
						item.transform.Find("num").GetComponent<Text>().text = (MultiplayerController.self.maxPlayersInRoom - totalPlayers).ToString();	//avaialbe seats will not be shown to a spectator
					else
						item.transform.Find("num").GetComponent<Text>().text = "∞";//show infinity	

					Button button = item.transform.Find("btnJoin").GetComponent<Button>();
					string roomName = room.Name;
					string roomPass = "";

					if (room.CustomProperties.ContainsKey("C6")) // if it has an other property e.g "own: 1" meaning player own this room.
						roomPass = room.CustomProperties["C6"].ToString();

					if (roomPass != "")
						item.transform.Find("lockIcon").gameObject.SetActive(true);

					button.onClick.AddListener(() => //https://api.photonengine.com/ClientAPI/html5/class_photon_1_1_realtime_1_1_l_b_c_lient.html#aba944f0441cef633ea770eae41257f41
					{

						if (isSpectatorMode) //when player choose to be a spectator
						{


							if (InfoControl.DS_LVL == 22)//if in GP Event
							{
								GPE_SpectatorTicket_Panel.SetActive(true);
								//WEB CALL, expect response to have race ticket available
								GPE_SpectatorTicket_Panel.GetComponent<GPE_SpectatorTicket_Panel>().getGPE_SpectatorTicket(room.Name);//passing roomName is a work around, instead of passing room ID, because we already have the mapping of roomName with Game_ID 
							}

							if (InfoControl.IsSpectatorAllowed)
							{
								roomPass = room.CustomProperties["C6"].ToString();
								if (roomPass == "" || availableTicketsSpectator > 0) // public room or ticket available >> join as spectator
								{
									MultiplayerController.self.loadingScreen.SetActive(true);
									MultiplayerController.self.JoinRoomByName(room.Name, true);
									return;
								}

								roomToJoin = room.Name;
								spectatorTicketDialog.SetActive(true);// Ask player/Spectator By pop up if they want to buy a ticket [Yes/No]
								return;
							}

							if (player_index < 2 && spectatorWait == null)
							{
								spectatorWait = StartCoroutine(CheckSpectatorWait(room.Name));
							}

						}

						else//the following join protocol for Racing Auth is untouched, code is not part of Spectator mode
						{
							string expectedPassword = "";
							if (room.CustomProperties.ContainsKey("C6")) // if it has an other property e.g "own: 1" meaning player own this room.
								expectedPassword = room.CustomProperties["C6"].ToString();

							roomToJoin = roomName; // roomName is a local variable created within lambda (anonymous function) used to match room's name and Join Button
							this.expectedPassword = expectedPassword;

							if (roomPass == "") // if room is public (has empty token) >> proceed
							{
								MultiplayerController.self.loadingScreen.SetActive(true);
								MultiplayerController.self.JoinRoomByName(roomToJoin, "");
							}
							else//its a private room (is room full? not my concern, next proceed if authorized)
							{
								authDescription.text = "Room \"" + roomToJoin + "\" requires password" + "\nPlease enter password \nto join.";
								authError.text = "";
								authPasswordField.text = "";
								authPanel.SetActive(true); //ask for password inside a dialog
							}

							GameTester_DP(98);
						}

					});

					roomCount++;
				}

			}//foreach loop ends here

			if (roomCount <= 0)
			{
				noRoomText.SetActive(true);
			}
		}
		else
		{
			noRoomText.SetActive(true);
		}
		TrackButtonsVisibility();
	}

	IEnumerator CheckSpectatorWait(string sp_RoomName)
	{

		yield return new WaitForSeconds(1);


		InfoControl.webAPIServives.SpectaotorUpdate_Call(InfoControl.UserToken, sp_RoomName, SpectatorUpdate_ResponseSuccess, SpectatorUpdate_ResponseFail);




		spectatorWait = InfoControl.IsSpectatorAllowed ? null : StartCoroutine(CheckSpectatorWait(sp_RoomName));

	}//CheckSpectatorWait


	void SpectatorUpdate_ResponseSuccess(string response)
	{
		JSONNode rtnData = JSON.Parse(response);

		if (rtnData["status"].Value == "error")
		{
			Debug.Log("SpectatorUpdate_Call ERROR: " + response);
		}
		else
		{
			room_name = rtnData["room_name"].Value;
			int.TryParse(rtnData["player_index_no"].Value, out player_index);
			int.TryParse(rtnData["allow_spectator"].Value, out allow_spectator);
			int.TryParse(rtnData["ticket"].Value, out isSpectatorTicket);
			

			if (allow_spectator == 1)
			{
				// Host approved spectator
				InfoControl.IsSpectatorAllowed = true;
				if (PhotonNetwork.IsConnected && !PhotonNetwork.InRoom)
				{
					MultiplayerController.self.JoinRoomByName(room_name, true); // Auto joining (joining a room = its sync with the server and spectator get accepted in the server-room)
				}
			}
			else
			{
				// If Host did not approved spectator OR this spectator has not bought any ticket so not allowed.
				if(!isSpectatorMode)
					InfoControl.IsSpectatorAllowed = false;
			}

			SpectatorRoomWait_Panel.SetActive(true);

			string addDesc = player_index.ToString() + "\nPlayers Joined the ROOM: \n" + room_name;
			SpectatorRoomWait_Panel.transform.GetChild(0).GetComponent<Text>().text = addDesc;
		}
	} // SpectatorUpdate_ResponseSuccess

	void SpectatorUpdate_ResponseFail(string response)
	{
		Debug.Log("SpectatorUpdate_Call Fail: " + response);

	} // SpectatorUpdate_ResponseFail

	public void TrackButtonsVisibility()
	{
		if (PhotonNetwork.LocalPlayer.IsMasterClient)
			trackBtns.SetActive(true);
		else
			trackBtns.SetActive(false);
	}

	void UpdateTrackImage() // This function called if during "OnRoomPropertiesUpdate()" // which is triggered in Room.cs by c4 query
	{
		if (!PhotonNetwork.InRoom)
			return;
		if (!PhotonNetwork.LocalPlayer.IsMasterClient && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
		{
			int trackID = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];

			
			if (trackID >= 0)
			{
				trackImgArea.sprite = spriteTrack[trackID];
			}
			else
			{
				trackImgArea.sprite = spriteBuildTrack;
			}
		}
	} // UpdateTrackImage

	public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
	{
		UpdateTrackImage();
	} // OnRoomPropertiesUpdate



	// >> BTNs Functions ------------- >



	public void BtnSpectate()
	{
		Btn_Stop_InfoSpeech();

		isSpectatorMode = true;
		MultiplayerController.self.isPrivateGame = true;
		trackUI_Src.spectatorChat.SetActive(true);
		if (PhotonNetwork.IsConnectedAndReady)
		{
			roomsPanel.SetActive(true);
			roomCreatePanel.SetActive(false);

			playersInHeat.SetActive(true);
			roomSpecatorPanel.SetActive(true);

			UpdateRoomList();

			if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
				PhotonNetwork.LocalPlayer.CustomProperties["type"] = 2;
			else
				PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 2);

			PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);

		}
		else
		{
			MultiplayerController.self.StartMultiplayerSession();
		}


		playersInHeat.SetActive(false);


		GameTester_DP(30);
	}

	public void BtnRooms()
	{
		Btn_Stop_InfoSpeech();
		isSpectatorMode = false;
		trackUI_Src.spectatorChat.SetActive(false);

		if (InfoControl.DS_LVL == 22)
		{
			//No create or Join /QuickStart for G.P-Event
			//Straight away load in room

			if (!InfoControl.canJoinNext_GP_Level)
			{
				//We are in GP Loby, once we open GP Panel, lets jump back to  GP_Lobby page.
				InfoControl.GPE_SUB_LVL = 1;
			}
			LoadingScreenManager.LoadScene(22);
			return;
		}



		MultiplayerController.self.isPrivateGame = true;
		if (PhotonNetwork.IsConnectedAndReady)
		{
			roomsPanel.SetActive(true);
			roomCreatePanel.SetActive(true);

			playersInHeat.SetActive(true);
			roomSpecatorPanel.SetActive(false);

			UpdateRoomList();

			if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
				PhotonNetwork.LocalPlayer.CustomProperties["type"] = 1;
			else
				PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 1);

			PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
		}
		else
		{
			MultiplayerController.self.StartMultiplayerSession();
		}

		playersInHeat.SetActive(false);
	}

	public void BtnLeaveRoom()
	{

		MultiplayerController.self.loadingScreen.SetActive(true);

		PhotonNetwork.LeaveRoom();
	}

	public void BtnBack()
	{
		isSpectatorMode = false;
		if (InfoControl.DS_LVL == 22)//taken care of in BtnRooms()
		{ 
			LoadingScreenManager.LoadScene(0);
		}
		else
		{
			roomsPanel.SetActive(false);
			playersInHeat.SetActive(false);
			mainButtons.SetActive(true);
		}

	}

	public void GameTester_DP(int dp)
	{
		InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
	}


	public void BtnCreateRoom()
	{

		roomToJoin = roomNameField.text;
		roomPassword = roomPasswordField.text.Trim();

		MultiplayerController.self.loadingScreen.SetActive(true);
		MultiplayerController.self.JoinRoomByName(roomToJoin, roomPassword);


		GameTester_DP(31);
	}

	public void Btn_Team_Selection(int TeamNo)
	{
		//store TeamNo locally
		InfoControl.Team_No = TeamNo;
		Team_Selection_Panel.SetActive(false);
		ShowColorPanel();

	}


	public void BtnColorSelection(int ColorNo)
	{
		// save the color number locally and update
		InfoControl.Color_No = ColorNo;
		switch (ColorNo)
		{
			case 0:
				InfoControl.My_Color = Color.blue;
				break;
			case 1:
				InfoControl.My_Color = Color.green;
				break;
			case 2:
				InfoControl.My_Color = Color.black;
				break;
			case 3:
				InfoControl.My_Color = new Color(1.0f, 0.5f, 0.0f);
				break;
			case 4:
				InfoControl.My_Color = Color.red;
				break;
			case 5:
				InfoControl.My_Color = Color.white;
				break;
			case 6:
				InfoControl.My_Color = Color.red;
				break;
			case 7:
				InfoControl.My_Color = Color.black;
				break;
			case 8:
				InfoControl.My_Color = Color.white;
				break;
			case 9:
				InfoControl.My_Color = Color.blue;
				break;
			case 10:
				InfoControl.My_Color = new Color(1.0f, 0.5f, 0.0f);
				break;
			case 11:
				InfoControl.My_Color = Color.blue;
				break;
		}

		colorSelectionPanel.SetActive(false);

		if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("color"))
			PhotonNetwork.LocalPlayer.CustomProperties["color"] = InfoControl.Color_No;
		else
			PhotonNetwork.LocalPlayer.CustomProperties.Add("color", InfoControl.Color_No);

		if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team"))
			PhotonNetwork.LocalPlayer.CustomProperties["team"] = InfoControl.Team_No;
		else
			PhotonNetwork.LocalPlayer.CustomProperties.Add("team", InfoControl.Team_No);



		PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
	}


	public void BtnSelectTrackBuilding()
	{
		trackImgArea.sprite = spriteBuildTrack;
		if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
			PhotonNetwork.CurrentRoom.CustomProperties["C4"] = -1;
		else
			PhotonNetwork.CurrentRoom.CustomProperties.Add("C4", -1);

		PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
	}

	public void BtnSelectTrack(int trackID)
	{
		trackImgArea.sprite = spriteTrack[trackID];

		if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
			PhotonNetwork.CurrentRoom.CustomProperties["C4"] = trackID;
		else
			PhotonNetwork.CurrentRoom.CustomProperties.Add("C4", trackID);

		PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
	}

	public void BtnAuthJoinRoom()
	{
		authError.text = "";
		if (expectedPassword != authPasswordField.text.Trim())
		{
			authError.text = "Invalid password!";
		}
		else
		{

			authPanel.SetActive(false);
			MultiplayerController.self.loadingScreen.SetActive(true);
			MultiplayerController.self.JoinRoomByName(roomToJoin, "");
		}
	}


}
