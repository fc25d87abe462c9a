/*
 * Tests that drive the group chat screen on a simulated phone against an in-process backend store.
 * Each test calls Open, which launches the phone, seeds a two-member group under the store's lock,
 * signs alice in and taps the group's card until a ChatScreen with messages shows. Other members
 * are simulated by Member, which opens its own SignalR connection, joins the group's chat and vote
 * rooms and records what it receives. Assertions read the screen's text dump (Screen.Show), the
 * chat ListView's items through reflection (Bubbles), and the vote overlay sliced out by Box. The
 * "Phone" collection keeps these tests from running in parallel, since they share one phone and
 * one store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using GroupDiscount.Backend;
using GroupDiscount.Screens;
using GroupDiscount.Stubs;
using Microsoft.AspNet.SignalR.Client;
using Xamarin.Forms;
using Xunit;

namespace GroupDiscount.Tests
{
    /// <summary>The group chat (ChatScreen): messages, options, report, voting. alice is on the phone; bob is
    /// the other member, on his own plain SignalR connection.</summary>
    [Collection("Phone")]
    public class ChatTests
    {
        const int Abbey = 4, SeaLife = 6;   // minimum numbers 3 and 2; only the Abbey sells group tickets on site

        /// <summary>
        /// Dates are relative to today, so the seeded availability always lies in the future; for
        /// example, D(12) is twelve days from the run date.
        /// </summary>
        static DateTime D(int days) => DateTime.Today.AddDays(days);

        /// <summary>
        /// Blocks until the task ends; GetAwaiter().GetResult() rethrows the task's own exception
        /// rather than wrapping it in an AggregateException.
        /// </summary>
        static void Run(Task task) => task.GetAwaiter().GetResult();

        /// <summary>alice (party 1, days 1-10) and bob (party 2, days 2-12) form a group; returns its id.</summary>
        static string Group(int attraction, params (string user, string text)[] messages)
        {
            // The store is locked because the backend can serve requests on other threads while
            // the test seeds it.
            var s = BackendHost.Store;
            lock (s)
            {
                s.AddInterest("google|alice", attraction, 1, D(1), D(10));
                // Together, alice's party of 1 and bob's party of 2 make 3 people, which meets
                // both attractions' minimums. TryMatch's result is used directly as the group.
                var g = s.TryMatch(s.AddInterest("google|bob", attraction, 2, D(2), D(12)));
                foreach (var (user, text) in messages)
                    g.Messages.Add(new Backend.ChatMessage { userID = user, Username = char.ToUpper(user[7]) + user.Substring(8), Message = text, groupID = g.GroupID.ToString() });
                return g.GroupID.ToString();
            }
        }

        /// <summary>A fresh phone where bob and alice share a group; alice signs in and opens its card.</summary>
        static ChatScreen Open(int attraction = SeaLife, params (string user, string text)[] messages)
        {
            // Each call starts from a fresh phone, so no state carries over between tests.
            TestPhone.Launch();
            // bob and carol are registered before the group exists, so later tests can show them
            // by name.
            TestPhone.AddUser("bob", "Bob");
            TestPhone.AddUser("carol", "Carol");
            // The group is created before sign-in, so the list loaded at sign-in already holds its
            // card.
            Group(attraction, messages);
            TestPhone.SignIn("alice", "Alice");
            Screen.Tap(BackendHost.Store.Attraction(attraction).Name);
            // The wait needs at least one message, because the system greeting arrives only after
            // the chat has loaded. The screen dump serves as the failure text.
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ChatScreen && Messages.Count > 0), Screen.Show());
            return (ChatScreen)TestPhone.Page;
        }

        /// <summary>
        /// An unbound ItemsSource yields an empty list, so polling predicates can call this before
        /// the chat has loaded.
        /// </summary>
        static List<object> Messages => ((IEnumerable)TestPhone.Find<ListView>("Chat").ItemsSource)?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>
        /// The message item type is read by reflection only. A missing property name throws a
        /// NullReferenceException.
        /// </summary>
        static object Get(object item, string property) => item.GetType().GetProperty(property).GetValue(item);

        /// <summary>The messages as "side: user: text" (side End = own, Start = others, Center = system).</summary>
        static List<string> Bubbles => Messages.Select(m => $"{((LayoutOptions)Get(m, "alignment")).Alignment}: {Get(m, "Username")}: {Get(m, "Message")}").ToList();

        /// <summary>Another member's phone: a plain SignalR connection in the group's chat and vote rooms.</summary>
        sealed class Member : IDisposable
        {
            readonly HubConnection connection = new HubConnection(TestPhone.BackendUrl);
            public readonly IHubProxy Chat, Vote;
            public readonly List<string> Got = new List<string>();
            public readonly string UserID;

            public Member(string userID, string groupID)
            {
                UserID = userID;
                // The auth header must be set before Start, because it is sent with the
                // connection's requests.
                connection.Headers.Add("X-ZUMO-AUTH", BackendHost.IssueToken(userID));
                // Both proxies and all handlers are set up before connection.Start, as the SignalR
                // client requires for hub subscriptions.
                Chat = connection.CreateHubProxy("ChatHub");
                Vote = connection.CreateHubProxy("VoteHub");
                Chat.On<string, string, string, string>("GetMessage", (name, text, user, group) => Add($"message {name}: {text}"));
                Vote.On<string, string, string, string>("GetVote", (group, date, user, name) => Add($"vote {name}"));
                // Each event becomes a short string; for example, a passed vote with 2 yes and 0
                // no is recorded as "result 2/0: 1".
                Vote.On<string, string, string, string, string>("GetResult", (group, date, yes, no, result) => Add($"result {yes}/{no}: {result}"));
                Run(connection.Start());
                // Joining both rooms is what routes the group's GetMessage, GetVote and GetResult
                // events to this member.
                Run(Chat.Invoke("JoinGroup", groupID));
                Run(Vote.Invoke("JoinGroup", groupID));
            }

            /// <summary>
            /// Handlers run on connection threads while the test polls Has, so every access to Got
            /// is locked.
            /// </summary>
            void Add(string what) { lock (Got) Got.Add(what); }
            public bool Has(string what) { lock (Got) return Got.Contains(what); }
            public void Dispose() => connection.Stop();
        }

        [Fact]
        public void Opening_the_chat_shows_its_messages_voting_status_and_tickets()
        {
            // The meeting time is local: it is stored as UTC at the Abbey step and expected back
            // at 18:30 local on screen.
            DateTime meeting = D(4).AddHours(18).AddMinutes(30);
            var chat = Open(SeaLife, ("google|bob", "Hi all"), ("google|alice", "Hello Bob"));

            // The system message comes first and is centred, and it counts people (1 + 2 = 3)
            // separately from members (2).
            Assert.Equal(new[]
            {
                "Center: ValleTia!: Group formed for SEA LIFE London Aquarium: 3 people from 2 members. Say hello!",
                "Start: Bob: Hi all",
                "End: Alice: Hello Bob",
            }, Bubbles);
            // With ?? both avatars must be null for the system message; others' messages carry the
            // left avatar and alice's own carry the right one.
            Assert.Null(Get(Messages[0], "imageLeft") ?? Get(Messages[0], "imageRight"));
            Assert.NotNull(Get(Messages[1], "imageLeft"));
            Assert.NotNull(Get(Messages[2], "imageRight"));
            string screen = Screen.Show();
            Assert.Contains("VotingStatus \"No date or time agreed yet.\"", screen);
            // The expected end is D(12), bob's last day, not alice's D(10).
            Assert.Contains($"GroupEnd \"Group open till {chat.ConvertNumbertoOrder(D(12).Day)} {chat.ConvertMonthToText(D(12).Month)}\"", screen);
            Assert.Contains("Please buy your Group Tickets in advance", screen);
            Screen.Tap("BuyTicketsOnline");
            // Phone.OpenedUris records each link the app asked the phone to open.
            Assert.Contains("https://www.visitsealife.com/london", Phone.OpenedUris);

            // A second group, at an attraction selling tickets on site, with a date agreed.
            lock (BackendHost.Store) BackendHost.Store.Group(Group(Abbey)).AgreedDate = meeting.ToUniversalTime();
            Screen.Tap("Arrow");
            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("Westminster Abbey")), Screen.Show());
            Screen.Tap("Westminster Abbey");
            // c != chat requires a new ChatScreen instance, not the previous one still on top.
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ChatScreen c && c != chat && Messages.Count > 0), Screen.Show());
            screen = Screen.Show();
            Assert.Contains($"VotingStatus \"Meeting on {meeting:dd/MM/yyyy} at 18:30!\"", screen);
            Assert.Contains("BuyTicketsAtBooth \"Group tickets can be bought on site.\"", screen);
            // An attraction that sells on site shows the booth text in place of the online button.
            Assert.DoesNotContain("BuyTicketsOnline", screen);
        }

        [Fact]
        public void Messages_are_sent_and_received_and_a_repeat_is_dropped_and_newcomers_reload_the_group()
        {
            var chat = Open();
            string groupID = chat.groupID;
            // bob connects after Open because the group ID is only known once the chat has loaded.
            using var bob = new Member("google|bob", groupID);

            Screen.Type("Message", "Hello Bob");
            Screen.Tap("sendButton");
            Assert.True(TestPhone.WaitFor(() => bob.Has("message Alice: Hello Bob") && Bubbles.Contains("End: Alice: Hello Bob")), Screen.Show());

            // The same text is sent twice in a row, then a different one.
            Run(bob.Chat.Invoke("SendMessage", "Bob", "Hi Alice", groupID, bob.UserID));
            Run(bob.Chat.Invoke("SendMessage", "Bob", "Hi Alice", groupID, bob.UserID));
            Run(bob.Chat.Invoke("SendMessage", "Bob", "See you", groupID, bob.UserID));
            // Waiting for "See you" first means the earlier repeat has already been handled when
            // the single "Hi Alice" bubble is counted, as long as messages arrive in order.
            Assert.True(TestPhone.WaitFor(() => Bubbles.Contains("Start: Bob: See you")), Screen.Show());
            Assert.Single(Bubbles, b => b == "Start: Bob: Hi Alice");

            // carol, not yet among the members, joins and writes: the group is loaded again.
            lock (BackendHost.Store) BackendHost.Store.AddInterest("google|carol", SeaLife, 1, D(3), D(9)).GroupID = groupID;
            // carol's connection is disposed right after she sends, so only her message remains to
            // be checked.
            using (var carol = new Member("google|carol", groupID))
                Run(carol.Chat.Invoke("SendMessage", "Carol", "Can I come?", groupID, carol.UserID));
            Assert.True(TestPhone.WaitFor(() => Bubbles.Contains("Start: Carol: Can I come?")), Screen.Show());

            // bob leaves: the system message reloads the group without him.
            using var http = new HttpClient();
            // The query names bob's exact interest, with dates formatted as yyyyMMdd, for example
            // D(2) on 5 March 2025 becomes 20250305.
            var left = http.DeleteAsync($"{TestPhone.BackendUrl}/api/UserAttractionInterest?userID=google|bob&attractionID={SeaLife}&startDate={D(2):yyyyMMdd}&endDate={D(12):yyyyMMdd}&groupID={groupID}").Result;
            Assert.True(left.IsSuccessStatusCode);
            Assert.True(TestPhone.WaitFor(() => Bubbles.Contains("Center: ValleTia!: Bob has left the group.")), Screen.Show());
            Screen.Tap("optionsButton");
            Screen.Tap("Member List");
            string members = Screen.Show();
            Assert.Contains("Carol", members);
            // Bob still appears earlier in the dump through his chat bubbles, so only the text
            // from membersList onward is searched.
            Assert.DoesNotContain("Bob", members.Substring(members.IndexOf("membersList")));
        }

        /// <summary>
        /// Opens the options menu and taps the entry with the given text. The menu must be closed
        /// when this is called.
        /// </summary>
        static void Option(string text)
        {
            Screen.Tap("optionsButton");
            Screen.Tap(text);
        }

        [Fact]
        public void Options_show_details_and_members_update_my_details_and_leave_the_group_only_online()
        {
            var chat = Open();
            string groupID = chat.groupID;

            Option("Attraction Details");
            string screen = Screen.Show();
            Assert.Contains("AttractionDetailName \"SEA LIFE London Aquarium\"", screen);
            Assert.Contains("Single: £30   |   Group: £25", screen);
            // AddressMap is a private field read by reflection; its single pin carries the
            // attraction's street address.
            Assert.Equal("County Hall, Westminster Bridge Road", ((Xamarin.Forms.Maps.Map)typeof(ChatScreen).GetField("AddressMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chat)).Pins.Single().Address);
            Screen.Tap("WebsiteButton");
            Assert.Contains("https://www.visitsealife.com/london", Phone.OpenedUris);
            // Tapping the grey backdrop closes the overlay before the next option is opened.
            Screen.Tap("GrayLayout");

            Option("Member List");
            screen = Screen.Show();
            // Only another member's row has a Report link; alice's own row at 183 has none.
            Assert.Contains($"Bob | Report | Representing 2 people | Available from {chat.ConvertNumbertoOrder(D(2).Day)} {chat.ConvertMonthToText(D(2).Month)}", screen);
            Assert.Contains($"Alice | Representing 1 people | Available from {chat.ConvertNumbertoOrder(D(1).Day)}", screen);
            Screen.Tap("GrayLayout");

            Option("Update My Details");
            var start = TestPhone.Find<DatePicker>("StartDate");
            // Start can run from D(1) to D(11) and end up to D(12), bob's last day, so start stops
            // one day short of the group's end.
            Assert.Equal((D(1), D(11), D(12)), (start.MinimumDate, start.MaximumDate, TestPhone.Find<DatePicker>("EndDate").MaximumDate));
            Assert.Contains("NumberOfPeople \"1\" items: 0, 1, 2", Screen.Show());
            Screen.Pick("NumberOfPeople", "2");
            Screen.SetDate("StartDate", D(3));
            Screen.SetDate("EndDate", D(8));
            Screen.Tap("ConfirmButton");
            // The store is read right after Confirm with no wait, so the update must have reached
            // the backend by the time the tap returns.
            var mine = BackendHost.Store.Interests.Single(i => i.UserID == "google|alice");
            Assert.Equal((2, D(3), D(8)), (mine.OurNumberOfPeople, mine.StartDate, mine.EndDate));
            Option("Member List");
            Assert.Contains($"Alice | Representing 2 people | Available from {chat.ConvertNumbertoOrder(D(3).Day)}", Screen.Show());
            Screen.Tap("GrayLayout");

            // Offline, the entries that change server state are disabled. The second optionsButton
            // tap closes the menu before going online again.
            Screen.SetNetwork(false);
            Screen.Tap("optionsButton");
            screen = Screen.Show();
            Assert.Contains("Update My Details (disabled)", screen);
            Assert.Contains("Leave Group (disabled)", screen);
            Screen.Tap("optionsButton");
            Screen.SetNetwork(true);

            Option("Leave Group");
            Screen.Tap("Leave");
            // After leaving, the app returns to the Groups tab, which now has no group, and the
            // store holds none of alice's interests.
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches && Screen.Show().Contains("You are not in any group!")), Screen.Show());
            Assert.DoesNotContain(BackendHost.Store.Interests, i => i.UserID == "google|alice");
        }

        /// <summary>
        /// Returns the dump from the VoteBox layout onward, or "" when no vote box is in the tree,
        /// so Assert.Equal("", Box) checks that the box is closed.
        /// </summary>
        static string Box => Screen.Show() is string screen && screen.Contains("StackLayout VoteBox\n") ? screen.Substring(screen.IndexOf("StackLayout VoteBox\n")) : "";

        /// <summary>
        /// Proposals travel as UTC text with milliseconds; for example, 14:05 local in UTC+1 is
        /// sent as 13:05:00.000.
        /// </summary>
        static string Utc(DateTime local) => local.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff");

        [Fact]
        public void Votes_are_called_answered_once_and_their_result_shown_to_all()
        {
            var chat = Open();
            string groupID = chat.groupID;
            using var bob = new Member("google|bob", groupID);
            DateTime date = D(5).AddHours(14).AddMinutes(5);

            // bob calls a vote: alice gets the box, says yes, can't vote again; bob says yes: passed.
            Run(bob.Vote.Invoke("SendProposal", "Bob", bob.UserID, Utc(date), groupID));
            // The dump escapes the newline in the question, so the expected text contains a
            // literal backslash-n.
            Assert.True(TestPhone.WaitFor(() => Box.Contains($"Bob has initiated a vote. \\n Do you agree to meet on {date:dd/MM/yyyy} at 14:05 ?")), Screen.Show());
            Assert.Contains("VotingStatus \"Voting in progress....\"", Screen.Show());
            Screen.Tap("yesImage");
            // Answering closes the box, and at 233 calling a vote while one is running opens
            // nothing.
            Assert.Equal("", Box);
            Screen.Tap("callVoteButton");
            Assert.Equal("", Box);
            Screen.Tap("Arrow");   // the vote is still on when alice comes back; she has voted
            Screen.Tap("SEA LIFE London Aquarium");
            // A new ChatScreen must restore the running vote from saved state and remember that
            // alice has voted, so no box opens at 239.
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ChatScreen c && c != chat && Messages.Count > 0), Screen.Show());
            Assert.Contains("VotingStatus \"Voting in progress....\"", Screen.Show());
            Screen.Tap("callVoteButton");
            Assert.Equal("", Box);
            Run(bob.Vote.Invoke("SendVote", bob.UserID, 1, groupID));
            // With bob's yes, the result is 2 yes and 0 no with code 1, which the box shows as
            // passed.
            Assert.True(TestPhone.WaitFor(() => Box.Contains("Vote Passed!") && bob.Has("result 2/0: 1")), Screen.Show());
            Assert.Contains($"Consensus reached to meet on {date:dd/MM/yyyy} at 14:05!", Box);
            Assert.Contains($"VotingStatus \"Meeting on {date:dd/MM/yyyy} at 14:05!\"", Screen.Show());
            // The phone's local database stores the agreed date in UTC; converting it to local
            // time must give back the proposed 14:05.
            Assert.Equal(date, App.Database.GetGroup(int.Parse(groupID)).Result.agreedDate.ToLocalTime());
            Screen.Tap("GrayLayout");

            // alice calls a vote and says no: failed.
            Screen.Tap("callVoteButton");
            // Only the date is set before proposing; alice's vote reaches bob as "vote Alice".
            Screen.SetDate("ProposedDate", D(6));
            Screen.Tap("Propose");
            Assert.True(TestPhone.WaitFor(() => bob.Has("vote Alice") && Box.Contains("Alice has initiated a vote.")), Screen.Show());
            Screen.Tap("noImage");
            Run(bob.Vote.Invoke("SendVote", bob.UserID, 1, groupID));
            Assert.True(TestPhone.WaitFor(() => Box.Contains("Vote did not pass!") && Box.Contains("A consensus was not reached!")), Screen.Show());
            // One yes and one no give code 0, the failed result.
            Assert.True(bob.Has("result 1/1: 0"));
            Assert.Contains("VotingStatus \"No date or time agreed yet.\"", Screen.Show());
            Screen.Tap("GrayLayout");

            // bob calls a vote for a moment away and nobody answers: expired.
            Run(bob.Vote.Invoke("SendProposal", "Bob", bob.UserID, Utc(DateTime.Now.AddSeconds(2)), groupID));
            Assert.True(TestPhone.WaitFor(() => Box.Contains("Vote expired!") && Box.Contains("Some members did not vote in time!")), Screen.Show());
        }

        [Fact]
        public void A_proposal_already_past_shows_its_expiry_and_not_its_question()
        {
            var chat = Open();
            using var bob = new Member("google|bob", chat.groupID);

            // The proposed time is already a minute past.
            Run(bob.Vote.Invoke("SendProposal", "Bob", bob.UserID, Utc(DateTime.Now.AddMinutes(-1)), chat.groupID));

            // Code 2 marks expiry, matching the "Vote expired!" box; no yes or no votes were
            // counted.
            Assert.True(TestPhone.WaitFor(() => bob.Has("result 0/0: 2") && Box.Contains("Vote expired!")), Screen.Show());
            // Letting the UI settle and checking again makes sure nothing later replaces the
            // expiry with the question.
            Screen.RunUntilIdle();
            Assert.Contains("Vote expired!", Box);
            Assert.DoesNotContain("has initiated a vote", Box);
            Assert.Contains("VotingStatus \"No date or time agreed yet.\"", Screen.Show());
        }

        [Fact]
        public void A_vote_of_another_group_of_the_user_stays_out_of_this_chat()
        {
            var chat = Open();
            // This second group is for the Abbey, so alice is now in two groups while viewing
            // SeaLife.
            string abbey = Group(Abbey);
            Screen.Tap("Arrow");   // reopening the chat joins the new group's rooms
            Screen.Tap("SEA LIFE London Aquarium");
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ChatScreen c && c != chat && Messages.Count > 0), Screen.Show());
            using var bob = new Member("google|bob", abbey);

            Run(bob.Vote.Invoke("SendProposal", "Bob", bob.UserID, Utc(DateTime.Now.AddSeconds(2)), abbey));

            // bob's expiry result shows that the Abbey proposal has been fully handled before the
            // SeaLife chat is checked.
            Assert.True(TestPhone.WaitFor(() => bob.Has("result 0/0: 2")), Screen.Show());
            Screen.RunUntilIdle();
            // The SeaLife chat has joined both groups' rooms but must show no box for the Abbey
            // vote.
            Assert.Equal("", Box);
            Assert.Contains("VotingStatus \"No date or time agreed yet.\"", Screen.Show());
        }

        [Fact]
        public void Meeting_dates_just_after_midnight_show_the_local_day()
        {
            // The previous TZ value is saved so that the finally block can restore it, even if it
            // was unset.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");   // UTC+9: 00:05 there is the day before in UTC
            // The cached local zone is cleared so TimeZoneInfo.Local reads TZ again; the cache is
            // cleared again after restoring.
            TimeZoneInfo.ClearCachedData();
            try
            {
                var chat = Open();
                using var bob = new Member("google|bob", chat.groupID);
                // 00:05 local on D(5) is 15:05 UTC on the day before, so a date taken from the UTC
                // value would show the wrong day.
                DateTime date = D(5).AddMinutes(5);
                // The hour has no leading zero, so the expected text reads 0:05.
                string question = $"Do you agree to meet on {date:dd/MM/yyyy} at 0:05 ?";

                Run(bob.Vote.Invoke("SendProposal", "Bob", bob.UserID, Utc(date), chat.groupID));
                Assert.True(TestPhone.WaitFor(() => Box.Contains(question)), Screen.Show());
                Screen.Tap("Arrow");   // reopened before voting: the question comes from the saved proposal
                Screen.Tap("SEA LIFE London Aquarium");
                Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ChatScreen c && c != chat && Box.Contains(question)), Screen.Show());
                Screen.Tap("yesImage");
                Run(bob.Vote.Invoke("SendVote", bob.UserID, 1, chat.groupID));
                Assert.True(TestPhone.WaitFor(() => Box.Contains($"Consensus reached to meet on {date:dd/MM/yyyy} at 0:05!")), Screen.Show());
                Screen.Tap("Arrow");   // reopened after the vote: the status comes from the agreed date
                Screen.Tap("SEA LIFE London Aquarium");
                Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains($"VotingStatus \"Meeting on {date:dd/MM/yyyy} at 0:05!\"")), Screen.Show());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void Reporting_a_member_sends_the_report_email_with_the_member_and_group()
        {
            var chat = Open();

            Option("Member List");
            Screen.Tap("Report");

            // Phone.StartedActivities holds each intent the app launched; exactly one is expected,
            // the email.
            var email = Assert.Single(Phone.StartedActivities);
            Assert.Equal(Android.Content.Intent.ActionSend, email.Action);
            Assert.Equal(new[] { "support@valletia.example" }, email.Extras.GetStringArray(Android.Content.Intent.ExtraEmail));
            Assert.Contains("Bob", email.Extras.GetString(Android.Content.Intent.ExtraSubject));
            string text = email.Extras.GetString(Android.Content.Intent.ExtraText);
            // The body names the reported member with user ID, and the group ID.
            Assert.Contains("Bob (google|bob)", text);
            Assert.Contains("group " + chat.groupID, text);
        }

        [Fact]
        public void Leaving_the_screen_stops_listening_and_clears_the_open_group_but_Back_first_closes_an_overlay()
        {
            var chat = Open();
            string groupID = chat.groupID;
            // While a chat is open, its group ID is kept in the app properties under GroupOpen.
            Assert.Equal(groupID, Application.Current.Properties["GroupOpen"]);
            Screen.Push(groupID, "Bob: hi");
            // A push for the group being viewed raises no notification.
            Assert.Empty(Phone.Notifications);

            Option("Member List");
            // The first Back closes the member list and keeps the same chat instance.
            Screen.Back();
            Assert.Same(chat, TestPhone.Page);
            Assert.DoesNotContain("membersList", Screen.Show());

            Screen.Back();
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches), Screen.Show());
            Assert.False(Application.Current.Properties.ContainsKey("GroupOpen"));
            // Once the chat is closed, the same kind of push does raise a notification.
            Screen.Push(groupID, "Bob: are you there?");
            Assert.Single(Phone.Notifications);
            // The old screen's private message list is read by reflection to check that it no
            // longer receives messages.
            var shown = (ICollection)typeof(ChatScreen).GetField("messagesToDisplay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chat);
            int count = shown.Count;
            using (var bob = new Member("google|bob", groupID))
                Run(bob.Chat.Invoke("SendMessage", "Bob", "Anyone?", groupID, bob.UserID));
            // The predicate is never true, so this only waits one second to let any delivery reach
            // the old screen.
            TestPhone.WaitFor(() => false, 1000);
            Assert.Equal(count, shown.Count);

            // The back arrow leaves the same way.
            Screen.Tap("SEA LIFE London Aquarium");
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ChatScreen && Messages.Count > 0), Screen.Show());
            Screen.Tap("Arrow");
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches), Screen.Show());
            Assert.False(Application.Current.Properties.ContainsKey("GroupOpen"));
        }
    }
}
