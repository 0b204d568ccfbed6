// Runs the client as the example host does, against the catalogue stand-in started in-process on
// a free loopback port, with a fresh persistentDataPath and English as the system language.
using System.Globalization;
using System.Runtime.CompilerServices;
using CatalogServer;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    public static CatalogInstance Catalog { get; private set; }

    [ModuleInitializer]
    public static void Initialize()
    {
        Catalog = CatalogHost.Start(0);
        Environment.SetEnvironmentVariable("HTTP_PROXY", Catalog.ProxyUrl);
        var data = Path.Combine(Path.GetTempPath(), "cynelor-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
        CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
    }

    /// <summary>Starts the client on the given page, as the example host does, and lets it settle.</summary>
    public static LorneTor.AppMain.App Start(string page)
    {
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        Player.Reset();
        var app = ExampleHost.BuildScene(page);
        Settle();
        return app;
    }

    public static void Settle()
    {
        Assert.True(Player.RunUntilQuiet(20), "the client did not settle");
    }

    /// <summary>A typed command, as a user gives it, then waits for the replies.</summary>
    public static void Do(string command)
    {
        Player.Execute(command);
        Settle();
    }

    public static void Click(string path)
    {
        Assert.True(Find(path).GetComponent<Button>().interactable, path + " is not interactable");
        Do("click " + path);
    }

    public static GameObject Find(string path)
    {
        var go = GameObject.Find(path);
        Assert.True(go != null, path + " is not shown");
        return go;
    }

    public static bool Shown(string path)
    {
        return GameObject.Find(path) != null;
    }

    public static T Get<T>(string path) where T : Component
    {
        return Find(path).GetComponent<T>();
    }

    public static string Text(string path)
    {
        return Get<Text>(path).text;
    }

    /// <summary>The texts of the active children's Text components under a path, in order.</summary>
    public static List<string> Texts(string path)
    {
        return Find(path).GetComponentsInChildren<Text>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.text).ToList();
    }

    /// <summary>The page the router shows now.</summary>
    public static string Page()
    {
        var canvas = Find("/App/RootCanvas").transform;
        return Enumerable.Range(0, canvas.childCount).Select(canvas.GetChild).Where(c => c.gameObject.activeSelf).Select(c => c.name).Single();
    }

    /// <summary>The parameters the router handed to the ProductDetail page now shown.</summary>
    public static Dictionary<string, object> DetailRequest()
    {
        return Get<CyneLor.Presenters.ProductDetailPresenter>("/App/RootCanvas/ProductDetail").container.Resolve<Karma.IRequest>().parameters;
    }

    public static LorneTor.AppMain.App Login()
    {
        var app = Start("Login");
        Do("type Login/username demo");
        Do("type Login/password demo123");
        Click("Login/login");
        Assert.Equal("HomeGround", Page());
        return app;
    }
}
