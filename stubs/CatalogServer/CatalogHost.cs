// Stands in for the garment catalogue back end (odm.catalog.example, www.catalog.example,
// odm.garments.example). Requests arrive through it as an HTTP proxy and are routed by path on any
// host; every reply is computed from data/catalog.json and the files under data/files/.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

namespace CatalogServer;

/// <summary>A running stand-in; Dispose stops it.</summary>
public sealed class CatalogInstance : IDisposable
{
    private readonly WebApplication app;
    internal CatalogInstance(WebApplication app, int port) { this.app = app; Port = port; }
    public int Port { get; }
    /// <summary>The value for HTTP_PROXY.</summary>
    public string ProxyUrl => $"http://127.0.0.1:{Port}";
    public void WaitForShutdown() => app.WaitForShutdown();
    public void Dispose() { app.StopAsync().GetAwaiter().GetResult(); ((IDisposable)app).Dispose(); }
}

public static class CatalogHost
{
    /// <summary>Starts the stand-in on 127.0.0.1:port; port 0 picks a free port (see Port).</summary>
    public static CatalogInstance Start(int port)
    {
        var dataDir = Path.Combine(AppContext.BaseDirectory, "data");
        var catalog = new Catalog(JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "catalog.json")))!.AsObject());
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.Combine(dataDir, "files")),
            RequestPath = "/files",
        });
        catalog.Map(app);
        app.Start();
        return new CatalogInstance(app, new Uri(app.Urls.First()).Port);
    }
}

internal sealed class Catalog(JsonObject data)
{
    private readonly ConcurrentDictionary<string, JsonObject> tokens = new();

    public void Map(WebApplication app)
    {
        app.MapPost("/oauth/token", Token);
        app.MapGet("/api/front/index/getSeries", () => Ok("data", new JsonArray(data["series"]!.AsArray().Select(s => (JsonNode)new JsonObject
        {
            ["id"] = s!["id"]!.GetValue<int>(),
            ["thumb"] = s["thumb"]!.GetValue<string>(),
            ["products"] = new JsonArray(s["products"]!.AsArray().Select(id => (JsonNode)ListProduct(Product(id!.GetValue<int>())!, false)).ToArray()),
        }).ToArray())));
        app.MapGet("/api/front/index/getIndexThumbs", () => Ok("data", data["banners"]!.DeepClone()));
        app.MapGet("/api/open/getAll", (HttpRequest r) =>
        {
            int page = Positive(r.Query["page"], 1), perPage = Positive(r.Query["perPage"], 15);
            var latest = Products().OrderByDescending(p => p["created"]!.GetValue<string>()).ToList();
            return Ok("products", new JsonObject
            {
                ["current_page"] = page,
                ["per_page"] = perPage.ToString(),
                ["last_page"] = Math.Max(1, (latest.Count + perPage - 1) / perPage),
                ["total"] = latest.Count,
                ["data"] = new JsonArray(latest.Skip((page - 1) * perPage).Take(perPage).Select(p => (JsonNode)ListProduct(p, true)).ToArray()),
            });
        });
        app.MapGet("/api/home/userInfo", (HttpRequest r) =>
        {
            if (User(r) is not { } user) return Unauthorized();
            var info = user["info"]!.DeepClone();
            info["id"] = user["id"]!.GetValue<int>();
            return Ok("data", info);
        });
        app.MapGet("/api/recommend", (HttpRequest r) =>
        {
            if (User(r) is null) return Unauthorized();
            string? supplierId = r.Query["supplier_id"];
            var suppliers = data["suppliers"]!.AsArray().Select(s => s!.AsObject())
                .Where(s => string.IsNullOrEmpty(supplierId) || s["id"]!.GetValue<int>().ToString() == supplierId);
            return Ok("products", new JsonArray(suppliers.Select(s => (JsonNode)Supplier(s)).ToArray()));
        });
        app.MapGet("/api/single/getFabrics", (HttpRequest r) => Single(r, "fabrics", (pid, p) => Each(p["fabrics"], f =>
        {
            var linked = new JsonObject();
            foreach (var id in f["accessories"]!.AsArray())
                linked[id!.ToString()] = Accessories(pid, p).First(a => a["id"]!.GetValue<int>() == id.GetValue<int>());
            f["accessories"] = linked;
        })));
        app.MapGet("/api/single/getDecals", (HttpRequest r) => Single(r, "decals", (pid, p) => p["decals"]!.DeepClone()));
        app.MapGet("/api/single/getComponentTypes", (HttpRequest r) => Single(r, "componentTypes", (pid, p) => Each(p["componentTypes"], t =>
        {
            foreach (var c in t["components"]!.AsArray())
            {
                c!["type"] = t["typeId"]!.GetValue<int>();
                c["clothingId"] = pid;
            }
        })));
        app.MapGet("/api/single/getAccessoryTypes", (HttpRequest r) => Single(r, "accessoryTypes", (pid, p) => Each(p["accessoryTypes"], t =>
            t["accessories"] = new JsonArray(Accessories(pid, p).Where(a => a["typeNumber"]!.GetValue<string>() == t["number"]!.GetValue<string>()).ToArray()))));
        app.MapGet("/api/single/getUserProduct", (HttpRequest r) =>
        {
            if (ThreeD(r) is not var (pid, p)) return NotFound(r);
            var components = new JsonObject();
            foreach (var t in p["componentTypes"]!.AsArray())
            {
                var chosen = new JsonObject();
                foreach (var c in t!["components"]!.AsArray().Where(c => c!["is_default"]!.GetValue<int>() != 0))
                {
                    chosen[c!["id"]!.ToString()] = new JsonObject
                    {
                        ["id"] = c["id"]!.ToString(),
                        ["number"] = c["number"]!.GetValue<string>(),
                        ["src"] = c["xhrPath"]!.GetValue<string>(),
                        ["type"] = t["typeId"]!.GetValue<int>(),
                    };
                }
                if (chosen.Count > 0) components[t["typeId"]!.ToString()] = chosen;
            }
            return Json(new JsonObject { ["data"] = new JsonObject { ["components"] = components } });
        });
        app.MapGet("/api/single/getProductModelPath", (HttpRequest r) =>
            ThreeD(r) is var (pid, p) && p["model"] is { } model ? Json(model.DeepClone()) : NotFound(r));
    }

