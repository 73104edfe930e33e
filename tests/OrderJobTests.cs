using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.UI;
using WelviRex.App.Enums;
using Xunit;

namespace BradeLin.Tests
{
    [CollectionDefinition("Jobs 2 orders", DisableParallelization = true)]
    public class OrderJobsCollection
    {
    }

    /// <summary>Orders on air, the dispatcher's assignment and the commands on the current order, as driver1 on shift does them.</summary>
    [Collection("Jobs 2 orders")]
    public class OrderJobTests
    {
        private static int DriverId { get { return (int)Phone.Driver()["Profile"]["RID"]; } }

        /// <summary>The desktop, on shift, with none of driver1's orders left at the dispatcher.</summary>
        private static void OnShiftWithoutOrders()
        {
            Phone.Desktop();
            Phone.OnShift();
            foreach (var line in Phone.Dispatcher("orders").Split('\n').Where(l => l.Contains(" driver=" + DriverId + " ")))
                Withdraw(int.Parse(line.Split(' ')[0]));
        }

        /// <summary>The dispatcher cancels the order; the app's notice of it is closed.</summary>
        private static void Withdraw(int id)
        {
            Phone.Dispatcher("cancel " + id);
            Phone.WaitFor(() => AndroidHost.Popups.Count > 0, 5000);
            Phone.Desktop();
        }

        /// <summary>A free order for now from the dispatcher's console (amount in hundredths); its id.</summary>
        private static int NewOrder(string street, int payment)
        {
            return int.Parse(Regex.Match(Phone.Dispatcher("new 50.4480 30.5230 " + payment + " " + street + " 5"), @"order (\d+)").Groups[1].Value);
        }

        private static string State(OrderStt stt, OrderSubStt subStt)
        {
            return " " + stt + "/" + subStt + " driver=" + DriverId + " ";
        }

