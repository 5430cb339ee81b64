using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

public class HighscoreTests
{
    public HighscoreTests() { EngineHost.Reset(); }

    static Highscore NewHighscore() { return new GameObject("Highscore").AddComponent<Highscore>(); }

    /// <summary>Runs frames at a real pace until the score request is finished (10 s at most).</summary>
    static Highscore.OnlineRequest RunUntilRequestFinished()
    {
        FieldInfo request = typeof(Highscore).GetField("request", BindingFlags.NonPublic | BindingFlags.Static);
        // Stops at once when the field is null; otherwise it runs at most 1000 rounds of a frame
        // plus a 10 ms sleep, so it waits at least 10 s before giving up.
        for (int i = 0; i < 1000 && request.GetValue(null) is Highscore.OnlineRequest r && r.state != Highscore.OnlineStateEnum.finished; i++)
        {
            EngineHost.RunFrame();
            Thread.Sleep(10);
        }
        return (Highscore.OnlineRequest)request.GetValue(null);
    }

    [Fact]
    public void OnlyAStrictlyHigherScoreIsKeptAsTheLocalBest()
    {
        Highscore highscore = NewHighscore();
        // -1 stands for a level with no score saved yet.
        Assert.Equal(-1, highscore.GetLocalCurrentScore(3));

        Assert.True(highscore.SaveScore(10, 3));
        Assert.Equal(10, highscore.GetLocalCurrentScore(3));
        // An equal score is refused just like a lower one.
        Assert.False(highscore.SaveScore(10, 3));
        Assert.False(highscore.SaveScore(5, 3));
        Assert.Equal(10, highscore.GetLocalCurrentScore(3));
        RunUntilRequestFinished();
    }

    [Fact]
    public void ANewBestScoreReachesTheScoreServerAndTheRequestFinishes()
    {
        Highscore.Init(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "scores.example.crt")));
        WebApplication server = ScoreServer.Start();
        try
        {
            Highscore highscore = NewHighscore();
            highscore.GetLocalCurrentScore(2);
            Assert.True(highscore.SaveScore(1234, 2));

            Highscore.OnlineRequest request = RunUntilRequestFinished();
            Assert.True(request.success, request.returnVal);
            Assert.Equal(System.Net.HttpStatusCode.OK, request.statusCode);
            // Rank 1, because the server counts only higher scores in level 2, and no other test
            // posts there.
            Assert.Equal("1", request.returnVal);
            Assert.Contains(1234, ScoreServer.ScoresByLevel[2]);

            // A request without fields still runs to finished.
            typeof(Highscore).GetMethod("MakeRequest", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(highscore, new object[] { Highscore.ServerAdress, 10 * 1000, null });
            Assert.Equal(Highscore.OnlineStateEnum.finished, RunUntilRequestFinished().state);
        }
        finally
        {
            // Stops the listener on port 443 even when an assertion fails, so a later server start
            // can bind it.
            server.StopAsync().Wait();
        }
    }

    [Fact]
    public void WithNothingListeningTheRequestStillEnds()
    {
        Highscore highscore = NewHighscore();
        highscore.GetLocalCurrentScore(4);
        highscore.SaveScore(50, 4);

        Highscore.OnlineRequest request = RunUntilRequestFinished();
        Assert.Equal(Highscore.OnlineStateEnum.finished, request.state);
        Assert.False(request.success);
    }
}
