// Stands in for the game's web server (stubs/GameServer), not rebuilt: video lists and the small video files it serves,
// sponsor teams and their images, notifications, the ad image, the GameTester service, move logging and the bare
// internet check ("/").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class Video
    {
        public int Id, Level;
        public string Kind, Title, PathEn, PathDk, TextEn, TextDk;
    }

    public sealed class Team
    {
        public int Id, Event, Room, GrandPrix, Bootcamp;
        public string Name, Url;
    }

    public sealed class Tester
    {
        public string Pin, Name;
        public readonly List<int> Datapoints = new List<int>();
        public bool Unlocked;
    }

    public static partial class Server
    {
        const string VideoHost = "https://admin.videoportal.example";
        const string MediaHost = "https://admin.game-service.example";
        static readonly List<Video> videos = new List<Video>();
        static readonly List<Team> teams = new List<Team>();
        static readonly List<JObject> notifications = new List<JObject>();
        static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        static readonly Dictionary<string, Tester> testers = new Dictionary<string, Tester>();
        static readonly List<JObject> moves = new List<JObject>();
        /// <summary>A 1×1 PNG, the picture behind every served image.</summary>
        static readonly byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>Serves a small file at this path: an MP4 header box followed by the path's name.</summary>
        static string AddVideoFile(string path)
        {
            files[path] = new byte[] { 0, 0, 0, 0x18 }.Concat(Encoding.ASCII.GetBytes("ftypmp42\0\0\0\0mp42isom" + path)).ToArray();
            return path;
        }

        static void MapMedia()
        {
            Open("/", r => Reply.Of("ok"));
            prefixes["/video/"] = r => files.TryGetValue(r.Path, out byte[] data) ? new Reply { Body = data, Type = "video/mp4" } : Reply.Of("no such video", 404);
            prefixes["/media/"] = r => r.Path.EndsWith(".png") && teams.Any(t => r.Path.StartsWith("/media/teams/" + t.Id + "_")) ? new Reply { Body = png, Type = "image/png" } : Reply.Of("no such image", 404);
            Open("/webshop/loadadd.php", r => r.Int("pID") >= 1 && r.Int("pID") <= AdCount ? new Reply { Body = png, Type = "image/png" } : Reply.Of("no such ad", 404));

            Open("/main_menu_videos", r => J("status", "success",
                "intro", new JArray(videos.Where(v => v.Kind == "intro").Select(v => J("title", v.Title, "url", VideoHost + v.PathEn))),
                "news", new JArray(videos.Where(v => v.Kind == "news").Select(v => J("title", v.Title, "url", VideoHost + v.PathEn)))));
            Open("/driving_school_videos", r =>
            {
                List<Video> level = videos.Where(v => v.Kind == "ds" && v.Level == r.Int("level")).ToList();
                return level.Count == 0 ? Error("No videos for level " + r["level"]) : J("status", "success", "data", new JArray(level.Select(v =>
                    J("id", v.Id, "title", v.Title, "url_en", v.PathEn.TrimStart('/'), "url_dn", v.PathDk.TrimStart('/'), "video_text_en", v.TextEn, "video_text_dn", v.TextDk))));
            });
            Open("/api/teams/list", r => J("status", "success", "teams", new JArray(teams.Select(t =>
                J("id", t.Id, "name", t.Name, "url", t.Url, "team_event", t.Event, "team_room", t.Room, "team_grandPrix", t.GrandPrix, "team_bootcamp", t.Bootcamp,
                    "logo", MediaHost + "/media/teams/" + t.Id + "_logo.png", "car_map", MediaHost + "/media/teams/" + t.Id + "_car.png")))));
            Open("/api/notifications/list", r => J("status", "Success", "list", new JArray(notifications)));

            Open("/move_data", r =>
            {
                moves.Add(JObject.FromObject(r.Fields));
                int same = moves.Count(m => (string)m["action_performed"] == r["action_performed"]);
                return Success("Move " + moves.Count + " recorded: " + r["action_performed"] + " (" + same + " so far) of " + r["available_actions"] + ", " + r["result"] + ".");
            });

            // GameTester: a pin of digits signs a tester in; datapoints are kept per tester; unlock needs two of them.
            Open("/gametester/auth", r =>
            {
                if (r["developer_token"] == "") return J("code", 2, "message", "Invalid developer token");
                string pin = r["player_pin"].Trim();
                if (pin == "" || !pin.All(char.IsDigit)) return J("code", 3, "message", "Invalid player pin");
                string token = Guid.NewGuid().ToString("N");
                testers[token] = testers.Values.FirstOrDefault(t => t.Pin == pin) ?? new Tester { Pin = pin, Name = "Tester " + pin };
                return J("code", 1, "message", "Signed in", "playerName", testers[token].Name, "playerToken", token);
            });
            Open("/gametester/datapoint", r =>
            {
                if (!testers.TryGetValue(r["player_token"], out Tester tester)) return J("code", 3, "message", "Unknown player token");
                tester.Datapoints.Add(r.Int("datapoint"));
                return J("code", 1, "message", "Datapoint " + r["datapoint"] + " recorded (" + tester.Datapoints.Count + ")");
            });
            Open("/gametester/unlock", r =>
            {
                if (!testers.TryGetValue(r["player_token"], out Tester tester)) return J("code", 3, "message", "Unknown player token");
                tester.Unlocked = tester.Datapoints.Distinct().Count() >= 2;
                return tester.Unlocked ? J("code", 1, "message", "Test unlocked") : J("code", 0, "message", "Not enough datapoints yet");
            });
        }
    }
}
