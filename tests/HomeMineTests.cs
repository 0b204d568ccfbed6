/*
 * Tests the HomeMine page opened from the mine tab after login. It checks the supplier list and
 * chosen supplier, and that supplier's products and style types. It also checks how list items are
 * anchored for each alignment, and narrowing by style type and keyword, alone and together.
 */
using Xunit;
using static Game;

public class HomeMineTests
{
    const string Products = "HomeMine/recommendProductListView/content", Types = "HomeMine/styleTypeListView/content/";

    /// <summary>
    /// Products show a name then a price, so the even positions are the names.
    /// </summary>
    static List<string> Names() => Texts(Products).Where((t, i) => i % 2 == 0).ToList();

    static void Open()
    {
        Login();
        Click("HomeGround/mineTabButton");
        Assert.Equal("HomeMine", Page());
    }

    [Fact]
    public void ListsSuppliersSelectsTheFirstAndShowsTheChosenOnesProducts()
    {
        Open();
        Assert.Equal(new[] { "Linden Knitwear", "Harbour Textiles" }, Texts("HomeMine/supplierListView/content"));
        Assert.Equal("Linden Knitwear", Text("HomeMine/currentSelectedSupplierName"));
        Assert.Equal(new[] { "Cable Knit Cardigan", "USD42.00", "Ribbed Pullover", "USD39.00", "Wool Coat", "USD96.00", "Baby Romper", "USD18.50" }, Texts(Products));
        Assert.Equal(new[] { "All", "Women", "Men", "Kids" }, Texts(Types.TrimEnd('/')));
        var styleTypes = Get<NSUListView.USimpleListView>("HomeMine/styleTypeListView");
        // The list is switched to a horizontal layout only to check item anchoring, then set back
        // to vertical so the clicks below see the usual layout.
        styleTypes.layout = NSUListView.Layout.Horizontal;
        styleTypes.alignment = NSUListView.Alignment.Top;
        Assert.True(styleTypes.GetItemAnchorPos(0).y > 0, "a top-aligned horizontal item sits below the middle");
        styleTypes.alignment = NSUListView.Alignment.Bottom;
        Assert.True(styleTypes.GetItemAnchorPos(0).y < 0, "a bottom-aligned horizontal item sits above the middle");
        styleTypes.layout = NSUListView.Layout.Vertical;
        Click("HomeMine/currentSelectedSupplierButton");
        Click("HomeMine/supplierListView/content/item1/button");
        Assert.Equal("Harbour Textiles", Text("HomeMine/currentSelectedSupplierName"));
        Assert.Equal(new[] { "Linen Shirt", "CNY150.00", "Summer Dress", "CNY199.00", "Denim Jacket", "CNY260.00", "Fleece Hoodie", "CNY88.00" }, Texts(Products));
        Assert.Equal(new[] { "All", "Women", "Men" }, Texts(Types.TrimEnd('/')));
    }

    [Fact]
    public void StyleTypeAndKeywordNarrowAloneAndTogetherAndAProductOpensProductDetail()
    {
        Open();
        Click("HomeMine/currentSelectedSupplierButton");
        Click("HomeMine/supplierListView/content/item1/button");
        // Index 2 is the third style type, Men for this supplier; item0 then goes back to All
        // before the keyword is typed.
        Click(Types + "item2/button");
        Assert.Equal(new[] { "Linen Shirt", "Denim Jacket", "Fleece Hoodie" }, Names());
        Click(Types + "item0/button");
        Do("type HomeMine/searchKeywordInputField s");
        // The keyword s with All keeps names holding an s in either case, Linen Shirt and Summer
        // Dress; Men together with s leaves only Linen Shirt.
        Assert.Equal(new[] { "Linen Shirt", "Summer Dress" }, Names());
        Click(Types + "item2/button");
        Assert.Equal(new[] { "Linen Shirt" }, Names());
        Click(Products + "/item0/button");
        Assert.Equal("ProductDetail", Page());
        Assert.Equal(702, DetailRequest()["product_id"]);
    }
}
