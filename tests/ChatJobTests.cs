using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;
using Xunit;

namespace BradeLin.Tests
{
    [CollectionDefinition("Jobs 17 chat", DisableParallelization = true)]
    public class ChatJobsCollection
    {
    }

    /// <summary>Issue 17: chat, SOS, the message log, the order archive and income, as driver1 on the phone (driver2 on a socket of his own).</summary>
    [Collection("Jobs 17 chat")]
    public class ChatJobTests
    {
        private static string Quoted(int id) { return "\"" + Phone.Text(id) + "\""; }

        /// <summary>Commands, the Orders tile (its icon, the item before its label), then the entry of its menu.</summary>
        private static void OrdersMenu(int entry)
        {
            Phone.Tap(Quoted(Resource.String.desk_CommandsMenu));
            Phone.WaitFor(() => AndroidHost.Top is Desktop.ActivityCommandsStatus);
            Screen.Tap(Phone.Find(Quoted(Resource.String.CDOrders)) - 1);
            Phone.Tap(Quoted(entry));
            Phone.Tap(Quoted(Resource.String.MENU_LBL_ARCHIVE_ORDERS_PERIOD_1D));
        }

        private static int Total(string screen, int label)
        {
            var m = Regex.Match(screen, Regex.Escape(Phone.Text(label)) + @":?""\s*\[\d+\] UILabelValue ""(\d+)""");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>The status tile, "Start a shift?" Yes; the dispatch server then has driver1 on shift.</summary>
        private static void BeginShift()
        {
            if (OnShift())
                return;
            Phone.Tap(Quoted(Resource.String.ydrv_shift_status_no_shift___________________online));
            // "Start a shift?" or the choice of a car.
            string yes = Quoted(Resource.String.generic_yes), accept = Quoted(Resource.String.sAccept);
            Phone.WaitFor(() => Phone.Describe().Text.Contains(yes) || Phone.Describe().Text.Contains(accept));
            Phone.Tap(Phone.Describe().Text.Contains(yes) ? yes : accept);
            Assert.True(Phone.WaitFor(OnShift), "no shift: " + Phone.Dispatcher("drivers"));
        }

        private static bool OnShift()
        {
            return Regex.IsMatch(Phone.Dispatcher("drivers"), @"^driver1 .* shift=\d", RegexOptions.Multiline);
        }

        [Fact]
        public void ArchiveCountsTheCancelledOrderAndKeepsTheClientRelation()
        {
            Phone.Desktop();
            BeginShift();
            OrdersMenu(Resource.String.my_orders);
            var unsuccessful = Total(Phone.WaitForText("\"901\""), Resource.String.LBL_ORDERS_TOTAL_UNSUCCESSFUL);

            // The dispatcher gives driver1 an order and cancels it: it is archived as unsuccessful.
            Phone.Desktop();
            var id = Regex.Match(Phone.Dispatcher("new 50.4476 30.5226 9000 Khreshchatyk 5"), @"order (\d+)").Groups[1].Value;
            Phone.Dispatcher("assign " + id + " driver1");
            Phone.Dispatcher("cancel " + id);
            Phone.Desktop();
            OrdersMenu(Resource.String.my_orders);
            var screen = Phone.WaitForText("\"" + id + "\"");
            Assert.Equal(unsuccessful + 1, Total(screen, Resource.String.LBL_ORDERS_TOTAL_UNSUCCESSFUL));

            // The client of order 901 (archive.json) is a friend, and stays one in the next answer.
            Phone.Tap("\"901\"");
            Phone.Tap(Quoted(Resource.String.LBL_RELATION_AS_FRIEND));
            Phone.Tap(Quoted(Resource.String.LBL_RELATION_SET));
            Phone.Tap(Phone.Text(Resource.String.LBL_ORDERS_TOTAL_SUCCESSFUL));
            Phone.Tap(Quoted(Resource.String.MENU_LBL_ARCHIVE_ORDERS_PERIOD_1D));
            Phone.Tap("\"901\"");
            Phone.WaitForText(Quoted(Resource.String.LBL_RELATION_AS_FRIEND) + " [x]");
            Phone.Desktop();
        }

        [Fact]
        public void IncomeOpensTheDetailsOfAnOrderAndOfAShift()
        {
            Phone.Desktop();
            OrdersMenu(Resource.String.my_income);

            // calcs.json: an Order and a DriverShift operation of today; their details come from the server.
            Phone.Tap("\"Order 901\"");
            Phone.WaitForText("\"105.00 " + Common.ServiceSettings.I.CurrencyCode + "\"");
            AndroidHost.Back();
            Phone.Tap("\"Shift 1\"");
            Phone.WaitForText(Phone.Text(Resource.String.CalcsDetails_ShiftStartDt));
            Phone.Desktop();
        }
    }
}