        /// <summary>Takes a new free order from the Orders page with "take in 5 min"; its id.</summary>
        private static int TakeFromTheList(string street, int payment)
        {
            var id = NewOrder(street, payment);
            Phone.Page(ActivityDesktop.PageNumbers.Orders);
            Phone.WaitForText((payment / 100) + ".00");
            Phone.Tap("5, " + street);
            Phone.Tap(string.Format(Phone.Text(Resource.String.OrderCountDownTakingMinuteMessage), 5));
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(id).Contains(State(OrderStt.DriverReady, OrderSubStt.CarOnRoadDriverConfirmed))), Phone.OrdersLine(id));
            Assert.True(Phone.WaitFor(() => SessionData.I.CurrentOrder?.OrderId == id && SessionData.I.CurrentOrder.Stt == OrderStt.DriverReady));
            return id;
        }

        /// <summary>The current order's card opens ActivityCommandsOrder; the command tile with the label is tapped.</summary>
        private static void Command(string street, int text)
        {
            // The last command's screen, finishing, is not taken for this one.
            Phone.WaitFor(() => !(AndroidHost.Top is ActivityCommandsOrder), 5000);
            // A server's popup may take the first tap: the card is tapped again then.
            for (var i = 0; i < 3 && !(AndroidHost.Top is ActivityCommandsOrder); i++)
            {
                Phone.Desktop();
                Phone.Page(ActivityDesktop.PageNumbers.Status);
                Phone.Tap("5, " + street);
                Phone.WaitFor(() => AndroidHost.Top is ActivityCommandsOrder, 5000);
            }
            Assert.True(AndroidHost.Top is ActivityCommandsOrder, Phone.Describe().Text);
            // The tile's icon, printed just before its label.
            Screen.Tap(Phone.Find(Phone.Text(text)) - 1);
        }

        /// <summary>A command tile on the current order (and what its menu asks); the dispatcher's line and the app's current order follow to the state.</summary>
        private static void Step(int id, int tile, OrderStt stt, OrderSubStt subStt, System.Action then = null)
        {
            Command("Chainstreet", tile);
            then?.Invoke();
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(id).Contains(State(stt, subStt))), Phone.OrdersLine(id));
            Assert.True(Phone.WaitFor(() => SessionData.I.CurrentOrder?.Stt == stt && SessionData.I.CurrentOrder.SubStt == subStt));
        }

        /// <summary>Types into the box of the type once the dialog holding it is shown.</summary>
        private static void TypeOnceShown<T>(string text)
        {
            Phone.WaitFor(() => Phone.Describe().Items.OfType<T>().Any());
            Phone.Type<T>(text);
        }

        [Fact]
        public void AFreeOrderIsTakenFromTheList()
        {
            OnShiftWithoutOrders();
            var id = TakeFromTheList("Takenstreet", 6500);

            // The card shows the taken order on its way, with its price.
            Phone.WaitForText(Phone.Text(Resource.String.txt_data_state_on_line));
            Phone.WaitForText("65.00");

            Withdraw(id);
        }

        [Fact]
        public void TheDispatchersAssignmentIsConfirmedWithAnArrivalTime()
        {
            OnShiftWithoutOrders();
            var id = NewOrder("Assignedstreet", 7000);
            Phone.Dispatcher("assign " + id + " " + (string)Phone.Driver()["Login"]);

            // An order for now: the assignment offers arrival times; one confirms it.
            Phone.Tap(string.Format(Phone.Text(Resource.String.OrderCountDownTakingMinuteMessage), 3));
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(id).Contains(State(OrderStt.DriverReady, OrderSubStt.CarOnRoadDriverConfirmed))), Phone.OrdersLine(id));
            Assert.True(Phone.WaitFor(() => SessionData.I.CurrentOrder?.OrderId == id && SessionData.I.CurrentOrder.AppointmentDuration == 3));

            Withdraw(id);
        }

        /// <summary>A taken order puts the shift on order (the Status label, End asks first); withdrawn, it is free again.</summary>
        [Fact]
        public void ATakenOrderPutsTheShiftOnOrderUntilItIsGone()
        {
            OnShiftWithoutOrders();
            var id = TakeFromTheList("Busystreet", 6600);
            Assert.True(Phone.WaitFor(() => SessionData.I.IsOnOrder), Phone.Dispatcher("drivers"));
            Phone.Page(ActivityDesktop.PageNumbers.Status);
            Phone.WaitForText(Phone.Text(Resource.String.ydrv_shift_status_executing_order______online));

            Phone.Command(Resource.String.end);
            Phone.Tap("UITextView \"" + Phone.Text(Resource.String.end) + "\"");
            Phone.WaitForText(Phone.Text(Resource.String.confirmation_of_exit_when_is_on_order));
            Phone.Tap("button \"" + Phone.Text(Resource.String.generic_no) + "\"");

            Withdraw(id);
            Assert.True(Phone.WaitFor(() => SessionData.I.IsOnShift && !SessionData.I.IsOnOrder), Phone.Dispatcher("drivers"));
        }

        /// <summary>An assignment that comes while a confirmed one's countdown runs outlasts that countdown and is answered.</summary>
        [Fact]
        public void ASecondAssignmentOutlastsTheConfirmedFirstsCountdown()
        {
            OnShiftWithoutOrders();
            int first = NewOrder("Firstassigned", 7000), second = NewOrder("Secondassigned", 7100);
            var time = ServiceSettings.I.DriverConfirmOrderProcessingTime;
            // The service gives the first one 8 s to be answered; the 3 min button confirms it.
            ServiceSettings.I.DriverConfirmOrderProcessingTime = 8;
            Phone.Dispatcher("assign " + first + " " + (string)Phone.Driver()["Login"]);
            var ends = System.DateTime.Now.AddSeconds(8);
            Phone.Tap(string.Format(Phone.Text(Resource.String.OrderCountDownTakingMinuteMessage), 3));
            ServiceSettings.I.DriverConfirmOrderProcessingTime = time;
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(first).Contains(State(OrderStt.DriverReady, OrderSubStt.CarOnRoadDriverConfirmed))), Phone.OrdersLine(first));

            Phone.Dispatcher("assign " + second + " " + (string)Phone.Driver()["Login"]);
            Phone.WaitForText("5, Secondassigned");
            System.Threading.Thread.Sleep(ends.AddSeconds(2) - System.DateTime.Now);
            Assert.True(AndroidHost.Popups.LastOrDefault() is OrderAssignmentConfirmDialog, Phone.Describe().Text);
            Phone.Tap(string.Format(Phone.Text(Resource.String.OrderCountDownTakingMinuteMessage), 5));
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(second).Contains(State(OrderStt.DriverReady, OrderSubStt.CarOnRoadDriverConfirmed))), Phone.OrdersLine(second));

            Withdraw(first);
            Withdraw(second);
        }

        [Fact]
        public void TheCurrentOrderGoesLateArrivedIdleWithClientAndClosed()
        {
            OnShiftWithoutOrders();
            var id = TakeFromTheList("Chainstreet", 8000);

            Step(id, Resource.String.OrderCountDownLatingMessage, OrderStt.DriverReady, OrderSubStt.CarOnRoadDriverIsLate,
                () => Phone.Tap(string.Format(Phone.Text(Resource.String.OrderCountDownLatingMinuteMessage), 5)));
            Step(id, Resource.String.DialogConfirmationCarArrived, OrderStt.ClientMeet, OrderSubStt.CarWaitingDriverArrived);

            Command("Chainstreet", Resource.String.IdlingMinutesLabel);
            TypeOnceShown<UINumberEditBox>("7");
            Phone.Tap(Phone.Text(Resource.String.ApplyButton));
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(id).Contains(" wait=420 ")), Phone.OrdersLine(id));

            Step(id, Resource.String.ymsg_order_status__client_in_car, OrderStt.InProgress, OrderSubStt.InProgressWithClient);

            // Closed with the amount the driver types: archived at the dispatcher with it; the app tells the order completed,
            // lets it go and, knowing where it is, asks about the nearest stop.
            AndroidHost.FeedLocation(50.4480, 30.5230, 0);
            Command("Chainstreet", Resource.String.CommandsCloseOrder);
            TypeOnceShown<UIFloatNumberEditBox>("135.40");
            Phone.Tap(Phone.Text(Resource.String.ApplyButton));
            Phone.Tap(Phone.Text(Resource.String.generic_yes));
            Assert.True(Phone.WaitFor(() => Phone.OrdersLine(id) == ""), Phone.OrdersLine(id));
            Assert.Contains(" pay=13540 ", Phone.OrdersLine(id, "archive"));
            Phone.WaitForText(string.Format(Phone.Text(Resource.String.OrderNotBelongToDriver2), "5, Chainstreet", Phone.Text(Resource.String.txt_data_state_completed)));
            Assert.True(Phone.WaitFor(() => SessionData.I.CurrentOrder == null));
            Phone.NoStop();
            Phone.Desktop();
        }
    }
}
