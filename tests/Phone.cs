using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.StandIn;
using Android.Widget;
using BradeLin.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BradeLin.Tests
{
    /// <summary>What a user does on the phone the host runs, and what the dispatcher types: shared by the job tests.</summary>
    public static class Phone
    {
        /// <summary>The stand-in's driver N (0: driver1) from drivers.json.</summary>
        public static JToken Driver(int index = 0)
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(AppHost.ServersData, "drivers.json")))[index];
        }

        /// <summary>The text of a string resource, as the app shows it.</summary>
        public static string Text(int id)
        {
            return Global.ResourceGetString(id);
        }

        /// <summary>The screen as the host prints it, with its numbered items.</summary>
        public static (string Text, IReadOnlyList<object> Items) Describe()
        {
            var w = new StringWriter();
            var items = Screen.Describe(w);
            return (w.ToString(), items);
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            for (var waited = 0; waited < milliseconds; waited += 100)
            {
                if (condition())
                    return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>Waits until the screen shows the text; fails with the screen otherwise.</summary>
        public static string WaitForText(string text, int milliseconds = 15000)
        {
            Assert.True(WaitFor(() => Describe().Text.Contains(text), milliseconds), "no \"" + text + "\" on: " + Describe().Text);
            return Describe().Text;
        }

        /// <summary>The number of the first item whose printed line holds the text (a view's text, a dialog button), as `tap N` takes it.</summary>
        public static int Find(string text)
        {
            // The number is read from the same printout that showed the text (a list may be rebuilt in between).
            Match n = null;
            WaitFor(() => (n = Describe().Text.Split('\n').Select(l => Regex.Match(l, @"^\s*\[(\d+)\].*" + Regex.Escape(text))).FirstOrDefault(m => m.Success)) != null);
            // Described again only to report a failure (a new description renumbers the items).
            Assert.True(n != null, n == null ? "no item \"" + text + "\" on: " + Describe().Text : null);
            return int.Parse(n.Groups[1].Value);
        }

        public static void Tap(string text)
        {
            Screen.Tap(Find(text));
        }

        public static void Hold(string text)
        {
            Screen.LongTap(Find(text));
        }

        /// <summary>Types into the n-th item of the type given (0: the first).</summary>
        public static void Type<T>(string text, int which = 0)
        {
            var items = Describe().Items.ToList();
            var boxes = items.Where(i => i is T).ToList();
            Assert.True(boxes.Count > which, "no " + typeof(T).Name + " on: " + Describe().Text);
            Screen.Type(items.IndexOf(boxes[which]) + 1, text);
        }

        /// <summary>A dispatcher's console line on the stand-in dispatch server; what it printed.</summary>
        public static string Dispatcher(string line)
        {
            return AppHost.Dispatch.Dispatcher(line);
        }

        /// <summary>Chooses the center's region and service, types login and password and taps Sign in, as a user does.</summary>
        public static void SignIn(string login, string password)
        {
            Assert.True(WaitFor(() => Describe().Items.OfType<UIButton>().Any(b => b.Enabled)), "sign-in screen busy: " + Describe().Text);
            var items = Describe().Items.ToList();
            Screen.Type(items.FindIndex(i => i is UIComboBox) + 1, JobTests.Region);
            items = Describe().Items.ToList();
            Screen.Type(items.FindLastIndex(i => i is UIComboBox) + 1, JobTests.Service);
            Screen.Type(items.FindIndex(i => i is UINameEditBox) + 1, login);
            Screen.Type(items.FindIndex(i => i is UIPasswordEditBox) + 1, password);
            Tap(Text(Resource.String.ActivityLoginBtnEnter));
        }

        /// <summary>The desktop of driver1, signed in: open popups and screens above it are closed with Back.</summary>
        public static void Desktop()
        {
            AppHost.EnsureStarted();
            for (var i = 0; i < 10 && !(AndroidHost.Top is ActivityDesktop && AndroidHost.Popups.Count == 0); i++)
            {
                if (AndroidHost.Top is ActivityLogin && AndroidHost.Popups.Count == 0)
                {
                    SignIn((string)Driver()["Login"], (string)Driver()["Password"]);
                    WaitFor(() => AndroidHost.Top is ActivityDesktop && Describe().Text.Contains("UILabelValue"));
                    continue;
                }
                AndroidHost.Back();
                Thread.Sleep(300);
            }
            Assert.True(AndroidHost.Top is ActivityDesktop, "no desktop: " + Describe().Text);
        }

        /// <summary>The desktop's page, as a swipe brings it (ActivityDesktop.PageNumbers).</summary>
        public static void Page(int page)
        {
            AndroidHost.Invoke(() => (AndroidHost.Top as ActivityDesktop)?.SetPage(page));
        }

        /// <summary>Pages the open pager (desktop, settings) with its arrows until its header starts with the title.</summary>
        public static void Pager(string title)
        {
            for (var i = 0; i < 20 && !Describe().Text.Contains("PageHeader \"" + title); i++)
                Tap(i < 10 ? "ic_arrow_right" : "ic_arrow_left");
            WaitForText("PageHeader \"" + title);
        }

        /// <summary>The desktop's Commands, then the tile with the caption (its icon, the item before the caption, takes the tap).</summary>
        public static void Command(int caption)
        {
            Desktop();
            Page(ActivityDesktop.PageNumbers.Status);
            Tap("UIButton \"" + Text(Resource.String.desk_CommandsMenu) + "\"");
            Screen.Tap(Find("\"" + Text(caption) + "\"") - 1);
        }

        /// <summary>The dispatcher's `orders` line of the order ("" once it is archived), or its line of another list (`archive`).</summary>
        public static string OrdersLine(int id, string list = "orders")
        {
            return Dispatcher(list).Split('\n').FirstOrDefault(l => l.StartsWith(id + " ")) ?? "";
        }

        /// <summary>Begins driver1's shift from the Status tile, as a user does (with the car the dialog offers first), unless one is open; the desktop stays on Status.</summary>
        public static void OnShift()
        {
            Page(ActivityDesktop.PageNumbers.Status);
            if (BradeLin.Common.SessionData.I?.IsOnShift == true)
                return;
            // The phone knows where it is (near Maidan), so the app's own join of the nearest stop runs at once.
            AndroidHost.FeedLocation(50.4476, 30.5226, 0);
            Tap(Text(Resource.String.desk_lbl_DrvStatus) + ":");
            // "Start a shift?", or the car dialog with the default car chosen for a driver with more than one.
            string yes = "\"" + Text(Resource.String.generic_yes) + "\"", accept = "\"" + Text(Resource.String.sAccept) + "\"";
            WaitFor(() => Describe().Text.Contains(yes) || Describe().Text.Contains(accept));
            Tap(Describe().Text.Contains(yes) ? yes : accept);
            Assert.True(WaitFor(() => BradeLin.Common.SessionData.I?.IsOnShift == true), "no shift: " + Describe().Text);
            NoStop();
        }

        /// <summary>The app asks whether to stand on the nearest stop (a shift begun, an order closed): not now; it asks once.</summary>
        public static void NoStop()
        {
            var ask = Text(Resource.String.AutoStayOnStop).Split('{')[0];
            if (WaitFor(() => Describe().Text.Contains(ask), 5000))
            {
                Tap("button \"" + Text(Resource.String.generic_no) + "\"");
                Assert.False(WaitFor(() => Describe().Text.Contains(ask), 2000), "asked again: " + Describe().Text);
            }
        }
    }

    /// <summary>What the host prints (toasts, outside intents, installs) while it lives, instead of the console.</summary>
    public sealed class Printout : TextWriter
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly TextWriter _before = AndroidHost.Output;

        public Printout()
        {
            AndroidHost.Output = this;
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (_text) _text.Append(value);
        }

        public override string ToString()
        {
            lock (_text) return _text.ToString();
        }

        /// <summary>Waits until the text is printed; fails with the printout otherwise.</summary>
        public void WaitFor(string text, int milliseconds = 15000)
        {
            Assert.True(Phone.WaitFor(() => ToString().Contains(text), milliseconds), "no \"" + text + "\" in: " + this);
        }

        protected override void Dispose(bool disposing)
        {
            AndroidHost.Output = _before;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Another driver (N from drivers.json) signed in to the in-process dispatch server on a socket of his own, through the
    /// app's SocketClient; what the server sends him is kept in Received.
    /// </summary>
    public sealed class OtherDriver : IDisposable
    {
        private readonly global::SolvoTia.SocketClient _client = new global::SolvoTia.SocketClient();

        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Received = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public OtherDriver(int index)
        {
            var driver = Phone.Driver(index);
            _client.DataProcessor = m => { Received.Enqueue(m.Data); return null; };
            _client.Start(new EvbeBexServerCenter.TaxiService { ServerAddress = "127.0.0.1", ServerPort = AppHost.Dispatch.Port.ToString() }, 2000);
            _client.SendMessageAuthentication(new WelviRex.Xchg.DataDriverAuthentication { Login = (string)driver["Login"], PasswordSeed = "seed", PasswordHash = MelneRia.PasswordUtils.GetHash((string)driver["Password"], "seed"), ProviderId = Global.I?.Service?.Id.ToString() });
            WaitFor<WelviRex.Xchg.DataDriverAuthenticationResult>(a => a.Result == WelviRex.Xchg.DriverAuthenticationResult.Success);
        }

        /// <summary>Waits for a message of the type that fulfils the condition.</summary>
        public T WaitFor<T>(Func<T, bool> condition)
        {
            var found = default(T);
            Assert.True(Phone.WaitFor(() => Received.Any(d => d.Contains("\"" + typeof(T).Name.Substring(4) + "\"") && condition(found = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(d)))), "nothing like " + typeof(T).Name + " among: " + string.Join("\n", Received));
            return found;
        }

        public void Send(object data)
        {
            _client.SendMessage(data, WelviRex.Xchg.MessageClasses.Mandatory);
        }

        public void Dispose()
        {
            _client.Stop(true);
        }
    }
}
