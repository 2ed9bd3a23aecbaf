using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

public class RewardsTests : SceneTest
{
    /// <summary>
    /// The account must already be registered with the server, or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    static void SetRound(string account, string round)
    {
        lock (RewardsServer.Players)
            RewardsServer.Players[account].Profile["MallMatch"] = round;
    }

    [Fact]
    public void LookupTakesGenderAndRoundFromTheServer()
    {
        SetRound("lookup", "2");
        SurrealDORRANOLogin login = SignIn("lookup");
        login.StartCoroutine(SurrealDORRANOLogin.DetermineDORRANOStatus());
        PlayUntil(() => SurrealDORRANOLogin.gender != null);

        Assert.Equal("female", SurrealDORRANOLogin.gender);
        Assert.Equal(2, SurrealDORRANOLogin.PossessionRound);
        // Got joins the endpoint and the message field with one space, so the two spaces mean the
        // message sent begins with a space.
        Assert.Contains("sendChat  started Mall Match", Got("lookup"));
    }

    [Fact]
    public void LookupOfAnAccountTheServerDoesNotKnowEndsRewards()
    {
        // The server answers "not found" for an account it doesn't hold, and the test expects
        // DORRANOPlayer to turn false.
        SurrealDORRANOLogin login = SignIn("stranger");
        login.StartCoroutine(SurrealDORRANOLogin.DetermineDORRANOStatus());
        PlayUntil(() => !SurrealDORRANOLogin.DORRANOPlayer);

        Assert.False(SurrealDORRANOLogin.DORRANOPlayer);
    }

    [Fact]
    public void ProfileRoundIsReadBackAndAKeyNeverSetIsRoundZero()
    {
        SurrealDORRANOLogin login = SignIn("profile");
        // The server answers "0" for a profile key never set, so the 7 set here must be
        // overwritten with 0.
        SurrealDORRANOLogin.PossessionRound = 7;
        login.StartCoroutine(SurrealDORRANOLogin.UserProfileGet("MallMatch"));
        PlayUntil(() => SurrealDORRANOLogin.PrestigeLevelConfirmed);
        Assert.Equal(0, SurrealDORRANOLogin.PossessionRound);

        // A yielded IEnumerator runs to its end before the coroutine goes on, so the get reads the
        // value that the set stored.
        IEnumerator SetThenGet()
        {
            yield return SurrealDORRANOLogin.UserProfileSet("MallMatch", "4");
            yield return SurrealDORRANOLogin.UserProfileGet("MallMatch");
        }
        // Cleared so that the next PlayUntil waits for the second get instead of passing at once
        // on the first get's flag.
        SurrealDORRANOLogin.PrestigeLevelConfirmed = false;
        login.StartCoroutine(SetThenGet());
        PlayUntil(() => SurrealDORRANOLogin.PrestigeLevelConfirmed);
        Assert.Equal(4, SurrealDORRANOLogin.PossessionRound);
    }

    [Fact]
    public void FloorGiftsComeOncePerGiftAndRound()
    {
        SurrealDORRANOLogin login = SignIn("gifts");
        SurrealDORRANOLogin.gender = "female";
        login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(45, login));
        // Waits for the last expected result; at round 0 and level 45 floor 2 and each set's first
        // gift are expected, and floor 3 and the second gifts are not.
        PlayUntil(() => PlayerPrefs.HasKey("hat-F01122") && PlayerPrefs.HasKey("foreground-F01069")
            && Got("gifts").Contains("awardTrophy mm-floor2"));

        Assert.Contains("awardTrophy mm-floor1", Got("gifts"));
        Assert.Contains("awardPossession hat-F01122", Got("gifts"));
        Assert.Contains("awardPossession foreground-F01069", Got("gifts"));
        Assert.DoesNotContain("awardTrophy mm-floor3", Got("gifts"));
        Assert.DoesNotContain("awardPossession onepiece-F01035", Got("gifts"));

