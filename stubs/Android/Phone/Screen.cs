// Stands in for the phone's screen and its user: starts the app as the launcher icon (or a notification) does,
// shows what is visible on the current page as plain text, and touches it (tap, type, pick, date, dialogs,
// back key, tabs), switches the network and delivers pushes. Every touch runs on the main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GroupDiscount.Stubs
{
    public static class Screen
    {
        /// <summary>The app's private folder: what the head's DBLocator uses (Personal: $HOME/Documents on Linux).
        /// Set HOME to move it.</summary>
        public static string AppFolder => Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify);

        public static Activity Activity { get; private set; }
        /// <summary>True after the app was left (back on its first page) or paused.</summary>
        public static bool InBackground { get; private set; }
        /// <summary>The innermost page on screen.</summary>
        public static Page Page => PageTracker.Chain().LastOrDefault();
        /// <summary>The open dialog on top, described as Show prints it; null when none.</summary>
        public static string Dialog => Dialogs.Pending.Count > 0 ? Dialogs.Describe(Dialogs.Pending.Last()) : null;

        /// <summary>Starts the app as a tap on its icon does (with a groupid extra: as a notification tap does):
        /// creates the [Activity(MainLauncher = true)] activity, runs OnCreate and OnResume, waits until idle.</summary>
        public static Activity Start(string groupId = null, Type activityType = null)
        {
            activityType ??= AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types)
                .FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true && typeof(Activity).IsAssignableFrom(t))
                ?? throw new ScreenException("No activity with MainLauncher = true is loaded");
            MainLoop.Restart();
            Dialogs.Pending.Clear();
            InBackground = false;
            MainLoop.Invoke(() =>
            {
                Activity = (Activity)Activator.CreateInstance(activityType);
                if (groupId != null) Activity.Intent.PutExtra("groupid", groupId);
                Activity.PerformCreate(null);
                Activity.PerformResume();
                Phone.StartFirebase();
            });
            MainLoop.RunUntilIdle();
            return Activity;
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public static bool RunUntilIdle(int timeoutMs = 10000) => MainLoop.RunUntilIdle(timeoutMs);
        /// <summary>Pumps the main loop until the condition holds; false on timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000) => MainLoop.WaitFor(condition, timeoutMs);
        /// <summary>Pumps until the screen shows the text; false on timeout.</summary>
        public static bool WaitForText(string text, int timeoutMs = 10000) => MainLoop.WaitFor(() => Show().Contains(text), timeoutMs);

        // A touch: run on the main loop, then let the app settle.
        static void Touch(Action action)
        {
            if (InBackground) throw new ScreenException("The app is in the background");
            MainLoop.Invoke(action);
            MainLoop.RunUntilIdle();
        }

        /// <summary>Taps what is named or reads so; "row N: X" taps X in row N of a list (the screen's "- row N:").</summary>
        public static void Tap(string nameOrText)
        {
            var inRow = Regex.Match(nameOrText, @"^row (\d+): *(.+)$");
            var node = inRow.Success ? Find(inRow.Groups[2].Value, n => n.List != null && n.Row == int.Parse(inRow.Groups[1].Value))
                : Find(nameOrText, n => true);
            Touch(() =>
            {
                if (node.E is ToolbarItem item) { ((IMenuItemController)item).Activate(); return; }
                // A disabled element throws a ScreenException here, while on a phone a tap on it
                // simply does nothing.
                if (node.E is VisualElement v && !v.IsEnabled) throw new ScreenException(nameOrText + " is disabled");
                if (node.E is Button button) { button.SendClicked(); return; }
                if (node.E is ImageButton imageButton) { imageButton.SendClicked(); return; }
                for (var e = node.E as Element; e is View view; e = e.Parent)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    foreach (var tap in taps) tap.SendTapped(view);
                    if (taps.Count > 0) return;
                }
                if (node.List == null) throw new ScreenException("Nothing happens on a tap on " + nameOrText);
                if (!node.Cell.IsEnabled) throw new ScreenException(nameOrText + " is disabled");
                node.List.NotifyRowTapped(node.Row, node.Cell);
            });
        }

        public static void Type(string name, string text)
        {
            var input = (InputView)Find(name, n => n.E is InputView).E;
            Touch(() =>
            {
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                // The whole text is set in one step, so TextChanged fires once rather than once
                // per key as typing on a phone's keyboard does.
                input.Text = text;
                // Completed is sent after every Type here, while on a phone an Entry raises it
                // only when the keyboard's return or done key is pressed.
                if (input is Entry entry) entry.SendCompleted();
                if (input is Editor editor) editor.SendCompleted();
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        public static void Pick(string name, string item)
        {
            var picker = (Picker)Find(name, n => n.E is Picker).E;
            int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase)));
            if (index < 0) throw new ScreenException($"{name} has no item \"{item}\" (items: {string.Join(", ", picker.Items)})");
            Touch(() => picker.SelectedIndex = index);
        }

        public static void SetDate(string name, DateTime date)
        {
            var picker = (DatePicker)Find(name, n => n.E is DatePicker).E;
            Touch(() => picker.Date = date.Date);
        }

        public static void SetTime(string name, TimeSpan time)
        {
            var picker = (TimePicker)Find(name, n => n.E is TimePicker).E;
            Touch(() => picker.Time = time);
        }

        /// <summary>Taps a button of the open dialog (a prompt takes typed text as its answer).</summary>
        public static void Answer(string buttonText) => Touch(() => Dialogs.Answer(buttonText));

        /// <summary>The back key: cancels a dialog, pops a modal or page; on the first page the app is left.</summary>
        public static void Back()
        {
            bool leave = false;
            Touch(() =>
            {
                if (Dialogs.Pending.Count > 0) { Dialogs.Answer(null); return; }
                var root = Application.Current?.MainPage;
                var modal = root?.Navigation.ModalStack.LastOrDefault();
                if (modal != null) { if (!modal.SendBackButtonPressed()) root.Navigation.PopModalAsync(); }
                else leave = root == null || !root.SendBackButtonPressed();
            });
            if (leave) Pause();
        }

        /// <summary>The activity goes to the background (OnPause: the app sleeps).</summary>
        public static void Pause()
        {
            // Android follows OnPause with OnStop once the activity is hidden, but only
            // PerformPause is called here, both for Pause and for leaving the app with the back
            // key.
            MainLoop.Invoke(() => Activity.PerformPause());
            InBackground = true;
            MainLoop.RunUntilIdle();
        }

        /// <summary>The activity comes back to the front (OnResume: the app resumes).</summary>
        public static void Resume()
        {
            InBackground = false;
            // When a stopped activity comes back, Android runs OnRestart and OnStart before
            // OnResume, but only PerformResume is called here.
            Touch(() => Activity.PerformResume());
        }

        public static void Tab(string titleOrIndex)
        {
            var tabs = PageTracker.Chain().OfType<MultiPage<Page>>().LastOrDefault() ?? throw new ScreenException("No tabs on screen");
            var page = int.TryParse(titleOrIndex, out int i) && i >= 0 && i < tabs.Children.Count ? tabs.Children[i]
                : tabs.Children.FirstOrDefault(p => string.Equals(p.Title, titleOrIndex, StringComparison.OrdinalIgnoreCase))
                ?? throw new ScreenException("No tab " + titleOrIndex);
            Touch(() => tabs.CurrentPage = page);
        }

        public static void SetNetwork(bool on)
        {
            MainLoop.Invoke(() => DeviceState.NetworkAvailable = on);
            MainLoop.RunUntilIdle();
        }

        /// <summary>Firebase delivers a push message (on a worker thread, as the messaging service runs).</summary>
        public static void Push(string groupId, string message)
        {
            var delivery = Task.Run(() => Phone.DeliverPush(new Dictionary<string, string> { ["groupid"] = groupId, ["message"] = message }));
            MainLoop.WaitFor(() => delivery.IsCompleted);
            delivery.GetAwaiter().GetResult();
            MainLoop.RunUntilIdle();
        }

        /// <summary>Taps the newest notification: its intent reaches the running (single-top) activity.</summary>
        public static void OpenNotification()
        {
            Notification notification;
            lock (Phone.Notifications) notification = Phone.Notifications.LastOrDefault() ?? throw new ScreenException("No notification");
            lock (Phone.Notifications) Phone.Notifications.Remove(notification);
            if (!InBackground) MainLoop.Invoke(() => Activity.PerformPause());
            InBackground = false;
            var intent = notification.ContentIntent.Send();
            Touch(() => { Activity.PerformNewIntent(intent); Activity.PerformResume(); });
        }

        /// <summary>The element shown under that name or text (for checks).</summary>
        public static T Find<T>(string nameOrText) where T : class => (T)(object)Find(nameOrText, n => n.E is T).E;

        // ---- what is on screen ----

        class Node
        {
            public object E;
            public string Name, Text, Alt, Line;
            public ListView List;
            public Cell Cell;
            public int Row;
        }

        static Node Find(string key, Func<Node, bool> filter)
        {
            var nodes = Walk().Where(filter).Reverse().OrderBy(n => n.E is VisualElement v && !v.IsEnabled).ToList(); // topmost enabled first
            bool Same(string s) => string.Equals(s?.Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase);
            return nodes.FirstOrDefault(n => n.Name == key) ?? nodes.FirstOrDefault(n => Same(n.Text) || Same(n.Alt))
                ?? nodes.FirstOrDefault(n => n.Text?.Contains(key, StringComparison.OrdinalIgnoreCase) == true || n.Alt?.Contains(key, StringComparison.OrdinalIgnoreCase) == true)
                ?? nodes.FirstOrDefault(n => n.E.GetType().Name == key)
                ?? throw new ScreenException($"Nothing on the screen is named or reads \"{key}\"");
        }

        /// <summary>What is visible now, as text: the pages, tabs, the visible elements (type, name, text), dialogs.</summary>
        public static string Show()
        {
            var text = new StringBuilder();
            var chain = PageTracker.Chain();
            if (InBackground) text.AppendLine("(home screen: the app is in the background)");
            else if (chain.Count == 0) text.AppendLine("(no app on screen)");
            else
            {
                text.AppendLine("== " + string.Join(" > ", chain.Select(p => p.GetType().Name + (string.IsNullOrEmpty(p.Title) ? "" : $" \"{p.Title}\""))));
                foreach (var tabs in chain.OfType<MultiPage<Page>>())
                    text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select((p, i) => p == tabs.CurrentPage ? $"*{i}:{p.Title}*" : $"{i}:{p.Title}")));
                foreach (var node in Walk().Where(n => n.Line != null)) text.AppendLine(node.Line);
                foreach (var dialog in Dialogs.Pending) text.AppendLine("!! " + Dialogs.Describe(dialog));
            }
            if (!DeviceState.NetworkAvailable) text.AppendLine("(network off)");
            lock (Phone.Notifications)
                if (Phone.Notifications.Count > 0) text.AppendLine($"(notifications: {Phone.Notifications.Count}, newest: {Phone.Notifications.Last().Text})");
            return text.ToString();
        }

        // Looks at the views on the main thread, as the phone draws them.
        static List<Node> Walk() => MainLoop.IsMainThread ? WalkNow() : MainLoop.Run(() => Task.FromResult(WalkNow()));

        static List<Node> WalkNow()
        {
            var nodes = new List<Node>();
            var chain = PageTracker.Chain();
            if (chain.Count == 0 || InBackground) return nodes;
            var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            foreach (var page in chain)
                for (var type = page.GetType(); type != typeof(Page) && type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element e) names.TryAdd(e, field.Name);
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                nodes.Add(new Node { E = item, Text = item.Text, Line = $"ToolbarItem \"{item.Text}\"", Row = -1 });
            var leaf = chain.Last();
            if (leaf.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(leaf) && NavigationPage.GetTitleView(leaf) is View title)
                Visit(title, 0, nodes, names, null, null, -1);
            foreach (var child in ((IElementController)leaf).LogicalChildren.ToList()) Visit(child, 0, nodes, names, null, null, -1);
            return nodes;
        }

        static void Visit(Element e, int depth, List<Node> nodes, Dictionary<object, string> names, ListView list, Cell cell, int row)
        {
            if (e is VisualElement ve && !ve.IsVisible || e is ActivityIndicator a && !a.IsRunning) return;
            if (NameScope.GetNameScope(e) is NameScope scope && typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(scope) is Dictionary<object, string> scoped)
                foreach (var pair in scoped) names.TryAdd(pair.Key, pair.Value);
            var node = new Node { E = e, Name = names.TryGetValue(e, out var n) ? n : e.StyleId, List = list, Cell = cell, Row = row };
            node.Text = TextOf(e, out string extra);
            node.Alt = (e as Entry)?.Placeholder ?? (e as Editor)?.Placeholder ?? (e as Picker)?.Title;
            bool tappable = e is Button || e is ImageButton || e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (!(e is Layout || e is BoxView) || node.Name != null || tappable)
                node.Line = new string(' ', depth * 2) + e.GetType().Name + (node.Name != null ? " " + node.Name : "") + (node.Text != null ? $" \"{node.Text.Replace("\n", "\\n")}\"" : "")
                    + extra + (e is VisualElement x && !x.IsEnabled ? " (disabled)" : "") + (tappable ? " (tap)" : "");
            nodes.Add(node);
            int inner = node.Line != null ? depth + 1 : depth;
            if (e is ListView listView)
            {
                if (listView.Header is View header) Visit(header, inner, nodes, names, null, null, -1);
                var items = listView.TemplatedItems;
                // Every row of the list is walked and shown, including rows that a phone would not
                // have drawn because they are scrolled out of view.
                for (int i = 0; i < items.Count; i++)
                {
                    var rowCell = items[i];
                    var rowNodes = new List<Node>();
                    if (rowCell is ViewCell viewCell && viewCell.View != null) Visit(viewCell.View, inner + 1, rowNodes, names, listView, rowCell, i);
                    var texts = rowCell is TextCell textCell ? new[] { textCell.Text, textCell.Detail } : rowNodes.Select(r => r.Text);
                    var rowText = string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)));
                    nodes.Add(new Node { E = rowCell, Text = rowText, List = listView, Cell = rowCell, Row = i,
                        Line = new string(' ', inner * 2) + $"- row {i}: {rowText.Replace("\n", "\\n")}" + (rowCell.IsEnabled ? "" : " (disabled)") });
                    nodes.AddRange(rowNodes.Select(r => { r.Line = null; return r; }));
                }
                if (listView.Footer is View footer) Visit(footer, inner, nodes, names, null, null, -1);
                return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Visit(child, inner, nodes, names, list, cell, row);
        }

        static string TextOf(Element e, out string extra)
        {
            extra = "";
            switch (e)
            {
                case Label l: return l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                case Button b: return b.Text;
                case Entry en:
                    if (string.IsNullOrEmpty(en.Text) && !string.IsNullOrEmpty(en.Placeholder)) extra = $" placeholder \"{en.Placeholder}\"";
                    // A password shows one '*' per character, while Android draws dots in a
                    // password field.
                    return en.IsPassword && en.Text != null ? new string('*', en.Text.Length) : en.Text ?? "";
                case Editor ed:
                    if (string.IsNullOrEmpty(ed.Text) && !string.IsNullOrEmpty(ed.Placeholder)) extra = $" placeholder \"{ed.Placeholder}\"";
                    return ed.Text ?? "";
                case InputView input: return input.Text ?? "";
                case Image i: return Source(i.Source);
                case ImageButton ib: return Source(ib.Source);
                case Picker p:
                    extra = (string.IsNullOrEmpty(p.Title) ? "" : $" title \"{p.Title}\"") + " items: " + string.Join(", ", p.Items);
                    return p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "";
                case DatePicker d: return d.Date.ToString("yyyy-MM-dd");
                case TimePicker t: return t.Time.ToString();
                case Switch s: return s.IsToggled ? "on" : "off";
                case CheckBox c: return c.IsChecked ? "checked" : "unchecked";
                case ActivityIndicator _: return "busy";
                case ProgressBar pb: return pb.Progress.ToString("0.##");
                default: return null;
            }
        }

        // The file, resource or address an image shows (a resource's name is kept by the FromResource closure).
        static string Source(ImageSource source) => source switch
        {
            null => null,
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            StreamImageSource s => ClosureString(s.Stream?.Target, 3) ?? "stream",
            _ => source.GetType().Name,
        };

        static string ClosureString(object target, int depth)
        {
            if (target == null || depth == 0) return null;
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(target);
                var found = value as string ?? ClosureString((value as Delegate)?.Target, depth - 1);
                if (found != null) return found;
            }
            return null;
        }
    }
}

namespace GroupDiscount.Stubs
{
    /// <summary>A touch that cannot be made: nothing by that name on screen, a disabled element, no dialog.</summary>
    public class ScreenException : Exception
    {
        public ScreenException(string message) : base(message) { }
    }
}
