// Stands in for the phone's dialogs that Xamarin.Forms' Android platform shows for DisplayAlert,
// DisplayActionSheet and DisplayPromptAsync: they stay open on the screen until answered.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GroupDiscount.Stubs
{
    static class Dialogs
    {
        static readonly object subscriber = new object(); // MessagingCenter keeps subscribers weakly
        static bool subscribed;

        /// <summary>Open dialogs, the last on top: AlertArguments, ActionSheetArguments or PromptArguments.</summary>
        internal static readonly List<object> Pending = new List<object>();

        internal static void Subscribe()
        {
            Pending.Clear();
            if (subscribed) return;
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, "Xamarin.SendAlert", (p, a) => Pending.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, "Xamarin.ShowActionSheet", (p, a) => Pending.Add(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, "Xamarin.SendPrompt", (p, a) => Pending.Add(a));
        }

        internal static IEnumerable<string> Buttons(object dialog) => dialog switch
        {
            AlertArguments a => new[] { a.Cancel, a.Accept },
            ActionSheetArguments s => new[] { s.Destruction }.Concat(s.Buttons ?? new string[0]).Concat(new[] { s.Cancel }),
            PromptArguments p => new[] { p.Cancel, p.Accept },
            _ => new string[0],
        };

        internal static string Describe(object dialog) => dialog switch
        {
            AlertArguments a => $"alert \"{a.Title}\": {a.Message}",
            ActionSheetArguments s => $"action sheet \"{s.Title}\"",
            PromptArguments p => $"prompt \"{p.Title}\": {p.Message} (type into it: answer TEXT)",
            _ => "",
        } + "  buttons: " + string.Join(" | ", Buttons(dialog).Where(b => b != null).Select(b => "[" + b + "]"));

        /// <summary>Taps a button of the top dialog; null answers as the back key does (cancel). Text typed
        /// into a prompt is accepted.</summary>
        internal static void Answer(string button)
        {
            var dialog = Pending.LastOrDefault() ?? throw new ScreenException("No dialog is open");
            bool Is(string b) => b != null && string.Equals(b, button, System.StringComparison.OrdinalIgnoreCase);
            switch (dialog)
            {
                case AlertArguments a:
                    if (button != null && !Is(a.Accept) && !Is(a.Cancel)) throw NoButton(button);
                    Pending.Remove(dialog);
                    a.SetResult(button != null && Is(a.Accept));
                    break;
                case ActionSheetArguments s:
                    var chosen = button == null ? s.Cancel : Buttons(s).FirstOrDefault(Is) ?? throw NoButton(button);
                    Pending.Remove(dialog);
                    s.SetResult(chosen);
                    break;
                case PromptArguments p:
                    Pending.Remove(dialog);
                    // The Android dialog has an entry to type into and then an accept button.
                    // Here, text that names no button counts as both typed and accepted at once,
                    // and the accept button on its own gives the initial value.
                    p.SetResult(button == null || Is(p.Cancel) ? null : Is(p.Accept) ? p.InitialValue ?? "" : button);
                    break;
            }
        }

        static ScreenException NoButton(string button) => new ScreenException("The dialog has no button \"" + button + "\"");
    }
}
