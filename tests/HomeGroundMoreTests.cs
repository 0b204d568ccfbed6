/*
 * Checks the HomeGroundMore page reached through the show-more button. Its list fits inside the
 * root canvas and lists all eight latest products with prices, with an image loaded for the last
 * card. Back returns to HomeGround, and a card opens ProductDetail with its id.
 */
using Xunit;
using static Game;

public class HomeGroundMoreTests
{
    [Fact]
    public void ListsEveryLatestProductGoesBackAndOpensProductDetail()
    {
        Start("HomeGround");
        Click("HomeGround/recommendShowMoreButton");
        Assert.Equal("HomeGroundMore", Page());
        // A height between 1 and the canvas height means the list was laid out and is no taller
        // than the screen.
        Assert.InRange(Get<UnityEngine.RectTransform>("HomeGroundMore/latestListView").rect.height, 1, Get<UnityEngine.RectTransform>("/App/RootCanvas").rect.height);
        Assert.Equal(new[] { "Cable Knit Cardigan", "USD42.00", "Ribbed Pullover", "USD39.00", "Wool Coat", "USD96.00", "Baby Romper", "USD18.50",
            "Linen Shirt", "CNY150.00", "Summer Dress", "CNY199.00", "Denim Jacket", "CNY260.00", "Fleece Hoodie", "CNY88.00" }, Texts("HomeGroundMore/latestListView/content"));
        Assert.NotNull(Get<UnityEngine.UI.Image>("HomeGroundMore/latestListView/content/item7/image").sprite);
        Click("HomeGroundMore/backButton");
        Assert.Equal("HomeGround", Page());
        Click("HomeGround/recommendShowMoreButton");
        Click("HomeGroundMore/latestListView/content/item6/button");
        Assert.Equal("ProductDetail", Page());
        Assert.Equal(700, DetailRequest()["product_id"]);
    }
}
