/*
 * Drives the app's real chat and vote services against the in-process backend, while a second
 * member, bob, talks to the same hubs through a bare SignalR connection. Each test first builds a
 * two-member group through the backend helpers and gives both app services alice's token. It then
 * subscribes queue-backed handlers and connects bob to the hub and the group's room before the app
 * connects. Results are checked by polling the queues, and handlers are removed and bob stopped in
 * finally blocks, because the app's services are shared by every test in the run.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GroupDiscount.DataManagers;
using GroupDiscount.DataObjects;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace GroupDiscount.Tests
{
    /// <summary>Live chat and voting through the app's ChatServices and VoteServices; bob's phone is a plain HubConnection.</summary>
    [Collection("Phone")]
    public class HubTests
    {
        /// <summary>
        /// The id follows the "google|" plus account form that TestPhone.AddUser gives known users.
        /// </summary>
        const string Bob = "google|bob";
        /// <summary>
        /// SpinWait.SpinUntil re-checks the condition until it holds or the time runs out, and
        /// returns whether it held, so a failed wait shows up as a false assertion rather than a
        /// hang.
        /// </summary>
        static bool Until(Func<bool> condition, int ms = 5000) => SpinWait.SpinUntil(condition, ms);

        /// <summary>alice (the app) and bob in a Westminster Abbey group; the app's services carry alice's token.</summary>
        static async Task<(string alice, string group)> Group()
        {
            string alice = BackendTests.Start();
            string group = await BackendTests.AbbeyGroup(alice);
            // The hubs check the caller's token, so both services must carry the signed-in user's
            // token before any Connect.
            App.ChatService.setToken(BackendManager.DefaultManager.CurrentClient.CurrentUser.MobileServiceAuthenticationToken);
            App.VoteService.setToken(BackendManager.DefaultManager.CurrentClient.CurrentUser.MobileServiceAuthenticationToken);
            return (alice, group);
        }

        /// <summary>Bob's phone: a connection to the hub, subscribed before it starts, in the group's room.</summary>
        static async Task<(HubConnection, IHubProxy)> BobOn(string hub, string group, Action<IHubProxy> subscribe)
        {
            var connection = new HubConnection(TestPhone.BackendUrl);
            // The token is issued by the backend itself for bob's id, so bob passes the same check
            // as the app without signing in.
            connection.Headers.Add("X-ZUMO-AUTH", Backend.BackendHost.IssueToken(Bob));
            var proxy = connection.CreateHubProxy(hub);
            subscribe(proxy);
            await connection.Start();
            // Invoke needs a started connection, so joining the room has to follow Start.
            await proxy.Invoke("JoinGroup", group);
            return (connection, proxy);
        }

        [Fact]
        public async Task Connect_joins_the_group_and_messages_reach_the_other_member()
        {
            var (alice, group) = await Group();
            var atAlice = new ConcurrentQueue<ChatMessage>();
            var atBob = new ConcurrentQueue<string[]>();
            EventHandler<ChatMessage> received = (s, m) => atAlice.Enqueue(m);
            App.ChatService.OnMessageReceived += received;
            // GetMessage delivers name, message, user id and group id in that order, which is the
            // array shape asserted below.
            var (bob, proxy) = await BobOn("ChatHub", group, p => p.On<string, string, string, string>("GetMessage", (n, m, u, g) => atBob.Enqueue(new[] { n, m, u, g })));
            try
            {
                await App.ChatService.Connect();
                await App.ChatService.Send(new ChatMessage { Username = "Alice", Message = "hi" }, group, alice);
                Assert.True(Until(() => atBob.Any(m => m[1] == "hi")));
                // bob sees alice's message with her display name, her id and the group exactly as
                // the app sent them.
                Assert.Equal(new[] { "Alice", "hi", alice, group }, atBob.Single(m => m[1] == "hi"));

                await proxy.Invoke("SendMessage", "Bob", "hello", group, Bob);
                Assert.True(Until(() => atAlice.Any(m => m.Message == "hello")));
                var hello = atAlice.Single(m => m.Message == "hello");
                // bob's id and the group reach the app's ChatMessage as userID and groupID.
                Assert.Equal(("Bob", Bob, group), (hello.Username, hello.userID, hello.groupID));
                // Both messages were also stored, oldest first, so the backend's chat history for
                // the group now reads hi then hello.
                Assert.Equal(new[] { "hi", "hello" }, (await BackendManager.DefaultManager.getGroupChat(group, 2)).Select(m => m.Message));
            }
            finally { App.ChatService.OnMessageReceived -= received; bob.Stop(); }
        }

        [Fact]
        public async Task Disconnect_leaves_the_rooms_and_a_new_Connect_receives_each_message_once()
        {
            var (alice, group) = await Group();
            var atAlice = new ConcurrentQueue<ChatMessage>();
            EventHandler<ChatMessage> received = (s, m) => atAlice.Enqueue(m);
            App.ChatService.OnMessageReceived += received;
            var (bob, proxy) = await BobOn("ChatHub", group, p => { });
            try
            {
                await App.ChatService.Connect();
                await App.ChatService.Disconnect();
                await proxy.Invoke("SendMessage", "Bob", "anyone?", group, Bob);
                // The fixed wait gives a wrongly delivered message time to arrive before checking
                // that none did.
                Thread.Sleep(500);
                Assert.Empty(atAlice);

                await App.ChatService.Connect();
                await proxy.Invoke("SendMessage", "Bob", "welcome back", group, Bob);
                Assert.True(Until(() => atAlice.Any()));
                // The extra wait lets any second copy of the message arrive, so Single fails if
                // the reconnect left the app in the room twice.
                Thread.Sleep(300);
                Assert.Equal("welcome back", atAlice.Single().Message);
            }
            finally { App.ChatService.OnMessageReceived -= received; bob.Stop(); }
        }

        [Fact]
        public async Task Without_a_valid_token_the_app_cannot_connect_or_send()
        {
            var (alice, group) = await Group();
            App.ChatService.setToken("not-a-token");
            await App.ChatService.Connect();   // the refusal is swallowed
            // The send fails with InvalidOperationException or a subtype, because the connection
            // never started.
            await Assert.ThrowsAnyAsync<InvalidOperationException>(() => App.ChatService.Send(new ChatMessage { Username = "Alice", Message = "hi" }, group, alice));
            Assert.Single(await BackendManager.DefaultManager.getGroupChat(group, 10));   // only the group's welcome
        }

        /// <summary>alice proposes 22 June 10:00 through the app; bob's vote (null: none) ends it; the results alice's app got.</summary>
        static async Task<(VoteResult[] results, string group, DateTime date)> Proposal(int? bobsVote, DateTime? when = null)
        {
            var (alice, group) = await Group();
            // A caller-supplied when replaces the default proposal at ten o'clock.
            DateTime date = when ?? BackendTests.D(6, 22).AddHours(10);
            var requests = new ConcurrentQueue<Vote>();
            var results = new ConcurrentQueue<VoteResult>();
            var atBob = new ConcurrentQueue<string[]>();
            EventHandler<Vote> request = (s, v) => requests.Enqueue(v);
            EventHandler<VoteResult> result = (s, r) => results.Enqueue(r);
            App.VoteService.OnVoteRequestReceived += request;
            App.VoteService.OnResultReceived += result;
            // GetVote delivers group, date, proposer id and proposer name; the check below skips
            // the date string at index 1.
            var (bob, proxy) = await BobOn("VoteHub", group, p => p.On<string, string, string, string>("GetVote", (g, d, u, n) => atBob.Enqueue(new[] { g, d, u, n })));
            try
            {
                await App.VoteService.Connect();
                await App.VoteService.SendProposal(new Vote { userName = "Alice", userID = alice, groupID = group, proposedDate = date });
                Assert.True(Until(() => atBob.Any() && requests.Any()));
                Assert.Equal((group, alice, "Alice"), (atBob.Single()[0], atBob.Single()[2], atBob.Single()[3]));
                // The app receives the proposed date in UTC, so the local date is converted before
                // comparing.
                Assert.Equal(date.ToUniversalTime(), requests.Single().proposedDate);
                // While the vote is open the group lists the proposal as its one pending date.
                Assert.Equal(date.ToUniversalTime(), (await GroupsManager.DefaultManager.GetGroupDatesInfo(group)).Single().ToUniversalTime());

                await App.VoteService.SendVote(new Vote { userID = alice, groupID = group, vote = 1 });
                // With a null vote bob stays silent, so the vote can only end when the proposed
                // time passes.
                if (bobsVote != null) await proxy.Invoke("SendVote", Bob, bobsVote, group);
                // The longer limit leaves room for the expiry case, whose result comes only after
                // the proposed time, about three seconds on.
                Assert.True(Until(() => results.Any(), 8000));
                // Waiting a little longer lets a duplicate result arrive, so the callers'
                // Assert.Single catches it.
                Thread.Sleep(300);
                Assert.Empty(await GroupsManager.DefaultManager.GetGroupDatesInfo(group));   // cleared with the result
                return (results.ToArray(), group, date);
            }
            finally { App.VoteService.OnVoteRequestReceived -= request; App.VoteService.OnResultReceived -= result; bob.Stop(); }
        }

        [Fact]
        public async Task A_date_everyone_agrees_to_passes_and_becomes_the_agreed_date()
        {
            var (results, group, date) = await Proposal(1);
            var r = Assert.Single(results);
            // Two yes votes and none against give result 1, a pass; the counts arrive as strings.
            Assert.Equal((group, "2", "0", 1, date.ToUniversalTime()), (r.groupID, r.yes, r.no, r.voteResult, r.proposedDate));
            // A passed proposal becomes the group's agreed date.
            Assert.Equal(date.ToUniversalTime(), (await GroupsManager.DefaultManager.GetAgreedDate(group)).ToUniversalTime());
        }

        [Fact]
        public async Task A_date_someone_refuses_fails()
        {
            var (results, group, _) = await Proposal(0);
            var r = Assert.Single(results);
            // One yes and one no give result 0, a failure.
            Assert.Equal(("1", "1", 0), (r.yes, r.no, r.voteResult));
            // DateTime.MinValue means the group has no agreed date.
            Assert.Equal(DateTime.MinValue, await GroupsManager.DefaultManager.GetAgreedDate(group));
        }

        [Fact]
        public async Task A_date_that_passes_before_everyone_voted_expires()
        {
            // The proposal falls three whole seconds from now: at 14:05:07.4, TotalSeconds is
            // 50707.4, the cast gives 50707, plus 3 is 50710, which is 14:05:10 today. Alice's yes
            // alone then ends as result 2 with one yes and no votes against.
            var (results, group, _) = await Proposal(null, DateTime.Today.AddSeconds((int)DateTime.Now.TimeOfDay.TotalSeconds + 3));
            var r = Assert.Single(results);
            Assert.Equal(("1", "0", 2), (r.yes, r.no, r.voteResult));
            Assert.Equal(DateTime.MinValue, await GroupsManager.DefaultManager.GetAgreedDate(group));
        }
    }
}
