// Stands in for Photon PUN 2's Photon.Realtime (in-process, one local client): players, rooms, room options, lobbies.
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    public enum LobbyType { Default, SqlLobby }

    public enum MatchmakingMode { FillRoom }

    public enum DisconnectCause { DisconnectByClientLogic }

    public enum ClientState { PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, JoiningLobby, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }

    public static class Extensions
    {
        public static string ToStringFull<T>(this List<T> list) => "{" + string.Join(", ", list) + "}";
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby("", LobbyType.Default);

        public TypedLobby(string name, LobbyType lobbyType)
        {
            Name = name ?? "";
            Type = lobbyType;
        }

        public string Name { get; }
        public LobbyType Type { get; }

        internal bool Same(TypedLobby other) => other != null && other.Name == Name && other.Type == Type;
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class Player
    {
        public string NickName;
        public int ActorNumber { get; internal set; } = -1;
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsMasterClient => Room != null && Room.MasterClientId == ActorNumber;
        internal Room Room;

        /// <summary>
        /// Only the local table is updated and no callback follows, while PUN also raises
        /// OnPlayerPropertiesUpdate.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            Room.Merge(CustomProperties, propertiesToSet);
            return true;
        }
    }

    /// <summary>The operation codes a failed room operation reports.</summary>
    public static class ErrorCode
    {
        public const short GameDoesNotExist = 32758;
        public const short GameClosed = 32764;
        public const short GameFull = 32765;
        public const short GameIdAlreadyExists = 32766;
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public byte MaxPlayers { get; internal set; }
        public byte PlayerCount { get; internal set; }
        public bool IsOpen { get; internal set; }
        public bool IsVisible { get; internal set; }
        public bool RemovedFromList { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        public override string ToString() => $"Room: '{Name}' {(IsVisible ? "visible" : "hidden")},{(IsOpen ? "open" : "closed")} {PlayerCount}/{MaxPlayers} players.";
    }

    public class Room : RoomInfo
    {
        internal readonly TypedLobby Lobby;
        internal readonly string[] LobbyProperties;
        internal readonly SortedDictionary<int, Player> Players = new SortedDictionary<int, Player>();
        internal readonly long Created;
        internal int MasterClientId;
        internal int LastActor;

        internal Room(string name, RoomOptions options, TypedLobby lobby, long created)
        {
            Name = name;
            Lobby = lobby;
            Created = created;
            MaxPlayers = options.MaxPlayers;
            base.IsOpen = options.IsOpen;
            base.IsVisible = options.IsVisible;
            LobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0];
            if (options.CustomRoomProperties != null)
            {
                Merge(CustomProperties, options.CustomRoomProperties);
            }
        }

        public new byte PlayerCount => (byte)Players.Count;
        public new bool IsOpen { get => base.IsOpen; set => base.IsOpen = value; }
        public new bool IsVisible { get => base.IsVisible; set => base.IsVisible = value; }

        /// <summary>
        /// The values are merged at once and OnRoomPropertiesUpdate follows on the next frame,
        /// while PUN applies them locally only when the server's change event arrives.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            var changed = new Hashtable();
            foreach (var entry in propertiesToSet)
            {
                changed[entry.Key] = entry.Value;
            }
            Merge(CustomProperties, changed);
            Photon.Pun.PhotonNetwork.RoomPropertiesChanged(this, changed);
            return true;
        }

        internal Hashtable LobbyView()
        {
            var view = new Hashtable();
            foreach (string key in LobbyProperties.Where(CustomProperties.ContainsKey))
            {
                view[key] = CustomProperties[key];
            }
            return view;
        }

        public override string ToString() => Snapshot().ToString();

        internal RoomInfo Snapshot() => new RoomInfo { Name = Name, MaxPlayers = MaxPlayers, PlayerCount = PlayerCount, IsOpen = IsOpen, IsVisible = IsVisible, CustomProperties = LobbyView() };

        internal static void Merge(Hashtable target, Hashtable source)
        {
            foreach (var entry in source.ToList())
            {
                if (entry.Value == null)
                {
                    target.Remove(entry.Key);
                }
                else
                {
                    target[entry.Key] = entry.Value;
                }
            }
        }
    }
}
