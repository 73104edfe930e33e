using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.StandIn;
using BradeLin.UI;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("BradeLin.Tests.JobsFirst", "BradeLin.Tests")]

namespace BradeLin.Tests
{
    /// <summary>
    /// The first jobs are the app's start (one app per test process): they run before the other collections; then the
    /// other "Jobs ..." collections (one a part of the app), by name, on the same signed-in app.
    /// </summary>
    [CollectionDefinition("Jobs", DisableParallelization = true)]
    public class JobsCollection
    {
    }

    public class JobsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "Jobs" ? 0 : c.DisplayName.StartsWith("Jobs ") ? 1 : 2).ThenBy(c => c.DisplayName).ThenBy(c => c.UniqueID);
        }
    }

    /// <summary>The first jobs through ActivityMain and ActivityLogin, against the stand-in servers.</summary>
    [Collection("Jobs")]
    public class JobTests
    {

        [Fact]
        public void SplashLoadsTheServiceListAndOpensSignIn()
        {
            AppHost.EnsureStarted();
            var screen = AppHost.FirstScreen;
            Assert.StartsWith("activity: " + nameof(ActivityLogin), screen);

            // The region and service the center's list names.
            Assert.Contains("UIComboBox \"" + Region + "\"", screen);
            Assert.Contains("UIComboBox \"" + Service + "\"", screen);
        }

        private static XElement RegionElement
        {
            get { return XDocument.Load(Path.Combine(AppHost.ServersData, "BradeLinServices.xml")).Descendants("Region").First(); }
        }

        internal static string Region { get { return (string)RegionElement.Attribute("nameEN"); } }

        internal static string Service { get { return (string)RegionElement.Element("Service").Attribute("nameEN"); } }

        [Fact]
        public void SignInOpensTheDesktopOrShowsTheRefusal()
        {
            AppHost.EnsureStarted();
            var driver = JArray.Parse(File.ReadAllText(Path.Combine(AppHost.ServersData, "drivers.json")))[0];

            // An empty login: the app's own check, nothing sent.
            Phone.SignIn("", "x");
            Assert.True(Phone.WaitFor(() => Phone.Describe().Text.Contains(Global.ResourceGetString(Resource.String.ActivityLoginWrnEmptyLogin))), "no empty-login check");

            // A wrong password: the server's refusal in a dialog, the sign-in screen stays.
            Phone.SignIn((string)driver["Login"], (string)driver["Password"] + "-wrong");
            var refusal = Global.ResourceGetString(Resource.String.MsgAuthenticationResultDriverNotAuth);
            Assert.True(Phone.WaitFor(() => Phone.Describe().Text.Contains(refusal)), "no refusal: " + Phone.Describe().Text);
            Assert.IsType<ActivityLogin>(AndroidHost.Top);
            var ok = Regex.Match(Phone.Describe().Text, @"\[(\d+)\] button ""OK""");
            Screen.Tap(int.Parse(ok.Groups[1].Value));

            // A typed password without "Remember password" is not written to the phone before a session begins (Register saves the form).
            Phone.Type<UIPasswordEditBox>("typed-not-kept");
            Phone.Tap(Phone.Text(Resource.String.ActivityLoginBtnRegister));
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is Registration.ActivityRegistration), "no registration: " + Phone.Describe().Text);
            var stored = File.ReadAllText(Path.Combine(NorviVik.Platform.AppDataFolder, "UserData.xml"));
            Assert.False(stored.Contains("typed-not-kept"), stored);
            AndroidHost.Back();
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityLogin), "no sign-in: " + Phone.Describe().Text);
            // Resumed, the sign-in screen's work height is the display's less the status bar and its status line, once.
            Assert.True(Phone.WaitFor(() => UIActivity.WorkHeightPX == UIActivity.TotalHeightPX - EvbeBexConfig.Config.StatusBarHeightPX - UIActivity.StatusLineHeightPX), "work height " + UIActivity.WorkHeightPX);

            // The right password: the desktop on its Status page with the driver's balance, online.
            Phone.SignIn((string)driver["Login"], (string)driver["Password"]);
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityDesktop && Phone.Describe().Text.Contains("UILabelValue")), "desktop did not open: " + Phone.Describe().Text);
            var desktop = Phone.Describe().Text;
            Assert.Contains("UIViewPagerPageHeader \"" + Global.ResourceGetString(Resource.String.desk_Title) + "\"", desktop);
            Assert.Contains("UILabelValue \"" + ((long)driver["Profile"]["BALANCE"] / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "\"", desktop);
            Assert.Contains("UILabelValue \"" + Global.ResourceGetString(Resource.String.ydrv_shift_status_no_shift___________________online), desktop);
        }
    }
}
