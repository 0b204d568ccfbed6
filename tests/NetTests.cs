// The client's network layer (CyneLor.Net and CyneLor.Three.Net) against the catalogue stand-in.
using System.Text.RegularExpressions;
using CyneLor.Data;
using CyneLor.Net;
using CyneLor.Three;
using CyneLor.Three.Worker;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using Xunit;
using static CyneLor.Data.BaseModel;
using static Wire;
using Three = CyneLor.Three.Net;

/// <summary>
/// Holds shared constants and helpers for both network test classes, which import it statically.
/// Login and UserInfo are read from the HttpApi singleton on every access, so they follow whatever
/// URLs it holds.
/// </summary>
static class Wire
{
    public const string Api = "http://odm.catalog.example/";
    // https bypasses the HTTP proxy and reaches a closed loopback port: a network error.
    public const string Refused = "https://127.0.0.1:1/x";
    public static string Login => HttpApi.Instance.flushTokenUrl;
    public static string UserInfo => HttpApi.Instance.getUserInfo;

    /// <summary>
    /// Turns a callback API into a blocking call. The callback stores the result and sets a flag,
    /// and Player.RunUntil advances the player until the flag is set or the limit of 10 passes,
    /// failing with "no callback". A callback that never fires fails the test instead of hanging,
    /// and a callback given null still counts as answered.
    /// </summary>
    public static T Await<T>(Action<Action<T>> call)
    {
        T result = default;
        bool done = false;
        call(r => { result = r; done = true; });
        Assert.True(Player.RunUntil(() => done, 10), "no callback");
        return result;
    }

    /// <summary>
    /// Builds a password-grant form in which only the password varies. "demo123" logs in and
    /// "wrong" gets the error reply.
    /// </summary>
    public static Dictionary<string, string> Fields(string password) => new()
    {
        ["grant_type"] = "password", ["client_id"] = "1", ["client_secret"] = "YOUR_CLIENT_SECRET", ["username"] = "demo", ["password"] = password,
    };

    /// <summary>
    /// Gives the same fields as multipart sections for Post, which takes IMultipartFormSection
    /// lists, while SyncPostText takes the dictionary.
    /// </summary>
    public static List<IMultipartFormSection> Form(string password) =>
        Fields(password).Select(f => (IMultipartFormSection)new MultipartFormDataSection(f.Key, f.Value)).ToList();

    /// <summary>
    /// Decodes with a fixed "test" label through BaseModel.Decode. The last NetTests test shows
    /// that truncated, empty or null JSON gives null here.
    /// </summary>
    public static T Dto<T>(string json) where T : BaseDTO => Decode<T>("test", json);
}

public class NetTests
{
    static HttpServerManager M => HttpServerManager.Instance;

    [Fact]
    public void GetTextGivesTheNetErrorAtOnceOrTriesThreeTimesWithAnInterval()
    {
        // Each test resets the player first, so singletons, pooled textures and pending callbacks
        // from an earlier test don't carry over.
        Player.Reset();
        // Without an interval argument, a refused request answers at once with a body whose error
        // field is "Net Error", which CheckError reports.
        Assert.True(CheckError(Dto<BaseDTO>(Await<string>(cb => M.GetText(Refused, cb))), out var error));
        Assert.Equal("Net Error", error);
        // The retries show only in the error log, so stderr is captured for the second call and
        // restored in finally even if Await fails.
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        // Interval 1 turns on retrying, and the "?again" suffix keeps these log lines apart from
        // the first call's.
        try { Await<string>(cb => M.GetText(Refused + "?again", cb, 1)); }
        finally { Console.SetError(stderr); }
        // Three matching lines mean three attempts before the callback finally fires.
        Assert.Equal(3, Regex.Matches(log.ToString(), Regex.Escape(Refused + "?again with error")).Count);
    }

    [Fact]
    public void GetTextureSavesTheImageSharesOneDownloadAndServesRepeatsFromThePool()
    {
        Player.Reset();
        const string url = Api + "files/img/decal-952.png";
        // The save path mirrors the URL path under persistentDataPath. The file is deleted so the
        // image has to be downloaded, not read from disk.
        var file = HttpServer.getSaveNameByUrl(url);
        Assert.StartsWith(Application.persistentDataPath, file);
        Assert.EndsWith("/files/img/decal-952.png", file);
        File.Delete(file);
        Texture2D a = null, b = null, again = null;
        // Both requests are made before any frame runs, so they must share one download and
        // receive the same Texture2D.
        M.GetTexture(url, t => a = t);
        M.GetTexture(url, t => b = t);
        Assert.True(Player.RunUntil(() => a != null && b != null, 10));
        Assert.Same(a, b);
        Assert.Equal(32, a.width);
        Assert.True(File.Exists(file));
        // No frames run between this call and the assert, so the repeat is answered at once from
        // the pool with the same instance.
        M.GetTexture(url, t => again = t);
        Assert.Same(a, again);
    }