        // The next round brings each set's second gift, and none of the first again
        SurrealDORRANOLogin.PossessionRound = 1;
        login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(45, login));
        PlayUntil(() => PlayerPrefs.HasKey("onepiece-F01035") && PlayerPrefs.HasKey("foreground-F02069"));
        // Extra frames give a repeated award time to reach the server, so that Assert.Single,
        // which requires exactly one equal entry, would catch it.
        UnityStandIn.PlayFrames(30);

        Assert.Single(Got("gifts"), "awardPossession hat-F01122");
        Assert.Single(Got("gifts"), "awardPossession foreground-F01069");
        Assert.Contains("awardPossession onepiece-F01035", Got("gifts"));
        Assert.Contains("awardPossession foreground-F02069", Got("gifts"));
    }

    [Fact]
    public void AnErrorPageForATrophyLetsTheNextTrophyThrough()
    {
        SurrealDORRANOLogin login = SignIn("trophies");
        // The awardTrophy path gets an error page in place of its answer; the two waits let
        // posting start and end before the error page is removed, so the second post meets the
        // normal server.
        ErrorPage = "/rewards/awardTrophy";
        login.StartCoroutine(SurrealDORRANOLogin.PostTrophies("mm-floor1", 0f));
        PlayUntil(() => SurrealDORRANOLogin.InTrophyPosting);
        PlayUntil(() => !SurrealDORRANOLogin.InTrophyPosting);

        ErrorPage = null;
        login.StartCoroutine(SurrealDORRANOLogin.PostTrophies("mm-floor2", 0f));
        PlayUntil(() => Got("trophies").Contains("awardTrophy mm-floor2"));
        Assert.Contains("awardTrophy mm-floor2", Got("trophies"));
    }

    [Fact]
    public void AfterPrestigeEachFloorReachedBringsARandomPossession()
    {
        SurrealDORRANOLogin login = SignIn("prestige");
        SurrealDORRANOLogin.gender = "male";
        // At round 3 the floors reached bring awardRandomPossession; the server numbers each
        // group's gifts, so the first for mallmatch20 comes back as mallmatch20-1.
        SurrealDORRANOLogin.PossessionRound = 3;
        login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(45, login));
        PlayUntil(() => PlayerPrefs.HasKey("3.mallmatch20") && PlayerPrefs.HasKey("3.mallmatch40"));

        Assert.True(PlayerPrefs.HasKey("3.mallmatch40"));
        // Level 45 reaches the 20 and 40 floors but not 60.
        Assert.False(PlayerPrefs.HasKey("3.mallmatch60"));
        Assert.Contains("awardRandomPossession mallmatch20", Got("prestige"));
        Assert.DoesNotContain("awardPossession hat-M01122", Got("prestige"));
    }

    [Fact]
    public void AllLevelsReachedTurnPrestigeOn()
    {
        SurrealDORRANOLogin.DORRANOPlayer = false;
        SurrealDORRANOLogin login = SignIn("player1");
        PrestigeSetter prestige = new GameObject("Prestige").AddComponent<PrestigeSetter>();
        prestige.PrestigeControl = new GameObject("PrestigeControl");
        prestige.PrestigeControl.SetActive(false);
        SurrealDORRANOLogin.gender = "male";

        login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(50, login));
        // A fixed 30 frames rather than PlayUntil, so that a late activation would still show
        // before the negative check.
        UnityStandIn.PlayFrames(30);
        Assert.False(prestige.PrestigeControl.activeSelf);

        login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(100, login));
        UnityStandIn.PlayFrames(30);
        Assert.True(prestige.PrestigeControl.activeSelf);
    }

    [Fact]
    public void SubscriberGetsTheDaysHiddenLevelAndItsPossessionOnceAMonth()
    {
        SurrealDORRANOLogin login = SignIn("subscriber");
        SurrealDORRANOLogin.Subscriber = true;
        UnityStandIn.PlayFrames(2);

        // The day's hidden level is expected within two frames, from 1 to 100, and also stored
        // under today's date as MMddyyyy.
        Assert.InRange(SurrealDORRANOLogin.iHiddenLevel, 1, 100);
        Assert.Equal(SurrealDORRANOLogin.iHiddenLevel, PlayerPrefs.GetInt(DateTime.Now.ToString("MMddyyyy")));

        SurrealDORRANOLogin.gender = "female";
        SurrealDORRANOLogin.PossessionRound = 3;
        SurrealDORRANOLogin.LastCompletedLevel = SurrealDORRANOLogin.iHiddenLevel;
        login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(SurrealDORRANOLogin.iHiddenLevel, login));
        // Two runs for the same level started together; the Single below requires the subscriber
        // possession to be awarded only once.
        login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(SurrealDORRANOLogin.iHiddenLevel, login));
        PlayUntil(() => PlayerPrefs.HasKey("3.mallmatchsub"));
        UnityStandIn.PlayFrames(30);

        Assert.Single(Got("subscriber"), "awardRandomPossession mallmatchsub");
    }

    [Fact]
    public void APetIsKeptOnceAndAfterLostPrefsOnlyAlpacaIsKeptAgain()
    {
        SurrealDORRANOLogin login = SignIn("pets");
        login.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet("rat", 0f, login));
        login.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet("alpaca", 0f, login));
        PlayUntil(() => PlayerPrefs.HasKey("rat") && PlayerPrefs.HasKey("alpaca"));
        Assert.True(PlayerPrefs.HasKey("rat"));

        // The device lost its PlayerPrefs; the server answers "reached limit"
        PlayerPrefs.DeleteAll();
        // Both pets are already in Got, so the server answers "reached limit" to both; the test
        // still expects alpaca stored again and rat not.
        login.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet("rat", 0f, login));
        login.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet("alpaca", 0f, login));
        PlayUntil(() => PlayerPrefs.HasKey("alpaca"));
        UnityStandIn.PlayFrames(30);

        Assert.True(PlayerPrefs.HasKey("alpaca"));
        Assert.False(PlayerPrefs.HasKey("rat"));
    }

    [Fact]
    public void AdvanceRoundRaisesTheServersRound()
    {
        SetRound("round", "3");
        SurrealDORRANOLogin login = SignIn("round");
        login.StartCoroutine(SurrealDORRANOLogin.AdvanceRound());
        // StartCoroutine steps the routine to its first wait before returning, so the flag is
        // already set here.
        Assert.True(SurrealDORRANOLogin.ResettingLevels);
        PlayUntil(() => !SurrealDORRANOLogin.ResettingLevels);

        Assert.False(SurrealDORRANOLogin.ResettingLevels);
        lock (RewardsServer.Players)
            Assert.Equal("4", RewardsServer.Players["round"].Profile["MallMatch"]);

        // An error page in place of the answer ends the reset too
        ErrorPage = "/rewards/mprAdvanceRound";
        login.StartCoroutine(SurrealDORRANOLogin.AdvanceRound());
        PlayUntil(() => !SurrealDORRANOLogin.ResettingLevels);
        Assert.False(SurrealDORRANOLogin.ResettingLevels);
    }
}
