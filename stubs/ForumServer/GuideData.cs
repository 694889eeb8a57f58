// Stand-in for the guide server: its data (admin models and per-venue guide content read from
// the data folder) and what it keeps per client (games, reports, shared links).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Forum.Admin.Models;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ForumServer
{
    /// <summary>
    /// Answers every query from the data folder, read again on each request so edits show at once.
    /// Guide files are "guide-{venueId}.json"; "{BaseUrl}" in any file stands for this server's
    /// address. Objects marked "Test": true are only served to clients in test mode, and a
    /// "Texts" list holds an object's texts per LanguageId.
    /// </summary>
    public partial class GuideData
    {
        public string Folder { get; }
        private readonly string baseUrl;
        private readonly object sync = new object();

        public List<JObject> LocationReports { get; } = new List<JObject>();
        public List<JObject> BatteryReports { get; } = new List<JObject>();
        private readonly Dictionary<string, JObject> sharedLinks = new Dictionary<string, JObject>();

        public GuideData(string folder, string baseUrl)
        {
            Folder = folder;
            this.baseUrl = baseUrl;
        }

        private string Read(string name)
        {
            var path = Path.Combine(Folder, name);
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path).Replace("{BaseUrl}", baseUrl) : null;
        }

        private T Load<T>(string name) where T : class
        {
            var text = Read(name);
            return text == null ? null : JsonConvert.DeserializeObject<T>(text);
        }

        private DateTime Modified(params string[] names)
        {
            var time = names.Select(n => System.IO.File.GetLastWriteTimeUtc(Path.Combine(Folder, n))).Max();
            return time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
        }

        private JObject Venue(int? venueId) => venueId == null ? null : Load<JObject>($"guide-{venueId}.json");

        private IEnumerable<JObject> Venues() => Directory.GetFiles(Folder, "guide-*.json")
            .Select(f => Load<JObject>(Path.GetFileName(f)));

        /// <summary>
        /// The app configuration the back office publishes for the app with this package name (or
        /// the only app): Convert's result from customer.json, app.json and venues.json, stamped
        /// with the data's revision and time. When appstatus.json asks a newer version than the
        /// client's, its update texts ride along as AppUpdateLocalizations.
        /// </summary>
        public JObject AppConfiguration(string packageName, int? appVersion, out bool requiresUpdate)
        {
            requiresUpdate = false;
            var customer = Load<Customer>("customer.json");
            var app = Load<AppConfiguration>("app.json");
            if (customer == null || app == null || (packageName != null && packageName != app.PackageName && packageName != app.AndroidPackageName))
                return null;
            customer.Venues = Load<List<Venue>>("venues.json");
            customer.Apps.Add(app);
            Forum.Models.Feedback report = message => Console.WriteLine("Convert: " + message);
            foreach (var venue in customer.Venues)
                Forum.Models.Convert.ValidateVenue(customer, venue, report, null);
            if (!Forum.Models.Convert.ValidateLocalizations(customer, app, report, null))
                return null;
            var config = JObject.FromObject(Forum.Models.Convert.CreateAppConfiguration(customer, app,
                (url, c) => Forum.Models.Convert.ResolvePath(c.BasePath, url)));

            var status = Load<JObject>("appstatus.json") ?? new JObject();
            config["Version"] = status["Version"] ?? 0;
            config["LastModified"] = Modified("customer.json", "app.json", "venues.json", "appstatus.json");
            requiresUpdate = appVersion < (int?)status["MinimumAppVersion"];
            if (requiresUpdate)
                config["AppUpdateLocalizations"] = status["UpdateLocalizations"];
            return config;
        }

        /// <summary>
        /// The venue's guide configuration, its exhibitions' texts in the device's language (or
        /// the first one). Asked without a venue: the GPS locations of every venue, each with its
        /// VenueId.
        /// </summary>
        public JObject Configuration(int? venueId, string localeCode, bool test)
        {
            if (venueId == null)
            {
                var locations = new JArray();
                foreach (var guide in Venues())
                    foreach (JObject gps in guide["Configuration"]["GpsLocations"] ?? new JArray())
                    {
                        gps["VenueId"] = guide["Id"];
                        locations.Add(gps);
                    }
                return new JObject { ["GpsLocations"] = locations };
            }
            var venue = Venue(venueId);
            if (venue == null)
                return null;
            var config = (JObject)venue["Configuration"];
            var language = config["Languages"].FirstOrDefault(l => localeCode != null && ((string)l["IsoCode"]).StartsWith(localeCode.Split('-')[0], StringComparison.OrdinalIgnoreCase))
                ?? config["Languages"].First();
            var languageId = (int?)language["Id"];
            var exhibitions = Shown(venue["Exhibitions"], test).Select(e => Localize(e, languageId)).ToList();
            config["FreeExhbitions"] = new JArray(exhibitions.Where(e => e.Value<bool?>("Route") != true));
            config["RouteExhbitions"] = new JArray(exhibitions.Where(e => e.Value<bool?>("Route") == true));
            foreach (JObject e in config["FreeExhbitions"].Concat(config["RouteExhbitions"]))
            {
                e.Remove("ItemIds");
                e.Remove("Route");
            }
            config["FreeExhibitionInfo"] = Localize(venue["FreeExhibitionInfo"], languageId);
            config["GamesAreAvailable"] = Shown(venue["Games"], test).Any();
            return config;
        }

        /// <summary>
        /// The venue's exhibitions (or the one with this id) in the language, each with the items
        /// that have content in that language for the audience; exhibitions left without items
        /// are left out.
        /// </summary>
        public JArray Exhibitions(int? venueId, int? id, int? languageId, int? audienceId, bool test, string clientId)
        {
            var venue = Venue(venueId);
            if (venue == null)
                return null;
            var result = new JArray();
            foreach (var e in Shown(venue["Exhibitions"], test).Where(e => id == null || (int)e["Id"] == id))
            {
                var exhibition = Localize(e, languageId);
                exhibition.Remove("ItemIds");
                exhibition.Remove("Route");
                exhibition["Items"] = new JArray(e["ItemIds"].Select(i => Item(venue, (int)i, languageId, audienceId, test, clientId))
                    .Where(i => i != null && i["Contents"].Any()));
                if (exhibition["Items"].Any())
                    result.Add(exhibition);
            }
            return result;
        }

        /// <summary>
        /// The item a display (beacon or GPS location) shows, with its contents in every language
        /// for the audience, so the app can fall back to another language.
        /// </summary>
        public JObject ExhibitionItem(int? venueId, int? displayId, int? audienceId, bool test, string clientId)
        {
            var venue = Venue(venueId);
            var display = venue == null ? null : Displays(venue).FirstOrDefault(d => (int)d["Id"] == displayId);
            return display == null ? null : Item(venue, (int)display["DisplayedItemId"], null, audienceId, test, clientId);
        }

        /// <summary>
        /// The venue's beacons with these minors, with the item each shows (in the language) when
        /// asked for.
        /// </summary>
        public JArray Beacons(int? venueId, IEnumerable<int> minors, bool includeContent, int? languageId, int? audienceId, bool test, string clientId)
        {
            var venue = Venue(venueId);
            if (venue == null)
                return null;
            var beacons = venue["Configuration"]["Beacons"].Where(b => minors.Contains((int)b["Minor"])).Select(b => (JObject)b.DeepClone()).ToList();
            if (includeContent)
                foreach (var b in beacons)
                    b["DisplayedItem"] = Item(venue, (int)b["DisplayedItemId"], languageId, audienceId, test, clientId);
            return new JArray(beacons);
        }

        /// <summary>
        /// The venue's maps, narrowed to an exhibition's and to those showing one of the visible
        /// beacons. Each display gets its kind, place radius and the title, text, image and type
        /// of the content it shows, and whether that content exists in the language and audience.
        /// </summary>
        public JArray Maps(int? venueId, int? languageId, int? audienceId, int? exhibitionId, List<int> minors, bool test)
        {
            var venue = Venue(venueId);
            if (venue == null)
                return null;
            var displays = Displays(venue).ToDictionary(d => (int)d["Id"]);
            var result = new JArray();
            foreach (JObject map in Shown(venue["Maps"], test))
            {
                if (exhibitionId != null && !map["ExhibitionIds"].Any(e => (int)e == exhibitionId))
                    continue;
                if (minors != null && !map["Displays"].Any(p => displays.TryGetValue((int)p["DisplayId"], out var d) && minors.Contains((int?)d["Minor"] ?? -1)))
                    continue;
                map.Remove("ExhibitionIds");
                foreach (JObject position in map["Displays"])
                {
                    var display = displays[(int)position["DisplayId"]];
                    var isBeacon = display["Minor"] != null;
                    position["Type"] = isBeacon ? "Beacon" : "Gps";
                    position["Radius"] ??= isBeacon ? display["Radius"] : display["RadiusInMeter"];
                    var item = venue["Items"].First(i => (int)i["Id"] == (int)display["DisplayedItemId"]);
                    var matched = Shown(item["Contents"], test).FirstOrDefault(c => (int)c["LanguageId"] == languageId && ForAudience(c, audienceId));
                    var content = matched ?? item["Contents"].First();
                    position["Title"] = content["Title"];
                    position["Description"] = content["Description"];
                    position["Image"] = item["Symbol"];
                    position["ContentType"] = content["Type"];
                    position["MatchedLanguageAndAudience"] = matched != null;
                }
                result.Add(map);
            }
            return result;
        }

        /// <summary>
        /// The venue's static pages (or the one with this id) in the language.
        /// </summary>
        public JArray Pages(int? venueId, int? languageId, int? pageId, bool test)
        {
            var venue = Venue(venueId);
            return venue == null ? new JArray()
                : new JArray(Shown(venue["Pages"], test).Where(p => pageId == null || (int)p["Id"] == pageId).Select(p => Localize(p, languageId)));
        }

        /// <summary>
        /// A shared link for content the server has: the id the app puts in the link it shares.
        /// </summary>
        public JToken AddSharedLink(JObject command)
        {
            var contentId = (int?)command["ContentId"];
            var content = Venues().SelectMany(v => v["Items"]).SelectMany(i => i["Contents"]).FirstOrDefault(c => (int)c["Id"] == contentId);
            if (content == null)
                return false;
            lock (sync)
            {
                var id = Guid.NewGuid().ToString("N").Substring(0, 12);
                sharedLinks[id] = (JObject)content;
                return new JObject { ["id"] = id };
            }
        }

        public JObject SharedContent(string id)
        {
            lock (sync)
                return id != null && sharedLinks.TryGetValue(id, out var content) ? content : null;
        }

        /// <summary>
        /// Keeps a position or battery report as sent, with the time it came.
        /// </summary>
        public JToken Keep(List<JObject> reports, JObject report)
        {
            if (!report.HasValues)
                return false;
            report["Received"] = DateTime.UtcNow;
            lock (sync)
                reports.Add(report);
            return true;
        }

        public JArray Listed(List<JObject> reports, string clientId)
        {
            lock (sync)
                return new JArray(reports.Where(r => clientId == null || string.Equals((string)r["ClientId"], clientId, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The newest tweets of a screen name from tweets.json, at most count.
        /// </summary>
        public JArray Tweets(string screenName, int? count)
        {
            var tweets = Load<JArray>("tweets.json") ?? new JArray();
            return new JArray(tweets.Where(t => string.Equals((string)t["User"]["ScreenNameResponse"], screenName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(t => (DateTime)t["CreatedAt"]).Take(count ?? 100));
        }

        public IResult Feed(string name)
        {
            var text = Read(Path.Combine("feeds", Path.GetFileName(name)));
            return text == null ? Results.NotFound() : Results.Content(text, "application/rss+xml");
        }

        public IResult File(string name)
        {
            var path = Path.Combine(Folder, "files", Path.GetFileName(name));
            return System.IO.File.Exists(path) ? Results.File(Path.GetFullPath(path), "application/octet-stream") : Results.NotFound();
        }

        /// <summary>
        /// The item with its symbol and the contents for the audience (and the language, when
        /// given), each with the item's game tasks in its language.
        /// </summary>
        private JObject Item(JObject venue, int itemId, int? languageId, int? audienceId, bool test, string clientId)
        {
            var item = Shown(venue["Items"], test).FirstOrDefault(i => (int)i["Id"] == itemId);
            if (item == null)
                return null;
            item = (JObject)item.DeepClone();
            var contentIds = item["Contents"].Select(c => (int)c["Id"]).ToList();
            item["Contents"] = new JArray(Shown(item["Contents"], test)
                .Where(c => ForAudience(c, audienceId) && (languageId == null || (int)c["LanguageId"] == languageId))
                .Select(c =>
                {
                    c["GameTasks"] = new JArray(Shown(venue["Games"], test).SelectMany(g => g["GameTasks"]
                        .Where(t => contentIds.Contains((int)t["ContentId"]))
                        .Select(t => Task(venue, (JObject)g, (JObject)t, (int?)c["LanguageId"], clientId))));
                    return c;
                }));
            return item;
        }

        /// <summary>
        /// A content without an audience is for everyone; one with an audience only for that one.
        /// </summary>
        private static bool ForAudience(JToken content, int? audienceId)
        {
            var audience = (int?)content["AudienceId"];
            return audience == null || audience == audienceId;
        }

        /// <summary>
        /// The venue's displays: its beacons and GPS locations, each naming the item it shows.
        /// </summary>
        private static IEnumerable<JToken> Displays(JObject venue) =>
            venue["Configuration"]["Beacons"].Concat(venue["Configuration"]["GpsLocations"]);

        private static IEnumerable<JObject> Shown(JToken list, bool test) =>
            (list ?? new JArray()).OfType<JObject>().Where(o => test || o.Value<bool?>("Test") != true);

        /// <summary>
        /// A copy with the texts of the language (or the first texts there are) in place of Texts.
        /// </summary>
        private static JObject Localize(JToken source, int? languageId)
        {
            if (source == null)
                return null;
            var copy = (JObject)source.DeepClone();
            if (copy["Texts"] is JArray texts)
            {
                copy.Remove("Texts");
                var text = texts.FirstOrDefault(t => (int?)t["LanguageId"] == languageId) ?? texts.FirstOrDefault();
                if (text != null)
                    copy.Merge(text);
            }
            return copy;
        }
    }
}
