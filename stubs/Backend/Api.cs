// Stand-in for the app's backend HTTP routes: App Service sign-in (/.auth), the custom APIs (/api/...),
// the Mobile Apps tables (/tables/...) and push installations, as the app's managers call them.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GroupDiscount.Backend
{
    static class Api
    {
        public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };
        static IResult Ok(object o) => Results.Json(o, Json);
        static IResult Bad(string why) => Results.BadRequest(why);

        // Api routes the spare managers (their own clients, never signed in) call without a token.
        static readonly HashSet<string> anonymous = new(StringComparer.OrdinalIgnoreCase)
        {
            "GET Attraction", "GET AttractionType", "GET Chat", "GET Groups", "GET User", "GET Values",
            "GET UserAttractionInterest", "POST UserAttractionInterest", "PUT UserAttractionInterest", "DELETE UserAttractionInterest",
        };

        public static void Map(WebApplication app)
        {
            app.Use(async (ctx, next) =>
            {
                await next();
                if (!HttpMethods.IsGet(ctx.Request.Method)) BackendHost.Save();   // anything but a read may change the store
            });
            app.Use(async (ctx, next) =>
            {
                var path = ctx.Request.Path.Value ?? "";
                if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/push/", StringComparison.OrdinalIgnoreCase))
                {
                    string token = ctx.Request.Headers["X-ZUMO-AUTH"];
                    var user = BackendHost.CheckToken(token);
                    if (token != null ? user == null : !anonymous.Contains(ctx.Request.Method + " " + path.Substring(5)) && !path.StartsWith("/push/"))
                    {
                        ctx.Response.StatusCode = 401;
                        return;
                    }
                    ctx.Items["user"] = user;
                }
                await next();
            });

            app.MapPost("/.auth/login/{provider}", async (string provider, HttpRequest req) =>
            {
                provider = provider.ToLowerInvariant();
                if (provider != "google" && provider != "facebook") return Results.NotFound();
                JsonNode body;
                try { body = await JsonNode.ParseAsync(req.Body); } catch (JsonException) { return Results.Unauthorized(); }
                var access = body?["access_token"]?.GetValue<string>();
                // Any non-empty access_token signs in here, and the user id is built from the
                // provider name and the token itself, whereas App Service sign-in validates the
                // token with the provider and rejects one the provider does not accept.
                return string.IsNullOrEmpty(access) ? Results.Unauthorized() : Answer(provider + "|" + access);
            });
            app.MapGet("/.auth/refresh", (HttpRequest req) =>
            {
                var user = BackendHost.CheckToken(req.Headers["X-ZUMO-AUTH"], allowExpired: true);
                return user == null ? Results.Unauthorized() : Answer(user);
            });
            app.MapPost("/.auth/logout", () => Results.Ok());

            app.MapPut("/push/installations/{id}", async (string id, HttpRequest req) =>
            {
                var body = (await JsonNode.ParseAsync(req.Body)) as JsonObject ?? new JsonObject();
                body["installationId"] = id;
                var s = BackendHost.Store;
                lock (s)
                {
                    if (s.Installations.TryGetValue(id, out var old) && old["tags"] != null && body["tags"] == null) body["tags"] = old["tags"].DeepClone();
                    s.Installations[id] = body;
                }
                return Results.NoContent();
            });

            app.MapGet("/tables/{name}", (string name) =>
            {
                var s = BackendHost.Store;
                // Any query string is ignored and every row of the table is returned, whereas
                // Azure Mobile Apps tables apply OData options such as $filter, $orderby and $top
                // and page the results.
                lock (s) return Ok(s.Tables.TryGetValue(name, out var rows) ? rows : new List<JsonObject>());
            });
            app.MapPost("/tables/{name}", async (string name, HttpRequest req) =>
            {
                var row = await JsonNode.ParseAsync(req.Body) as JsonObject;
                if (row == null) return Bad("object expected");
                if (string.IsNullOrEmpty(row["id"]?.ToString())) row["id"] = Guid.NewGuid().ToString();
                var s = BackendHost.Store;
                lock (s)
                {
                    if (!s.Tables.TryGetValue(name, out var rows)) s.Tables[name] = rows = new List<JsonObject>();
                    if (rows.Any(r => r["id"]?.ToString() == row["id"].ToString())) return Results.Conflict();
                    // Only id and version are filled in here, whereas Azure Mobile Apps also keeps
                    // the createdAt and updatedAt system properties on each row.
                    SetVersion(row);
                    rows.Add(row);
                    return Ok(row);
                }
            });
            app.MapMethods("/tables/{name}/{id}", new[] { "PATCH" }, async (string name, string id, HttpRequest req) =>
            {
                var patch = await JsonNode.ParseAsync(req.Body) as JsonObject;
                if (patch == null) return Bad("object expected");
                var s = BackendHost.Store;
                lock (s)
                {
                    var row = s.Tables.TryGetValue(name, out var rows) ? rows.FirstOrDefault(r => r["id"]?.ToString() == id) : null;
                    if (row == null) return Results.NotFound();
                    var sent = patch.FirstOrDefault(p => p.Key.Equals("version", StringComparison.OrdinalIgnoreCase)).Value?.ToString();
                    if (!string.IsNullOrEmpty(sent) && sent != Version(row)) return Results.StatusCode(412);
                    foreach (var p in patch.ToList())
                        if (!p.Key.Equals("version", StringComparison.OrdinalIgnoreCase)) row[p.Key] = p.Value?.DeepClone();
                    row["id"] = id;
                    // A patch gets a new version here but leaves any updatedAt unchanged, whereas
                    // Azure Mobile Apps updates it on every change.
                    SetVersion(row);
                    return Ok(row);
                }
            });

            app.MapMethods("/api/{name}", new[] { "GET", "POST", "PUT", "DELETE" }, async (string name, HttpContext ctx) =>
            {
                if (name.Equals("ProfileImages", StringComparison.OrdinalIgnoreCase)) return await ProfileImages(ctx);
                var q = ctx.Request.Query.ToDictionary(k => k.Key, k => (string)k.Value, StringComparer.OrdinalIgnoreCase);
                var s = BackendHost.Store;
                lock (s)
                {
                    try
                    {
                        return (name.ToLowerInvariant(), ctx.Request.Method) switch
                        {
                            ("values", "GET") => Ok("GroupDiscount backend stand-in"),
                            ("attractiontype", "GET") => Ok(s.AttractionTypes),
                            ("attraction", "GET") => GetAttractions(s, q),
                            ("user", _) => UserApi(s, q, ctx),
                            ("userattractioninterest", _) => Interests(s, q, ctx.Request.Method),
                            ("groups", "GET") => Groups(s, q),
                            ("chat", "GET") => s.Group(Get(q, "groupID")) is Group g ? Ok(Last(g.Messages, q)) : Results.NotFound(),
                            ("updatetags", "POST") => UpdateTags(s, q),
                            _ => Results.NotFound(),
                        };
                    }
                    catch (ArgumentException e) { return Bad(e.Message); }
                    catch (FormatException e) { return Bad(e.Message); }
                }
            });
            Hubs.Map(app);
        }

        static IResult Answer(string user) => Ok(new { authenticationToken = BackendHost.IssueToken(user), user = new { userId = user } });

        static string Version(JsonObject row) => row.FirstOrDefault(p => p.Key.Equals("version", StringComparison.OrdinalIgnoreCase)).Value?.ToString();
        static void SetVersion(JsonObject row)
        {
            var key = row.Select(p => p.Key).FirstOrDefault(k => k.Equals("version", StringComparison.OrdinalIgnoreCase)) ?? "version";
            row[key] = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        }

        static string Get(Dictionary<string, string> q, string key) =>
            q.TryGetValue(key, out var v) && v != null ? v : throw new ArgumentException("missing parameter " + key);
        static string Opt(Dictionary<string, string> q, string key) => q.TryGetValue(key, out var v) ? v : null;
        static DateTime Day(Dictionary<string, string> q, string key) => DateTime.ParseExact(Get(q, key), "yyyyMMdd", CultureInfo.InvariantCulture);
        static int Int(Dictionary<string, string> q, string key) => int.Parse(Get(q, key), CultureInfo.InvariantCulture);
        static List<ChatMessage> Last(List<ChatMessage> m, Dictionary<string, string> q)
        {
            var n = Opt(q, "messageNumbers") is string v ? int.Parse(v) : m.Count;
            return m.Skip(Math.Max(0, m.Count - n)).ToList();
        }

        static IResult GetAttractions(Store s, Dictionary<string, string> q)
        {
            if (Opt(q, "attractionID") is string id)
                return Ok(s.Attractions.Where(a => a.AttractionID.ToString() == id).ToList());
            IEnumerable<Attraction> list = s.Attractions;
            if (Opt(q, "isSearch") == "true")
            {
                var term = (Opt(q, "searchTerm") ?? "").Trim();
                list = list.Where(a => new[] { a.Name, a.Address, a.City }.Any(f => f != null && f.Contains(term, StringComparison.OrdinalIgnoreCase)));
            }
            if (Opt(q, "isToFilter") == "true")
            {
                var types = (Opt(q, "filters") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).ToHashSet();
                list = list.Where(a => types.Contains(a.AttractionTypeID));
            }
            return Ok(list.Select(a => a.WithoutImage()).ToList());
        }

        static object UserView(Store s, User u) => new
        {
            u.UserID, u.Name, u.ImageName, u.TypeID, u.Banned,
            ProfileImage = u.ImageName != null && s.Images.TryGetValue(u.ImageName, out var img) ? img : null,
        };

        static IResult UserApi(Store s, Dictionary<string, string> q, HttpContext ctx)
        {
            var id = Get(q, "userID");
            var u = s.User(id);
            if (ctx.Request.Method == "GET")
            {
                if (Opt(q, "tablename") != null) return Ok(u == null ? new object[0] : new[] { UserView(s, u) });
                return u == null ? Results.NotFound() : Ok(u.Name);
            }
            if (ctx.Items["user"] as string != id) return Results.StatusCode(403);
            var name = Get(q, "name");
            if (ctx.Request.Method == "POST")
            {
                if (u != null) return Results.Conflict();
                s.Users.Add(new User { UserID = id, Name = name, ImageName = Opt(q, "imageName"), TypeID = int.TryParse(Opt(q, "provider"), out var t) ? t : 0 });
                return Ok(id);
            }
            if (ctx.Request.Method != "PUT") return Results.NotFound();
            if (u == null) return Results.NotFound();
            u.Name = name;
            if (!string.IsNullOrEmpty(Opt(q, "imageName"))) u.ImageName = Opt(q, "imageName");
            return Ok(id);
        }

        static async Task<IResult> ProfileImages(HttpContext ctx)
        {
            if (ctx.Request.Method != "POST" || !ctx.Request.HasFormContentType) return Bad("multipart form expected");
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files.GetFile("profileImage") ?? form.Files.FirstOrDefault();
            if (file == null || string.IsNullOrEmpty(file.FileName)) return Bad("profileImage file expected");
            var name = Path.GetFileName(file.FileName);
            if (!name.StartsWith((string)ctx.Items["user"])) return Results.StatusCode(403);
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var s = BackendHost.Store;
            lock (s) s.Images[name] = ms.ToArray();
            return Ok(name);
        }

        static IResult UpdateTags(Store s, Dictionary<string, string> q)
        {
            var id = Get(q, "Id");
            if (!s.Installations.TryGetValue(id, out var inst)) s.Installations[id] = inst = new JsonObject { ["installationId"] = id };
            inst["tags"] = new JsonArray(Get(q, "tag"));
            return Ok(inst);
        }

        static object InterestView(Store s, Interest i) => new
        {
            i.UserID, i.AttractionID, TotalNumberOfPeople = s.Total(i), i.OurNumberOfPeople, i.StartDate, i.EndDate,
            Attraction = s.Attraction(i.AttractionID), i.GroupID, Voted = i.GroupID == null ? null : i.Voted.ToString(),
        };

        static IResult Interests(Store s, Dictionary<string, string> q, string method)
        {
            var groupID = Opt(q, "groupID");
            if (method == "GET")
            {
                var userID = Opt(q, "userID");
                if (groupID != null && userID != null)
                {
                    // The earliest day every member of the group is available.
                    var members = s.Interests.Where(i => i.GroupID == groupID).ToList();
                    return members.Any(i => i.UserID == userID) ? Ok(members.Max(i => i.StartDate)) : Results.NotFound();
                }
                if (groupID != null) return Ok(s.Interests.Where(i => i.GroupID == groupID).Select(i => InterestView(s, i)).ToList());
                var matched = string.Equals(Opt(q, "matched"), "true", StringComparison.OrdinalIgnoreCase);
                return Ok(s.Interests.Where(i => i.UserID == Get(q, "userID") && (!matched || i.GroupID != null)).OrderBy(i => i.Seq).Select(i => InterestView(s, i)).ToList());
            }

            var user = Get(q, "userID");
            var attraction = s.Attraction(Int(q, "attractionID"));
            if (attraction == null) return Results.NotFound();
            if (method == "POST")
            {
                int people = Int(q, "numberOfPeople");
                DateTime from = Day(q, "startDate"), to = Day(q, "endDate");
                if (people < 1 || to < from) return Bad("bad party size or dates");
                var added = s.AddInterest(user, attraction.AttractionID, people, from, to);
                s.TryMatch(added);
                return Ok(InterestView(s, added));
            }

            Interest Find(DateTime from, DateTime to) => s.Interests.FirstOrDefault(i => i.UserID == user && i.AttractionID == attraction.AttractionID
                && i.StartDate == from && i.EndDate == to && i.GroupID == groupID);
            if (method == "PUT")
            {
                var it = Find(Day(q, "oldStartDate"), Day(q, "oldEndDate"));
                if (it == null) return Results.NotFound();
                int people = Int(q, "newNumberOfPeople");
                DateTime from = Day(q, "newStartDate"), to = Day(q, "newEndDate");
                if (people < 1 || to < from) return Bad("bad party size or dates");
                (it.OurNumberOfPeople, it.StartDate, it.EndDate) = (people, from, to);
                if (it.GroupID == null) s.TryMatch(it);
                return Ok(InterestView(s, it));
            }
            if (method == "DELETE")
            {
                var it = Find(Day(q, "startDate"), Day(q, "endDate"));
                if (it == null) return Results.NotFound();
                var gone = InterestView(s, it);
                s.Interests.Remove(it);
                if (groupID != null && s.Group(groupID) is Group g)
                {
                    Hubs.Leave(it.UserID, groupID);
                    Hubs.Post(s, g, $"{s.User(user)?.Name ?? user} has left the group.");
                    Hubs.CheckVote(s, g);
                }
                return Ok(gone);
            }
            return Results.NotFound();
        }

        static IResult Groups(Store s, Dictionary<string, string> q)
        {
            var g = s.Group(Get(q, "groupID"));
            if (g == null) return Results.NotFound();
            switch (Opt(q, "column"))
            {
                case "ProposedDate": return Ok(g.ProposalText == null ? new List<DateTime>() : new List<DateTime> { g.ProposedDate });
                case "AgreedDate": return Ok(g.AgreedDate);
                case null: break;
                default: return Bad("unknown column");
            }
            return Ok(new
            {
                g.GroupID,
                GroupMembers = s.Members(g).Select(i => new
                {
                    i.GroupID, User = s.User(i.UserID) is User u ? UserView(s, u) : new { i.UserID },
                    From = i.StartDate, To = i.EndDate, NumberOfPeople = i.OurNumberOfPeople, i.Voted, i.Vote,
                }).ToList(),
                Messages = Last(g.Messages, q),
                g.ProposedDate, g.AgreedDate,
            });
        }
    }
}
