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
        Do("type Login/username ");
        Assert.False(Get<UnityEngine.UI.Button>("Login/login").interactable);
        Click("Login/close");
        Assert.Equal("HomeGround", Page());
    }
}
