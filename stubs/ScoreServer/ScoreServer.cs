// Plain stand-in of the game's score server at https://scores.example/ (not the real server).
// HTTPS on 127.0.0.1:443 with the self-signed certificate for scores.example beside it. It takes the
// form POST at / with score and level, keeps the scores per level in memory, prints each one and
// answers 200 with the score's rank in its level.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class ScoreServer
{
    public static readonly Dictionary<int, List<int>> ScoresByLevel = new Dictionary<int, List<int>>();

    public static WebApplication Start()
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443,
            l => l.UseHttps(Path.Combine(AppContext.BaseDirectory, "scores.example.pfx"), "")));
        WebApplication app = builder.Build();
        app.MapPost("/", (HttpRequest request) =>
        {
            int score = int.Parse(request.Form["score"]);
            int level = int.Parse(request.Form["level"]);
            int rank;
            lock (ScoresByLevel)
            {
                if (!ScoresByLevel.ContainsKey(level)) ScoresByLevel[level] = new List<int>();
                ScoresByLevel[level].Add(score);
                rank = 1 + ScoresByLevel[level].Count(s => s > score);
            }
            Console.WriteLine("score server: level " + level + ", score " + score + ", rank " + rank);
            return rank.ToString();
        });
        app.Start();
        return app;
    }

    public static void Main()
    {
        WebApplication app = Start();
        Console.WriteLine("score server: listening on https://scores.example/");
        app.WaitForShutdown();
    }
}
