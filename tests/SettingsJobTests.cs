using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;
using BradeLin.Common;
using BradeLin.UI;
using EvbeBexConfig;
using Xunit;

namespace BradeLin.Tests
{
    [CollectionDefinition("Jobs 7 settings", DisableParallelization = true)]
    public class SettingsJobsCollection
    {
    }

    /// <summary>Settings kept after Apply, the order filter, auto-capture and the rating on the Status page.</summary>
    [Collection("Jobs 7 settings")]
    public class SettingsJobTests
    {
        private static string T(int id) { return Phone.Text(id); }

        private static void OpenSettings()
        {
            Phone.Command(Resource.String.settings);
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivitySettings), Phone.Describe().Text);
        }

        /// <summary>The state ("x" or " ") of the first check box or radio button printed after the text.</summary>
        private static string Box(string text)
        {
            // The pattern takes the text, an optional closing quote, a space, and the bracketed
            // state. For example, `Enabled" [x]` gives "x". With no match the result is empty,
            // which the callers treat as not checked.
            return Regex.Match(Phone.Describe().Text, Regex.Escape(text) + @"""? \[(.)\]").Groups[1].Value;
        }

        /// <summary>Driver1 on shift at his home, on the Orders page, the filter (from 100 within 1 km) and capture (within 1 km) on or off.</summary>
        private static void OrdersWith(bool filter, bool capture)
        {
            Phone.Desktop();
            Phone.OnShift();
            // The orders' distances in the tests below are measured from this point.
            AndroidHost.FeedLocation(50.4476, 30.5226, 0);
            Phone.Pager(T(Resource.String.CDOrders));
            Phone.Tap(T(Resource.String.sFilter));
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityFilterSettings), Phone.Describe().Text);
            // A tap toggles the box, so it is tapped only when its state differs. Show-unsuitable
            // is always turned off, so filtered orders are hidden rather than listed.
            if (Box(T(Resource.String.stringSettingsFilterEnabled)) != (filter ? "x" : " "))
                Phone.Tap(T(Resource.String.stringSettingsFilterEnabled));
            if (Box(T(Resource.String.stringSettingsFilterShowUnsuitable)) == "x")
                Phone.Tap(T(Resource.String.stringSettingsFilterShowUnsuitable));
            // The number box gets the lowest price (100) and the float box the radius (1 km); on
            // the capture page the float box is its own radius.
            Phone.Type<UINumberEditBox>("100");
            Phone.Type<UIFloatNumberEditBox>("1");
            Phone.Pager(T(Resource.String.capture_title));
            if (Box(T(Resource.String.capture_enable)) != (capture ? "x" : " "))
                Phone.Tap(T(Resource.String.capture_enable));
            Phone.Type<UIFloatNumberEditBox>("1");
            Phone.Tap(T(Resource.String.APPLY));
            // Apply must bring back the desktop before any order is created.
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityDesktop), Phone.Describe().Text);
        }

        /// <summary>A new free order at the point; its id.</summary>
        private static int NewOrder(string where, int payment, string street)
        {
            // The dispatcher's reply is searched for "order N"; if N is missing, int.Parse throws
            // and the test fails. The trailing 19 is the house number, shown later as "19,
            // street".
            return int.Parse(Regex.Match(Phone.Dispatcher("new " + where + " " + payment + " " + street + " 19"), @"order (\d+)").Groups[1].Value);
        }

        /// <summary>On the open settings: the automation choice after an order and the default car (the box's number).</summary>
        private static void Choose(string choice, string carBox)
        {
            Phone.Pager(T(Resource.String.LabelAutomation));
            Phone.Tap(choice);
            Phone.Pager(T(Resource.String.stringCars));
            // Returns at once when that car is already the default. Otherwise its numbered box is
            // tapped, and exactly one question must appear.
            if (Phone.Describe().Text.Contains("[" + carBox + "] UICheckBox [x]"))
                return;
            Screen.Tap(int.Parse(carBox));
            // One question for one tap; Yes moves the default to this car.
            Phone.WaitForText(T(Resource.String.stringSetCarAsDefault));
            Assert.True(AndroidHost.Popups.Count == 1, Phone.Describe().Text);
            Phone.Tap("\"" + T(Resource.String.generic_yes));
            Assert.True(Phone.WaitFor(() => AndroidHost.Popups.Count == 0), Phone.Describe().Text);
            Phone.WaitForText("[" + carBox + "] UICheckBox [x]");
        }

        private static void AssertChosen(string choice, string carBox)
        {
            OpenSettings();
            Phone.Pager(T(Resource.String.LabelAutomation));
            Assert.Equal("x", Box(choice));
            Phone.Pager(T(Resource.String.stringCars));
            Phone.WaitForText("[" + carBox + "] UICheckBox [x]");
        }

        [Fact]
        public void SettingsAreKeptAfterApplyAndDiscardedByCancel()
        {
            OpenSettings();
            Phone.Pager(T(Resource.String.LabelAutomation));
            // One choice of the three is always shown as selected, a fresh install's default too.
            var was = Regex.Match(Phone.Describe().Text, @"UIRadioButton ""([^""]*)"" \[x\]").Groups[1].Value;
            Assert.Equal(2, Regex.Matches(Phone.Describe().Text, @"UIRadioButton ""[^""]*"" \[x\]").Count);
            // The new choice is the route option unless that one is already selected, in which
            // case it is the stay option, so it always differs from was.
            var choice = was == T(Resource.String.StrRouteAutoStopsAfterOrderClose) ? T(Resource.String.StrStayAutoStopsAfterOrderClose) : T(Resource.String.StrRouteAutoStopsAfterOrderClose);
            Phone.Pager(T(Resource.String.stringCars));
            // Cars are numbered check boxes: car is the current default and other is the first
            // unchecked one.
            var boxes = Regex.Matches(Phone.Describe().Text, @"\[(\d+)\] UICheckBox \[(.)\]").ToList();
            var car = boxes.First(m => m.Groups[2].Value == "x").Groups[1].Value;
            var other = boxes.First(m => m.Groups[2].Value == " ").Groups[1].Value;

            Choose(choice, other);
            Phone.Tap(T(Resource.String.APPLY));
            AssertChosen(choice, other);

            // Changes left with Cancel are not kept; Apply puts the first ones back.
            Choose(was, car);
            Phone.Tap(T(Resource.String.CANCEL));
            AssertChosen(choice, other);
            Choose(was, car);
            Phone.Tap(T(Resource.String.APPLY));
            AssertChosen(was, car);
            Phone.Desktop();
        }

        [Fact]
        public void AChangeAfterRestoringTheDefaultsIsKept()
        {
            OpenSettings();
            Phone.Pager(T(Resource.String.settings_messages_title));
            Phone.Tap(T(Resource.String.button_settings_restore_defaults));
            Phone.Tap(T(Resource.String.title_settings_log_message_from_driver));
            Phone.Tap(T(Resource.String.APPLY));
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityDesktop), Phone.Describe().Text);
            // Read after the first Apply. The final Assert.False means the from-driver row tapped
            // after Restore defaults was saved as hidden.
            var shown = Global.I.UserData.LogMessageVisibility[MessageGroups.FromDriver];

            OpenSettings();
            Phone.Pager(T(Resource.String.settings_messages_title));
            Phone.Tap(T(Resource.String.button_settings_restore_defaults));
            Phone.Tap(T(Resource.String.APPLY));
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityDesktop), Phone.Describe().Text);
            Assert.False(shown);
        }

        [Fact]
        public void TheFilterHidesOrdersBeyondItsRadiusOrBelowItsPrice()
        {
            OrdersWith(true, false);
            // From the point: Dalnia is about 2.4 km away (0.0124° north, 0.0274° east), beyond
            // the 1 km radius. Desheva is about 50 m away but at 5000 falls below the price floor.
            // Blyzhnia, about 100 m away at 15000, passes.
            NewOrder("50.4600 30.5500", 30000, "Dalnia");
            NewOrder("50.4480 30.5228", 5000, "Desheva");
            NewOrder("50.4485 30.5230", 15000, "Blyzhnia");
            Phone.WaitForText("19, Blyzhnia");
            Assert.DoesNotContain("19, Dalnia", Phone.Describe().Text);
            Assert.DoesNotContain("19, Deshev", Phone.Describe().Text);

            // Without the filter both show.
            OrdersWith(false, false);
            Phone.WaitForText("19, Dalnia");
            Phone.WaitForText("19, Deshev");
            Phone.Desktop();
        }

        [Fact]
        public void AutoCaptureTakesAMatchingOrderOnly()
        {
            OrdersWith(false, true);
            var far = NewOrder("50.4600 30.5500", 30000, "Daleka");
            // One order is weighed for capture at a time: the far one is listed and let go first.
            Phone.WaitForText("19, Daleka");
            // CapturedOrderId back at 0 shows that the far order was weighed and not taken.
            Assert.True(Phone.WaitFor(() => SessionData.I.CapturedOrderId == 0));
            var near = NewOrder("50.4480 30.5228", 20000, "Blyzka");
            Phone.WaitForText(T(Resource.String.label_order_selected));
            var orders = Phone.Dispatcher("orders");
            Assert.Matches(near + @" \S+ driver=" + Phone.Driver()["Profile"]["RID"], orders);
            Assert.Matches(far + @" \S+ driver=0", orders);

            // Capture is turned off before the cancel, and its popup is waited for up to 5 seconds
            // before returning to the desktop.
            OrdersWith(false, false);
            Phone.Dispatcher("cancel " + near);
            Phone.WaitFor(() => AndroidHost.Popups.Count > 0, 5000);
            Phone.Desktop();
        }

        [Fact]
        public void ARadiusTypedBetweenTheBarsStepsIsKept()
        {
            // From 1 the bar moves to 2.3's step; its echo leaves the typed value.
            OrdersWith(false, false);
            Phone.Tap(T(Resource.String.sFilter));
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityFilterSettings), Phone.Describe().Text);
            Phone.Type<UIFloatNumberEditBox>("2.3");
            Phone.Pager(T(Resource.String.capture_title));
            Phone.Type<UIFloatNumberEditBox>("2.3");
            Phone.Tap(T(Resource.String.APPLY));
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityDesktop), Phone.Describe().Text);
            // The radii are read right after Apply, because the OrdersWith call below types 1 into
            // both again.
            var radii = (Global.I.UserData.FilterRadius, Global.I.UserData.AutoCaptureRadius);
            OrdersWith(false, false);
            // An exact float comparison: 2.3 must not be snapped to a slider step.
            Assert.Equal((2.3f, 2.3f), radii);
        }

        [Fact]
        public void AutoCaptureHeadingHomeLetsAnOrderNotHomeGo()
        {
            OrdersWith(false, true);
            // On the status page, the driver's sign opens the state choice; taking the first home
            // must set the shift's DRVHOMEID.
            Phone.Page(ActivityDesktop.PageNumbers.Status);
            Phone.Tap(Phone.Driver()["Profile"]["DRVSIGN"] + ":");
            Phone.Tap(T(Resource.String.taking) + ": " + Phone.Driver()["Homes"][0]["NM"]);
            Assert.True(Phone.WaitFor(() => SessionData.I.Shift?.DRVHOMEID > 0), Phone.Describe().Text);
            // About 50 m away and at 20000, this order fits the capture settings, yet while
            // heading home it must stay free with driver=0.
            var id = NewOrder("50.4480 30.5228", 20000, "Nedoma");
            Phone.Pager(T(Resource.String.CDOrders));
            Phone.WaitForText("19, Nedoma");
            // Not captured, and the next order is weighed again.
            Assert.True(Phone.WaitFor(() => SessionData.I.CapturedOrderId == 0));
            Assert.Matches(id + @" \S+ driver=0", Phone.Dispatcher("orders"));

            Phone.Page(ActivityDesktop.PageNumbers.Status);
            Phone.Tap(Phone.Driver()["Profile"]["DRVSIGN"] + ":");
            Phone.Tap("\"" + T(Resource.String.free) + "\"");
            // Setting the state back to free must return DRVHOMEID to 0 before capture is turned
            // off and the order is cancelled.
            Assert.True(Phone.WaitFor(() => SessionData.I.Shift?.DRVHOMEID == 0), Phone.Describe().Text);
            OrdersWith(false, false);
            Phone.Dispatcher("cancel " + id);
            Phone.Desktop();
        }

        [Fact]
        public void TheStatusPageShowsTheRating()
        {
            Phone.Desktop();
            Phone.Pager(T(Resource.String.desk_Title));
            // RateTotal is shown with at most two decimals in invariant culture: 4.5 gives "(4.5)"
            // and 4.567 gives "(4.57)", followed by the label's closing quote.
            Phone.WaitForText("(" + ((double)Phone.Driver()["RateTotal"]).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ")\"");
        }
    }
}