    [Fact]
    public void GetTextureGivesNullAndKeepsNoFileForANonImageOrAFailedRequest()
    {
        Player.Reset();
        // One URL is a JSON file and the other doesn't exist. Both must give null and leave
        // nothing at the save path.
        foreach (var url in new[] { Api + "files/mesh/706/cloth.json", Api + "files/img/none.png" })
        {
            Assert.Null(Await<Texture2D>(cb => M.GetTexture(url, cb)));
            Assert.False(File.Exists(HttpServer.getSaveNameByUrl(url)), url);
        }
    }

    [Fact]
    public void DownloadFileSavesTheBytesKeepsAnExistingFileAndGivesNullOnAFailure()
    {
        Player.Reset();
        string url = Api + "files/mesh/706/cloth.bin", dir = Application.persistentDataPath;
        string saved = Path.Combine(dir, "cloth-saved.bin"), kept = Path.Combine(dir, "cloth-kept.bin"), none = Path.Combine(dir, "none.bin");
        File.Delete(saved);
        // The reference bytes come from the data folder beside the test binaries, which is the
        // file the server sends.
        var bytes = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data/files/mesh/706/cloth.bin"));
        Assert.Equal(bytes, Await<byte[]>(cb => M.DownloadFile(url, saved, cb)));
        Assert.Equal(bytes, File.ReadAllBytes(saved));
        // When a file already exists at the save path, its two bytes come back instead of the
        // download.
        File.WriteAllBytes(kept, new byte[] { 1, 2 });
        Assert.Equal(new byte[] { 1, 2 }, Await<byte[]>(cb => M.DownloadFile(url, kept, cb)));
        // A failed download gives null and writes no file.
        Assert.Null(Await<byte[]>(cb => M.DownloadFile(Api + "files/none.bin", none, cb)));
        Assert.False(File.Exists(none));
    }

    [Fact]
    public void PostSendsTheFormFieldsAndItsTokenOpensUserInfo()
    {
        Player.Reset();
        // With a wrong password the token reply carries an error field, which CheckError returns
        // as invalid_credentials.
        Assert.True(CheckError(Dto<TokenDTO>(Await<string>(cb => M.Post(Login, Form("wrong"), cb))), out var error));
        Assert.Equal("invalid_credentials", error);
        var token = Dto<TokenDTO>(Await<string>(cb => M.Post(Login, Form("demo123"), cb)));
        Assert.False(CheckError(token, out _));
        // UpdateAuthorization sets the header that later requests carry, which is what lets the
        // user-info request succeed.
        M.UpdateAuthorization(token.access_token);
        var user = Dto<UserInfoDTO>(Await<string>(cb => M.GetText(UserInfo, cb)));
        Assert.False(CheckState(user, out _));
        Assert.Equal("Demo Buyer", user.data.name);
    }

    [Fact]
    public void A401ToARequestWithATokenGoesToTheHandlerOrGivesNull()
    {
        Player.Reset();
        // With no token set, the 401 body reaches the callback as a state-false reply carrying its
        // message.
        Assert.True(CheckState(Dto<UserInfoDTO>(Await<string>(cb => M.GetText(UserInfo, cb))), out var message));
        Assert.Equal("Unauthenticated.", message);
        M.UpdateAuthorization("expired");
        // With a token set and no handler assigned, a 401 gives the callback null.
        Assert.Null(Await<string>(cb => M.GetText(UserInfo, cb)));
        (string url, Action<string> callback, int interval) seen = default;
        bool answered = false;
        Action<string> callback = _ => answered = true;
        // Once the handler is assigned, the 401 goes to it with the original url, callback and
        // interval so it can retry, and the callback itself is not called.
        M.OnAccessTokenInvalidWhenGetText = (u, c, i) => seen = (u, c, i);
        M.GetText(UserInfo, callback, 2);
        Assert.True(Player.RunUntil(() => seen.url != null, 10));
        Assert.Equal((UserInfo, callback, 2), seen);
        // Settle runs the remaining frames, so a late call to the callback would still be caught.
        Game.Settle();
        Assert.False(answered);
    }

