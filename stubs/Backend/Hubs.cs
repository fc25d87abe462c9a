// Stand-in for the app's ASP.NET SignalR 2 hubs ChatHub and VoteHub: the SignalR 2 wire protocol
// (negotiate, serverSentEvents connect/reconnect, start, send, abort) spoken by hand, and the hubs' methods.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Threading.Channels;

namespace GroupDiscount.Backend
{
    static class Hubs
    {
        class Conn
        {
            public string Id, User;
            public int Cursor;
            public Channel<string> Out = Channel.CreateUnbounded<string>();
            public CancellationTokenSource Stream;
        }

        static readonly ConcurrentDictionary<string, Conn> conns = new();      // by connection token
        static readonly Dictionary<string, HashSet<Conn>> rooms = new(StringComparer.OrdinalIgnoreCase); // "hub/room"
        static CancellationTokenSource closing = new();

        public static void Map(WebApplication app)
        {
            app.MapMethods("/signalr/{command}", new[] { "GET", "POST" }, async (string command, HttpContext ctx) =>
            {
                var user = BackendHost.CheckToken(ctx.Request.Headers["X-ZUMO-AUTH"], allowExpired: command is "send" or "abort" or "start");
                if (user == null) return Results.Unauthorized();
                if (command == "negotiate")
                {
                    var c = new Conn { Id = Guid.NewGuid().ToString(), User = user };
                    var token = Guid.NewGuid().ToString("N");
                    conns[token] = c;
                    // KeepAliveTimeout null and TryWebSockets false mean this stub never sends
                    // keep-alive messages or accepts WebSockets, unlike a default SignalR 2
                    // server, which sends keep-alives and offers WebSockets where the host
                    // supports them.
                    return Results.Json(new
                    {
                        Url = "/signalr", ConnectionToken = token, ConnectionId = c.Id, KeepAliveTimeout = (double?)null, DisconnectTimeout = 30.0,
                        ConnectionTimeout = 110.0, TryWebSockets = false, ProtocolVersion = "2.0", TransportConnectTimeout = 5.0, LongPollDelay = 0.0,
                    }, Api.Json);
                }
                if (!conns.TryGetValue(ctx.Request.Query["connectionToken"].ToString(), out var conn) || conn.User != user) return Results.StatusCode(403);
                switch (command)
                {
                    // The transport and messageId query values are ignored. Any connect is served
                    // as serverSentEvents, and a reconnect carries on from the unread messages in
                    // the connection's queue rather than replaying from the client's message
                    // cursor as SignalR 2 does.
                    case "connect":
                    case "reconnect":
                        await Stream(ctx, conn, command == "connect");
                        return Results.Empty;
                    case "start":
                        return Results.Json(new { Response = "started" }, Api.Json);
                    case "abort":
                        Drop(conn);
                        return Results.Ok();
                    case "send":
                        using (var r = new StreamReader(ctx.Request.Body))
                        {
                            var data = (await r.ReadToEndAsync()).Split('&').Select(p => p.Split('=', 2))
                                .FirstOrDefault(p => p[0] == "data") is string[] kv && kv.Length == 2 ? WebUtility.UrlDecode(kv[1]) : null;
                            return Results.Text(Invoke(conn, data), "application/json");
                        }
                    default:
                        return Results.NotFound();
                }
            });
        }

        static async Task Stream(HttpContext ctx, Conn c, bool first)
        {
            var mine = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, closing.Token);
            Interlocked.Exchange(ref c.Stream, mine)?.Cancel();   // a new stream replaces the older one
            ctx.Response.ContentType = "text/event-stream";
            ctx.Response.Headers.CacheControl = "no-cache";
            async Task Write(string line) { await ctx.Response.WriteAsync("data: " + line + "\n\n"); await ctx.Response.Body.FlushAsync(); }
            try
            {
                await Write("initialized");
                if (first) await Write("{\"C\":\"" + Interlocked.Increment(ref c.Cursor) + "\",\"S\":1,\"M\":[]}");
                while (true) await Write(await c.Out.Reader.ReadAsync(mine.Token));
            }
            catch (OperationCanceledException) { }
            catch (IOException) { }
        }

