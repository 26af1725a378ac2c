/*
 * Finds or creates a Photon multiplayer room of up to four players. Start connects with the
 * project settings, and OnConnectedToMaster then joins the lobby. Lobby room-list updates are
 * merged into a cached list, which is cleared on joining or leaving the lobby and on disconnect.
 * MultiplayerGameFindMatch joins the fullest cached room, otherwise tries a random join. If the
 * random join fails, it creates a room, and once inside, the player count is shown on screen.
 */
using ExitGames.Client.Photon;
using Photon.Chat;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class FindMatch : MonoBehaviourPunCallbacks
{
    public Text text;
    int bet = 100;
    private RoomOptions room;

    /// <summary>
    /// Filled only by OnRoomListUpdate deltas, so it reflects only the current lobby session.
    /// </summary>
    List<RoomInfo> roomInfos = new List<RoomInfo>();
    void Start()
    {
        room = new RoomOptions()
        {
            MaxPlayers = 4,
            IsOpen = true,
            IsVisible = true,
        };
        Debug.Log("connecting...");

        PhotonNetwork.ConnectUsingSettings();

        PhotonNetwork.GameVersion = Communication.InfoControl.buildVersion;

        if (PhotonNetwork.IsConnectedAndReady)
        {
            Debug.Log("connected");
        }

    }

    public override void OnConnectedToMaster()
    {
        PhotonNetwork.JoinLobby();
    }

    public override void OnJoinedLobby()
    {
        Debug.Log("Lobby joined");
        roomInfos.Clear();
    }
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        foreach (RoomInfo info in roomList)
        {
            // Each entry replaces any cached room of the same name, and entries flagged
            // RemovedFromList are dropped without being re-added.
            roomInfos.RemoveAll(r => r.Name == info.Name);
            if (!info.RemovedFromList)
            {
                roomInfos.Add(info);
            }
        }
        }

    public override void OnLeftLobby()
    {
        roomInfos.Clear();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        roomInfos.Clear();
    }

    public void MultiplayerGameFindMatch()
    {
        bool found = false;
        // x runs 3, 2, 1, so a room with 3 players is joined before one with 2 or 1; rooms with 0
        // players, or 4 or more, are never picked here.
        for (int x = 3; x > 0; x--)
        {
            foreach (RoomInfo info in roomInfos)
            {
                Debug.Log(info.Name);
                Debug.Log(info.PlayerCount);
                Debug.Log(info.MaxPlayers);
                Debug.Log("bet: " + info.CustomProperties["bet"]);
                if (info.PlayerCount == x)
                {
                    
                    PhotonNetwork.JoinRoom(info.Name);
                    Debug.Log("joining" + info.Name);
                    found = true;
                    // This break leaves only the foreach; the found flag stops the outer loop so
                    // just one JoinRoom is sent.
                    break;
                }
            }
            if (found)
            {
                break;
            }
        }
        if (!found)
        {
            PhotonNetwork.JoinRandomRoom();
        }
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        OnPhotonRandomJoinFailed();
    }

    void OnPhotonRandomJoinFailed()
    {
        Debug.Log("finding failed");
        // The name is fixed, so a second client creating at once gets GameIdAlreadyExists, which
        // OnCreateRoomFailed handles.
        PhotonNetwork.CreateRoom("room2", room, TypedLobby.Default);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("create failed: " + message);
        if (returnCode == ErrorCode.GameIdAlreadyExists)
        {
            // Let the server pick a unique room name.
            PhotonNetwork.CreateRoom(null, room, TypedLobby.Default);
        }
    }
    public override void OnJoinedRoom()
    {
        Debug.Log("room joined");
        // Shows the count at join time only; this class never refreshes it.
        text.text = PhotonNetwork.PlayerList.Length.ToString();
        
    }

    public void getRoomsList()
    {
        foreach (RoomInfo info in roomInfos)
        {
            Debug.Log(info.Name);
            Debug.Log(info.PlayerCount);
            Debug.Log(info.MaxPlayers);
        }
    }

}
