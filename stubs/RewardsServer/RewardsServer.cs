// Stand-in for the game's rewards server, which can't be had here: a plain server that keeps its
// players in memory, on ASP.NET Core's own web server at the loopback address given with --urls.
// The scripts reach it through http_proxy. Players are registered on the command line as
// account:gender, e.g. player1:female. It prints one line per request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class RewardsServer
{
    public class Player
    {
        public string Gender;
        public Dictionary<string, string> Profile = new Dictionary<string, string>();
        public List<string> Got = new List<string>();  // endpoint and what it got, e.g. "awardTrophy mm-floor1"
    }

    public static readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();

    // The field of each award request that names what is awarded
    static readonly Dictionary<string, string> awarded = new Dictionary<string, string>
    {
        ["sendChat"] = "message",
        ["awardTrophy"] = "trophyCodes",
        ["awardPossession"] = "possessionCode",
        ["awardPet"] = "pet",
        ["awardRandomPossession"] = "possessionGroup",
    };

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("--"))
            {
                if (!args[i].Contains('='))
                    i++;  // and its value
                continue;
            }
            string[] player = args[i].Split(':');
            Players[player[0]] = new Player { Gender = player[1] };
        }

        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);  // its own line per request is enough
        WebApplication app = builder.Build();

        app.MapGet("/rewards/screenNameFromGPN/{account}", (string account) =>
        {
            Dictionary<string, string> answer = new Dictionary<string, string> { ["result"] = "not found" };
            lock (Players)
            {
                if (Players.TryGetValue(account, out Player player))
                {
                    answer["result"] = "success";
                    answer["screenName"] = account;
                    answer["gender"] = player.Gender;
                }
            }
            Console.WriteLine("screenNameFromGPN " + account + " -> " + answer["result"]);
            return answer;
        });

        app.MapPost("/rewards/{endpoint}", async (string endpoint, HttpRequest request) =>
        {
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            Dictionary<string, string> fields =
                JsonSerializer.Deserialize<Dictionary<string, string>>(Decrypt(Uri.UnescapeDataString(body)));
            Dictionary<string, string> answer = new Dictionary<string, string>();
            lock (Players)
                answer["result"] = Answer(endpoint, fields, answer);
            Console.WriteLine(endpoint + " " + fields["deviceID"] + " "
                + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)) + " -> " + answer["result"]);
            return answer;
        });

        return app;
    }

    // SendReady's encoding: base64 of TripleDES-ECB, keyed with the MD5 of the key string
    static string Decrypt(string sent)
    {
        using TripleDES tdes = TripleDES.Create();
        tdes.Key = MD5.HashData(Encoding.UTF8.GetBytes("YOUR_ENCRYPTION_KEY"));
        tdes.Mode = CipherMode.ECB;
        byte[] data = Convert.FromBase64String(sent);
        return Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
    }

    static string Answer(string endpoint, Dictionary<string, string> fields, Dictionary<string, string> answer)
    {
        if (!Players.TryGetValue(fields["deviceID"] ?? string.Empty, out Player player))
            return "user not found";

        switch (endpoint)
        {
            case "userProfileGet":
                answer["key"] = fields["key"];
                answer["value"] = player.Profile.GetValueOrDefault(fields["key"], "0");
                return "success";
            case "userProfileSet":
                player.Profile[fields["key"]] = fields["value"];
                return "success";
            case "mprAdvanceRound":
                player.Profile["MallMatch"] = (int.Parse(player.Profile.GetValueOrDefault("MallMatch", "0")) + 1).ToString();
                return "success";
            case "awardPet":
                if (player.Got.Contains("awardPet " + fields["pet"]))
                    return "reached limit";
                break;
            case "awardRandomPossession":
                string group = fields["possessionGroup"];
                int count = player.Got.Count(g => g == "awardRandomPossession " + group) + 1;
                answer["possessionCode"] = group + "-" + count;
                answer["possessionDescription"] = "gift " + count + " of " + group;
                break;
            case "sendChat":
            case "awardTrophy":
            case "awardPossession":
                break;
            default:
                return "unknown";
        }
        player.Got.Add(endpoint + " " + fields[awarded[endpoint]]);
        return "success";
    }
}
