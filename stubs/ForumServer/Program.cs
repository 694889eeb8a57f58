// Stand-in for the guide server (the Forum back office's client web API): the api/Client/...
// endpoints the app calls, answered from the data folder, listening on 127.0.0.1 only.
// Usage: ForumServer <port> <data folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ForumServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var data = new GuideData(args.Length > 1 ? args[1] : "data", $"http://127.0.0.1:{port}/");
if (!Directory.Exists(data.Folder))
{
    Console.Error.WriteLine($"No data folder {Path.GetFullPath(data.Folder)}");
    return 1;
}

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
app.Urls.Add($"http://127.0.0.1:{port}");

// One line per request, so the output shows what the app asked for and what it got.
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});

const string Api = "/api/Client/";

app.MapGet(Api + "GetAppConfiguration", (HttpRequest r) =>
{
    var config = data.AppConfiguration(Q(r, "PackageName"), I(r, "Version"), out var requiresUpdate);
    if (config == null)
        return Results.NotFound();
    // Unchanged since the client's copy: nothing to send, unless this app version must be updated.
    if (DateTime.TryParse(Q(r, "lastModified"), null, System.Globalization.DateTimeStyles.RoundtripKind, out var since)
        && !requiresUpdate && since.ToUniversalTime() >= config.Value<DateTime>("LastModified"))
        return Results.StatusCode(304);
    return Json(config);
});
app.MapGet(Api + "GetGuideConfiguration", (HttpRequest r) => Json(data.Configuration(I(r, "VenueId"), Q(r, "DeviceLocaleCode") ?? Q(r, "AppLocaleCode"), T(r))));
app.MapGet(Api + "GetExhibitions", (HttpRequest r) => Json(data.Exhibitions(I(r, "VenueId"), I(r, "Id"), I(r, "LanguageId"), I(r, "AudienceId"), T(r), Q(r, "ClientId"))));
app.MapGet(Api + "GetExhibitionItem", (HttpRequest r) => Json(data.ExhibitionItem(I(r, "VenueId"), I(r, "DisplayId"), I(r, "AudienceId"), T(r), Q(r, "ClientId"))));
app.MapGet(Api + "GetBeacons", (HttpRequest r) => Json(data.Beacons(I(r, "venueId"), r.Query["beacons"].Select(int.Parse), r.Query["includeContent"] == "True", I(r, "languageId"), I(r, "audienceId"), T(r), Q(r, "clientId"))));
app.MapGet(Api + "GetMaps", (HttpRequest r) => Json(data.Maps(I(r, "VenueId"), I(r, "LanguageId"), I(r, "AudienceId"), I(r, "ExhibitionId"),
    Q(r, "VisibleBeaconMinors")?.Split(',').Select(int.Parse).ToList(), T(r))));
app.MapGet(Api + "GetStaticPages", (HttpRequest r) => Json(data.Pages(I(r, "VenueId"), I(r, "LanguageId"), I(r, "PageId"), T(r))));
app.MapGet(Api + "GetGames", (HttpRequest r) => Json(data.Games(I(r, "VenueId"), I(r, "GameId"), I(r, "LanguageId"), T(r), Q(r, "ClientId"))));

// Game changes answer "false" when they cannot be applied, as the app expects.
app.MapPost(Api + "StartGame", async (HttpRequest r) => Json(data.StartGame(await Body(r), true)));
app.MapPost(Api + "StopGame", async (HttpRequest r) => Json(data.StartGame(await Body(r), false)));
app.MapPost(Api + "UseGameTaskHint", async (HttpRequest r) => Json(data.UseHint(await Body(r))));
app.MapPost(Api + "SetGameTaskResult", async (HttpRequest r) => Json(data.SetTaskResult(await Body(r))));

app.MapPost(Api + "ReportClientLocation", async (HttpRequest r) => Json(data.Keep(data.LocationReports, await Body(r))));
app.MapPost(Api + "ReportBatteryStatus", async (HttpRequest r) => Json(data.Keep(data.BatteryReports, await Body(r))));
app.MapGet(Api + "GetClientLocationReports", (HttpRequest r) => Json(data.Listed(data.LocationReports, Q(r, "ClientId"))));
app.MapGet(Api + "GetBatteryStatusReports", (HttpRequest r) => Json(data.Listed(data.BatteryReports, Q(r, "ClientId"))));

app.MapPost(Api + "AddSharedLinkToContent", async (HttpRequest r) => Json(data.AddSharedLink(await Body(r))));
app.MapGet(Api + "GetSharedContent", (HttpRequest r) =>
{
    var content = data.SharedContent(Q(r, "id"));
    if (content == null)
        return Results.NotFound();
    // Html content shows its own page; other kinds their text and a link to their media.
    var text = (string)content["Text"] ?? $"<p>{WebUtility.HtmlEncode((string)content["LongDescription"] ?? (string)content["Description"])}</p>";
    return Results.Content($"<html><body><h1>{WebUtility.HtmlEncode((string)content["Title"])}</h1>{text}"
        + (content["Url"] != null ? $"<a href=\"{content["Url"]}\">{content["Type"]}</a>" : "") + "</body></html>", "text/html");
});

// The LinqToTwitter stand-in asks here for a screen name's timeline.
app.MapGet(Api + "GetTweets", (HttpRequest r) => Json(data.Tweets(Q(r, "screenName"), I(r, "count"))));

// RSS and podcast feeds, and the images and media the content points at.
app.MapGet("/feeds/{name}", (string name) => data.Feed(name));
app.MapGet("/files/{name}", (string name) => data.File(name));

Console.WriteLine($"Guide server on http://127.0.0.1:{port}/ with data from {Path.GetFullPath(data.Folder)}");
app.Run();
return 0;

static string Q(HttpRequest r, string name) => string.IsNullOrEmpty(r.Query[name]) ? null : (string)r.Query[name];
static int? I(HttpRequest r, string name) => int.TryParse(Q(r, name), out var i) ? i : null;
static bool T(HttpRequest r) => bool.TryParse(Q(r, "Test"), out var t) && t;
static IResult Json(JToken token) => token == null ? Results.NotFound() : Results.Content(token.ToString(Newtonsoft.Json.Formatting.None), "application/json");

static async Task<JObject> Body(HttpRequest r)
{
    using var reader = new StreamReader(r.Body);
    var text = await reader.ReadToEndAsync();
    try
    {
        return JToken.Parse(text) as JObject ?? new JObject();
    }
    catch (Newtonsoft.Json.JsonException)
    {
        return new JObject();
    }
}
