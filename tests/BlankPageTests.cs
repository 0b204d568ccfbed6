/*
 * Tests the onMessage commands typed at the blank page. A ShowProductDetail command stores both
 * tokens, sets the bearer header and opens ProductDetail with the given product id and open flag.
 * An unknown command or truncated JSON is only logged to standard error.
 */
using CyneLor.Net;
using CyneLor.Services;
using Xunit;
using static Game;

public class BlankPageTests
{
    /// <summary>
    /// Prefix of a player command; the JSON appended to it is the message.
    /// </summary>
    const string Send = "send UnityMessageManager onMessage ";

    [Fact]
    public void ShowProductDetailStoresTheTokensAndOpensProductDetail()
    {
        var tokens = Start("BlankPage").container.Resolve<AccessTokenService>();
        Do(Send + "{\"cmd\":\"ShowProductDetail\",\"data\":{\"access_token\":\"rn-access\",\"refresh_token\":\"rn-refresh\",\"is_open\":0,\"product_id\":704}}");
        Assert.Equal("ProductDetail", Page());
        Assert.Equal(("rn-access", "rn-refresh"), (tokens.accessToken, tokens.refreshToken));
        Assert.Equal("Bearer rn-access", HttpServerManager.Instance.AuthorizationHeader);
        Assert.Equal(704, DetailRequest()["product_id"]);
        Assert.Equal(0, DetailRequest()["is_open"]);
    }

    [Theory]
    [InlineData("{\"cmd\":\"ShowCart\",\"data\":{\"access_token\":\"rn-access\",\"refresh_token\":\"r\",\"is_open\":1,\"product_id\":704}}", "ShowCart")]
    [InlineData("{\"cmd\":\"ShowProductDetail\",\"data\":", "Exception:")]
    public void UnknownCommandsAndBrokenJsonAreLoggedAndNothingMoves(string message, string logged)
    {
        var tokens = Start("BlankPage").container.Resolve<AccessTokenService>();
        // Standard error is swapped for a writer only for this command and restored in finally, so
        // a failing Do cannot leave later tests writing into this log.
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        try { Do(Send + message); }
        finally { Console.SetError(stderr); }
        Assert.Contains("Error: ", log.ToString());
        Assert.Contains("BlankPageController", log.ToString());
        Assert.Contains(logged, log.ToString());
        Assert.Equal("BlankPage", Page());
        // The access token stays empty, so neither the ShowCart message, though it carries a
        // token, nor the broken one stored anything.
        Assert.Empty(tokens.accessToken);
    }
}
