// Stand-in for the phone itself (screen, touch, hardware back button, dialogs, device requests, push service): the text phone.
// It reads one command a line, lets the app settle on the main loop after each and prints the screen (see Screen.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.AzurePushNotification;
using Plugin.InputKit.Shared.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.TextPhone
{
    public partial class TextPhone : IPhone
    {
        class Request
        {
            public string Kind;
            public string Title;
            public string Message;
            public string[] Buttons;
            public TaskCompletionSource<string> Answer;

            public override string ToString()
            {
                var parts = new List<string> { Title, Message }.Where(p => p.Length > 0).Select(p => p.Replace("\n", "\\n")).ToList();
                if (Buttons.Length > 0)
                {
                    parts.Add("buttons: " + string.Join(", ", Buttons));
                }
                return "[" + Kind + "] " + string.Join(" | ", parts);
            }
        }

        readonly object gate = new object();
        readonly TextWriter output;
        readonly StringBuilder printed = new StringBuilder();
        readonly List<Request> requests = new List<Request>();
        InputView focused;

        /// <summary>Becomes the phone (Phone.Current) the stand-ins talk to, printing to <paramref name="output"/>.</summary>
        public TextPhone(TextWriter output)
        {
            this.output = output;
            Phone.Current = this;
            // A new phone starts from a clean platform: no popups, push handlers, badge, loading or subscribers of an
            // app started before it in this process.
            PopupNavigation.Instance = new PopupNavigation();
            CrossAzurePushNotification.Current = new CrossAzurePushNotification();
            Plugin.Badge.CrossBadge.Current = new Plugin.Badge.CrossBadge();
            Acr.UserDialogs.UserDialogs.Instance = new Acr.UserDialogs.UserDialogs();
            MessagingCenter.Clear();
            MainLoop.Error = e => Print("! exception: " + Describe(e));
            MainLoop.WaitingForPerson = () =>
            {
                lock (gate)
                {
                    return requests.Count > 0;
                }
            };
        }

        public Application App { get; private set; }

        /// <summary>True after `quit`.</summary>
        public bool Quit { get; private set; }

        /// <summary>The open dialogs and device requests, the top one last, as printed.</summary>
        public IReadOnlyList<string> OpenRequests
        {
            get
            {
                lock (gate)
                {
                    return requests.Select(r => r.ToString()).ToList();
                }
            }
        }

        /// <summary>Starts the app (OnStart), lets it settle and prints the screen. Call MainLoop.Init first on this thread:
        /// every command must then come from this thread.</summary>
        public void Start(Application app)
        {
            App = app;
            lock (gate)
            {
                printed.Clear();
            }
            Guard(() => app.SendStart());
            MainLoop.Settle();
            PrintScreen();
        }

        /// <summary>Runs one command, lets the app settle and returns all it printed (events, then the screen).</summary>
        public string Run(string command)
        {
            lock (gate)
            {
                printed.Clear();
            }
            command = (command ?? "").Trim();
            Print("> " + command);
            Guard(() => Execute(command));
            if (!Quit)
            {
                MainLoop.Settle();
                PrintScreen();
            }
            lock (gate)
            {
                return printed.ToString();
            }
        }

        /// <summary>Runs commands read a line at a time until `quit` or the end of input.</summary>
        public void Loop(TextReader input)
        {
            string line;
            while (!Quit && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Run(line);
                }
            }
        }

        public Task<string> Ask(string kind, string title, string message, params string[] buttons)
        {
            var r = new Request
            {
                Kind = kind,
                Title = title ?? "",
                Message = message ?? "",
                Buttons = (buttons ?? new string[0]).Where(b => !string.IsNullOrEmpty(b)).ToArray(),
                Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously),
            };
            lock (gate)
            {
                requests.Add(r);
            }
            Print(r.ToString());
            return r.Answer.Task;
        }

        public void Show(string kind, string text)
        {
            Print("[" + kind + "] " + (text ?? "").Replace("\n", "\\n"));
        }

        void Print(string line)
        {
            lock (gate)
            {
                printed.AppendLine(line);
                output.WriteLine(line);
                output.Flush();
            }
        }

        void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Print("! exception: " + Describe(e));
            }
        }

        static string Describe(Exception e)
        {
            while ((e is AggregateException || e is System.Reflection.TargetInvocationException) && e.InnerException != null)
            {
                e = e.InnerException;
            }
            // Where it was thrown: the first frame outside the runtime's own code.
            var frames = (e.StackTrace ?? "").Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            var at = frames.FirstOrDefault(s => !s.StartsWith("at System.", StringComparison.Ordinal)) ?? frames.FirstOrDefault();
            return e.GetType().Name + ": " + e.Message + (at != null ? " (" + at + ")" : "");
        }

        void Execute(string command)
        {
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            Request open;
            lock (gate)
            {
                open = requests.LastOrDefault();
            }
            // As a modal dialog does on a real screen, an open request keeps taps, typing and the
            // other page commands from reaching the page. `back` closes the request with a null
            // answer, and sleep, resume and push still get through.
            if (open != null && verb != "answer" && verb != "back" && verb != "show" && verb != "quit" && verb != "push"
                && verb != "sleep" && verb != "resume")
            {
                Print("! a request is open, answer it first: " + open);
                return;
            }
            switch (verb)
            {
                case "show":
                case "":
                    break;
                case "quit":
                    Quit = true;
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    {
                        var (key, text) = Split(rest);
                        var hit = Find(key, v => v is InputView);
                        if (hit != null)
                        {
                            // A person taps into the field first: it takes the focus (and the keyboard) from the one that had it.
                            if (focused != null && focused != hit.View)
                            {
                                focused.Unfocus();
                            }
                            focused = (InputView)hit.View;
                            focused.Focus();
                            // The whole text is set in one step and replaces what the field held.
                            // So TextChanged fires once with the full text, not once per key as on
                            // a real keyboard. `type name` with no text empties the field.
                            focused.Text = text;
                        }
                        break;
                    }
                case "enter":
                    {
                        var hit = Find(rest, v => v is Entry || v is SearchBar || v is Editor);
                        // The keyboard's done (search) key: the field loses the focus, then Completed (search) fires.
                        hit?.View.Unfocus();
                        if (hit != null && hit.View is SearchBar)
                        {
                            ((SearchBar)hit.View).OnSearchButtonPressed();
                        }
                        else if (hit != null && hit.View is Editor)
                        {
                            ((Editor)hit.View).SendCompleted();
                        }
                        else if (hit != null)
                        {
                            ((Entry)hit.View).SendCompleted();
                        }
                        break;
                    }
                case "pick":
                    {
                        var (key, number) = Split(rest);
                        var hit = Find(key, v => v is Picker);
                        int index;
                        if (hit != null && Index(number, ((Picker)hit.View).Items.Count, out index))
                        {
                            ((Picker)hit.View).SelectedIndex = index;
                        }
                        break;
                    }
                case "item":
                    {
                        var (key, number) = Split(rest);
                        var hit = Find(key, v => v is ListView || v is PanCardView.CardsView);
                        int index;
                        if (hit != null && Index(number, ItemCount(hit.View), out index))
                        {
                            if (hit.View is ListView)
                            {
                                ((ListView)hit.View).SendItemTapped(index);
                            }
                            else
                            {
                                ((PanCardView.CardsView)hit.View).SendItemTapped(index);
                            }
                        }
                        break;
                    }
                case "toggle":
                    Toggle(rest);
                    break;
                case "tab":
                    SelectTab(rest);
                    break;
                case "back":
                    Back();
                    break;
                case "answer":
                    Answer(open, rest);
                    break;
                case "push":
                    Push(rest);
                    break;
                case "sleep":
                    App.SendSleep();
                    break;
                case "resume":
                    App.SendResume();
                    break;
                default:
                    Print("! unknown command: " + verb);
                    break;
            }
        }

        static (string, string) Split(string rest)
        {
            var space = rest.IndexOf(' ');
            return space < 0 ? (rest, "") : (rest.Substring(0, space), rest.Substring(space + 1));
        }

        bool Index(string number, int count, out int index)
        {
            if (!int.TryParse(number.Trim(), out index) || index < 0 || index >= count)
            {
                Print("! no item " + number + " (there are " + count + ")");
                return false;
            }
            return true;
        }

        void Answer(Request open, string text)
        {
            if (open == null)
            {
                Print("! nothing to answer");
                return;
            }
            var button = open.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
            Close(open, button ?? text);
        }

        void Close(Request r, string answer)
        {
            lock (gate)
            {
                requests.Remove(r);
            }
            r.Answer.TrySetResult(answer);
        }

        void Tap(string key)
        {
            var hit = Find(key, null);
            if (hit == null)
            {
                return;
            }
            if (!hit.Enabled)
            {
                Print("! " + key + " is disabled: nothing happens");
                return;
            }
            if (hit.Item != null)
            {
                hit.Item.Activate();
                return;
            }
            if (hit.View is Button)
            {
                ((Button)hit.View).SendClicked();
                return;
            }
            // The view itself, else the nearest view around it that has a tap gesture, else the list item it is part of.
            foreach (var v in hit.Path.Reverse<View>())
            {
                var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    // Each tap recognizer of the view fires once per `tap`, and
                    // NumberOfTapsRequired is not checked. So a recognizer that a real screen
                    // fires only on a double tap fires here on a single tap.
                    foreach (var t in taps)
                    {
                        t.SendTapped(v);
                    }
                    return;
                }
                if (v is Button && v != hit.View)
                {
                    ((Button)v).SendClicked();
                    return;
                }
            }
            if (hit.List != null)
            {
                if (hit.List is ListView)
                {
                    ((ListView)hit.List).SendItemTapped(hit.ItemIndex);
                }
                else
                {
                    ((PanCardView.CardsView)hit.List).SendItemTapped(hit.ItemIndex);
                }
                return;
            }
            Print("! nothing to tap on " + key);
        }

        void Toggle(string key)
        {
            var hit = Find(key, v => v is Switch || v is CheckBox);
            if (hit != null && hit.View is Switch)
            {
                ((Switch)hit.View).IsToggled = !((Switch)hit.View).IsToggled;
            }
            else if (hit != null)
            {
                ((CheckBox)hit.View).IsChecked = !((CheckBox)hit.View).IsChecked;
            }
        }

        void SelectTab(string title)
        {
            TabbedPage tabs;
            TopPage(out tabs);
            if (tabs == null)
            {
                Print("! no tabs on this screen");
                return;
            }
            // By its title, else its page's class name, else its number (from 0).
            int number;
            var page = tabs.Children.FirstOrDefault(p => TabTitle(p) == title)
                ?? tabs.Children.FirstOrDefault(p => TabTitle(p).IndexOf(title, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? tabs.Children.FirstOrDefault(p => p.GetType().Name == title)
                ?? (int.TryParse(title, out number) && number >= 0 && number < tabs.Children.Count ? tabs.Children[number] : null);
            if (page == null)
            {
                Print("! no tab " + title);
                return;
            }
            tabs.CurrentPage = page;
        }

        void Back()
        {
            Request open;
            lock (gate)
            {
                open = requests.LastOrDefault();
            }
            if (open != null)
            {
                Close(open, null);
                return;
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups[popups.Count - 1].SendBackButtonPressed())
                {
                    PopupNavigation.Instance.PopAsync();
                }
                return;
            }
            // As the Android activity does: the main page gets the back button;
            // navigation and tabbed pages pass it to their current page and pop when it is not handled.
            var main = App.MainPage;
            if (main == null)
            {
                return;
            }
            if (main.SendBackButtonPressed())
            {
                return;
            }
            // On a real Android phone the activity would close here and the app would go to the
            // background. Here the app keeps running on the same page and gets no OnSleep.
            Print("(back on the first page: the app would close)");
        }

        // push received|opened <startcmd> <title> | <message>
        void Push(string rest)
        {
            var (mode, more) = Split(rest);
            var (startcmd, text) = Split(more.Trim());
            var bar = text.IndexOf('|');
            var data = new Dictionary<string, object>
            {
                { "startcmd", startcmd },
                { "title", (bar < 0 ? text : text.Substring(0, bar)).Trim() },
                { "message", bar < 0 ? "" : text.Substring(bar + 1).Trim() },
            };
            if (mode == "received")
            {
                CrossAzurePushNotification.Current.SendReceived(data);
            }
            else if (mode == "opened")
            {
                CrossAzurePushNotification.Current.SendOpened(data);
            }
            else
            {
                Print("! push received|opened <startcmd> <title> | <message>");
            }
        }
    }
}