    private async Task<IResult> Token(HttpRequest r)
    {
        if (!r.HasFormContentType) return TokenError("invalid_request", "A form is required.");
        var form = await r.ReadFormAsync();
        if (form["grant_type"] != "password") return TokenError("unsupported_grant_type", "Only the password grant is supported.");
        if (!data["clients"]!.AsArray().Any(c => c!["id"]!.GetValue<string>() == form["client_id"] && c["secret"]!.GetValue<string>() == form["client_secret"]))
            return TokenError("invalid_client", "Unknown client.");
        var user = data["users"]!.AsArray().Select(u => u!.AsObject()).FirstOrDefault(u => u["username"]!.GetValue<string>() == form["username"]);
        if (user is null) return TokenError("user_not_find", "No such user.");
        if (user["password"]!.GetValue<string>() != form["password"]) return TokenError("invalid_credentials", "Wrong password.");
        if (user["disabled"]!.GetValue<bool>()) return TokenError("user_disabled", "The user is disabled.");
        if (user["supplier"]!.GetValue<int>() != 0) return TokenError("do_not_support_supplier", "Supplier accounts cannot sign in here.");
        string access = NewToken(), refresh = NewToken();
        // Tokens are kept only in memory and nothing here ever expires them, although the reply
        // gives expires_in 3600, which under OAuth 2.0 is the access token's lifetime in seconds.
        // The refresh token is not stored anywhere, and only the password grant is accepted, so
        // the refresh token can never be exchanged for a new one.
        tokens[access] = user;
        return Json(new JsonObject { ["token_type"] = "Bearer", ["expires_in"] = 3600, ["access_token"] = access, ["refresh_token"] = refresh });
    }