        /// <summary>
        /// A connection stays in conns until abort or CloseAll. SignalR 2 also drops a connection
        /// once its transport has been gone for the DisconnectTimeout, which this stub never does.
        /// </summary>
        static void Drop(Conn c)
        {
            foreach (var kv in conns.Where(kv => kv.Value == c).ToList()) conns.TryRemove(kv.Key, out _);
            lock (rooms) foreach (var r in rooms.Values) r.Remove(c);
            c.Stream?.Cancel();
        }

        public static void Open() => closing = new CancellationTokenSource();
        public static void CloseAll() { closing.Cancel(); conns.Clear(); ClearRooms(); }
        public static void ClearRooms() { lock (rooms) rooms.Clear(); }

        /// <summary>Calls a hub method on every connection in the room.</summary>
        static void Broadcast(string hub, string room, string method, params string[] args)
        {
            List<Conn> targets;
            lock (rooms) targets = rooms.TryGetValue(hub + "/" + room, out var set) ? set.ToList() : new();
            foreach (var c in targets)
                c.Out.Writer.TryWrite(JsonSerializer.Serialize(new { C = Interlocked.Increment(ref c.Cursor).ToString(), M = new[] { new { H = hub, M = method, A = args } } }));
        }

        /// <summary>Removes a user's connections from a group's rooms in both hubs.</summary>
        public static void Leave(string user, string room)
        {
            lock (rooms) foreach (var hub in new[] { "ChatHub", "VoteHub" })
                    if (rooms.TryGetValue(hub + "/" + room, out var set)) set.RemoveWhere(c => c.User == user);
        }

        /// <summary>Stores a system message (user "0") in the group's chat and sends it to the room.</summary>
        public static void Post(Store s, Group g, string text)
        {
            var m = new ChatMessage { Username = "ValleTia!", Message = text, userID = "0", groupID = g.GroupID.ToString() };
            g.Messages.Add(m);
            Broadcast("ChatHub", m.groupID, "GetMessage", m.Username, m.Message, m.userID, m.groupID);
        }

