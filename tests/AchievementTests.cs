/*
 * Checks that finishing level 45 reports the floor 1 and floor 2 achievements, each at 100
 * percent, to the active social platform, and does not report floor 3.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

public class AchievementTests : SceneTest
{
    [Fact]
    public void FloorsReachedAreReportedUnderTheGamesIds()
    {
        SurrealDORRANOLogin.DORRANOPlayer = false;
        SurrealDORRANOLogin login = SignIn("player1");
        SurrealDORRANOLogin.gender = "female";
        login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(45, login));
        UnityStandIn.PlayFrames(30);

        IAchievement[] held = null;
        Social.Active.LoadAchievements(achievements => held = achievements);
        Assert.Contains(held, a => a.id == GPGSIds.achievement_floor_1 && a.percentCompleted == 100);
        Assert.Contains(held, a => a.id == GPGSIds.achievement_floor_2 && a.percentCompleted == 100);
        Assert.DoesNotContain(held, a => a.id == GPGSIds.achievement_floor_3);
    }
}
