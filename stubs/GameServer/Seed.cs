// Stands in for the game's web server (stubs/GameServer), not rebuilt: the prices and the data the game expects to find
// (events, GP tournaments and rooms, videos, sponsor teams, notifications), all made here at start.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Server
    {
        /// <summary>ChaseCredits a new account starts with.</summary>
        public const double StartingBalance = 10000000;
        public const double RaceLicencePrice = 1000000, GpLicencePrice = 5000000;
        public const double BundlePrice = 18000000, TeamSharePriceCC = 100000000;
        /// <summary>Team share offers by type: full price, then the prices that also take a 40/30/20 % coupon.</summary>
        static readonly double[] TeamSharePrices = { 17000000, 10200000, 11900000, 13600000 };
        /// <summary>Coupon offers by disc_no: percent and price (0 is the sponsor's free one).</summary>
        static readonly Dictionary<int, int[]> CouponOffers = new Dictionary<int, int[]> { { 0, new[] { 20, 0 } }, { 1, new[] { 20, 2000000 } }, { 2, new[] { 30, 3000000 } }, { 3, new[] { 40, 4000000 } } };
        public const double CcPerUsd = 166666.67;
        public const double TicketPrice = 100000, SpectatorTicketPrice = 100000, BetStake = 100000, DailyRecordReward = 100000;
        public const int SpectatorTickets = 0, GpSpectatorTickets = 12, GameEnded = 4, GameCancelled = 5, GiftCardProductId = 100160, AdCount = 3;

        public static readonly Dictionary<string, int> PartPrices = new Dictionary<string, int>
        {
            { "WEATHER_PART", 200000 }, { "REPAIR_MOTOR", 400000 }, { "REMOVE_CURB", 250000 }, { "DOUBLE_TURN", 300000 }, { "TURBO_GEAR", 200000 },
            { "TURBO_SPEED", 200000 }, { "TURBO_BRAKE", 200000 }, { "EXTRA_TURN", 250000 }, { "EXTRA_FUEL", 100000 }
        };
        /// <summary>What "all strat parts" gives, as the shop shows it.</summary>
        static readonly Dictionary<string, int> Bundle = new Dictionary<string, int>
        {
            { "WEATHER_PART", 6 }, { "REPAIR_MOTOR", 1 }, { "REMOVE_CURB", 2 }, { "DOUBLE_TURN", 2 }, { "TURBO_GEAR", 1 },
            { "TURBO_SPEED", 1 }, { "TURBO_BRAKE", 1 }, { "EXTRA_TURN", 1 }, { "EXTRA_FUEL", 1 }
        };

        static void Seed()
        {
            DateTime now = DateTime.UtcNow;
            DateTime hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);

            raceEvents.Add(new RaceEvent { Id = 21, Level = 1, Title = "Sprint Cup", Location = "Copenhagen", Start = hour, End = hour.AddDays(7), Prizes = new[] { 1000000, 500000, 250000 } });
            raceEvents.Add(new RaceEvent { Id = 22, Level = 2, Title = "Team Cup", Location = "Aarhus", Start = hour, End = hour.AddDays(14), Prizes = new[] { 2000000, 1000000, 500000 } });
            raceEvents.Add(new RaceEvent { Id = 23, Level = 3, Title = "Nation Cup", Location = "Odense", Start = hour.AddDays(1), End = hour.AddDays(21), Prizes = new[] { 5000000, 2500000, 1000000 } });

            tournaments.Add(new Tournament
            {
                Id = 1, Format = 1, Title = "Spring Grand Prix", Description = "Qualification, semi-final and final.", Start = hour.AddHours(1), End = hour.AddDays(2),
                Prizes = new Dictionary<string, int[]> { { "Qualification", new[] { 100000, 50000, 25000 } }, { "Semi", new[] { 500000, 250000, 100000 } }, { "Final", new[] { 3000000, 1500000, 750000 } } }
            });
            tournaments.Add(new Tournament
            {
                Id = 2, Format = 3, Title = "Summer Grand Prix", Description = "Four rounds to the final.", Start = hour.AddDays(1), End = hour.AddDays(5),
                Prizes = new Dictionary<string, int[]> { { "Qualification", new[] { 100000, 50000, 25000 } }, { "1/4 Final", new[] { 250000, 125000, 60000 } }, { "Semi Final", new[] { 500000, 250000, 100000 } }, { "Final", new[] { 5000000, 2500000, 1000000 } } }
            });
            // One heat a round, at the levels the game looks for each format's heats: 1-3, 4-6, 15-18, 10-14.
            var firstLevel = new Dictionary<int, int> { { 1, 1 }, { 2, 4 }, { 3, 15 }, { 4, 10 } };
            int roomId = 1;
            foreach (Tournament t in tournaments)
            {
                for (int heat = 1; heat <= t.Prizes.Count; heat++)
                {
                    gpRooms.Add(new GpRoom
                    {
                        Id = roomId++, TournamentId = t.Id, Level = firstLevel[t.Format] + heat - 1, Title = t.Title + " heat " + heat, Message = "Heat " + heat + " of " + t.Title + ".",
                        Start = t.Start.AddMinutes(30 * (heat - 1)), Prizes = new[] { 300000 * heat, 150000 * heat, 75000 * heat }
                    });
                }
            }

            int videoId = 1;
            videos.Add(new Video { Id = videoId++, Kind = "intro", Title = "intro_1.mp4", PathEn = AddVideoFile("/video/intro/intro_1.mp4") });
            videos.Add(new Video { Id = videoId++, Kind = "intro", Title = "intro_2.mp4", PathEn = AddVideoFile("/video/intro/intro_2.mp4") });
            videos.Add(new Video { Id = videoId++, Kind = "news", Title = "news_1.mp4", PathEn = AddVideoFile("/video/news/news_1.mp4") });
            for (int level = 1; level <= 8; level++)
            {
                videos.Add(new Video
                {
                    Id = videoId++, Kind = "ds", Level = level, Title = "Driving school level " + level,
                    PathEn = AddVideoFile("/video/ds/en/level_" + level + ".mp4"), PathDk = AddVideoFile("/video/ds/dk/level_" + level + ".mp4"),
                    TextEn = "How to drive level " + level + ".", TextDk = "Sådan kører du bane " + level + "."
                });
                AddVideoFile("/video/tutorial/en/level_" + level + ".mp4");
                AddVideoFile("/video/tutorial/dk/level_" + level + ".mp4");
            }
            // A second level-3 video, in English only so far.
            videos.Add(new Video
            {
                Id = videoId++, Kind = "ds", Level = 3, Title = "Driving school level 3, the pit lane",
                PathEn = AddVideoFile("/video/ds/en/level_3_pit_lane.mp4"), PathDk = "", TextEn = "How to use the pit lane.", TextDk = ""
            });

            teams.Add(new Team { Id = 1, Name = "Red Arrows", Url = "https://www.racegame.example/teams/red-arrows", Event = 1, Room = 1, GrandPrix = 1, Bootcamp = 0 });
            teams.Add(new Team { Id = 2, Name = "Blue Comets", Url = "https://www.racegame.example/teams/blue-comets", Event = 0, Room = 1, GrandPrix = 0, Bootcamp = 1 });

            notifications.Add(J("id", 1, "title", "Grand Prix soon", "description", "The Spring Grand Prix starts in an hour.", "date_and_time", Stamp(hour.AddHours(1))));
            notifications.Add(J("id", 2, "title", "New event", "description", "The Sprint Cup is open.", "date_and_time", Stamp(hour)));
        }
    }
}
