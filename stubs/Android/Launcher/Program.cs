// Stands in for the phone's launcher and its user: points the app at the backend, starts MainActivity as the
// app icon (or, with --groupid, a notification) does, prints the screen, then reads touches from standard input
// and prints the screen after each, with the activities and web pages that the touch made the app start.
// Quitting leaves the app first (it goes to the background), as a user does.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GroupDiscount.Stubs;

static class Program
{
    const string Help = "commands: show | tap X | tap row N: X | type NAME TEXT | pick NAME ITEM | date NAME yyyy-MM-dd | time NAME HH:mm | answer TEXT | back | " +
        "network on|off | push GROUPID MESSAGE | notification | tab TITLE|N | pause | resume | wait | quit  (quote names with spaces)";

    static int Main(string[] args)
    {
        string backend = Environment.GetEnvironmentVariable("GROUPDISCOUNT_BACKEND_URL"), groupId = null;
        string home = Environment.GetEnvironmentVariable("GROUPDISCOUNT_HOME");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--backend") backend = args[i + 1];
            else if (args[i] == "--groupid") groupId = args[i + 1];
            else if (args[i] == "--home") home = args[i + 1];
            else if (args[i] == "--google") Phone.GoogleAccount = args[i + 1];
            else if (args[i] == "--facebook") Phone.FacebookAccount = args[i + 1];
            else if (args[i] == "--photo") DeviceState.Gallery.Add(Path.GetFullPath(args[i + 1]));
            else if (args[i] == "--network") DeviceState.NetworkAvailable = args[i + 1] == "on";
            else { Console.Error.WriteLine("usage: [--backend URL] [--groupid ID] [--home DIR] [--google ACCOUNT] [--facebook ACCOUNT] [--photo FILE] [--network on|off]"); return 2; }
        }
        if (backend != null) GroupDiscount.Constants.ApplicationURL = backend;
        // The phone's own home folder; the app's files go to its Documents folder (Screen.AppFolder).
        home ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "GroupDiscount.Phone");
        Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(home));
        Console.WriteLine($"backend: {GroupDiscount.Constants.ApplicationURL}   app folder: {Screen.AppFolder}\n{Help}");

        Assembly.Load("GroupDiscount.Droid"); // the installed app
        Do(() => Screen.Start(groupId));
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            if (line.Trim().Length > 0) Do(() => Command(line.Trim()));
        if (!Screen.InBackground) Screen.Pause();
        Environment.Exit(0);
        return 0;
    }

    static void Do(Action action)
    {
        int started = Phone.StartedActivities.Count, opened = Phone.OpenedUris.Count;
        try { action(); }
        catch (ScreenException e) { Console.WriteLine("! " + e.Message); }
        catch (Exception e) { Console.WriteLine("! the app crashed: " + e); }
        Console.Write(Screen.Show());
        lock (Phone.StartedActivities)
            foreach (var intent in Phone.StartedActivities.Skip(started))
                Console.WriteLine($"(started: {intent.Action ?? intent.Component?.Name} {intent.Type}" + string.Concat((intent.Extras?.KeySet() ?? new string[0]).Select(key =>
                    $", {key}: " + (intent.Extras.GetStringArray(key) is string[] values ? string.Join(" ", values) : $"\"{intent.Extras.GetString(key)?.Replace("\n", "\\n")}\""))) + ")");
        lock (Phone.OpenedUris)
            foreach (var uri in Phone.OpenedUris.Skip(opened)) Console.WriteLine($"(opened: {uri})");
        Console.WriteLine("--");
    }

    static void Command(string line)
    {
        string verb = Next(ref line), arg = Next(ref line), rest = line.Trim().Trim('"');
        string all = (arg + " " + rest).Trim();
        switch (verb)
        {
            case "show": break;
            case "tap": Screen.Tap(all); break;
            case "type": Screen.Type(arg, rest); break;
            case "pick": Screen.Pick(arg, rest); break;
            case "date": Screen.SetDate(arg, DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
            case "time": Screen.SetTime(arg, TimeSpan.ParseExact(rest, @"hh\:mm", CultureInfo.InvariantCulture)); break;
            case "answer": Screen.Answer(all); break;
            case "back": Screen.Back(); break;
            case "network": Screen.SetNetwork(arg == "on"); break;
            case "push": Screen.Push(arg, rest); break;
            case "notification": Screen.OpenNotification(); break;
            case "tab": Screen.Tab(all); break;
            case "pause": Screen.Pause(); break;
            case "resume": Screen.Resume(); break;
            case "wait": Screen.RunUntilIdle(); break;
            default: Console.WriteLine(Help); break;
        }
    }

    // The next word, or a "quoted phrase".
    static string Next(ref string line)
    {
        line = line.TrimStart();
        int end = line.StartsWith('"') ? line.IndexOf('"', 1) : line.IndexOf(' ');
        if (end < 0) end = line.Length;
        string word = line.Substring(0, end).Trim('"');
        line = end < line.Length ? line.Substring(end + 1) : "";
        return word;
    }
}
