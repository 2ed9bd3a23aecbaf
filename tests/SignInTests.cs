/*
 * Tests that the login object's Start signs the player in only when an account is set.
 */
using Xunit;

public class SignInTests : SceneTest
{
    [Fact]
    public void StartSignsInTheAccountThatIsSet()
    {
        SurrealDORRANOLogin.DORRANOPlayer = false;
        SignIn("player1");
        Assert.True(SurrealDORRANOLogin.GooglePlayAuthenticated);
    }

    [Fact]
    public void WithNoAccountStartLeavesThePlayerSignedOut()
    {
        // A null account removes PLAY_GAMES_ACCOUNT, so Start finds no account to sign in.
        SignIn(null);
        Assert.False(SurrealDORRANOLogin.GooglePlayAuthenticated);
    }
}
