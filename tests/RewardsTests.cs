using UnityEngine;
using Xunit;

public class RewardsTests : SceneTest
{
    [Fact]
    public void LookupTakesGenderAndRoundFromTheServer()
    {
        lock (RewardsServer.Players)
            RewardsServer.Players["lookup"].Profile["MallMatch"] = "2";
        SurrealDORRANOLogin login = SignIn("lookup");
        login.StartCoroutine(SurrealDORRANOLogin.DetermineDORRANOStatus());
        PlayUntil(() => SurrealDORRANOLogin.gender != null);

        Assert.Equal("female", SurrealDORRANOLogin.gender);
        Assert.Equal(2, SurrealDORRANOLogin.PossessionRound);
        Assert.Contains("sendChat  started Mall Match", Got("lookup"));
    }
}
