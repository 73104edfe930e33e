using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.StandIn;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.Taximeter;
using BradeLin.Taximeter.Calculations;
using BradeLin.UI;
using WelviRex.App.Enums;
using Xunit;

namespace BradeLin.Tests
{
    [CollectionDefinition("Jobs 3 taximeter", DisableParallelization = true)]
    public class TaximeterJobsCollection
    {
    }

    /// <summary>The taximeter on the current order and the driver's own orders, as driver1 on shift runs them.</summary>
    [Collection("Jobs 3 taximeter")]
    public class TaximeterJobTests
    {
        private const double Lat = 50.4476, Lon = 30.5226;

        /// <summary>The id of driver1's order whose dispatcher's line holds the text, once there is one.</summary>
        private static int OrderWith(string text)
        {
            var mine = " driver=" + Phone.Driver()["Profile"]["RID"] + " ";
            string line = null;
            Assert.True(Phone.WaitFor(() => (line = Phone.Dispatcher("orders").Split('\n').LastOrDefault(l => l.Contains(mine) && l.Contains(text))) != null), Phone.Dispatcher("orders") + Phone.Describe().Text);
            return int.Parse(line.Split(' ')[0]);
        }

        /// <summary>The last item whose printed line holds the text (a popup's item comes after the screen's).</summary>
        private static void TapLast(string text)
        {
            Phone.WaitForText(text);
            var lines = Phone.Describe().Text.Split('\n');
            var n = lines.Select(l => Regex.Match(l, @"^\s*\[(\d+)\].*" + Regex.Escape(text))).Last(m => m.Success);
            Screen.Tap(int.Parse(n.Groups[1].Value));
        }

