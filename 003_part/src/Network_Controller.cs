/*
 * Drives a Photon PUN connection flow from UI buttons and writes each step to an on-screen log
 * text and the Unity console. Connect_Btn starts the connection. Joining the lobby empties the
 * room cache, hides the connect button and shows the lobby panel. Room list updates are merged
 * into a local cache keyed by room name. After each update the cache is reported, or a fixed-name
 * room is created when it is empty.
 */
using static Communication;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.Button;

public class Network_Controller : MonoBehaviourPunCallbacks
{
    public GameObject GO_Logger;
    /// <summary>
    /// Starts false, so the first Show_Hide_Btn press hides the log body.
    /// </summary>
    bool IsShowing = false;

    public Text LogTxt;
    public GameObject Connect_BTN;
    public GameObject InLobby_Panel;

    /// <summary>
    /// Holds at most one entry per room name, rebuilt from incremental updates and cleared on
    /// disconnect and on joining a lobby.
    /// </summary>
    List<RoomInfo> roomInfos = new List<RoomInfo>();


    void Start()
    {
        Connect_BTN.SetActive(true);
        InLobby_Panel.SetActive(false);
    }

    public void Clear_Btn()
    {
        LogTxt.text = "";
    }

    public void Show_Hide_Btn()
    {
        // The current flag is applied before it flips, so the button label always names the action
        // the next press will take.
        GO_Logger.transform.GetChild(0).gameObject.SetActive(IsShowing);

        if (IsShowing == false)
        {
            GO_Logger.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = "Show";
            IsShowing = true;
        }
        else
        {
            GO_Logger.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = "Hide";
            IsShowing = false;
        }
    }

    void loging(string txt)
    {
        Debug.Log(txt);
        // Each message is preceded by a newline, so after Clear_Btn the log starts with an empty
        // line.
        LogTxt.text += "\n" + txt;
    }


    public void Connect_Btn()
    {
        PhotonNetwork.ConnectUsingSettings();
        PhotonNetwork.GameVersion = InfoControl.buildVersion;
        // Logged right after the connect call, before any connection callback has run.
        loging(PhotonNetwork.NetworkClientState.ToString());
    }

    void OnConnectedToPhoton()
    {
        loging("You'r Conected :)");
        PhotonNetwork.JoinLobby();
    }

    void OnDisconnectedFromPhoton()
    {
        loging("You'r NOT Conected :)");
    }

    void OnConnectionFail(DisconnectCause cause)
    {

    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        foreach (RoomInfo room in roomList)
        {
            // Removing by name first replaces a changed room instead of duplicating it; rooms
            // flagged RemovedFromList stay removed.
            roomInfos.RemoveAll(r => r.Name == room.Name);
            if (!room.RemovedFromList)
            {
                roomInfos.Add(room);
            }
        }
        // Runs on every update, so an empty cache makes this client try to create a room.
        Check_Room_Btn();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        roomInfos.Clear();
    }

    public override void OnJoinedLobby()
    {
        loging("In Lobby :)");
        roomInfos.Clear();
        Connect_BTN.SetActive(false);
        InLobby_Panel.SetActive(true);
    }

    public void Check_Room_Btn()
    {
        loging("Checking for Rooms !");
        bool InLobby = PhotonNetwork.InLobby;
        if (roomInfos.Count > 0)
        {
            foreach (RoomInfo room in roomInfos)
            {
                loging("Found Room: " + room);
            }

        }
        else
        {
            loging("No Rooms available at this time");
            // Any client finding no rooms creates one, all under the same name.
            CreateRoom();
        }
    }

    //Create ROOM
    public void CreateRoom()
    {
        RoomOptions pram = new RoomOptions();
        pram.IsVisible = true;
        // Allows up to six players in a visible room in the default lobby.
        pram.MaxPlayers = 6;
        PhotonNetwork.CreateRoom("TeamCup", pram, TypedLobby.Default);
    }


    public override void OnJoinedRoom()//Successfully joined room
    {
        loging("Room Joined: " + PhotonNetwork.CurrentRoom.Name);

        int playerCount = PhotonNetwork.CurrentRoom.PlayerCount;

        foreach (Player player in PhotonNetwork.PlayerListOthers)
        {
        }


    }

    public override void OnLeftLobby()//When Left from lobby
    {
        loging("Left from lobby");
    }

    public override void OnLeftRoom()//When left from Room
    {
        loging("Left from room");
    }

    void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        loging("Unable to create Room!");
    }

    void OnPhotonJoinRoomFailed(object[] codeAndMsg) // called after failing to join a room
    {
        loging("Error joining room!");
    }

    void OnPhotonPlayerConnected(Player otherPlayer)
    {
        loging(otherPlayer.NickName + " Joined");
    }

    void OnPhotonPlayerDisconnected(Player otherPlayer)
    {
        loging(otherPlayer.NickName + " Left");
    }





}