        static string Invoke(Conn c, string data)
        {
            string id = "0";
            try
            {
                var call = JsonDocument.Parse(data ?? throw new ArgumentException("no data")).RootElement;
                id = call.GetProperty("I").ToString();
                var hub = call.GetProperty("H").GetString();
                var a = call.GetProperty("A").EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText()).ToArray();
                var method = call.GetProperty("M").GetString().ToLowerInvariant();
                var s = BackendHost.Store;
                if (!hub.Equals("ChatHub", StringComparison.OrdinalIgnoreCase) && !hub.Equals("VoteHub", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("unknown hub " + hub);
                hub = hub.Equals("ChatHub", StringComparison.OrdinalIgnoreCase) ? "ChatHub" : "VoteHub";
                lock (s)
                {
                    Group G(string room) => s.Group(room) ?? throw new ArgumentException("no group " + room);
                    void Me(string userID) { if (userID != c.User) throw new ArgumentException("not your user id"); }
                    switch (hub + "." + method)
                    {
                        case "ChatHub.joingroup":
                        case "VoteHub.joingroup":
                            lock (rooms) { if (!rooms.TryGetValue(hub + "/" + a[0], out var set)) rooms[hub + "/" + a[0]] = set = new(); set.Add(c); }
                            break;
                        case "ChatHub.removegroup":
                        case "VoteHub.removegroup":
                            lock (rooms) if (rooms.TryGetValue(hub + "/" + a[0], out var set)) set.Remove(c);
                            break;
                        case "ChatHub.sendmessage": // (name, message, room, userID)
                            Me(a[3]);
                            G(a[2]).Messages.Add(new ChatMessage { Username = a[0], Message = a[1], userID = a[3], groupID = a[2] });
                            Broadcast("ChatHub", a[2], "GetMessage", a[0], a[1], a[3], a[2]);
                            break;
                        case "VoteHub.sendproposal": // (userName, userID, date, groupID)
                            Me(a[1]);
                            Propose(s, G(a[3]), a[2]);
                            Broadcast("VoteHub", a[3], "GetVote", a[3], a[2], a[1], a[0]);
                            break;
                        case "VoteHub.sendvote": // (userID, vote, groupID)
                            Me(a[0]);
                            var g = G(a[2]);
                            var member = s.Members(g).FirstOrDefault(i => i.UserID == a[0]) ?? throw new ArgumentException("not a member");
                            if (g.ProposalText == null) break;   // no vote in progress (it ended): ignored
                            (member.Voted, member.Vote) = (true, a[1] == "1" || a[1]?.ToLowerInvariant() == "true");
                            CheckVote(s, g);
                            break;
                        default:
                            throw new ArgumentException("unknown method " + method);
                    }
                }
                return JsonSerializer.Serialize(new { I = id });
            }
            catch (Exception e)
            {
                // The exception's own message goes back to the client. SignalR 2, without detailed
                // errors enabled, sends a generic error text for exceptions other than
                // HubException.
                return JsonSerializer.Serialize(new { I = id, E = e.Message });
            }
        }

        static void Propose(Store s, Group g, string text)
        {
            var date = DateTime.ParseExact(text, new[] { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "o" }, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            g.Expiry?.Dispose();
            foreach (var m in s.Members(g)) m.Voted = m.Vote = false;
            (g.ProposedDate, g.ProposalText) = (date, text);
            ++g.ProposalNo;
            Watch(s, g);
        }

        /// <summary>Starts the timer that ends the group's open proposal when its date passes.</summary>
        public static void Watch(Store s, Group g)
        {
            int no = g.ProposalNo;
            g.Expiry = new Timer(_ => Expire(s, g, no));
            Arm(g);
        }

        static void Arm(Group g)
        {
            var wait = g.ProposedDate - DateTime.UtcNow;
            g.Expiry.Change(wait < TimeSpan.Zero ? TimeSpan.Zero : wait > TimeSpan.FromDays(40) ? TimeSpan.FromDays(40) : wait, Timeout.InfiniteTimeSpan);
        }

        static void Expire(Store s, Group g, int no)
        {
            lock (s)
            {
                if (g.ProposalNo != no || g.ProposalText == null) return;
                if (DateTime.UtcNow < g.ProposedDate) { Arm(g); return; }
                var m = s.Members(g);
                Result(g, m.Count(i => i.Voted && i.Vote), m.Count(i => i.Voted && !i.Vote), 2);
                BackendHost.Save();
            }
        }

        /// <summary>Ends the group's vote once every member has voted: 1 when all said yes, else 0.</summary>
        public static void CheckVote(Store s, Group g)
        {
            var m = s.Members(g);
            if (g.ProposalText == null || m.Count == 0 || m.Any(i => !i.Voted)) return;
            int yes = m.Count(i => i.Vote), no = m.Count - yes;
            Result(g, yes, no, no == 0 ? 1 : 0);
        }

        static void Result(Group g, int yes, int no, int result)
        {
            var text = g.ProposalText;
            g.AgreedDate = result == 1 ? g.ProposedDate : default;   // as the app shows it: none after a failed or expired vote
            g.Expiry?.Dispose();
            (g.ProposedDate, g.ProposalText, g.Expiry) = (default, null, null);
            Broadcast("VoteHub", g.GroupID.ToString(), "GetResult", g.GroupID.ToString(), text, yes.ToString(), no.ToString(), result.ToString());
        }
    }
}
