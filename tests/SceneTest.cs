using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using Xunit;

// The scripts and the stand-in keep static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The rewards server stand-in runs in-process for all tests, on a free loopback port that HttpClient
/// takes as its proxy; each test's player is its own.
/// Each test starts on an empty scene, with empty PlayerPrefs and the scripts' statics as at launch.
/// </summary>
public abstract class SceneTest
{
    static SceneTest()
    {
        WebApplication server = RewardsServer.Create(new[] { "--urls", "http://127.0.0.1:0",
            "lookup:female", "profile:male", "gifts:female", "prestige:male", "subscriber:female", "pets:male",
            "round:female", "trophies:male" });
        server.Use(async (context, next) =>
        {
            if (context.Request.Path == ErrorPage)
            {
                context.Response.StatusCode = 502;
                await context.Response.WriteAsync("<html><body>Bad Gateway</body></html>");
            }
            else
                await next();
        });
        server.Start();
        HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
    }

    /// <summary>A request path that gets a gateway's HTML error page instead of the server's answer.</summary>
    protected static string ErrorPage;

    protected SceneTest()
    {
        ErrorPage = null;
        UnityStandIn.Clear();
        PlayerPrefs.DeleteAll();
        SurrealDORRANOLogin.DORRANOPlayer = true;
        SurrealDORRANOLogin.GooglePlayAuthenticated = false;
        SurrealDORRANOLogin.InTrophyPosting = false;
        SurrealDORRANOLogin.InChatPosting = false;
        SurrealDORRANOLogin.PossessionRound = 0;
        SurrealDORRANOLogin.PrestigeLevelConfirmed = false;
        SurrealDORRANOLogin.Subscriber = false;
        SurrealDORRANOLogin.iHiddenLevel = 0;
        SurrealDORRANOLogin.gender = null;
        SurrealDORRANOLogin.ResettingLevels = false;
        SurrealDORRANOLogin.LastCompletedLevel = -1;
    }

    /// <summary>The login object as the scene holds it; its Start signs in the account, if any.</summary>
    protected static SurrealDORRANOLogin SignIn(string account)
    {
        Environment.SetEnvironmentVariable("PLAY_GAMES_ACCOUNT", account);
        SurrealDORRANOLogin login = new GameObject("Login").AddComponent<SurrealDORRANOLogin>();
        UnityStandIn.PlayFrames(30);
        return login;
    }

    /// <summary>Plays frames until the condition holds, for 10 s at most.</summary>
    protected static void PlayUntil(Func<bool> condition)
    {
        for (int frame = 0; frame < 600 && !condition(); frame++)
            UnityStandIn.PlayFrames(1);
    }

    /// <summary>What the server got for the account, e.g. "awardTrophy mm-floor1".</summary>
    protected static string[] Got(string account)
    {
        lock (RewardsServer.Players)
            return RewardsServer.Players[account].Got.ToArray();
    }
}
