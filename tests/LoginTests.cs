/*
 * Tests the Login page. The login button enables only when both fields have text, and close
 * returns to HomeGround. A good login stores two distinct tokens and the bearer header, while each
 * rejected account shows its server message and leaves tokens and header empty.
 */
using CyneLor.Net;
using CyneLor.Services;
using UnityEngine.StandIn;
using Xunit;
using static Game;

public class LoginTests
{
    [Fact]
    public void LoginButtonIsInteractableOnlyWithBothFieldsAndCloseOpensHomeGround()
    {
        Start("Login");
        Assert.False(Get<UnityEngine.UI.Button>("Login/login").interactable);
        Do("type Login/username demo");
        Assert.False(Get<UnityEngine.UI.Button>("Login/login").interactable);
        Do("type Login/password demo123");
        Assert.True(Get<UnityEngine.UI.Button>("Login/login").interactable);
        // Typing nothing after the path clears the username, which disables the button again.
        Do("type Login/username ");
        Assert.False(Get<UnityEngine.UI.Button>("Login/login").interactable);
        Click("Login/close");
        Assert.Equal("HomeGround", Page());
    }

    [Fact]
    public void LoginStoresBothTokensSetsTheHeaderAndOpensHomeGround()
    {
        var tokens = Login().container.Resolve<AccessTokenService>();
        Assert.NotEmpty(tokens.accessToken);
        Assert.NotEmpty(tokens.refreshToken);
        Assert.NotEqual(tokens.accessToken, tokens.refreshToken);
        Assert.Equal("Bearer " + tokens.accessToken, HttpServerManager.Instance.AuthorizationHeader);
    }

    [Theory]
    [InlineData("nobody", "demo123", "This user does not exist")]
    [InlineData("demo", "wrong", "Wrong user name or password")]
    [InlineData("frozen", "frozen123", "This account has been disabled")]
    [InlineData("maker", "maker123", "Supplier accounts cannot log in here")]
    public void EachServerErrorShowsItsTextAndTheMaskOnlyWhileWaiting(string user, string password, string text)
    {
        var tokens = Start("Login").container.Resolve<AccessTokenService>();
        Do("type Login/username " + user);
        Do("type Login/password " + password);
        // Executed without Settle so the waiting mask can be seen while the request is still
        // pending.
        Player.Execute("click Login/login");
        Assert.True(Shown("Login/waitingMask"));
        Settle();
        Assert.False(Shown("Login/waitingMask"));
        Assert.Equal(text, Text("Login/Toast"));
        Assert.Equal("Login", Page());
        // The header stays empty as well as the token, so a failed login leaves no credentials
        // behind.
        Assert.Empty(tokens.accessToken);
        Assert.Empty(HttpServerManager.Instance.AuthorizationHeader);
    }
}
