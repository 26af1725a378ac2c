// Stands in for Photon PUN 2's PhotonNetwork (in-process, one local client): the rooms live in this process, the local player
// is the master client, and every server answer reaches the MonoBehaviourPunCallbacks on the next frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        private static readonly List<Room> rooms = new List<Room>();
        private static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        private static List<(Action answer, long sent)> pending = new List<(Action, long)>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static PhotonPump pump;
        private static int ping;
        private static bool inLobby;

        public static string GameVersion { get; set; }
        public static Player LocalPlayer { get; } = new Player();
        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
        public static TypedLobby CurrentLobby { get; private set; } = TypedLobby.Default;
        public static Room CurrentRoom { get; private set; }

        public static bool IsConnected => NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected && NetworkClientState != ClientState.ConnectingToMasterServer;
        public static bool IsConnectedAndReady => NetworkClientState == ClientState.ConnectedToMasterServer || NetworkClientState == ClientState.JoinedLobby || NetworkClientState == ClientState.Joined;
        public static bool InLobby => NetworkClientState == ClientState.JoinedLobby;
        public static bool InRoom => NetworkClientState == ClientState.Joined;
        public static bool IsMasterClient => InRoom && LocalPlayer.IsMasterClient;
        public static Player MasterClient => CurrentRoom != null && CurrentRoom.Players.TryGetValue(CurrentRoom.MasterClientId, out Player master) ? master : null;
        public static Player[] PlayerList => CurrentRoom?.Players.Values.ToArray() ?? new Player[0];
        public static Player[] PlayerListOthers => PlayerList.Where(p => p != LocalPlayer).ToArray();

        /// <summary>
        /// Unlike PUN, which reports the round trip to the server, this gives the milliseconds that
        /// the last dispatched answer waited in the queue, which is about one frame.
        /// </summary>
        public static int GetPing() => ping;

        /// <summary>
        /// No server settings or app id are read here: the call fails only when the client is not
        /// disconnected, and otherwise it always connects on the next frame, where PUN's real
        /// connection can fail.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            if (NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected)
            {
                UnityEngine.Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + NetworkClientState);
                return false;
            }
            NetworkClientState = ClientState.ConnectingToMasterServer;
            Answer(() =>
            {
                NetworkClientState = ClientState.ConnectedToMasterServer;
                Raise(t => t.OnConnected());
                Raise(t => t.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (NetworkClientState == ClientState.PeerCreated || NetworkClientState == ClientState.Disconnected)
            {
                return;
            }
            NetworkClientState = ClientState.Disconnecting;
            Answer(() =>
            {
                bool wasInRoom = CurrentRoom != null;
                ExitRoom();
                inLobby = false;
                NetworkClientState = ClientState.Disconnected;
                if (wasInRoom)
                {
                    Raise(t => t.OnLeftRoom());
                }
                Raise(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        public static bool JoinLobby() => JoinLobby(null);

        public static bool JoinLobby(TypedLobby typedLobby)
        {
            if (!OnMaster("JoinLobby"))
            {
                return false;
            }
            NetworkClientState = ClientState.JoiningLobby;
            Answer(() =>
            {
                CurrentLobby = typedLobby ?? TypedLobby.Default;
                inLobby = true;
                NetworkClientState = ClientState.JoinedLobby;
                Raise(t => t.OnJoinedLobby());
                SendRoomList(CurrentLobby, null);
            });
            return true;
        }

        public static bool GetCustomRoomList(TypedLobby typedLobby, string sqlLobbyFilter)
        {
            if (!OnMaster("GetCustomRoomList"))
            {
                return false;
            }
            Answer(() => SendRoomList(typedLobby ?? TypedLobby.Default, sqlLobbyFilter));
            return true;
        }

        /// <summary>
        /// expectedUsers is ignored here, as it is in JoinRoom, JoinOrCreateRoom and
        /// JoinRandomRoom, while PUN reserves room slots for those user ids.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            return RoomOperation("CreateRoom", () =>
            {
                if (Find(roomName) != null)
                {
                    Failed(t => t.OnCreateRoomFailed(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."));
                    return;
                }
                Enter(Create(roomName, roomOptions, typedLobby));
            });
        }

        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            return RoomOperation("JoinRoom", () =>
            {
                Room room = Find(roomName);
                if (CanJoin(room, out short code, out string message))
                {
                    Enter(room);
                }
                else
                {
                    Failed(t => t.OnJoinRoomFailed(code, message));
                }
            });
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            return RoomOperation("JoinOrCreateRoom", () =>
            {
                Room room = Find(roomName);
                if (room == null)
                {
                    Enter(Create(roomName, roomOptions, typedLobby));
                }
                else if (CanJoin(room, out short code, out string message))
                {
                    Enter(room);
                }
                else
                {
                    Failed(t => t.OnJoinRoomFailed(code, message));
                }
            });
        }

        public static bool JoinRandomRoom() => JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, null, null);

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
        {
            return RoomOperation("JoinRandomRoom", () =>
            {
                TypedLobby lobby = typedLobby ?? (inLobby ? CurrentLobby : TypedLobby.Default);
                Room match;
                try
                {
                    match = rooms.Where(r => r.Lobby.Same(lobby) && r.IsVisible && CanJoin(r, out _, out _)
                            && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                            && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(e => SameValue(r.LobbyView()[e.Key], e.Value)))
                            && (lobby.Type != LobbyType.SqlLobby || SqlFilter.Matches(sqlLobbyFilter, r.LobbyView())))
                        .OrderBy(r => r.Created).FirstOrDefault();
                }
                catch (FormatException e)
                {
                    Failed(t => t.OnJoinRandomFailed(-2, e.Message));
                    return;
                }
                if (match == null)
                {
                    Failed(t => t.OnJoinRandomFailed(32760, "No match found"));
                }
                else
                {
                    Enter(match);
                }
            });
        }

        /// <summary>
        /// becomeInactive is ignored and the local player is always removed from the room, while
        /// PUN can keep the player as an inactive actor in a room that has a player TTL.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!InRoom)
            {
                UnityEngine.Debug.LogWarning("PhotonNetwork.LeaveRoom() failed. Not in a room. Current state: " + NetworkClientState);
                return false;
            }
            NetworkClientState = ClientState.Leaving;
            Answer(() =>
            {
                ExitRoom();
                NetworkClientState = ClientState.ConnectingToMasterServer;
                Raise(t => t.OnLeftRoom());
                Answer(() =>
                {
                    NetworkClientState = ClientState.ConnectedToMasterServer;
                    Raise(t => t.OnConnectedToMaster());
                });
            });
            return true;
        }

        /// <summary>
        /// Only this client changes scene, at once through LoadScene, while PUN loads
        /// asynchronously and, with AutomaticallySyncScene, makes the other clients follow.
        /// </summary>
        public static void LoadLevel(int levelNumber) => UnityEngine.SceneManagement.SceneManager.LoadScene(levelNumber);

        internal static void AddCallbackTarget(MonoBehaviourPunCallbacks target)
        {
            if (!targets.Contains(target))
            {
                targets.Add(target);
            }
        }

        internal static void RemoveCallbackTarget(MonoBehaviourPunCallbacks target) => targets.Remove(target);

        internal static void RoomPropertiesChanged(Room room, Hashtable changed)
        {
            Answer(() =>
            {
                if (CurrentRoom == room)
                {
                    Raise(t => t.OnRoomPropertiesUpdate(changed));
                }
            });
        }

        internal static void Answer(Action answer)
        {
            if (pump == null)
            {
                var host = new GameObject("PhotonMono");
                UnityEngine.Object.DontDestroyOnLoad(host);
                pump = host.AddComponent<PhotonPump>();
            }
            pending.Add((answer, clock.ElapsedMilliseconds));
        }

        internal static void DispatchAnswers()
        {
            var due = pending;
            pending = new List<(Action, long)>();
            foreach (var (answer, sent) in due)
            {
                ping = (int)(clock.ElapsedMilliseconds - sent);
                answer();
            }
        }

        private static bool OnMaster(string operation)
        {
            if (NetworkClientState == ClientState.ConnectedToMasterServer || NetworkClientState == ClientState.JoinedLobby)
            {
                return true;
            }
            UnityEngine.Debug.LogError(operation + " failed. Client is not on the master server or not yet ready to call operations. Current state: " + NetworkClientState);
            return false;
        }

        private static bool RoomOperation(string operation, Action answer)
        {
            if (!OnMaster(operation))
            {
                return false;
            }
            NetworkClientState = ClientState.Joining;
            Answer(answer);
            return true;
        }

        private static void Failed(Action<MonoBehaviourPunCallbacks> callback)
        {
            NetworkClientState = inLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMasterServer;
            Raise(callback);
        }

        private static Room Find(string roomName) => rooms.FirstOrDefault(r => r.Name == roomName);

        private static Room Create(string roomName, RoomOptions options, TypedLobby typedLobby)
        {
            var room = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, options ?? new RoomOptions(),
                typedLobby ?? (inLobby ? CurrentLobby : TypedLobby.Default), clock.ElapsedTicks);
            rooms.Add(room);
            return room;
        }

        private static bool CanJoin(Room room, out short code, out string message)
        {
            (code, message) = room == null ? (ErrorCode.GameDoesNotExist, "Game does not exist")
                : !room.IsOpen ? (ErrorCode.GameClosed, "Game closed")
                : room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers ? (ErrorCode.GameFull, "Game full")
                : ((short)0, null);
            return code == 0;
        }

        private static void Enter(Room room)
        {
            inLobby = false;
            LocalPlayer.ActorNumber = ++room.LastActor;
            room.Players.Add(LocalPlayer.ActorNumber, LocalPlayer);
            if (room.Players.Count == 1)
            {
                room.MasterClientId = LocalPlayer.ActorNumber;
            }
            LocalPlayer.Room = room;
            CurrentRoom = room;
            NetworkClientState = ClientState.Joined;
            Raise(t => t.OnJoinedRoom());
        }

        private static void ExitRoom()
        {
            if (CurrentRoom == null)
            {
                return;
            }
            CurrentRoom.Players.Remove(LocalPlayer.ActorNumber);
            if (CurrentRoom.MasterClientId == LocalPlayer.ActorNumber)
            {
                CurrentRoom.MasterClientId = CurrentRoom.Players.Keys.FirstOrDefault();
            }
            LocalPlayer.Room = null;
            LocalPlayer.ActorNumber = -1;
            CurrentRoom = null;
        }

        private static void SendRoomList(TypedLobby lobby, string sqlLobbyFilter)
        {
            List<RoomInfo> list;
            try
            {
                list = rooms.Where(r => r.Lobby.Same(lobby) && r.IsVisible && SqlFilter.Matches(sqlLobbyFilter, r.LobbyView())).Select(r => r.Snapshot()).ToList();
            }
            catch (FormatException e)
            {
                UnityEngine.Debug.LogError("GetCustomRoomList failed: " + e.Message);
                return;
            }
            // Each update carries every visible matching room, not only the rooms that changed as
            // PUN's OnRoomListUpdate does, and no entry ever has RemovedFromList set.
            Raise(t => t.OnRoomListUpdate(new List<RoomInfo>(list)));
        }

        private static bool SameValue(object a, object b)
        {
            if (Equals(a, b))
            {
                return true;
            }
            bool numeric(object v) => v != null && Type.GetTypeCode(v.GetType()) >= TypeCode.SByte && Type.GetTypeCode(v.GetType()) <= TypeCode.Decimal;
            return numeric(a) && numeric(b) && Convert.ToDecimal(a) == Convert.ToDecimal(b);
        }

        private static void Raise(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (var target in targets.ToArray())
            {
                if (!targets.Contains(target) || !target)
                {
                    continue;
                }
                try
                {
                    callback(target);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    internal class PhotonPump : MonoBehaviour
    {
        private void Update() => PhotonNetwork.DispatchAnswers();
    }
}