    [Fact]
    public void SyncPostTextLogsInSyncGetTextCarriesTheTokenAndFailuresGiveTheirErrorJson()
    {
        Player.Reset();
        // The sync methods block and return the body directly, with no callback or RunUntil.
        var token = Dto<TokenDTO>(M.SyncPostText(Login, Fields("demo123")));
        Assert.False(CheckError(token, out _));
        M.UpdateAuthorization(token.access_token);
        Assert.False(CheckState(Dto<UserInfoDTO>(M.SyncGetText(UserInfo)), out _));
        // On a network failure each sync call returns JSON whose error field names the method.
        Assert.Equal("SyncGetText Error", Dto<BaseDTO>(M.SyncGetText(Refused)).error);
        Assert.Equal("SyncPostText Error", Dto<BaseDTO>(M.SyncPostText(Refused, Fields("demo123"))).error);
    }

    [Fact]
    public void QueueRunsItsTasksOneAfterAnotherThenItsCallback()
    {
        Player.Reset();
        var order = new List<string>();
        // The refused text task with retries is slow and the local file task is fast. The recorded
        // order therefore proves that the queue waits for each task's callback before starting the
        // next one, and runs its own callback last.
        var queue = new HttpServerQueue(() => order.Add("done"));
        queue.Enqueue(new HttpTextTask(Refused, _ => order.Add("slow"), 1));
        queue.Enqueue(new HttpFileTask(Api + "files/mesh/706/cloth.bin", _ => order.Add("fast"), Path.Combine(Application.persistentDataPath, "queued.bin")));
        HttpServerQueueManager.Instance.StartHttpServerQueue(queue);
        Assert.True(Player.RunUntil(() => order.Contains("done"), 10));
        Assert.Equal(new[] { "slow", "fast", "done" }, order);
    }

    [Fact]
    public void TexturePoolDropsTheLeastRecentlyUsedTexturePastFiftyMegabytes()
    {
        Player.Reset();
        var pool = new CyneLor.TexturePool();
        // Init sets the 50 MB budget. Each 1024x1024 texture counts 9.36 MB.
        pool.Init();
        pool.AddTexture("a", new Texture2D(1024, 1024)); // 9.36 MB by its formula
        pool.AddTexture("b", new Texture2D(1024, 1024));
        // Reading a marks it as recently used, which leaves b the oldest.
        pool.GetTexture("a");
        // The total becomes 9.36 + 9.36 + 37.44 = 56.16 MB, over 50. Dropping b, the least
        // recently used, leaves 46.8 MB, so a stays.
        pool.AddTexture("c", new Texture2D(2048, 2048)); // 37.44 MB
        Assert.Equal(new[] { true, false, true }, new[] { "a", "b", "c" }.Select(pool.HasTexture));
    }

    [Fact]
    public void DecodeWithCheckStateAndCheckErrorTellsGoodFailedRefusedAndBrokenReplies()
    {
        // There is no Player.Reset, because decoding and the checks need no player.
        string error;
        var good = Dto<UserInfoDTO>("{\"state\":true,\"data\":{\"name\":\"Demo Buyer\"}}");
        // A good reply passes both checks: CheckState is false for state true, and CheckError is
        // false when there is no error field.
        Assert.False(CheckState(good, out error) || CheckError(good, out error));
        var failed = Dto<UserInfoDTO>("{\"state\":false,\"message\":\"Unauthenticated.\"}");
        Assert.True(CheckState(failed, out error));
        Assert.Equal("Unauthenticated.", error);
        // A state-false reply with no error field fails only CheckState.
        Assert.False(CheckError(failed, out _));
        Assert.True(CheckError(Dto<TokenDTO>("{\"error\":\"user_disabled\",\"message\":\"The user is disabled.\"}"), out error));
        Assert.Equal("user_disabled", error);
        foreach (var broken in new[] { "{\"state\":", "", null })
        {
            var dto = Dto<TokenDTO>(broken);
            Assert.Null(dto);
            // The non-short-circuit & runs both checks so both out values are set. A null DTO
            // fails both with decode_dto_error.
            Assert.True(CheckState(dto, out var state) & CheckError(dto, out error));
            Assert.Equal(("decode_dto_error", "decode_dto_error"), (state, error));
        }
    }
}

/// <summary>
/// Tests the same operations in CyneLor.Three.Net, whose requests take their token from ThreeD, so
/// most tests build a ThreeD first.
/// </summary>
public class ThreeNetTests
{
    static Three.HttpServerManager M => Three.HttpServerManager.Instance;