        /// <summary>A command tile on the current order, from its card on the Status page.</summary>
        private static void OrderTile(int text)
        {
            Phone.Desktop();
            Phone.Page(ActivityDesktop.PageNumbers.Status);
            Phone.WaitFor(() => Phone.Describe().Items.OfType<UICurrentOrderView>().Any());
            Screen.Tap(Phone.Describe().Items.ToList().FindIndex(i => i is UICurrentOrderView) + 1);
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityCommandsOrder), Phone.Describe().Text);
            Screen.Tap(Phone.Find(Phone.Text(text)) - 1);
        }

        /// <summary>Commands → Billing → the car class: the own-order dialog, or the billing one when the meter cannot be used now.</summary>
        private static void OwnOrder(string carClass)
        {
            Phone.Desktop();
            Phone.Page(ActivityDesktop.PageNumbers.Status);
            Phone.Tap(Phone.Text(Resource.String.commands));
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityCommandsStatus), Phone.Describe().Text);
            Screen.Tap(Phone.Find(Phone.Text(Resource.String.command_billing)) - 1);
            Phone.Tap(carClass);
        }

        [Fact]
        public void TheTaximeterChargesTheRouteByTheChosenTariff()
        {
            Phone.Desktop();
            Phone.OnShift();
            AndroidHost.FeedLocation(Lat, Lon, 0);
            var id = int.Parse(Regex.Match(Phone.Dispatcher(string.Format(CultureInfo.InvariantCulture, "new {0} {1} 4000 Meterstreet 7", Lat, Lon)), @"order (\d+)").Groups[1].Value);
            Phone.Dispatcher("assign " + id + " " + (string)Phone.Driver()["Login"]);
            Phone.Tap(string.Format(Phone.Text(Resource.String.OrderCountDownTakingMinuteMessage), 3));
            Assert.True(Phone.WaitFor(() => SessionData.I.CurrentOrder?.OrderId == id && SessionData.I.CurrentOrder.Stt == OrderStt.DriverReady));
            OrderTile(Resource.String.DialogConfirmationCarArrived);
            Assert.True(Phone.WaitFor(() => SessionData.I.CurrentOrder?.Stt == OrderStt.ClientMeet));

            // "Client in car" opens the taximeter, which asks for the tariff; the driver's pick is a manual choice.
            OrderTile(Resource.String.ymsg_order_status__client_in_car);
            Phone.Tap("Suburb");
            Phone.WaitForText(Phone.Text(Resource.String.TaximeterSelTariffMan));
            Phone.WaitForText("\"50.00 UAH\"");

            // Driven north, 50 m a second, until the meter shows a kilometre: 50.00 to start plus 15.00 a kilometre.
            // Meanwhile the meter sends its calculation to the server, as a calculation, not as an interruption.
            var lat = Lat;
            var console = System.Console.Out;
            var log = new System.IO.StringWriter();
            System.Console.SetOut(System.IO.TextWriter.Synchronized(log));
            try
            {
                for (var i = 0; i < 40 && !Phone.Describe().Text.Contains("\"1.0 km\""); i++)
                {
                    AndroidHost.FeedLocation(lat += 0.00045, Lon, 15);
                    Thread.Sleep(1100);
                }
                Assert.True(Phone.WaitFor(() => log.ToString().Contains("{\"Command\":" + (int)WelviRex.Xchg.OrderDriverCommands.SetTaximeterCalculations + ",\"OrderId\":" + id)), log.ToString());
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.DoesNotContain("{\"Command\":" + (int)WelviRex.Xchg.OrderDriverCommands.TaximeterInterrupted + ",\"OrderId\":" + id, log.ToString());
            var sum = Regex.Match(Phone.WaitForText("\"1.0 km\""), @"UITextView ""(\d+\.\d\d) UAH""").Groups[1].Value;
            Assert.InRange(decimal.Parse(sum, CultureInfo.InvariantCulture), 64.25m, 65.75m);

            // Stopped within two minutes the meter asks first; its result becomes the order's fare.
            AndroidHost.FeedLocation(lat, Lon, 0);
            Phone.Tap(Phone.Text(Resource.String.TaximeterBtnStop));
            Phone.Tap(Phone.Text(Resource.String.stop_rounded));
            Assert.True(Phone.WaitFor(() => TaximeterCalculate.State == TaximeterState.Finished));
            var fare = Regex.Match(Phone.Describe().Text, @"UITextView ""(\d+\.\d\d) UAH""").Groups[1].Value;
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(id).Contains(" pay=" + fare.Replace(".", "") + " ")), fare + " / " + Phone.OrdersLine(id));

            Phone.Dispatcher("cancel " + id);
            Phone.WaitFor(() => AndroidHost.Popups.Count > 0, 5000);
            Phone.Desktop();
        }

        [Fact]
        public void OwnOrdersWithAFixedFareAndWithTheMeterAreFinishedFromTheirRows()
        {
            Phone.Desktop();
            Phone.OnShift();
            AndroidHost.FeedLocation(Lat, Lon, 0);

            // A fixed fare: an empty one gets the app's check, the typed one is the order's fare.
            OwnOrder("Standard");
            Phone.WaitFor(() => AndroidHost.Popups.LastOrDefault() is OwnOrderDialog || AndroidHost.Popups.LastOrDefault() is OwnOrderBillingDialog);
            if (AndroidHost.Popups.LastOrDefault() is OwnOrderDialog)
                TapLast(Phone.Text(Resource.String.dsOwnOrderBilling));
            Phone.Tap(Phone.Text(Resource.String.btnSend));
            Assert.True(AndroidHost.Popups.Last() is OwnOrderBillingDialog, Phone.Describe().Text);
            Phone.Type<UIFloatNumberEditBox>("85.50");
            Phone.Tap(Phone.Text(Resource.String.btnSend));
            Phone.Tap(Phone.Text(Resource.String.generic_yes));
            var fixedFare = OrderWith(" pay=8550 ");
            FinishFromItsRow(fixedFare, "85.50 UAH");

            // Then one with the meter (none while the driver is on an order): its calculation starts at the dispatcher.
            OwnOrder("Other");
            Phone.Tap(Phone.Text(Resource.String.dsOwnOrderAgreement));
            Phone.Tap(Phone.Text(Resource.String.generic_yes));
            var metered = OrderWith("/" + OrderSubStt.CalcProgressStarted + " ");
            // With nothing else in progress the taximeter opens by itself, asking for the tariff.
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityTaximeter), Phone.Describe().Text);
            FinishFromItsRow(metered);
        }

        /// <summary>The own order is finished from its row's menu on the Own orders page (where its row shows the text).</summary>
        private static void FinishFromItsRow(int id, string text = null)
        {
            Phone.Desktop();
            Phone.Page(ActivityDesktop.PageNumbers.OwnOrders);
            if (text != null)
                Phone.WaitForText(text);
            Screen.Tap(Phone.Find("\"" + id + "\"") - 1);
            Phone.Tap(Phone.Text(Resource.String.menu_item_orders_own_dispatch_order_finish));
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(id) == ""), Phone.OrdersLine(id));
            Phone.NoStop();
            Phone.Desktop();
        }
    }
}
