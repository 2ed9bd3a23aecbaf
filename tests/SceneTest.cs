using System;
using UnityEngine;
using Xunit;

// The scripts and the stand-in keep static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene, with empty PlayerPrefs and the scripts' statics as at launch.
/// </summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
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
}
