/*
 * Covers the HomeGround page: the series carousel cells with their products, the banner carousel
 * stepping over time, and the four-card latest preview with its show-more button. Tabs behind
 * login ask for it until the user logs in, and product cards open ProductDetail with their id.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

public class HomeGroundTests
{
    const string Series = "HomeGround/seriesListView/content/", Latest = "HomeGround/recommendListViewScrollRect/content";

    /// <summary>
    /// Yields every child, inactive ones and the prefab included, so callers filter what they need.
    /// </summary>
    static IEnumerable<Transform> Children(string path) => Enumerable.Range(0, Find(path).transform.childCount).Select(Find(path).transform.GetChild);

    [Fact]
    public void ShowsSeriesCarouselAndLatestPreviewWithShowMore()
    {
        Start("HomeGround");
        Assert.Equal(new[] { "Cable Knit Cardigan", "USD42.00", "Wool Coat", "USD96.00", "Summer Dress", "CNY199.00" }, Texts(Series + "item0"));
        Assert.Equal(new[] { "Ribbed Pullover", "USD39.00", "Linen Shirt", "CNY150.00", "Denim Jacket", "CNY260.00" }, Texts(Series + "item1"));
        Assert.Equal(new[] { "Baby Romper", "USD18.50", "Fleece Hoodie", "CNY88.00" }, Texts(Series + "item2"));
        Assert.False(Shown(Series + "item3"));
        Assert.All(Find("HomeGround/seriesListView").GetComponentsInChildren<Image>(), i => Assert.NotNull(i.sprite));
        var series = Get<CyneLor.Presenters.SeriesListItemView>(Series + "item2");
        // Reusing cell item2 for another series with no products and a different thumb must clear
        // the old header image once loading settles.
        series.SetData(new CyneLor.Data.SeriesItem(new CyneLor.Data.SeriesDTO.Item { products = new(), thumb = "http://odm.catalog.example/files/img/none.png" }));
        Settle();
        Assert.True(series.headerImage.sprite == null, "a reused series cell keeps the last series' image");

        var banners = Children("HomeGround/indexThumbsCarousel").Where(c => c.name != "itemPrefab").ToList();
        Assert.Equal(3, banners.Count);
        Assert.All(banners, b => Assert.NotNull(b.GetComponent<Image>().sprite));
        // Only the first banner shows at start; after wait 3.2 the carousel has moved one step to
        // the second.
        Assert.Equal(new[] { true, false, false }, banners.Select(b => b.gameObject.activeSelf));
        Do("wait 3.2");
        Assert.Equal(new[] { false, true, false }, banners.Select(b => b.gameObject.activeSelf));

        // Only active children count, leaving out the template and hidden cells; the texts come as
        // name and price pairs per card.
        var cards = Children(Latest).Where(c => c.gameObject.activeSelf).ToList();
        Assert.Equal(new[] { "Cable Knit Cardigan", "USD42.00", "Ribbed Pullover", "USD39.00", "Wool Coat", "USD96.00", "Baby Romper", "USD18.50" }, Texts(Latest));
        Assert.Equal(4, cards.Count);
        Assert.All(cards, c => Assert.NotNull(c.Find("Image").GetComponent<Image>().sprite));
        Assert.True(Shown("HomeGround/recommendShowMoreButton"));
    }

    [Fact]
    public void TabsWithoutLoginAskForItCancelHidesTheDialogAndOkOpensLogin()
    {
        Start("HomeGround");
        // Each tab's dialog is dismissed before the next tab, so every tab is checked from a
        // closed dialog.
        foreach (var tab in new[] { "mineTabButton", "messageButton", "cartButton", "accountButton" })
        {
            Click("HomeGround/" + tab);
            Assert.Equal("HomeGround", Page());
            Assert.True(Shown("HomeGround/needLoginDialog"), tab);
            Click("HomeGround/needLoginDialogCancelButton");
            Assert.False(Shown("HomeGround/needLoginDialog"));
        }
        Click("HomeGround/cartButton");
        Click("HomeGround/needLoginDialogOKButton");
        Assert.Equal("Login", Page());
    }

    [Fact]
    public void TabsOpenTheirPagesOnceLoggedIn()
    {
        foreach (var (tab, page) in new[] { ("mineTabButton", "HomeMine"), ("messageButton", "Message"), ("cartButton", "Cart"), ("accountButton", "Mine") })
        {
            // Login starts the client afresh each time, so every tab is checked from a new
            // HomeGround.
            Login();
            Click("HomeGround/" + tab);
            Assert.Equal(page, Page());
        }
    }

    [Fact]
    public void ProductCardsOpenProductDetailWithTheirId()
    {
        // One card from the series carousel and the first clone in the latest preview, each with
        // the id the catalogue gives it.
        foreach (var (card, id) in new[] { (Series + "item2/contentTransform/itemPrefab(Clone)/button", 703), (Latest + "/recommendListViewPrefab(Clone)", 706) })
        {
            Start("HomeGround");
            Click(card);
            Assert.Equal("ProductDetail", Page());
            Assert.Equal(id, DetailRequest()["product_id"]);
        }
    }
}
