// Stands in for the game's web server (stubs/GameServer), not rebuilt: accounts, sign-in tokens, balances and their
// transactions, and the race results /sync reports, with everything computed from them (stats, level locks, hall of fame).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class User
    {
        public int Id;
        public string Name, Email, Password, Country, Zip;
        public double Balance = Server.StartingBalance;
        public bool RaceLicence, GpLicence, SponsorCoupon;
        public int TeamShares;
        public readonly Dictionary<string, int> Parts = Server.PartPrices.Keys.ToDictionary(k => k, k => 0);
        public readonly List<Transaction> Transactions = new List<Transaction>();
        public readonly List<Race> Races = new List<Race>();
        public readonly Dictionary<string, string> MoveHistory = new Dictionary<string, string>();
        public readonly Dictionary<int, int> MyTracks = new Dictionary<int, int>();
        public readonly Dictionary<int, int> Tickets = new Dictionary<int, int>();
        public readonly Dictionary<int, int> EventHeats = new Dictionary<int, int>();
        public readonly HashSet<string> DailyRewards = new HashSet<string>();
    }

    public sealed class Transaction
    {
        public DateTime At = DateTime.UtcNow;
        public string Description;
        public double Income, Consume;
    }

    /// <summary>One race as /sync reports it: the latest stats snapshot (the game sends the whole race so far after every lap).</summary>
    public sealed class Race
    {
        public int Level, Heat;
        public JObject Stats;
        public DateTime At;
        public bool RobotWon;
        public int Position => (int)Server.Number(Stats["lap_position"]);
        public bool Lost => RobotWon || Position > 1;
        public double Rewards => (Stats["rewards"] as JArray ?? new JArray()).Sum(r => Server.Number(r["Value"]));
        public double LevelReward => Server.Number(Stats["on_complete_level_reward"]);
        public IEnumerable<JProperty> LapValues => (Stats["lapInfo"] as JObject ?? new JObject()).Properties().SelectMany(lap => (lap.Value as JObject ?? new JObject()).Properties());
        public double LapSum(string key) => LapValues.Where(p => p.Name == key).Sum(p => Server.Number(p.Value));
        public double LapMax(string key) => LapValues.Where(p => p.Name == key).Select(p => Server.Number(p.Value)).DefaultIfEmpty(0).Max();
    }

    public static partial class Server
    {
        static readonly List<User> users = new List<User>();
        static readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
        static readonly List<string[]> invitations = new List<string[]>();
        static int lastUserId;

        public static double Number(JToken token) =>
            token != null && double.TryParse(token.ToString().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        public static bool Charge(User user, double amount, string description)
        {
            if (amount > user.Balance) return false;
            user.Balance -= amount;
            user.Transactions.Add(new Transaction { Description = description, Consume = amount });
            return true;
        }

        public static void Credit(User user, double amount, string description)
        {
            user.Balance += amount;
            user.Transactions.Add(new Transaction { Description = description, Income = amount });
        }

        static User UserById(string id) => users.FirstOrDefault(u => u.Id.ToString(CultureInfo.InvariantCulture) == id.Trim());

        static JObject SignIn(User user)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return J("status", "success", "message", "Signed in.", "user_id", user.Id.ToString(CultureInfo.InvariantCulture), "token", token, "username", user.Name, "email", user.Email);
        }

        static void MapAccounts()
        {
            Open("/register", r =>
            {
                string email = r["email"].Trim();
                if (r["username"].Trim() == "" || !email.Contains("@") || r["password"] == "") return Error("Username, a valid e-mail and a password are required.");
                if (users.Any(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase))) return Error("This e-mail is already registered.");
                var user = new User { Id = ++lastUserId, Name = r["username"].Trim(), Email = email, Password = r["password"], Country = r["country_code"], Zip = r["zip"] };
                users.Add(user);
                return SignIn(user);
            });
            Open("/authenticate", r =>
            {
                User user = users.FirstOrDefault(u => u.Email.Equals(r["email"].Trim(), StringComparison.OrdinalIgnoreCase))
                    ?? (r["email"].Trim() == "" ? users.FirstOrDefault(u => u.Name == r["username"].Trim()) : null);
                if (user == null) return Error("No account with this e-mail.");
                return user.Password == r["password"] ? SignIn(user) : Error("Wrong password.");
            });
            Open("/forget_password", r => users.Any(u => u.Email.Equals(r["email"].Trim(), StringComparison.OrdinalIgnoreCase))
                ? Success("A password reset link was sent to " + r["email"].Trim() + ".")
                : Error("No account with this e-mail."));
            On("/delete_account", (u, r) =>
            {
                users.Remove(u);
                tokens.Where(t => t.Value == u).ToList().ForEach(t => tokens.Remove(t.Key));
                return Success("Account deleted.");
            });
            On("/update_email", (u, r) =>
            {
                bool taken = users.Any(o => o != u && o.Email.Equals(r["email"].Trim(), StringComparison.OrdinalIgnoreCase));
                return !r["email"].Contains("@") || taken ? Error("This e-mail cannot be used.") : Success("E-mail updated.", "email", u.Email = r["email"].Trim());
            });
            On("/update_username", (u, r) =>
            {
                return r["username"].Trim() == "" ? Error("The username is empty.") : Success("Username updated.", "username", u.Name = r["username"].Trim());
            });
            On("/invite_friend", (u, r) =>
            {
                string email = r["email"].Trim();
                if (!email.Contains("@")) return Error("Not a valid e-mail.");
                if (users.Any(o => o.Email.Equals(email, StringComparison.OrdinalIgnoreCase))) return Error(email + " already plays.");
                invitations.Add(new[] { u.Email, r["name"], email });
                return Success("Invitation sent to " + r["name"] + " (" + email + ").");
            });
            Open("/game_version", r => J("status", "success", "version", Version));

            On("/player_info", (u, r) =>
            {
                List<Race> finished = u.Races.Where(x => x.Position > 0 || x.RobotWon).ToList();
                int won = finished.Count(x => !x.Lost && x.Position == 1);
                List<Game> multi = games.Values.Where(g => g.Players.Contains(u.Id)).ToList();
                return J("status", "success", "total_games", finished.Count, "games_won", won,
                    "total_games_multi", multi.Count, "games_won_multi", multi.Count(g => g.WinnerId == u.Id),
                    "win_rate", finished.Count == 0 ? "0" : (won * 100.0 / finished.Count).ToString("F1", CultureInfo.InvariantCulture),
                    "total_earning", u.Balance, "race_license", u.RaceLicence ? "yes" : "no", "gp_license", u.GpLicence ? "yes" : "no",
                    "email", u.Email, "team_share", u.TeamShares);
            });
            On("/ds_level_locks", (u, r) => J("status", "success", "data", new JArray(Enumerable.Range(1, 8).Select(level =>
                J("level", level, "unlocked", level == 1 || u.Races.Any(x => x.Level >= level - 1 && !x.Lost) ? "yes" : "no")))));
            On("/transactions", (u, r) =>
            {
                const int perPage = 10;
                int page = Math.Max(1, r.Int("page"));
                List<Transaction> newest = Enumerable.Reverse(u.Transactions).ToList();
                return J("status", "success", "current_page", page, "total_pages", Math.Max(1, (newest.Count + perPage - 1) / perPage), "total_balance", u.Balance,
                    "transaction", J("data", new JArray(newest.Skip((page - 1) * perPage).Take(perPage).Select(t =>
                        J("created_at", Stamp(t.At), "description", t.Description, "consume", t.Consume, "income", t.Income)))));
            });
            // Purchases take their price themselves, so a recorded consumption is only written down; an income
            // (a reward the game has already added on its side) is credited.
            On("/record_transaction", (u, r) =>
            {
                double income = r.Num("income");
                // A ChaseCredits pack is credited by /shop_chase_credits; its record only names it.
                Transaction pack = u.Transactions.LastOrDefault(t => t.Description == PackBought && t.Income == income);
                if (pack != null) pack.Description = r["title"];
                else if (income > 0) Credit(u, income, r["title"]);
                else u.Transactions.Add(new Transaction { Description = r["title"], Consume = r.Num("consume") });
                return Success(r["title"] + " recorded.", "total_balance", u.Balance);
            });

            On("/sync", (u, r) => Sync(u, r.Int("level"), r["stats"]));
            On("/sync_move_history", (u, r) =>
            {
                u.MoveHistory[r.Int("level") + "/" + r.Int("sub_level")] = r["game_data"];
                return Success("Moves saved.");
            });
            On("/game_history", (u, r) => u.MoveHistory.TryGetValue(r.Int("level") + "/" + r.Int("sub_level"), out string data)
                ? J("status", "success", "game_data", data)
                : Error("No recorded race for this heat."));
            On("/sub_level", (u, r) =>
            {
                if (r.Int("event_id") != 0) return u.EventHeats.TryGetValue(r.Int("event_id"), out int heat) ? J("status", "success", "mySublevel", heat, "pervious", new JArray()) : (object)"";
                List<Race> heats = u.Races.Where(x => x.Level == r.Int("level") && x.Position > 0).GroupBy(x => x.Heat).Select(g => g.Last()).OrderBy(x => x.Heat).ToList();
                if (heats.Count == 0) return "";
                return J("status", "success", "mySublevel", heats.Max(x => x.Heat) + 1, "pervious", new JArray(heats.Select(x =>
                    J("sub_level", x.Heat, "position_in_race", x.Position, "on_complete_level_reward", Math.Round(x.LevelReward)))));
            });
            On("/most_used_stratparts", (u, r) => J("status", "success", "stratparts", J(
                "sp_weather", Used(u, "weather_part"), "sp_repair_motor", Used(u, "repair_motor"), "sp_remove_curb", Used(u, "remove_curb"),
                "sp_spare_tank", Used(u, "spare_tank"), "sp_double_turn", Used(u, "double_turn"), "sp_gear_turn", Used(u, "gear_turn"),
                "sp_turbo_speed", Used(u, "turbo_speed"), "sp_turbo_brake", Used(u, "turbo_brake"), "sp_extra_turn", Used(u, "extra_turn"))));
            On("/hall_of_fame", (u, r) => J("status", "success",
                "session", HallOfFame(r.Int("level"), DateTime.UtcNow.Date), "all", HallOfFame(r.Int("level"), DateTime.MinValue)));
            On("/hall_of_fame_daily_reward", (u, r) =>
            {
                int level = r.Int("level");
                JObject leader = HallOfFame(level, DateTime.MinValue).FirstOrDefault() as JObject;
                string day = level + "/" + Date(DateTime.UtcNow);
                if (leader == null || (int)leader["user_id"] != u.Id) return J("status", "success", "rewarded", "No", "message", "You do not hold the level " + level + " record.");
                if (!u.DailyRewards.Add(day)) return J("status", "success", "rewarded", "No", "message", "Today's record reward was already given.");
                Credit(u, DailyRecordReward, "Level " + level + " record reward");
                return J("status", "success", "rewarded", "Yes", "reward_amount", DailyRecordReward, "reward_name", "Level " + level + " record holder", "message", "Rewarded.");
            });
        }

        static int Used(User u, string key) => (int)u.Races.Sum(x => x.LapSum(key));

        /// <summary>
        /// The game sends the whole race so far after every lap; a snapshot continues the last race while its level and
        /// its lists only grow, else it starts a new one. Rewards and the level reward are credited once, as they appear.
        /// Level -1 marks the current race as won by a robot.
        /// </summary>
        static JObject Sync(User u, int level, string statsText)
        {
            Race last = u.Races.LastOrDefault();
            if (level < 0)
            {
                if (last != null) last.RobotWon = true;
                return Success("Robot win recorded.");
            }
            JObject stats;
            try { stats = JObject.Parse(statsText); }
            catch (Exception) { return Error("stats is not JSON."); }
            var race = new Race { Level = level, Heat = (int)Number(stats["SubLevel"]), Stats = stats, At = DateTime.UtcNow };
            bool continues = last != null && last.Level == level && !last.RobotWon
                && (stats["rewards"] as JArray)?.Count >= (last.Stats["rewards"] as JArray)?.Count
                && (stats["lapInfo"] as JObject)?.Count >= (last.Stats["lapInfo"] as JObject)?.Count;
            double earned = race.Rewards + race.LevelReward;
            if (continues)
            {
                earned -= last.Rewards + last.LevelReward;
                race.Heat = Math.Min(race.Heat, last.Heat);
                u.Races.Remove(last);
            }
            u.Races.Add(race);
            if (earned > 0) Credit(u, earned, "Race rewards level " + level);
            return Success("Synced.", "total_balance", u.Balance);
        }

        /// <summary>Best row per player for a level from races since a time; level 1 ranks by lap record, the others by points.</summary>
        static JArray HallOfFame(int level, DateTime since)
        {
            var rows = users.Select(user => new { user, races = user.Races.Where(x => x.Level == level && x.At >= since).ToList() })
                .Where(p => p.races.Count > 0)
                .Select(p =>
                {
                    double lap = p.races.Select(x => Number(x.Stats["personal_lap_record"])).Where(v => v > 0).DefaultIfEmpty(0).Min();
                    double points = p.races.Sum(x => x.Rewards + x.LevelReward);
                    return J("user_id", p.user.Id, "name", p.user.Name, "personal_lap_record", lap == 0 ? "" : lap.ToString(CultureInfo.InvariantCulture),
                        "highest_average_speed_race", p.races.Max(x => x.LapMax("highest_average_speed_race")),
                        "sector_1_records_set", p.races.Sum(x => x.LapSum("sector_1_records_set")),
                        "fuel_units_left", p.races.Max(x => Number(x.Stats["fuel_units_left"])),
                        "moves_per_lab", p.races.Max(x => x.LapMax("moves_per_lab")),
                        "lane_records_set", p.races.Sum(x => x.LapSum("lane_records_set")),
                        "on_complete_level_reward", p.races.Sum(x => x.LevelReward),
                        "points", points, "average", Math.Round(points / p.races.Count));
                });
            rows = level == 1
                ? rows.Where(o => (string)o["personal_lap_record"] != "").OrderBy(o => double.Parse((string)o["personal_lap_record"], CultureInfo.InvariantCulture))
                : rows.OrderByDescending(o => (double)o["points"]);
            return new JArray(rows.Take(10));
        }
    }
}
