/*
 * Drives the logged-in app to the Mine page through the account tab and checks the four profile
 * texts and the avatar sprite. It then logs out. The token service is resolved before logout so
 * the test can check that both tokens and the shared authorization header are emptied.
 */
using CyneLor.Net;
using CyneLor.Services;
using Xunit;
using static Game;

public class MineTests
{
    [Fact]
    public void ShowsUserInfoAndAvatarAndLogoutClearsTokensHeaderAndHistory()
    {
        Login();
        var app = Get<LorneTor.AppMain.App>("/App");
        var tokens = app.container.Resolve<AccessTokenService>();
        Click("HomeGround/accountButton");
        Assert.Equal("Mine", Page());
        Assert.Equal(new[] { "Demo Buyer", "Boutique", "demo@catalog.example", "555-0100" },
            new[] { "name", "category", "email", "telephone" }.Select(f => Text("Mine/" + f)));
        Assert.NotNull(Get<UnityEngine.UI.Image>("Mine/headIcon").sprite);

        Click("Mine/logoutButton");
        Assert.Equal("Login", Page());
        Assert.Empty(tokens.accessToken);
        Assert.Empty(tokens.refreshToken);
        Assert.Empty(HttpServerManager.Instance.AuthorizationHeader);
        // Going back after logout must not reach a page from before it. Settle lets the router
        // finish before Page is read.
        app.router.Back();
        Settle();
        Assert.Equal("Login", Page());
    }
}
