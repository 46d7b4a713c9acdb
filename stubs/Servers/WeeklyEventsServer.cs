// Stand-in for the weekly events leaderboard server (weeklyevents.example/.../top): commands me, start, post, top; players and kills kept
// on this machine, in the file the setting GAME_WEEKLY_EVENTS_FILE names (else game-weekly-events.json in the temp folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class WeeklyEventsServer
{
    private class Player
    {
        public string Id { get; set; }
        public string Nick { get; set; } = "";
        public int Attempt { get; set; }
        public int Best { get; set; }
        public int Total { get; set; }
        public int[] Deck { get; set; } = new int[0];
    }

    // What the file keeps: the players and the kills of all of them.
    private class Stored
    {
        public List<Player> Players { get; set; } = new List<Player>();
        public ulong GlobalKills { get; set; }
    }

    private const int TopSize = 200;
    private static readonly object Lock = new object();
    private static readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
    private static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
    private static ulong globalKills;
    private static string file;

    public static void Start(int port)
    {
        file = ServersProgram.Setting("GAME_WEEKLY_EVENTS_FILE", Path.Combine(Path.GetTempPath(), "game-weekly-events.json"));
        if (File.Exists(file))
        {
            Stored stored = JsonSerializer.Deserialize<Stored>(File.ReadAllText(file));
            foreach (Player p in stored.Players)
                Players[p.Id] = p;
            globalKills = stored.GlobalKills;
        }
        Http.Serve("weeklyevents", port, (request, body) =>
        {
            lock (Lock)
                return Command(JsonNode.Parse(body).AsObject());
        });
    }

    private static HttpReply Command(JsonObject command)
    {
        JsonNode auth = command["auth"];
        JsonNode data = command["data"];
        Player player;
        switch ((string)command["cmd"])
        {
            case "me":
                if (!Players.TryGetValue((string)data?["id"] ?? "", out player))
                    return Message(404, "player not found");
                return Reply(new JsonObject { ["me"] = Me(player) });

            case "start":
                string id = (string)auth?["id"];
                if (string.IsNullOrEmpty(id))
                    return Message(400, "no id");
                if (!Players.TryGetValue(id, out player))
                    Players[id] = player = new Player { Id = id };
                if (((int?)data?["seq"] ?? 0) != player.Attempt)
                    return Message(400, "attempt out of sequence");
                player.Attempt++;
                Save();
                string token = Guid.NewGuid().ToString("N");
                Tokens[token] = id;
                return Reply(new JsonObject { ["token"] = token });

            case "post":
                string owner;
                if (!Tokens.TryGetValue((string)auth?["token"] ?? "", out owner) || owner != (string)auth["id"])
                    return Message(401, "bad token");
                player = Players[owner];
                if ((int?)data?["seq"] != player.Attempt - 1)
                    return Message(400, "attempt out of sequence");
                Tokens.Remove((string)auth["token"]);
                int score = Math.Max(0, (int?)data["score"] ?? 0);
                player.Nick = (string)data["nick"] ?? player.Nick;
                player.Deck = data["deck"]?.AsArray().Select(n => (int)n).ToArray() ?? player.Deck;
                player.Best = Math.Max(player.Best, score);
                player.Total += score;
                globalKills += (ulong)score;
                Save();
                JsonObject posted = Top(player);
                posted["me"] = Me(player);
                return Reply(posted);

            case "top":
                Players.TryGetValue((string)data?["id"] ?? "", out player);
                return Reply(Top(player));
        }
        return Message(400, "unknown command");
    }

    // The first 200 by total kills; position is 1-based, 0 when the player is not among them.
    private static JsonObject Top(Player player)
    {
        List<Player> top = Players.Values.Where(p => p.Total > 0).OrderByDescending(p => p.Total).Take(TopSize).ToList();
        var list = new JsonArray();
        foreach (Player p in top)
            list.Add(new JsonObject { ["score"] = p.Total, ["nick"] = p.Nick, ["best"] = p.Best, ["deck"] = new JsonArray(p.Deck.Select(d => (JsonNode)d).ToArray()) });
        return new JsonObject { ["globalKills"] = globalKills, ["top"] = list, ["position"] = top.IndexOf(player) + 1 };
    }

    private static JsonObject Me(Player player)
    {
        return new JsonObject { ["attempt"] = player.Attempt, ["best"] = player.Best, ["total"] = player.Total };
    }

    private static void Save()
    {
        File.WriteAllText(file, JsonSerializer.Serialize(new Stored { Players = Players.Values.ToList(), GlobalKills = globalKills }));
    }

    private static HttpReply Reply(JsonObject json)
    {
        return HttpReply.Text(200, json.ToJsonString());
    }

    private static HttpReply Message(int code, string message)
    {
        return HttpReply.Text(code, new JsonObject { ["message"] = message }.ToJsonString());
    }
}
