/*
 * Receives the Photon RPCs that run a networked race and applies each one to the
 * MultiplayerGamePlay state (player order, lap lists, finish order, out-of-race map) and to the
 * scene. UpdatePlayerIDs calls InitializeTimeTrial, TimetrialTime reports come in, and then
 * StartRace and each player's StartRaceAtTime begin the race. During play, LapComplete,
 * PositionUpdate and UpdateTurn keep state current, and RaceComplete or OutOfRace add players to
 * reachOrder. When reachOrder covers every player ID, the master client reports to the web API
 * and, on success, sends GameEnded or GameCancelled to the other clients. Opponent cars are found
 * by sender actor number in the level's opponents map and are deactivated once their sender
 * finishes or leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;

public class MultiplayerGamePlayRPCs : MonoBehaviour
{
    /// <summary>
    /// Holds the lists and maps that the handlers read and change. Some handlers use
    /// MultiplayerGamePlay.self instead, so the two must be the same instance for the end checks to
    /// see entries added here.
    /// </summary>
    public MultiplayerGamePlay multiplayerController;

    [PunRPC]
    public void UpdatePlayerIDs(int[] IDs)
    {
        multiplayerController.playerIDs = new List<int>(IDs);
        // IndexOf returns -1 when the local actor number is not in the received list, so myIndex
        // is -1 for a client that is not listed.
        multiplayerController.myIndex = multiplayerController.playerIDs.IndexOf(PhotonNetwork.LocalPlayer.ActorNumber);

        GalsaBex_InitialSettingsForLevel.self.InitializeTimeTrial();

        MultiplayerGamePlay.isReady = true;
        MultiplayerGamePlay.self.IsMyTurn = true;

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
        {
            // The (int) unboxing requires "C7" to be stored as an int; any other stored type
            // throws here.
            int curCID = (int)PhotonNetwork.CurrentRoom.CustomProperties["C7"];
            // Only the master client reports the in-progress status, so non-master clients never
            // send it; a "C7" of zero or less skips the call.
            if (PhotonNetwork.IsMasterClient && curCID > 0)
                Communication.InfoControl.webAPIServives.ChangeGameStatus(curCID,(int)Communication.GameStatus.GameInProgress, null,null);
        }
    }

    [PunRPC]
    public void TimetrialTime(int senderID, float t)
    {
        // Records the sender's time and refreshes the results, then hides that sender's opponent
        // car if one exists.
        multiplayerController.timeTrialTimes.Add(senderID, t);
        GalsaBex_GameController.ins.UpdateTimetrialResults();
        if (GalsaBex_InitialSettingsForLevel.self.opponents.ContainsKey(senderID))
        {
            GalsaBex_InitialSettingsForLevel.self.opponents[senderID].SetActive(false);
        }
    }

    [PunRPC]
    public void StartRace()
    {
        // Leaves time-trial mode, gives this client the first turn and records its own race start
        // at the current level time.
        GalsaBex_InitialSettingsForLevel.self.InitializeRace();
        
        multiplayerController.IsTimetrial = false;
        multiplayerController.IsMyTurn = true;
        multiplayerController.StartRaceAt(PhotonNetwork.LocalPlayer.ActorNumber, Time.timeSinceLevelLoad, true);
        multiplayerController.UpdateLapText();

        // For Node Update
        int curr_lap = GalsaBex_CarController.ins.MyCurrentLap - 1;
        try
        {
            // Turns the car's position into a track-wide node count: completed laps times nodes
            // per lap, plus the node index. For example, MyCurrentLap 2, maxTileNum 40 and node 7
            // give 1*40+7 = 47.
            int intNode = AIController.self.findNodeWithPosition(GalsaBex_CarController.ins.transform.position).Number; //Node where player stopped
            // A node number of zero or less is treated as the last node by using the track's child
            // count; a track with 40 children gives node 40.
            if (intNode <= 0)
                intNode = GalsaBex_InitialSettingsForLevel.self.track.transform.childCount;
            
            int maxTileNum = GalsaBex_GameController.ins.AI.maxTileNum;
            
            MultiplayerGamePlay.self.NodeNum = (curr_lap * maxTileNum) + intNode;
            Debug.Log("Tile Num: " + MultiplayerGamePlay.self.NodeNum + "("+curr_lap + "*" + maxTileNum+"+"+intNode+")");
        }catch(System.Exception e)
        {
            // A failed lookup only logs, and NodeNum keeps its previous value.
            Debug.Log( e.StackTrace);
        }
        // Runs even when the node lookup failed, so positions are recomputed from whatever NodeNum
        // values are current.
        MultiplayerGamePlay.self.CalculatePosition();
    }

    [PunRPC]
    public void UpdateTurn(int senderID)
    {
        // Counts turn reports. Once every player not yet in reachOrder has reported, the round
        // resets and this client gets a new turn with a full timer.
        multiplayerController.playersProcessedTurn.Add(senderID);
        // Finished and out-of-race players sit in reachOrder and no longer report; for example, 4
        // players with 1 finished need 3 reports.
        int numLeftPlayers = multiplayerController.playerIDs.Count - multiplayerController.reachOrder.Count;

        if (multiplayerController.playersProcessedTurn.Count >= numLeftPlayers)
        {
            // Clearing before the turn is granted makes the next round's count start at zero.
            multiplayerController.playersProcessedTurn.Clear();
            multiplayerController.IsMyTurn = true;
            multiplayerController.timer = multiplayerController.maxTime;
            GalsaBex_CarController.ins.Move_Indicator_Activate();
        }
    }

    [PunRPC]
    public void StartRaceAtTime(int senderID, float time)
    {
        // Records another player's start time, passing false where StartRace passes true for the
        // local start.
        multiplayerController.StartRaceAt(senderID, time, false);
    }

    [PunRPC]
    public void LapComplete(int senderID, float time, int lapNum)
    {
        // Closes the sender's current lap. playerLaps must already hold a non-empty list for
        // senderID, since Last throws on an empty sequence.
        multiplayerController.playerLaps[senderID].Last().endTime = time;
        // A new lap entry opens only while laps remain; with maxLaps 3, a lapNum of 3 closes the
        // final lap without adding a fourth.
        if (lapNum < Communication.InfoControl.maxLaps)
        {   
            multiplayerController.playerLaps[senderID].Add(new LapInfo(time));
            multiplayerController.playerLaps[senderID].Last().LapNum = lapNum;
        }
        multiplayerController.UpdateLapText();

        try
        {
            // Any failure while resolving the name or showing the popup only logs, and the lap
            // data above has already been applied.
            string playerName = multiplayerController.PlayerWithID(senderID).NickName;
            Information_PopUp.Instance.ShowMessage(playerName + " completed lap " + lapNum, true);
        }catch(System.Exception e){
            Debug.Log("Msg: " + e.StackTrace);
        }
    }

    [PunRPC]
    public void RaceComplete(int senderID)
    {
        // reachOrder collects finishers and out-of-race players alike, and its count drives the
        // end check below.
        multiplayerController.reachOrder.Add(senderID);
        
        GalsaBex_CarController.ins.UpdateRaceCompleteDialog();
        
        try
        {
            string playerName = multiplayerController.PlayerWithID(senderID).NickName;
            Information_PopUp.Instance.ShowMessage(playerName + " reached finish line.", true);
        }catch(System.Exception e){
            Debug.Log("Msg: " + e.StackTrace);
        }

        // Once every player ID is in reachOrder, each client shows the podium and syncs move
        // history, but only the master ends the game on the web API.
        if (MultiplayerGamePlay.self.reachOrder.Count >= MultiplayerGamePlay.self.playerIDs.Count)
        {
            GalsaBex_GameController.ins.resultsPanel.SetActive(false);
            GalsaBex_GameController.ins.resultsPanel.transform.Find("MainMenu_Btn").gameObject.SetActive(true);
            GalsaBex_GameController.ins.ShowVictoryPodio();
            

            Communication.InfoControl.webAPIServives.SyncMoveHistory(null,null);

            if (PhotonNetwork.IsMasterClient)
            {
                int curCID = 0;
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
                    curCID = int.Parse(PhotonNetwork.CurrentRoom.CustomProperties["C7"].ToString());

                if (PhotonNetwork.IsMasterClient && curCID > 0)
                    Communication.InfoControl.webAPIServives.EndGame(0, curCID, (int)Communication.GameStatus.GameCompleted, MultiplayerGamePlay.self.winnerID, (string response) =>
                    {
                        // Sent only after the server accepts EndGame, and only to the other
                        // clients, so the master never runs GameEnded from this path.
                        MultiplayerGamePlay.self.photonView.RPC("GameEnded", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber);
                    }, (string response) => { });

            }
        }

        // Hides the finished sender's car whether or not the game has ended.
        if (GalsaBex_InitialSettingsForLevel.self.opponents.ContainsKey(senderID))
        {
            GalsaBex_InitialSettingsForLevel.self.opponents[senderID].SetActive(false);
        }
    }

    /// <summary>
    /// Once All are out of Race, This Method is called By Master Client
    /// </summary>
    /// <param name="senderID"></param>
    [PunRPC]
    public void GameCancelled(int senderID)
    {
    }

    /// <summary>
    /// After Winner Declares, When Master Client End Game response is success this method is Called by Master CLient
    ///=> So All Players End game with getting rewars from server
    /// </summary>
    /// <param name="senderID"></param>
    [PunRPC]
    public void GameEnded(int senderID)
    {

        // A client whose "type" property equals 2 skips the reward request entirely.
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type") && (int)PhotonNetwork.LocalPlayer.CustomProperties["type"] == 2)
        {
            return;
        }
        // "C7" is read by unboxing and "p_id" by parsing its string form, so both must be present
        // on this client's room and player.
        int curCID = (int)PhotonNetwork.CurrentRoom.CustomProperties["C7"];
        int curAppUserID = int.Parse(PhotonNetwork.LocalPlayer.CustomProperties["p_id"].ToString());
        
        // The reward response is only logged, and the failure callback does nothing.
        Communication.InfoControl.webAPIServives.GetReward(curCID, curAppUserID, (string response) => 
        {
            Debug.Log(response);
            
        }, (string response) => { });
    }



    [PunRPC]
    public void PositionUpdate(int senderID, Vector3 fromPos, float fromAngle, Vector3 toPos, float toAngle, string sp)
    {
        // Updates from senders without an opponent car are ignored.
        if (GalsaBex_InitialSettingsForLevel.self.opponents.ContainsKey(senderID))
        {
            MultiplayerOpponent op = GalsaBex_InitialSettingsForLevel.self.opponents[senderID].GetComponent<MultiplayerOpponent>();
            // Snaps the car to the move's start pose, then sets the end pose as the target that
            // MultiplayerOpponent.Update eases toward.
            op.UpdatePositionImmediate(fromPos);
            op.UpdateRotationImmediate(fromAngle);
            op.targetPos = toPos;
            op.targetAngle = toAngle;


            // The lap comes from the sender's "lap" property and defaults to 0 when the player or
            // the property is missing.
            int curr_lap = 0;
            Photon.Realtime.Player currentPlayer = multiplayerController.PlayerWithID(senderID);
            if(currentPlayer != null && currentPlayer.CustomProperties.ContainsKey("lap"))
                curr_lap = (int)currentPlayer.CustomProperties["lap"];
            
            try
            {
                // Uses the same node formula as StartRace, but with toPos and the sender's lap;
                // lap 2, maxTileNum 40 and node 5 give 85.
                int intNode = AIController.self.findNodeWithPosition(toPos).Number; //Node where player stopped
                if (intNode <= 0)
                    intNode = GalsaBex_InitialSettingsForLevel.self.track.transform.childCount; 

                int maxTileNum = GalsaBex_GameController.ins.AI.maxTileNum; 
                op.NodeNum = (curr_lap * maxTileNum) + intNode;
            }catch(System.Exception e)
            {
                // A failed lookup leaves the opponent's NodeNum unchanged.
                Debug.Log(e.StackTrace);
            }
        }
    }


    #region _MY_CUSTOM_METHODS

    [PunRPC]
    public void SectorRecordUpdate(int senderID, float sectorRecord, int sectorNumber, int senderColorID = 0)
    {
        Debug.Log("<color=lime>MultiplayerRPC</color>, SectorNumber: " + sectorNumber + ", SectorRecord: " + sectorRecord + ", Color: " + senderColorID);
        // Passes the sector record straight to the level settings handler; senderColorID is 0 when
        // not supplied.
        GalsaBex_InitialSettingsForLevel.self.RPC_Reciver_SectorCall(senderID, sectorRecord, sectorNumber, senderColorID);
    }

    [PunRPC]
    public void OutOfRace(int senderID, string reason)
    {
        // The outOfRace check makes repeated messages for one sender harmless: this handler adds
        // at most one reachOrder entry per sender.
        if (!multiplayerController.outOfRace.ContainsKey(senderID))
        {
            multiplayerController.outOfRace.Add(senderID, reason);
            multiplayerController.reachOrder.Add(senderID);
            if (GalsaBex_InitialSettingsForLevel.self.opponents.ContainsKey(senderID))
            {
                GalsaBex_InitialSettingsForLevel.self.opponents[senderID].SetActive(false);
            }
        }
        
        // Runs on every call, duplicates included, once reachOrder covers all player IDs.
        if (MultiplayerGamePlay.self.reachOrder.Count >= MultiplayerGamePlay.self.playerIDs.Count)
        {
            GalsaBex_GameController.ins.resultsPanel.SetActive(false);
            GalsaBex_GameController.ins.resultsPanel.transform.Find("MainMenu_Btn").gameObject.SetActive(true);
            
            Communication.InfoControl.webAPIServives.SyncMoveHistory(null,null);
          
            GalsaBex_GameController.ins.ShowVictoryPodio();

            if (PhotonNetwork.IsMasterClient)
            {
                int curCID = 0;
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
                curCID = int.Parse(PhotonNetwork.CurrentRoom.CustomProperties["C7"].ToString());


                // If every player left rather than finished, the master cancels the game and then
                // sends GameCancelled to the others. Otherwise it ends the game and sends
                // GameEnded, which also requires curCID above 0.
                if (multiplayerController.AllOutOfRace()){
                    
                    Communication.InfoControl.webAPIServives.CancelGame(curCID, (string responseSuccess) =>
                    {
                       MultiplayerGamePlay.self.photonView.RPC("GameCancelled", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber);
                    }, (string responseFail) =>
                    {

                    });
                }
                else if (curCID > 0)
                    Communication.InfoControl.webAPIServives.EndGame(0, curCID, (int)Communication.GameStatus.GameCompleted, MultiplayerGamePlay.self.winnerID, (string respSuccess) =>
                    {
                        MultiplayerGamePlay.self.photonView.RPC("GameEnded", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber);
                    }, (string respFail) => 
                    {
                        
                    });

            }
        }

        try
        {
            string playerName = multiplayerController.PlayerWithID(senderID).NickName;
            // The popup shows the sender's name followed by the reason string as received.
            Information_PopUp.Instance.ShowMessage(playerName + " " + reason, true);
        }catch(System.Exception e){
            Debug.Log("Msg: " + e.StackTrace);
        }

        // Refreshes the race-complete dialog on every call, after the end check.
        GalsaBex_CarController.ins.UpdateRaceCompleteDialog();
    }

    /// <summary>
    /// <para> Call To Change Weather from Recievers Ends </para>
    /// <para> Sender And this method also receive its self message which trigger the action => Sender End is controlled by Server
    /// => Sender Call the action before send, 
    /// => After Send Sender must wait for Its Own Message to Recive by Turn Controller
    /// Call When Player Slect Card With 'Condition Given' . Select With Strategy Partner Images </para>
    /// </summary>
    /// <param name="senderID"></param>
    /// <param name="gear"></param>
    /// <param name="weather"></param>
    [PunRPC]
    public void UseWeatherStratPart(int senderID, int gear, int weather)
    {
        // Applies the weather change on every receiver, the sender included; senderID is not used.
        GalsaBex_GameController.ins.ChangeWeather(gear, weather);
    }


    /// <summary>
    /// RE Request of players
    /// </summary>
    /// <param name="senderID"></param>
    [PunRPC]
    public void RequestPlayers(int senderID)
    {
        // Replies only to the requester with the current playerIDs, which runs UpdatePlayerIDs on
        // that client; an unknown sender gets no reply.
        Player sender = multiplayerController.PlayerWithID(senderID);
        if (sender != null)
        {
            multiplayerController.photonView.RPC("UpdatePlayerIDs", sender, multiplayerController.playerIDs.ToArray());
        }
    }
    #endregion
}
