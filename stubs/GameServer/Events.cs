// Stands in for the game's web server (stubs/GameServer), not rebuilt: race events and the GP event (tournaments, their
// rooms/heats, room tickets, results, winners' coupons and spectator tickets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class RaceEvent
    {
        public int Id, Level;
        public string Title, Location;
        public DateTime Start, End;
        public int[] Prizes;
    }

    public sealed class Tournament
    {
        public int Id, Format;
        public string Title, Description;
        public DateTime Start, End;
        /// <summary>Heat name → prizes of places 1–3.</summary>
        public Dictionary<string, int[]> Prizes;
    }

    public sealed class GpRoom
    {
        public int Id, TournamentId, Level, Capacity = 6, LiveStatus;
        public string Title, Message;
        public DateTime Start;
        public int[] Prizes;
        public readonly Dictionary<string, int> Tickets = new Dictionary<string, int>();
        public readonly Dictionary<int, int> Positions = new Dictionary<int, int>();
        public readonly HashSet<int> Spectators = new HashSet<int>();
        public readonly HashSet<int> CouponsGiven = new HashSet<int>();
    }

    public static partial class Server
    {
        static readonly List<RaceEvent> raceEvents = new List<RaceEvent>();
        static readonly List<Tournament> tournaments = new List<Tournament>();
        static readonly List<GpRoom> gpRooms = new List<GpRoom>();

        static readonly string[] formatNames = { "", "Qualification, Semi, Final", "Qualification, Semi, Final", "Qualification, 1/4 Final, Semi Final, Final", "Qualification, 1/8, 1/4 Final, Semi Final, Final" };

        static string FormatName(int tournamentId) => formatNames[tournaments.FirstOrDefault(t => t.Id == tournamentId)?.Format ?? 0];

        static object WithRoom(Request r, Func<GpRoom, object> answer)
        {
            GpRoom room = gpRooms.FirstOrDefault(g => g.Id == r.Int("room_id"));
            return room == null ? Error("Unknown room " + r["room_id"]) : answer(room);
        }

        static void MapEvents()
        {
            Open("/upcoming_events", r => new JArray(raceEvents.Select(e =>
            {
                string canJoin = r.User == null ? "Sign in" : e.End < DateTime.UtcNow ? "Closed" : e.Level > 1 && !r.User.RaceLicence ? "Licence" : "yes";
                return J("id", e.Id, "level", e.Level, "title", e.Title, "location", e.Location, "start_date", Date(e.Start), "start_time", Time(e.Start),
                    "end_date", Date(e.End), "1st_prize", e.Prizes[0], "2nd_prize", e.Prizes[1], "3rd_prize", e.Prizes[2], "can_join", canJoin,
                    "message", canJoin == "yes" ? "Open until " + Date(e.End) : canJoin == "Licence" ? "This event needs a race licence." : canJoin);
            })));

            On("/gpe_tournaments", (u, r) => Success(tournaments.Count + " tournaments.", "data", new JArray(tournaments.Select(t =>
                J("tournament_id", t.Id, "format_id", t.Format, "tournament_title", t.Title, "format", formatNames[t.Format], "tournament_description", t.Description,
                    "start_date", Date(t.Start), "start_time", Time(t.Start), "end_date", Date(t.End),
                    "prizes", new JArray(JObject.FromObject(t.Prizes.ToDictionary(p => p.Key, p => string.Join(",", p.Value)))))))));
            On("/gpe_rooms", (u, r) => Success("Rooms.", "data", new JArray(gpRooms.Where(g => g.TournamentId == r.Int("tournament_id")).Select(g =>
                J("id", g.Id, "level", g.Level, "title", g.Title, "message", g.Message, "tickets", string.Join(",", g.Tickets.Keys),
                    "1st_prize", g.Prizes[0], "2nd_prize", g.Prizes[1], "3rd_prize", g.Prizes[2], "live_status", g.LiveStatus,
                    "start_time", Time(g.Start), "start_date", Date(g.Start))))));
            On("/gpe_next_room_time", (u, r) => Success("Next rooms.", "data", new JArray(gpRooms
                .Where(g => g.TournamentId == r.Int("tournament_id") && g.Start > DateTime.UtcNow)
                .GroupBy(g => g.Level).Select(l => l.OrderBy(g => g.Start).First()).OrderBy(g => g.Level)
                .Select(g => J("level", g.Level, "start_date", Stamp(g.Start))))));
            On("/gpe_room_status", (u, r) => WithRoom(r, g =>
            {
                g.LiveStatus = r.Int("status");
                return Success("Room " + g.Id + " status " + g.LiveStatus + ".");
            }));

            // Rooms that have not started yet, with the tickets still for sale.
            On("/gpe_tickets", (u, r) => Success("Tickets.", "data", new JArray(gpRooms.Where(g => g.Start > DateTime.UtcNow).Select(g =>
                J("format_name", FormatName(g.TournamentId), "room_title", g.Title, "first_price", g.Prizes[0], "second_price", g.Prizes[1], "third_price", g.Prizes[2],
                    "total_tickets", g.Capacity - g.Tickets.Count, "room_id", g.Id, "end_date", Date(g.Start)))))); 
            // The shops name the price they sell at; it is taken from the balance.
            On("/gpe_buy_ticket", (u, r) => WithRoom(r, g =>
            {
                if (g.Tickets.Count >= g.Capacity || g.Start <= DateTime.UtcNow) return Error("No tickets left for " + g.Title + ".");
                if (!Charge(u, r.Num("price"), "GP ticket " + g.Title)) return Error("Not enough ChaseCredits.");
                string code = Code("GP" + g.Id);
                g.Tickets[code] = u.Id;
                return Success("Ticket bought for " + g.Title + ".", "data", new JArray(code, g.Title, FormatName(g.TournamentId)), "total_balance", u.Balance);
            }));
            // Places 1–3 win the room's prize, once.
            On("/gpe_race_complete", (u, r) => WithRoom(r, g =>
            {
                int position = r.Int("position");
                bool first = !g.Positions.ContainsKey(u.Id);
                g.Positions[u.Id] = position;
                if (first && position >= 1 && position <= 3) Credit(u, g.Prizes[position - 1], "GP prize, place " + position + " in " + g.Title);
                return Success("Place " + position + " recorded.", "total_balance", u.Balance);
            }));
            On("/gpe_coupon_winner", (u, r) => WithRoom(r, g =>
            {
                int position = r.Int("position");
                if (position < 1 || position > 3 || !g.CouponsGiven.Add(u.Id)) return Error("No coupon for this result.");
                Coupon coupon = NewCoupon(u, new[] { 40, 30, 20 }[position - 1]);
                string title = tournaments.FirstOrDefault(t => t.Id == g.TournamentId)?.Title ?? "";
                return Success("Coupon won.", "data", new JArray(J("position", position, "tournamnet", title, "room_title", g.Title, "coupon_position", coupon.Code)));
            }));
            // buy 0 checks (status "error" when the player already has one), buy 1 buys.
            On("/gpe_spectator_ticket", (u, r) => WithRoom(r, g =>
            {
                if (g.Spectators.Contains(u.Id)) return Merge(Error("You already have a spectator ticket for " + g.Title + "."), J("availableBalance", Math.Floor(u.Balance)));
                if (r.Int("buy") == 1)
                {
                    if (!Charge(u, SpectatorTicketPrice, "GP spectator ticket " + g.Title)) return Merge(Error("Not enough ChaseCredits."), J("availableBalance", Math.Floor(u.Balance)));
                    g.Spectators.Add(u.Id);
                    u.Tickets[GpSpectatorTickets] = TicketCount(u, GpSpectatorTickets) + 1;
                }
                return Success(r.Int("buy") == 1 ? "Spectator ticket bought." : "A spectator ticket costs " + SpectatorTicketPrice + ".",
                    "availableBalance", Math.Floor(u.Balance), "price", SpectatorTicketPrice);
            }));
        }
    }
}
