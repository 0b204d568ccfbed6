/*
 * Drives the ProductDetail page end to end. Products are opened by a message to
 * UnityMessageManager from BlankPage, and then taps, clicks and waits run through Player and Game.
 * Helpers read a part's shared materials as hex colour and main-texture width, whether a component
 * object is active, and the error codes ThreeD reports. Through these the tests check selection,
 * fabrics, accessories, decals, component swaps, reset and the back button. Product 706 loads
 * fully, while 705 and 707 end in a loading error.
 */
using CyneLor.Three;
using CyneLor.Three.Data;
using CyneLor.Three.Worker;
using LlockhamIndustries.Decals;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Game;

public class ProductDetailTests
{
    /// <summary>
    /// Parts is the path under which loaded product objects sit. Cloth's materials are the body
    /// first and the button band second.
    /// </summary>
    const string Page3D = "ProductDetail/", Parts = "ProductDetail/threeDModule/productParent/", Cloth = "ProductObj706_1";
    // The screen centre hits the body; the button band (group BTN01) lies lower, at y 488.
    const string TapBody = "tap 960 540", TapBand = "tap 960 488";

    // Opens a product as React Native does, from BlankPage.
    static void Open(int id, bool settle = true)
    {
        Start("BlankPage");
        // The message carries empty tokens and is_open 1. With settle false, a test can look at
        // the page while loading still runs.
        Player.Execute("send UnityMessageManager onMessage {\"cmd\":\"ShowProductDetail\",\"data\":{\"access_token\":\"\",\"refresh_token\":\"\",\"is_open\":1,\"product_id\":" + id + "}}");
        if (settle) Settle();
    }

    static Material[] Mats(string part) => Get<MeshRenderer>(Parts + part).sharedMaterials;

    /// <summary>
    /// Converting to Color32 rounds each channel to a byte, so colours compare as six hex digits
    /// without float noise.
    /// </summary>
    static string Hex(Material m)
    {
        Color32 k = m.color;
        return $"{k.r:X2}{k.g:X2}{k.b:X2}";
    }

    /// <summary>
    /// A result of 0 means no main texture.
    /// </summary>
    static int TexWidth(Material m) => m.mainTexture == null ? 0 : m.mainTexture.width;

    /// <summary>
    /// The keys join the type number and the id, so ComponentInfo(url, "523", 12) becomes "12_523".
    /// </summary>
    static bool Active(string component) => ThreeD.Instance.productParent.productManager.componentObjs[component].activeSelf;

    /// <summary>
    /// The listener stays attached and keeps filling the returned list, so call this before the
    /// actions whose error codes are checked.
    /// </summary>
    static List<InteractionEvent.ErrorCode> Errors()
    {
        var errors = new List<InteractionEvent.ErrorCode>();
        ThreeD.Instance.InteractionEvents.AddListener((type, code) => { if (type == InteractionEvent.EventType.Error) errors.Add(code); });
        return errors;
    }

