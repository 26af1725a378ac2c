// Stands in for the game's web server (stubs/GameServer), not rebuilt: tracks (saved per player and level), multiplayer
// games with their players, status, winner and spectators' bets, rooms reported by their master, and race tickets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class Track
    {
        public int Id, UserId, Level;
        public JArray Tokens;
    }

    public sealed class Game
    {
        public int Id, Level, PlannedPlayers, Type, Status = 1, WinnerId, Result, TournamentId;
        public string Room;
        public readonly List<int> Players = new List<int>();
        public readonly List<int> Spectators = new List<int>();
        public readonly Dictionary<int, int> TimeTrialPositions = new Dictionary<int, int>();
        /// <summary>Spectator id → the player bet on; paid bets are removed.</summary>
        public readonly Dictionary<int, int> Bets = new Dictionary<int, int>();
    }

    public sealed class Room
    {
        public int MasterId, PlayerCount;
        public bool Started, GrandPrix;
    }

    public static partial class Server
    {
        static readonly Dictionary<int, Track> tracks = new Dictionary<int, Track>();
        static readonly Dictionary<int, Game> games = new Dictionary<int, Game>();
        static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        static JObject TrackJson(Track t) => J("track_id", t.Id, "track_tokens", t.Tokens);

        static object WithGame(Request r, Func<Game, object> answer) =>
            games.TryGetValue(r.Int("game_id"), out Game game) ? answer(game) : Error("Unknown game " + r["game_id"]);

        static int TicketCount(User u, int key) => u.Tickets.TryGetValue(key, out int n) ? n : 0;

        static void MapGames()
        {
            On("/save_track", (u, r) =>
            {
                JObject track;
                try { track = JObject.Parse(r["track"]); }
                catch (Exception) { return Error("track is not JSON."); }
                var saved = new Track { Id = tracks.Count + 1, UserId = u.Id, Level = (int)Number(track["level"]), Tokens = track["track_tokens"] as JArray ?? new JArray() };
                tracks[saved.Id] = saved;
                u.MyTracks[saved.Level] = saved.Id;
                return Success("Track saved.", "track_id", saved.Id);
            });
            On("/my_track", (u, r) => u.MyTracks.TryGetValue(r.Int("level"), out int id) ? TrackJson(tracks[id]) : (object)"");
            On("/track", (u, r) => tracks.TryGetValue(r.Int("track_id"), out Track t) ? J("detail", TrackJson(t)) : (object)"");

            On("/master_player", (u, r) =>
            {
                rooms[r["room_name"]] = new Room { MasterId = u.Id, PlayerCount = r.Int("player_count"), Started = r.Int("started") == 1, GrandPrix = r.Int("grand_prix") == 1 };
                return Success("Room " + r["room_name"] + " updated.");
            });
            On("/create_game", (u, r) =>
            {
                var game = new Game { Id = games.Count + 1, Room = r["room_name"], Level = r.Int("level"), PlannedPlayers = r.Int("players"), Type = r.Int("type") };
                games[game.Id] = game;
                return Success("Game created.", "game_id", game.Id);
            });
            On("/add_player", (u, r) => WithGame(r, g =>
            {
                List<int> list = r.Int("player_type") == 2 ? g.Spectators : g.Players;
                list.Remove(u.Id);
                list.Add(u.Id);
                return Success("Added to game " + g.Id + ".", "players", g.Players.Count, "spectators", g.Spectators.Count);
            }));
            On("/game_status", (u, r) => WithGame(r, g => Success("Status " + (g.Status = r.Int("status")) + ".")));
            On("/time_trial_position", (u, r) => WithGame(r, g => Success("Time trial position " + (g.TimeTrialPositions[r.Int("user_id")] = r.Int("tt_pos")) + ".")));
            On("/end_game", (u, r) => WithGame(r, g =>
            {
                g.Status = GameEnded;
                g.WinnerId = r.Int("winner_id");
                g.Result = r.Int("result");
                g.TournamentId = r.Int("tournament_id");
                return Success("Game " + g.Id + " ended.", "winner_id", g.WinnerId);
            }));
            On("/cancel_game", (u, r) => WithGame(r, g =>
            {
                g.Status = GameCancelled;
                foreach (User bettor in g.Bets.Keys.Select(id => UserById(id.ToString(CultureInfo.InvariantCulture))).Where(b => b != null))
                {
                    Credit(bettor, BetStake, "Bet refund, game " + g.Id);
                }
                g.Bets.Clear();
                return Success("Game " + g.Id + " cancelled.");
            }));
            On("/bet", (u, r) => WithGame(r, g =>
            {
                if (g.Status >= GameEnded || g.Bets.ContainsKey(u.Id)) return Error("No bet can be placed on this game now.");
                if (!Charge(u, BetStake, "Bet, game " + g.Id)) return Error("Not enough ChaseCredits.");
                g.Bets[u.Id] = r.Int("bet_player_id");
                g.TimeTrialPositions[r.Int("bet_player_id")] = r.Int("tt_pos");
                return Success("Bet placed.", "total_balance", u.Balance);
            }));
            // A spectator whose player won gets twice the stake, once.
            On("/reward", (u, r) => WithGame(r, g =>
            {
                if (g.Status != GameEnded || !g.Bets.TryGetValue(u.Id, out int chosen) || chosen != g.WinnerId) return Error("No reward for this game.");
                g.Bets.Remove(u.Id);
                Credit(u, 2 * BetStake, "Bet won, game " + g.Id);
                return Success("Bet won.", "reward", 2 * BetStake, "total_balance", u.Balance);
            }));
            // Takes the room's ticket price from every listed player who can pay it.
            On("/tr_balance_deduction", (u, r) =>
            {
                double price = r.Num("ticket");
                var charged = new JArray();
                var refused = new JArray();
                foreach (string id in r["user_ids"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    User player = UserById(id);
                    (player != null && Charge(player, price, "Race ticket") ? charged : refused).Add(id.Trim());
                }
                return Success(charged.Count + " charged.", "charged", charged, "refused", refused);
            });

            // Event tickets are counted per event id; a spectator ticket (type given) counts under 0.
            On("/buy_ticket", (u, r) =>
            {
                bool spectator = r.Has("type");
                int key = spectator ? SpectatorTickets : r.Int("event_id");
                if (!Charge(u, spectator ? SpectatorTicketPrice : TicketPrice, spectator ? "Spectator ticket" : "Ticket, event " + key)) return Merge(Error("Not enough ChaseCredits."), J("remaining_balance", u.Balance));
                u.Tickets[key] = TicketCount(u, key) + 1;
                if (!spectator) u.EventHeats[key] = Math.Max(1, r.Int("sub_level"));
                return Success("Ticket bought.", "tickets", u.Tickets[key], "remaining_balance", u.Balance);
            });
            On("/rebuy_ticket", (u, r) =>
            {
                int eventId = r.Int("event_id"), heat = Math.Max(1, r.Int("heat"));
                if (!Charge(u, heat * TicketPrice, "Rejoin heat " + heat + ", event " + eventId)) return Merge(Error("Not enough ChaseCredits."), J("remaining_balance", u.Balance));
                u.Tickets[eventId] = TicketCount(u, eventId) + 1;
                u.EventHeats[eventId] = heat;
                return Success("Rejoined at heat " + heat + ".", "remaining_balance", u.Balance, "tickets", u.Tickets[eventId]);
            });
            On("/available_tickets", (u, r) =>
            {
                int count = TicketCount(u, r.Int("event_id"));
                return J("status", count > 0 ? "success" : "error", "tickets", count, "message", count > 0 ? count + " tickets." : "No tickets.");
            });
            // A spectator may join once the room's master has reported it started.
            On("/spectator_update", (u, r) =>
            {
                User spectator = tokens.TryGetValue(r["user_token"], out User s) ? s : u;
                if (!rooms.TryGetValue(r["room_name"], out Room room)) return Error("Room " + r["room_name"] + " is not open.");
                int tickets = TicketCount(spectator, SpectatorTickets) + TicketCount(spectator, GpSpectatorTickets);
                return J("status", "success", "room_name", r["room_name"], "player_index_no", room.PlayerCount,
                    "allow_spectator", room.Started ? 1 : 0, "ticket", tickets);
            });
        }
    }
}