    private static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));

    private JsonObject? User(HttpRequest r)
    {
        string auth = r.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ") && tokens.TryGetValue(auth[7..].Trim(), out var user) ? user : null;
    }

    private IEnumerable<JsonObject> Products() => data["products"]!.AsArray().Select(p => p!.AsObject());
    private JsonObject? Product(int id) => Products().FirstOrDefault(p => p["id"]!.GetValue<int>() == id);
    private JsonObject SupplierOf(JsonObject p) => data["suppliers"]!.AsArray().First(s => s!["id"]!.GetValue<int>() == p["supplier"]!.GetValue<int>())!.AsObject();

    /// <summary>The name of entry cid in a table, searching nested children too.</summary>
    private string Label(string table, int cid) => Find(data[table]!.AsArray(), cid) ?? "";

    private static string? Find(JsonArray items, int cid)
    {
        foreach (var item in items)
        {
            if (item!["cid"]!.GetValue<int>() == cid) return (item["name"] ?? item["displayName"])!.GetValue<string>();
            if (item["children"] is JsonArray children && Find(children, cid) is { } found) return found;
        }
        return null;
    }

    /// <summary>A product as the series and latest lists give it: labels in place of ids.</summary>
    private JsonObject ListProduct(JsonObject p, bool latest)
    {
        var o = new JsonObject
        {
            ["id"] = p["id"]!.GetValue<int>(),
            ["name"] = p["name"]!.GetValue<string>(),
            ["number"] = p["number"]!.GetValue<string>(),
            ["price"] = p["price"]!.GetValue<string>(),
            ["price_unit"] = SupplierOf(p)["price_unit"]!.GetValue<string>(),
            ["thumbPath"] = p["thumbPath"]!.GetValue<string>(),
            ["category"] = Label("categories", p["category"]!.GetValue<int>()),
            ["gender"] = Label("styleTypes", p["gender"]!.GetValue<int>()),
        };
        if (latest)
        {
            o["knit"] = Label("knitModes", p["knit"]!.GetValue<int>());
            o["season"] = Label("seasons", p["season"]!.GetValue<int>());
            o["year"] = p["year"]!.GetValue<string>();
        }
        return o;
    }

    /// <summary>A supplier with its products (newest first) and the search choices they fall under.</summary>
    private JsonObject Supplier(JsonObject s)
    {
        var products = Products().Where(p => p["supplier"]!.GetValue<int>() == s["id"]!.GetValue<int>())
            .OrderByDescending(p => p["created"]!.GetValue<string>()).ToList();
        var genders = products.Select(p => p["gender"]!.GetValue<int>()).ToHashSet();
        var o = (JsonObject)s.DeepClone();
        o["searchInfo"] = new JsonObject
        {
            ["styleSeason"] = data["seasons"]!.DeepClone(),
            ["styleType"] = new JsonArray(data["styleTypes"]!.AsArray().Where(t => genders.Contains(t!["cid"]!.GetValue<int>())).Select(t => t!.DeepClone()).ToArray()),
            ["knitMode"] = data["knitModes"]!.DeepClone(),
            ["stylePrice"] = data["stylePrices"]!.DeepClone(),
        };
        o["children"] = new JsonArray(products.Select(p =>
        {
            var c = new JsonObject();
            foreach (var key in new[] { "id", "name", "thumbPath", "number", "price", "year", "gender", "category", "season", "knit" })
                c[key] = p[key]!.DeepClone();
            c["reGender"] = Label("styleTypes", p["gender"]!.GetValue<int>());
            c["reCategory"] = Label("categories", p["category"]!.GetValue<int>());
            c["reSeason"] = Label("seasons", p["season"]!.GetValue<int>());
            c["reKnit"] = Label("knitModes", p["knit"]!.GetValue<int>());
            return (JsonNode)c;
        }).ToArray());
        return o;
    }

    /// <summary>The product's accessories, each with its type, type number and product.</summary>
    private static IEnumerable<JsonObject> Accessories(string pid, JsonObject p) =>
        p["accessoryTypes"]!.AsArray().SelectMany(t => t!["accessories"]!.AsArray().Select(a =>
        {
            var o = (JsonObject)a!.DeepClone();
            o["type"] = t["typeId"]!.GetValue<int>();
            o["typeNumber"] = t["number"]!.GetValue<string>();
            o["clothingIds"] = new JsonArray(pid);
            return o;
        }));

    /// <summary>The 3D entry of the request's pid, if the catalogue has one.</summary>
    private (string, JsonObject)? ThreeD(HttpRequest r)
    {
        string pid = r.Query["pid"].ToString();
        return data["single"]![pid] is JsonObject p ? (pid, p) : null;
    }

    private IResult Single(HttpRequest r, string key, Func<string, JsonObject, JsonNode> answer) =>
        ThreeD(r) is var (pid, p) ? Ok(key, answer(pid, p)) : Json(new JsonObject { ["state"] = false, ["message"] = $"Product {r.Query["pid"]} not found." }, 404);

    private static JsonArray Each(JsonNode? list, Action<JsonObject> change)
    {
        var copy = list!.DeepClone().AsArray();
        foreach (var item in copy) change(item!.AsObject());
        return copy;
    }

    private static int Positive(string? text, int fallback) => int.TryParse(text, out var n) && n > 0 ? n : fallback;
    private static IResult Json(JsonNode node, int status = 200) => Results.Text(node.ToJsonString(), "application/json", statusCode: status);
    private static IResult Ok(string key, JsonNode value) => Json(new JsonObject { ["state"] = true, [key] = value });
    private static IResult Unauthorized() => Json(new JsonObject { ["state"] = false, ["message"] = "Unauthenticated." }, 401);
    private static IResult NotFound(HttpRequest r) => Json(new JsonObject { ["error"] = "product_not_found", ["message"] = $"No 3D data for product {r.Query["pid"]}." }, 404);
    private static IResult TokenError(string error, string message) => Json(new JsonObject { ["error"] = error, ["message"] = message }, 400);
}