    /// <summary>
    /// GetComponentsInChildren without includeInactive skips inactive objects, so hidden item
    /// objects aren't counted.
    /// </summary>
    static int ItemCount(string list) => Find(Page3D + list + "/content").GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("item"));

    [Fact]
    public void LoadingEndsInAllReadyOrErrorAndHidesTheMask()
    {
        foreach (var (id, expected) in new[] { (706, LoadingEvent.EventType.AllReady), (705, LoadingEvent.EventType.Error), (707, LoadingEvent.EventType.Error) })
        {
            // The page is opened without settling, so the mask can be seen and the listener is
            // attached before loading ends.
            Open(id, false);
            Assert.True(Shown(Page3D + "waitingMask"));
            var events = new List<LoadingEvent.EventType>();
            ThreeD.Instance.LoadingEvents.AddListener((type, code) => events.Add(type));
            Settle();
            Assert.Equal(expected, events.Last());
            Assert.False(Shown(Page3D + "waitingMask"));
        }
        Assert.Equal("ProductDetail", Page());
        // After the final failed load, no mesh renderer is left under the product parent.
        Assert.Empty(Find(Parts.TrimEnd('/')).GetComponentsInChildren<MeshRenderer>());
    }

    [Fact]
    public void CategoryListHoldsFabricDecalComponentTypesThenAccessoryTypesAndShowsTheirLists()
    {
        Open(706);
        // Item indexes below follow this order: item0 Fabric, item1 Decal, item2 Collar, item3
        // Sleeve, item4 Buttons and item5 Zippers.
        Assert.Equal(new[] { "Fabric", "Decal", "Collar", "Sleeve", "Buttons", "Zippers" }, Texts(Page3D + "opTypeListView/content"));
        Assert.Equal(2, ItemCount("fabricListView"));
        // Choosing another type hides the list that was shown before.
        Click(Page3D + "opTypeListView/content/item3/button");
        Assert.False(Shown(Page3D + "fabricListView"));
        Assert.Equal(3, ItemCount("componentListView"));
        Click(Page3D + "opTypeListView/content/item5/button");
        Assert.False(Shown(Page3D + "componentListView"));
        Assert.Equal(1, ItemCount("accessoryListView"));
        Click(Page3D + "opTypeListView/content/item1/button");
        Assert.Equal(2, ItemCount("decalListView"));
        Click(Page3D + "opTypeListView/content/item0/button");
        Assert.True(Shown(Page3D + "fabricListView/content/item0"));
        Assert.False(Shown(Page3D + "decalListView"));
    }

    [Fact]
    public void TappedPartTurnsGrayThenTakesTheFabricAndItsLinkedAccessory()
    {
        Open(706);
        Do(TapBody);
        // The tapped body material turns 808080 at once. After the wait it gets its colour back
        // and stays the selected part, which the fabric then goes to.
        Assert.Equal(new[] { "808080", "D9CC99" }, Mats(Cloth).Select(Hex));
        Do("wait 0.5");
        Assert.Equal("40528C", Hex(Mats(Cloth)[0]));
        Click(Page3D + "fabricListView/content/item0/button");
        var body = Mats(Cloth)[0];
        // Fabric item0 gives the body white, a 32-pixel texture, tiling of (3, 85/30) and a normal
        // map.
        Assert.Equal(("FFFFFF", 32), (Hex(body), TexWidth(body)));
        Assert.Equal(new Vector2(3f, 85f / 30), body.GetTextureScale("_MainTex"));
        Assert.NotNull(body.GetTexture("_BumpMap"));
        // Fabric 901 links accessory 801 (BTN01, #6b4a2b), which colours and textures the button band.
        var band = Mats(Cloth)[1];
        Assert.Equal(("6B4A2B", 16), (Hex(band), TexWidth(band)));
    }

    [Fact]
    public void FabricWithoutSelectedPartShowsTheLocalizedMessage()
    {
        Open(706);
        var errors = Errors();
        // With no part tapped first, the fabric click shows the toast, reports NoSelectedMaterial
        // once and leaves the body's colour and 16-pixel texture as they were.
        Click(Page3D + "fabricListView/content/item1/button");
        Assert.Equal("Please tap a part of the garment first", Text(Page3D + "Toast"));
        Assert.Equal(new[] { InteractionEvent.ErrorCode.NoSelectedMaterial }, errors);
        Assert.Equal(("40528C", 16), (Hex(Mats(Cloth)[0]), TexWidth(Mats(Cloth)[0])));
    }

    [Fact]
    public void TapOnAccessoryPartOpensItsListAndAccessoryColoursAndTexturesItsParts()
    {
        Open(706);
        var errors = Errors();
        // Tapping the band grays it, hides the fabric list and shows an accessory list of two
        // items.
        Do(TapBand);
        Assert.Equal(new[] { "40528C", "808080" }, Mats(Cloth).Select(Hex));
        Assert.False(Shown(Page3D + "fabricListView"));
        Assert.Equal(2, ItemCount("accessoryListView"));
        Do("wait 0.5");
        // No part of this garment belongs to the zipper type: nothing changes.
        Click(Page3D + "opTypeListView/content/item5/button");
        Click(Page3D + "accessoryListView/content/item0/button");
        Assert.Equal(new[] { InteractionEvent.ErrorCode.NoMatchedAccessory }, errors);
        Assert.Equal(new[] { "40528C", "D9CC99" }, Mats(Cloth).Select(Hex));
        // Pearl button 802 also colours the buttons of component 512, once it is worn.
        Click(Page3D + "opTypeListView/content/item2/button");
        Click(Page3D + "componentListView/content/item1/button");
        Click(Page3D + "opTypeListView/content/item4/button");
        Click(Page3D + "accessoryListView/content/item1/button");
        var collar = ThreeD.Instance.productParent.productManager.componentObjs["11_512"].GetComponent<MeshRenderer>().sharedMaterials;
        foreach (var button in new[] { Mats(Cloth)[1], collar[1] })
            Assert.Equal(("F2EEE4", 16), (Hex(button), TexWidth(button)));
        Assert.Equal("40528C", Hex(Mats(Cloth)[0]));
        Assert.NotEqual("F2EEE4", Hex(collar[0]));
    }

    [Fact]
    public void ColoursGivenToTheSelectionStayWhenAnotherPartIsTappedAndTheTextureReachesItsParts()
    {
        Open(706);
        Do(TapBody);
        Do("wait 0.5");
        // Fabric item1 goes to the body selected by the tap and wait, and the later band tap must
        // not undo it.
        Click(Page3D + "fabricListView/content/item1/button");
        Do(TapBand);
        Assert.Equal("FFFFFF", Hex(Mats(Cloth)[0]));
        Do("wait 0.5");
        // Fetched afresh, the pearl button's texture arrives after the next tap.
        File.Delete(CyneLor.Three.Net.HttpServer.getSaveNameByUrl("http://odm.catalog.example/files/img/acc-802.png"));
        // Player.Execute clicks without settling, so the body tap lands while the texture is still
        // downloading, and the band must still receive it.
        Player.Execute("click " + Page3D + "accessoryListView/content/item1/button");
        Do(TapBody);
        Assert.Equal(("F2EEE4", 16), (Hex(Mats(Cloth)[1]), TexWidth(Mats(Cloth)[1])));
    }

    [Fact]
    public void DecalIsAddedResizedPlacedByTapAndAnotherIsDeleted()
    {
        Open(706);
        var errors = Errors();
        Click(Page3D + "opTypeListView/content/item1/button");
        Click(Page3D + "decalListView/content/item0/button");
        // A decal that has not been placed sits at the scene root.
        var decal = Find("/print");
        Assert.NotNull(decal.GetComponent<ProjectionRenderer>());
        // 10 cm at the product's scale 0.0625: 0.0625 * 10 * 0.06.
        Assert.Equal(0.0375f, decal.transform.localScale.x, 4);
        Click(Page3D + "decalBiggerButton");
        // Bigger multiplies the scale by 1.1 (0.0375 to 0.04125), and smaller by 0.9 (0.04125 to
        // 0.037125).
        Assert.Equal(0.04125f, decal.transform.localScale.x, 4);
        Click(Page3D + "decalSmallerButton");
        Assert.Equal(0.037125f, decal.transform.localScale.x, 4);
        // Tapping moves the same object under the cloth, which places it and clears the decal
        // selection. Bigger then reports NoSelectedDecal and changes nothing.
        Do(TapBody);
        Assert.Same(decal, Find(Parts + Cloth + "/print"));
        var placed = decal.transform.localScale;
        Click(Page3D + "decalBiggerButton");
        Assert.Equal(new[] { InteractionEvent.ErrorCode.NoSelectedDecal }, errors);
        Assert.Equal(placed, decal.transform.localScale);
        Click(Page3D + "decalListView/content/item1/button");
        // The second decal's y scale, 0.01875, is half of the first decal's 0.0375.
        Assert.Equal(0.01875f, Find("/print").transform.localScale.y, 4);
        // Delete removes only the new, unplaced decal, and the placed one stays.
        Click(Page3D + "deleteDecalButton");
        Assert.False(Shown("/print"));
        Assert.True(Shown(Parts + Cloth + "/print"));
    }

    [Fact]
    public void ComponentSwapsInWithItsGroupPartner()
    {
        Open(706);
        // Collar 511 and sleeve 521 are worn at the start.
        Assert.True(Active("11_511") && Active("12_521"));
        Click(Page3D + "opTypeListView/content/item2/button");
        // Collars chosen while the ones before them still load take over, with their group.
        Player.Execute("click " + Page3D + "componentListView/content/item1/button");
        Player.Execute("click " + Page3D + "componentListView/content/item0/button");
        // Until the chosen collars finish loading, the worn components stay active.
        Assert.True(Active("11_511") && Active("12_521"));
        Click(Page3D + "componentListView/content/item1/button");
        // Collar 512 brings its group partner, sleeve 522, and both 511 and 521 are switched off.
        Assert.Equal((true, true, false, false), (Active("11_512"), Active("12_522"), Active("11_511"), Active("12_521")));
        // Cap sleeve 523 has no group: the collar stays.
        Click(Page3D + "opTypeListView/content/item3/button");
        Click(Page3D + "componentListView/content/item2/button");
        Assert.Equal((true, false, true), (Active("12_523"), Active("12_522"), Active("11_512")));
    }

    [Fact]
    public void ComponentWhoseMeshUrlCarriesAQueryLoads()
    {
        Open(706);
        // The mesh URL is on another host and carries a query string, and the object is still
        // filed under key 12_523.
        ThreeD.Instance.ChangeComponent(new ComponentInfo("http://odm.garments.example/files/mesh/706/sleeve-523.json?v=2", "523", 12));
        Settle();
        Assert.NotNull(ThreeD.Instance.productParent.productManager.componentObjs["12_523"].GetComponent<MeshRenderer>());
    }

    [Fact]
    public void LoadingTheProductAgainEndsInOneAllReadyWithItsMeshesIn()
    {
        Open(706);
        var loader = ThreeD.Instance.productParent.productManager;
        var ready = new List<bool>();
        // At each AllReady the listener records whether every object in objFinder has its
        // MeshRenderer. A reload must fire AllReady exactly once, with all meshes in place.
        ThreeD.Instance.LoadingEvents.AddListener((type, code) => { if (type == LoadingEvent.EventType.AllReady) ready.Add(loader.objFinder.Values.All(o => o.GetComponent<MeshRenderer>() != null)); });
        ThreeD.Instance.LoadProductById("706");
        Settle();
        Assert.Equal(new[] { true }, ready);
    }

    [Fact]
    public void MeshWhoseBufferFailsToDownloadReportsFailure()
    {
        Open(706);
        var objLoader = new ObjLoader();
        objLoader.Init();
        // The buffer download fails, and both load methods must call back with false.
        var mesh = new MeshData(0, 0, 0, "none.bin", "http://odm.garments.example/files/mesh/706/", new List<MaterialData>());
        var results = new List<bool>();
        objLoader.LoadObj(mesh, new RenderMesh(), new GameObject("a"), results.Add);
        objLoader.LoadObjWithMat(mesh, new RenderMesh(), new GameObject("b"), null, results.Add);
        Settle();
        Assert.Equal(new[] { false, false }, results);
    }

    [Fact]
    public void ResetRestoresMaterialsRemovesDecalsAndBringsBackInitialComponents()
    {
        Open(706);
        Do(TapBody);
        Do("wait 0.5");
        Click(Page3D + "fabricListView/content/item0/button");
        Click(Page3D + "opTypeListView/content/item1/button");
        Click(Page3D + "decalListView/content/item0/button");
        Do(TapBody);
        Click(Page3D + "decalListView/content/item1/button");
        Click(Page3D + "opTypeListView/content/item2/button");
        Click(Page3D + "componentListView/content/item1/button");
        Assert.Equal("FFFFFF", Hex(Mats(Cloth)[0]));
        Click(Page3D + "resetButton");
        // The body is back at 40528C with its 16-pixel texture, and the band at D9CC99 with no
        // texture.
        Assert.Equal(new[] { ("40528C", 16), ("D9CC99", 0) }, Mats(Cloth).Select(m => (Hex(m), TexWidth(m))));
        Assert.False(Shown("/print") || Shown(Parts + Cloth + "/print"));
        Assert.Equal((true, true, false, false), (Active("11_511"), Active("12_521"), Active("11_512"), Active("12_522")));
    }

    [Fact]
    public void ShowOrHideTogglesTheMannequin()
    {
        Open(706);
        // Only the mannequin is hidden; the garment stays shown.
        Click(Page3D + "showOrHideModelButton");
        Assert.False(Shown(Parts + "ProductObjmannequin"));
        Assert.True(Shown(Parts + Cloth));
        Click(Page3D + "showOrHideModelButton");
        Assert.True(Shown(Parts + "ProductObjmannequin"));
    }

    [Fact]
    public void BackTellsReactNativeAndReturnsToThePageBefore()
    {
        // The page is opened from HomeGround's recommend list rather than by a message.
        Start("HomeGround");
        Click("HomeGround/recommendListViewScrollRect/content/recommendListViewPrefab(Clone)");
        Assert.Equal("ProductDetail", Page());
        Click(Page3D + "backButton");
        Assert.Contains("\"cmd\":\"ProductDetailIsClosed\"", UnityMessageManager.Instance.lastMessageToRN);
        Assert.Equal("HomeGround", Page());
    }
}
