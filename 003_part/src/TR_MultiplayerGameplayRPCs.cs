/*
 * Receives the Photon RPCs of a networked race and applies each one to the shared race state in
 * multiplayerController, the level settings singleton and the car and game controller singletons.
 * A match runs from the player list (UpdatePlayerIDs, sent in answer to RequestPlayers) through
 * time-trial results and StartRace to per-move sync (UpdateTurn, PositionUpdate) and lap, finish
 * and drop-out reports. reachOrder collects finished and dropped players alike. Once it holds as
 * many entries as there are player ids, every client shows the podium. The master client then
 * reports the end or cancellation of a tournament match to the web API and, on success, tells the
 * others through GameEnded or GameCancelled.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Communication;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using ExitGames.Client.Photon.StructWrapping;

public class TR_MultiplayerGameplayRPCs : MonoBehaviour
{
    /// <summary>
    /// Every handler dereferences this, so it has to be assigned before the first RPC arrives.
    /// </summary>
    public TR_MultiplayerGameplay multiplayerController;

    [PunRPC]
    public void UpdatePlayerIDs(int[] IDs)
    {
        // Replaces the list with the sender's order. myIndex is then the local actor's position in
        // it, or -1 when the local actor is absent (List.IndexOf).
        multiplayerController.playerIDs = new List<int>(IDs);
        multiplayerController.myIndex = multiplayerController.playerIDs.IndexOf(PhotonNetwork.LocalPlayer.ActorNumber);
        TR_InitialSettingsForLevel.self.InitializeTimeTrial();
        TR_MultiplayerGameplay.isReady = true;
        TR_MultiplayerGameplay.self.IsMyTurn = true;

        // Room property "C7" is read as the tournament id. Only the master client posts the status
        // change, and only for an id above 0, so one client per room sends it.
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
        {
            int tournamentId = (int)PhotonNetwork.CurrentRoom.CustomProperties["C7"];
            if (PhotonNetwork.IsMasterClient && tournamentId > 0)
            {
                InfoControl.webAPIServives.ChangeGameStatus(tournamentId, 2);
            }
        }
	}

	[PunRPC]
	public void TimetrialTime(int senderID, float t)
	{
		// Records the sender's time-trial time, refreshes the results, then hides that sender's
		// opponent car if one exists.
		multiplayerController.timeTrialTimes.Add(senderID, t);
		
		TR_GameController.ins.UpdateTimetrialResults();

		int photonID = senderID;
		if (TR_InitialSettingsForLevel.self.opponents.ContainsKey(photonID))
		{
			TR_InitialSettingsForLevel.self.opponents[photonID].SetActive(false);
		}
    }

    [PunRPC]
    public void StartRace()
    {
        TR_InitialSettingsForLevel.self.InitializeRace();
        multiplayerController.IsTimetrial = false;
        multiplayerController.IsMyTurn = true;
        // Records the local start with true as the last argument; StartRaceAtTime records other
        // players' starts through the same call with false.
        multiplayerController.StartRaceAt(PhotonNetwork.LocalPlayer.ActorNumber, Time.timeSinceLevelLoad, true);
        multiplayerController.UpdateLapText();

        // Number of laps already completed: MyCurrentLap 2 gives 1.
        int currentLap = TR_CarController.ins.MyCurrentLap - 1;
        try
        {
            // The progress count spans the whole race: with currentLap 1, maxTiles 40 and tile 7,
            // NodeNum is 1*40+7 = 47. A node number of 0 or below is replaced by the track's child
            // count, so that node counts as the last tile of a lap.
            int currentTile = AIController.self.findNodeWithPosition(TR_CarController.ins.transform.position, 0.2f).Number;
            if(currentTile <= 0)
            {
                currentTile = TR_InitialSettingsForLevel.self.track.transform.childCount;
            }
            int maxTiles = TR_GameController.ins.AI.maxTileNum;

            TR_MultiplayerGameplay.self.NodeNum = (currentLap * maxTiles) + currentTile;
            Debug.Log("Tile Num: " + TR_MultiplayerGameplay.self.NodeNum + "(" + currentLap + "*" + maxTiles + "+" + currentTile + ")");
        }
        catch (System.Exception e)
        {
            // Any exception from the node lookup is only logged and NodeNum keeps its previous
            // value; the position is still recalculated below.
            Debug.Log(e.StackTrace);
        }
        TR_MultiplayerGameplay.self.CalculatePosition();
    }

    [PunRPC]
    public void UpdateTurn(int senderID)
    {
        // Counts one turn report per call. Players in reachOrder no longer report, so the
        // threshold shrinks: with 4 players and 1 finished, the third report opens the next turn.
        multiplayerController.playersProcessedTurn.Add(senderID);
        int currentRacingPlayers = multiplayerController.playerIDs.Count - multiplayerController.reachOrder.Count;
        if (multiplayerController.playersProcessedTurn.Count >= currentRacingPlayers)
        {
            // The count is cleared first so it starts over for the next turn. The local player
            // then gets the move with a full timer and the move indicator.
            multiplayerController.playersProcessedTurn.Clear();
            multiplayerController.IsMyTurn = true;
            multiplayerController.timer = multiplayerController.maxTime;
            TR_CarController.ins.Move_Indicator_Activate();
        }
    }

    [PunRPC]
    public void StartRaceAtTime(int senderID, float time)
    {
        multiplayerController.StartRaceAt(senderID, time, false); 
    }

    [PunRPC]
    public void LapComplete(int senderID, float time, int lapNum)
    {
        // The lap in progress is the last entry in the sender's list. It is closed at the reported
        // time. A new lap starting at that same time is opened only while lapNum is below
        // InfoControl.maxLaps.
        multiplayerController.playerLaps[senderID].Last().endTime = time;
        if (lapNum < InfoControl.maxLaps)
        {
            multiplayerController.playerLaps[senderID].Add(new LapInfo(time));
            multiplayerController.playerLaps[senderID].Last().LapNum = lapNum;
        }
        multiplayerController.UpdateLapText();

        // The name lookup and popup are wrapped so that any failure, such as a missing player, is
        // only logged after the lap data has already been updated.
        try
        {
            string playerName = multiplayerController.PlayerWithID(senderID).NickName;
            Information_PopUp.Instance.ShowMessage(playerName + " completed lap " + lapNum, true);
        }
        catch (System.Exception e)
        {
            Debug.Log("Msg: " + e.StackTrace);
        }
    }

    [PunRPC]
    public void RaceComplete(int senderID)
    {
        // Finishers join reachOrder, the same list OutOfRace fills, so the podium appears once
        // finishers and dropouts together cover every player id.
        multiplayerController.reachOrder.Add(senderID);
        TR_CarController.ins.UpdateRaceCompleteDialog();
        try
        {
            string playerName = multiplayerController.PlayerWithID(senderID).NickName;
            Information_PopUp.Instance.ShowMessage(playerName + " reached finish line.", true);
        }
        catch (System.Exception e)
        {
            Debug.Log("Msg: " + e.StackTrace);
        }
        if (TR_MultiplayerGameplay.self.reachOrder.Count >= TR_MultiplayerGameplay.self.playerIDs.Count)
        {
            TR_GameController.ins.ShowVictoryPodio();
            TR_GameController.ins.resultsPanel.SetActive(false);
            InfoControl.webAPIServives.SyncMoveHistory(null, null);
            TR_GameController.ins.resultsPanel.transform.Find("MainMenu_Btn").gameObject.SetActive(true);

            if (PhotonNetwork.IsMasterClient)
            {
                int tournamentId = 0;
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
                {
                    tournamentId = int.Parse(PhotonNetwork.CurrentRoom.CustomProperties["C7"].ToString());
                }

                if (PhotonNetwork.IsMasterClient && tournamentId > 0)
                {
                    // Rank is the master's 1-based finish place, and 0 if the master is not in
                    // reachOrder.
                    int rank = TR_MultiplayerGameplay.self.reachOrder.IndexOf(PhotonNetwork.LocalPlayer.ActorNumber) + 1;
                    int tournamentId1 = InfoControl.GPE_TournamentID;
                    // GameEnded goes to the other clients only after the web call succeeds; if the
                    // call fails, nothing is sent.
                    InfoControl.webAPIServives.EndGame(tournamentId1, tournamentId, rank, TR_MultiplayerGameplay.self.winnerID, response =>
                    {
                        TR_MultiplayerGameplay.self.photonView.RPC("GameEnded", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber);
                    }, responseError =>
                    {
                        // this service been failed
                    });
                }
            }
        }
        // Hides the finished sender's opponent car whether or not the race is over.
        if (TR_InitialSettingsForLevel.self.opponents.ContainsKey(senderID))
        {
            TR_InitialSettingsForLevel.self.opponents[senderID].SetActive(false);
        }
    }

    [PunRPC]
    public void GameCancelled(int senderID)
    {

    }

    [PunRPC]
    public void GameEnded(int senderID)
    {
        // Give Rewards
        if(PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type") && (int)PhotonNetwork.LocalPlayer.CustomProperties["type"] != ((int)TourneyType.Player)) return;
        // Only a client whose "type" property is absent or equals TourneyType.Player gets past the
        // check above. It requests its reward with the room's "C7" id and its own "p_id", both
        // read by direct int cast.
        int tournamentId = (int)PhotonNetwork.CurrentRoom.CustomProperties["C7"];
        int p_id = (int)PhotonNetwork.LocalPlayer.CustomProperties["p_id"];
        InfoControl.webAPIServives.GetReward(tournamentId, p_id, (response) =>
        {
            Debug.Log(response);
        }, (error) =>
        {

        });
    }

    [PunRPC]
    public void PositionUpdate(int senderID, Vector3 fromPos, float fromAngle, Vector3 toPos, float toAngle, string sp)
    {
        // Snaps the opponent to fromPos and fromAngle, then sets toPos and toAngle as targets that
        // TR_MultiplayerOpponent.Update eases toward. Each update therefore restarts the glide
        // from the sender's reported pose. Senders with no opponent object are ignored.
        int photonID = senderID;

        if (TR_InitialSettingsForLevel.self.opponents.ContainsKey(photonID))
        {
            TR_MultiplayerOpponent opp = TR_InitialSettingsForLevel.self.opponents[photonID].GetComponent<TR_MultiplayerOpponent>();
            opp.UpdatePositionImmediate(fromPos);
            opp.UpdateRotationImmediate(fromAngle);
            opp.targetPos = toPos;
            opp.targetAngle = toAngle;

			// Lap defaults to 0 when the player is not found or has no "lap" property, which gives
			// a NodeNum within the first lap.
			int currentLap = 0;
			Player p = multiplayerController.PlayerWithID(photonID);
			if (p != null)
			{
				if (p.CustomProperties.ContainsKey("lap"))
				{
					currentLap = (int)p.CustomProperties["lap"];
				}
			}

			try
			{

				int currentTile = AIController.self.findNodeWithPosition(toPos, 0.2f).Number;
				if(currentTile <= 0)
				{
					currentTile = TR_InitialSettingsForLevel.self.track.transform.childCount;
				}
				int maxTiles = TR_GameController.ins.AI.maxTileNum;
				// Uses the same lap*maxTiles+tile formula as StartRace, applied to the destination
				// toPos.
				opp.NodeNum = (currentLap * maxTiles) + currentTile;
			}
			catch (System.Exception e)
			{
				Debug.Log(e.StackTrace);
			}
        }
    }

    [PunRPC]
    public void SectorRecordUpdate(int senderID, float sectorRecord, int sectorNumber)
    {
        // Keeps the lowest time for each sector. Slower times and sector numbers outside 1 to 3
        // change nothing, but the display is refreshed in every case.
        if (sectorNumber == 1 && sectorRecord < TR_InitialSettingsForLevel.self.sector1Record)
        {
            TR_InitialSettingsForLevel.self.sector1Record = sectorRecord;
        }
        else if (sectorNumber == 2 && sectorRecord < TR_InitialSettingsForLevel.self.sector2Record)
        {
            TR_InitialSettingsForLevel.self.sector2Record = sectorRecord;
        }
        else if (sectorNumber == 3 && sectorRecord < TR_InitialSettingsForLevel.self.sector3Record)
        {
            TR_InitialSettingsForLevel.self.sector3Record = sectorRecord;
        }
        TR_InitialSettingsForLevel.self.UpdateSectorRecords();
    }

    [PunRPC]
    public void OutOfRace(int senderID, string reason)
    {
        // The guard makes sure repeated drop-out reports from one sender add it to reachOrder only
        // once.
        if (!multiplayerController.outOfRace.ContainsKey(senderID))
        {
            multiplayerController.outOfRace.Add(senderID, reason);
            multiplayerController.reachOrder.Add(senderID);

            if (TR_InitialSettingsForLevel.self.opponents.ContainsKey(senderID))
            {
                TR_InitialSettingsForLevel.self.opponents[senderID].SetActive(false);
            }
        }

        // This is the same end-of-race check as in RaceComplete, and it also runs on a repeated
        // report.
        if (TR_MultiplayerGameplay.self.reachOrder.Count >= TR_MultiplayerGameplay.self.playerIDs.Count)
        {
            TR_GameController.ins.ShowVictoryPodio();
            TR_GameController.ins.resultsPanel.SetActive(false);
            InfoControl.webAPIServives.SyncMoveHistory(null, null);
            TR_GameController.ins.resultsPanel.transform.Find("MainMenu_Btn").gameObject.SetActive(true);

            if (PhotonNetwork.IsMasterClient)
            {
                int tournamentId = 0;
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
                {
                    tournamentId = int.Parse(PhotonNetwork.CurrentRoom.CustomProperties["C7"].ToString());
                }
                // Cancel
                if (multiplayerController.AllOutOfRace())
                {

                    // When AllOutOfRace holds, the game is cancelled. Otherwise, a tournament id
                    // above 0 ends it with the master's rank, as in RaceComplete.
                    InfoControl.webAPIServives.CancelGame(tournamentId, responseSuccess =>
                    {
                        TR_MultiplayerGameplay.self.photonView.RPC("GameCancelled", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber);
                    }, responseFail =>
                    {
                        // this service been failed
                    });
                }
                else if(tournamentId > 0)
				{
					int rank = TR_MultiplayerGameplay.self.reachOrder.IndexOf(PhotonNetwork.LocalPlayer.ActorNumber) + 1;
					int tournamentId1 = InfoControl.GPE_TournamentID;
					InfoControl.webAPIServives.EndGame(tournamentId1, tournamentId, rank, TR_MultiplayerGameplay.self.winnerID, response =>
					{
						TR_MultiplayerGameplay.self.photonView.RPC("GameEnded", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber);
					}, responseError =>
					{
						// this service been failed
					});
				}
			}
		}

		try
        {
            string playerName = multiplayerController.PlayerWithID(senderID).NickName;
            // The popup shows the sender's name followed by the reason text it sent.
            Information_PopUp.Instance.ShowMessage(playerName + " " + reason, true);
        }
        catch (System.Exception e)
        {
            Debug.Log("Msg: " + e.StackTrace);
        }

        TR_CarController.ins.UpdateRaceCompleteDialog();
    }

    [PunRPC]
    public void UseWeatherStratPart(int senderID, int gear, int weather)
    {
        // Applies the reported gear and weather to the local game.
        TR_GameController.ins.ChangeWeather(gear, weather);
    }

    [PunRPC]
    public void RequestPlayers(int senderID)
    {
        // Answers only the requester with the current playerIDs, which it applies through
        // UpdatePlayerIDs. Senders not found in the room get no reply.
        Player p = multiplayerController.PlayerWithID(senderID);
        if (p != null)
        {
            multiplayerController.photonView.RPC("UpdatePlayerIDs", p, multiplayerController.playerIDs.ToArray());  
        }
    }
}
