using System.Linq;
using Android.StandIn;
using BradeLin.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BradeLin.Tests
{
    [CollectionDefinition("Jobs 4 shift", DisableParallelization = true)]
    public class ShiftJobsCollection
    {
    }

    /// <summary>The shift taken from Commands, and a stop's queue joined and left, on driver1's phone.</summary>
    [Collection("Jobs 4 shift")]
    public class ShiftJobTests
    {
        private static string Login { get { return (string)Phone.Driver()["Login"]; } }

        private static string DriverLine()
        {
            return Phone.Dispatcher("drivers").Split('\n').First(l => l.StartsWith(Login + " "));
        }

        private static void EndShift()
        {
            Phone.Desktop();
            if (SessionData.I?.IsOnShift == true)
                Phone.Command(Resource.String.end_a_shift);
            Assert.True(Phone.WaitFor(() => SessionData.I?.IsOnShift != true), "shift not ended: " + DriverLine());
            Phone.Desktop();
        }

        /// <summary>Commands → Take a shift, the car chosen in the car dialog.</summary>
        private static void TakeShift(JToken car)
        {
            Phone.Command(Resource.String.take_a_shift);
            Phone.Tap((string)car["NUM"]);
            Phone.Tap(Phone.Text(Resource.String.sAccept));
            Assert.True(Phone.WaitFor(() => SessionData.I?.IsOnShift == true && DriverLine().Contains(" car=" + car["RID"] + " ")), "no shift: " + DriverLine());
            Phone.Desktop();
        }

        [Fact]
        public void TakeAShiftFromCommandsWithTheCarChosen()
        {
            Phone.Desktop();
            EndShift();

            try
            {
                TakeShift(Phone.Driver()["Cars"][1]);
                Phone.WaitForText(Phone.Text(SessionData.I.DriverShiftStatusTextResource));
                Assert.NotEqual(Resource.String.ydrv_shift_status_no_shift___________________online, SessionData.I.DriverShiftStatusTextResource);
            }
            finally
            {
                EndShift();
            }
        }

        /// <summary>A shift begun before the phone has a fix and ended, then one begun where it knows its place: the nearest stop is asked about once (Phone.OnShift).</summary>
        [Fact]
        public void AnEndedShiftDoesNotAskAboutTheNearestStopInTheNext()
        {
            Phone.Desktop();
            EndShift();
            try
            {
                TakeShift(Phone.Driver()["Cars"][0]);
                EndShift();
                Phone.OnShift();
            }
            finally
            {
                EndShift();
            }
        }

        /// <summary>Commands → Show my position opens the navigator at the phone's place (the intent the host prints).</summary>
        [Fact]
        public void ShowMyPositionOpensTheNavigatorAtThePhonesPlace()
        {
            Phone.Desktop();
            Phone.OnShift();
            using (var printout = new Printout())
            {
                AndroidHost.FeedLocation(50.4476, 30.5226, 0);
                Phone.Command(Resource.String.confirm);
                printout.WaitFor("act=android.intent.action.VIEW dat=https://maps.google.com/maps?t=m&q=loc:50.4476+30.5226 ");
            }
            Phone.Desktop();
        }

        /// <summary>On shift a tap on the page's title adds the address the geocoder gives for the phone's place.</summary>
        [Fact]
        public void TheTitleShowsTheAddressNearestThePhone()
        {
            Phone.Desktop();
            Phone.OnShift();
            Phone.Page(ActivityDesktop.PageNumbers.Status);
            // The app asks for the address of the fix before the newest one: the phone stands at 1, Khreshchatyk (a fix
            // farther from the last one within a second would be dropped as too fast).
            AndroidHost.FeedLocation(50.4476, 30.5226, 0);
            Phone.Tap("UIViewPagerPageHeader");
            AndroidHost.FeedLocation(50.4476, 30.5226, 0);
            Phone.WaitForText(", 1, Khreshchatyk, Kyiv\"");
            Phone.Tap("UIViewPagerPageHeader");
            Phone.Desktop();
        }

        [Fact]
        public void JoinAStopFromItsMenuAndLeaveByRun()
        {
            Phone.Desktop();
            try
            {
                if (SessionData.I?.IsOnShift != true)
                    TakeShift(Phone.Driver()["Cars"][0]);

                // The Stops page lists the service's stops; the stop's menu puts driver1 in its queue.
                Phone.Pager(Phone.Text(Resource.String.title_helper_busy_stops) + " (");
                Phone.Tap("Maidan");
                Phone.Tap(Phone.Text(Resource.String.StopsMenu_PutInQueue));
                Phone.WaitForText("Maidan 1/1");
                Assert.Contains("Maidan cars=1: " + Login, Phone.Dispatcher("stops"));

                // Last (and only) in the queue: Commands → Run leaves the stop.
                Phone.Command(Resource.String.command_run);
                Assert.True(Phone.WaitFor(() => SessionData.I?.Shift?.STOPID == 0 && Phone.Dispatcher("stops").Contains("Maidan cars=0")), Phone.Dispatcher("stops"));
            }
            finally
            {
                EndShift();
            }
        }
    }
}