    // ThreeD as the ProductDetail page holds it: Awake needs its camera and product parent.
    static ThreeD NewThreeD()
    {
        var go = new GameObject("ThreeD");
        // Awake isn't called while a GameObject is inactive. The fields are filled in first, and
        // activating the object then runs Awake with them set.
        go.SetActive(false);
        var threeD = go.AddComponent<ThreeD>();
        threeD.threeDCamera = new GameObject("Camera").AddComponent<Camera>();
        var parent = new GameObject("Product");
        parent.SetActive(false);
        threeD.productParent = parent.AddComponent<ObjectInteractor>();
        go.SetActive(true);
        return threeD;
    }

    [Fact]
    public void RequestsCarryThreeDsTokenA401GivesItsBodyAndAnEmptyUrlIsIgnored()
    {
        Player.Reset();
        var threeD = NewThreeD();
        // Login goes through Post without a token, and the token is then set on ThreeD rather than
        // on the manager.
        var token = Dto<TokenDTO>(Await<string>(cb => M.Post(Login, Form("demo123"), cb)));
        // Here an expired token hands the 401 body to the callback as a state-false reply.
        threeD.SetNetToken("expired");
        Assert.True(CheckState(Dto<UserInfoDTO>(Await<string>(cb => M.GetText(UserInfo, cb))), out var message));
        Assert.Equal("Unauthenticated.", message);
        threeD.SetNetToken(token.access_token);
        Assert.Equal("Demo Buyer", Dto<UserInfoDTO>(Await<string>(cb => M.GetText(UserInfo, cb))).data.name);
        Assert.Equal("Demo Buyer", Dto<UserInfoDTO>(M.SyncGetText(UserInfo)).data.name);
        bool called = false;
        // An empty URL sends nothing and never calls back.
        M.GetText("", _ => called = true);
        Game.Settle();
        Assert.False(called);
    }

    [Fact]
    public void QueueRunsItsTasksOneAfterAnotherTasksAddedOnTheWayTooThenItsCallback()
    {
        Player.Reset();
        // The ThreeD is built for the token the requests read.
        NewThreeD();
        var order = new List<string>();
        var queue = new Three.HttpServerQueue(() => order.Add("done"));
        queue.Enqueue(new Three.HttpTextTask(Refused, _ => order.Add("slow"), 1));
        queue.Enqueue(new Three.HttpTextTask(HttpApi.Instance.getSeriesUrl, _ =>
        {
            order.Add("fast");
            // A task enqueued from inside a callback while the queue runs is still run before the
            // queue's own callback.
            queue.Enqueue(new Three.HttpTextTask(HttpApi.Instance.getSeriesUrl, _ => order.Add("added")));
        }));
        Three.HttpServerQueueManager.Instance.StartHttpServerQueue(queue);
        Assert.True(Player.RunUntil(() => order.Contains("done"), 10));
        Assert.Equal(new[] { "slow", "fast", "added", "done" }, order);
    }

    [Fact]
    public void TexturePoolDropsTheLeastRecentlyUsedTexturePastItsBudget()
    {
        Player.Reset();
        // Each 8192x8192 texture counts 599.04 MB, so a and b together make 1198.08, just within
        // the budget.
        var pool = new Three.TexturePool(); // 1200 MB until Init
        pool.AddTexture("a", new Texture2D(8192, 8192)); // 599.04 MB by its formula
        pool.AddTexture("b", new Texture2D(8192, 8192));
        // Touching a leaves b as the least recently used.
        pool.GetTexture("a");
        // The total reaches 1797.12. Dropping b brings it back to 1198.08, within 1200.
        pool.AddTexture("c", new Texture2D(8192, 8192));
        Assert.Equal(new[] { true, false, true }, new[] { "a", "b", "c" }.Select(pool.HasTexture));
        // The total is now 1200.31. a was touched before c was added, so a goes, leaving 601.27.
        pool.AddTexture("d", new Texture2D(500, 500)); // 2.23 MB, which takes the total past 1200
        Assert.Equal(new[] { false, true, true }, new[] { "a", "c", "d" }.Select(pool.HasTexture));
    }

    [Fact]
    public void DownloadFileWithoutACallbackLetsALaterRequestForTheUrlStart()
    {
        Player.Reset();
        NewThreeD();
        string url = Api + "files/mesh/706/cloth.bin", file = Path.Combine(Application.persistentDataPath, "three-cloth.bin");
        File.Delete(file);
        // The first download, with no callback, must free the URL when it ends, so that the later
        // request starts and delivers bytes. Those bytes may come from the file saved here.
        M.DownloadFile(url, file);
        Game.Settle();
        Assert.NotNull(Await<byte[]>(cb => M.DownloadFile(url, file, cb)));
    }
}
