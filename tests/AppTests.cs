using System;
using System.Linq;
using System.Text;
using System.Threading;
using Android.StandIn;
using Android.Views;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.SolvoTia.DeliveryQueue;
using BradeLin.Taximeter.Calculations;
using ManageRegisters;
using Newtonsoft.Json;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using Xunit;

namespace BradeLin.Tests
{
    /// <summary>
    /// The app is one process-wide session (Global.I, SessionData.I, one database): its tests run
    /// alone, after the parallel ones.
    /// </summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>
    /// A signed-in driver without a live link: the service is chosen, the sign-in is kept by the client (offline), the
    /// profile comes from the server's driver info answer through ProcessData.
    /// </summary>
    internal static class AppSession
    {
        public const string Provider = "APPTESTS";
        public const int DriverId = 4711;
        private static readonly object Sync = new object();
        private static bool _ready;

        public static void Ensure()
        {
            AppHost.EnsureStarted();
            lock (Sync)
            {
                if (_ready)
                    return;
                Global.I.ClientStop(true);
                // The region and service picked on the sign-in screen.
                Global.I.SetService(new EvbeBexServerCenter.Region { Name = "Test" }, new EvbeBexServerCenter.TaxiService { Id = Guid.NewGuid(), ServerAddress = "127.0.0.1", ServerPort = "9" });
                Global.I.ClientSendMessageAuthentication(new DataDriverAuthentication { ProviderId = Provider, Login = "driver", InitialLogin = true });
                Push(new DataDriverInfoAcquisitionResult { Result = DriverInfoAcquisitionResult.ResultOk, Profile = new Driver { RID = DriverId } });
                Assert.True(SessionData.I.Loaded, "driver info did not load the profile");
                _ready = true;
            }
        }

        /// <summary>A server push, framed as the server sends it, handed to the app's processor as the client does.</summary>
        public static DataTransport Push(object data)
        {
            var message = DataTransportManager.CreateMessage(data, MessageClasses.Mandatory);
            message.Command = Commands.ConfirmProceeded;
            SolvoTia.ProcessData.Processor(message);
            return message;
        }

        /// <summary>The rows of this driver's delivery queue, read back from the database.</summary>
        public static RstDelivery[] Queued()
        {
            using (var db = new DB())
                return db.Connection.Query<RstDelivery>("select * from RstDelivery where PROVIDER = ? order by CREATED", Provider).ToArray();
        }

        /// <summary>The server gives the order to another driver: it leaves this driver's list.</summary>
        public static void TakeAway(int orderId)
        {
            Push(new DataOrderBroadcastedToDriver { OrderId = orderId, DriverId = DriverId + 1, Stt = OrderStt.DriverToClient });
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 8000)
        {
            return Phone.WaitFor(condition, milliseconds);
        }
    }

    /// <summary>Server messages go through ProcessData to their processors and into SessionData.</summary>
    [Collection("App")]
    public class ProcessDataAppTests
    {
        public ProcessDataAppTests() { AppSession.Ensure(); }

        [Fact]
        public void OrderPushesAreMergedIntoTheOrderList()
        {
            const int orderId = 8101;
            AppSession.Push(new DataOrderBroadcastedToDriver { OrderId = orderId, Stt = OrderStt.Created });
            Assert.Contains(MelneRia.ConcurrenceUtils.Clone(SessionData.I.Orders), o => o.OrderId == orderId);

            // The same order taken by another driver leaves this driver's list.
            AppSession.TakeAway(orderId);
            Assert.DoesNotContain(MelneRia.ConcurrenceUtils.Clone(SessionData.I.Orders), o => o.OrderId == orderId);
        }

        [Fact]
        public void BalanceNoticeReachesTheMessageLogOnce()
        {
            var amount = new Random().Next(100000, 999999).ToString();
            var notice = new DataServerMessage
            {
                Type = ServerMessageTypes.DriverBalanceChange,
                Values = new System.Collections.Generic.Dictionary<ServerMessageValues, string> { { ServerMessageValues.BalanceChange, amount } }
            };
            var message = AppSession.Push(notice);
            Assert.Single(MelneRia.ConcurrenceUtils.Clone(SessionData.I.LogMessages), m => m.MSGTEXT.Contains(amount));

            // The server sends it again (no confirmation reached it): confirmed, not processed twice.
            SolvoTia.ProcessData.Processor(message);
            Assert.Single(MelneRia.ConcurrenceUtils.Clone(SessionData.I.LogMessages), m => m.MSGTEXT.Contains(amount));
        }
    }

    /// <summary>The delivery queues keep, read and delete their rows through SQLite.Net.</summary>
    [Collection("App")]
    public class StoreAppTests
    {
        public StoreAppTests() { AppSession.Ensure(); }

        [Fact]
        public void DeliveryQueueStoresReadsAndDeletesMessages()
        {
            // Every store made its table when the database was opened.
            using (var db = new DB())
                foreach (var table in new[] { "RstDelivery", "RstDelivered", "RstMessages", "RstChats", "RegistersStore", "TaximeterCalcStore" })
                    Assert.Equal(1, db.Connection.ExecuteScalar<int>("select count(*) from sqlite_master where type = 'table' and name = ?", table));

            var data = JsonConvert.SerializeObject(new DataOrderDriverCommand { Command = OrderDriverCommands.PutInCar, OrderId = 8201 });
            var message = DataTransportManager.CreateMessage(data, MessageClasses.Current);
            message.Command = Commands.ConfirmProceeded;
            ManageDeliveryQueue.Store(message);
            var row = Assert.Single(AppSession.Queued(), r => r.MSGID == message.MessageId.ToUpper());
            Assert.Equal(data, Encoding.UTF8.GetString(row.STOREDDATA));
            Assert.Equal((int)MessageClasses.Current, row.MSGCLASS);

            // The server's confirmation carries the id in its own letter case.
            ManageDeliveryQueue.Delete(message.MessageId.ToLower());
            Assert.DoesNotContain(AppSession.Queued(), r => r.MSGID == message.MessageId.ToUpper());

            // A received message is recorded once; the second delivery is recognised by its key.
            var received = DataTransportManager.CreateMessage("{}", MessageClasses.Mandatory);
            received.Command = Commands.ConfirmProceeded;
            Assert.True(ManageDeliveredQueue.Store(received));
            Assert.False(ManageDeliveredQueue.Store(received));
        }
    }

    /// <summary>The order and taximeter command screens open from their callers and send their commands.</summary>
    [Collection("App")]
    public class CommandScreenAppTests
    {
        public CommandScreenAppTests() { AppSession.Ensure(); }

        private static T FindView<T>(View view, Func<T, bool> match) where T : View
        {
            if (view is T t && match(t))
                return t;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                {
                    var found = FindView(group.GetChildAt(i), match);
                    if (found != null)
                        return found;
                }
            return null;
        }

        [Fact]
        public void OrderScreenSendsCarArrivedForTheCurrentOrder()
        {
            const int orderId = 8301;
            AppSession.Push(new DataOrderBroadcastedToDriver { OrderId = orderId, DriverId = AppSession.DriverId, Stt = OrderStt.DriverReady, From = new ObjectPointFrom { StreetName = "Main", House = "1" } });
            Assert.Equal(orderId, SessionData.I.CurrentOrder?.OrderId);

            // As the current-order card does on a tap.
            Assert.True(AppSession.WaitFor(() => Global.I.CurrentActivity != null), "no activity in front");
            AndroidHost.Invoke(() => (Global.I.CurrentActivity ?? AndroidHost.Top).StartActivityForResult(typeof(ActivityCommandsOrder), 0));
            Assert.True(AppSession.WaitFor(() => AndroidHost.Top is ActivityCommandsOrder && ActivityCommandsOrder.Running), "commands screen did not open");

            // The user taps the tile's icon.
            TapTile(Resource.String.DialogConfirmationCarArrived);

            // Offline, the step waits in the delivery queue for the link.
            Assert.True(AppSession.WaitFor(() => AppSession.Queued()
                .Select(r => JsonConvert.DeserializeObject<DataOrderDriverCommand>(Encoding.UTF8.GetString(r.STOREDDATA)))
                .Any(c => c.Command == OrderDriverCommands.PutCoordinates && c.OrderId == orderId)), "no car-arrived command queued");
            Assert.True(SessionData.I.CurrentOrder.CarArrivedSent);
            Assert.True(AppSession.WaitFor(() => !ActivityCommandsOrder.Running), "commands screen stayed open");
            AppSession.TakeAway(orderId);
        }

        [Fact]
        public void TaximeterScreenStartsAndPausesTheMeter()
        {
            const int orderId = 8401;
            AndroidHost.SetLocationProviderEnabled("gps", true);
            var tariff = new OrderCalculations.OrderTaximeterTariff { Name = "T1", Parameters = new OrderCalculations.OrderTaximeterTariffParameters { SelectableByDriver = true, PauseAllowed = true } };
            AppSession.Push(new DataParametersBroadcastedToDriver { Parameters = new DataDriverProviderParameters { UseTaximeter = true, TaximeterAllowPause = true, TaximeterParameters = new OrderCalculations.OrderTaximeterParameters { Tariffs = new System.Collections.Generic.Dictionary<int, OrderCalculations.OrderTaximeterTariff> { { 1, tariff } } } } });
            AppSession.Push(new DataDriverManageShiftsResult { Result = DriverManageShiftsResult.Ok, Operation = DriverManageShiftsOperations.GetState, Shift = new ManageDriverShifts.DriverShift { STT = DriverShiftStt.ExecutingOrder } });
            AppSession.Push(new DataOrderBroadcastedToDriver { OrderId = orderId, DriverId = AppSession.DriverId, Stt = OrderStt.ClientGotIn, UseTaximeter = true, From = new ObjectPointFrom { StreetName = "Main", House = "2" } });
            try
            {
                Assert.Equal(orderId, SessionData.I.CurrentOrder?.OrderId);
                Assert.True(TaximeterCalculate.Available, "taximeter not available: " + TaximeterCalculate.Availability);

                AndroidHost.Invoke(() => (Global.I.CurrentActivity ?? AndroidHost.Top).StartActivity(typeof(Taximeter.ActivityTaximeter)));
                Assert.True(AppSession.WaitFor(() => AndroidHost.Top is Taximeter.ActivityTaximeter), "taximeter screen did not open");

                OpenTaximeterCommands();

                // The start goes back to the taximeter screen, which asks for the tariff.
                TapTile(Resource.String.TaximeterBtnStart);
                Assert.True(AppSession.WaitFor(() => AndroidHost.Top is Taximeter.ActivityTaximeter && Screen.Describe(System.IO.TextWriter.Null).OfType<Android.Widget.TextView>().Any(t => t.Text == tariff.Name)), "no tariff choice" + Describe());
                var items = Screen.Describe(System.IO.TextWriter.Null).ToList();
                Screen.Tap(items.FindIndex(i => i is Android.Widget.TextView t && t.Text == tariff.Name) + 1);
                Assert.True(AppSession.WaitFor(() => TaximeterCalculate.State == TaximeterState.Running), "meter not started: " + TaximeterCalculate.State + Describe());
                Assert.True(AndroidHost.Top is Taximeter.ActivityTaximeter);

                // Pause (waiting for payment) from the commands screen acts on the meter itself.
                OpenTaximeterCommands();
                TapTile(Resource.String.TaximeterBtnPause);
                var choice = Global.ResourceGetString(Resource.String.TaximeterPauseMenuNonPaid);
                Assert.True(AppSession.WaitFor(() => Screen.Describe(System.IO.TextWriter.Null).OfType<Android.Widget.TextView>().Any(t => t.Text == choice)), "no pause menu" + Describe());
                items = Screen.Describe(System.IO.TextWriter.Null).ToList();
                Screen.Tap(items.FindIndex(i => i is Android.Widget.TextView t && t.Text == choice) + 1);
                Assert.True(AppSession.WaitFor(() => TaximeterCalculate.State == TaximeterState.Paused), "meter not paused: " + TaximeterCalculate.State + Describe());
            }
            finally
            {
                TaximeterCalculate.I.Interrupt();
                AppSession.TakeAway(orderId);
            }
        }

        /// <summary>The driver taps the order card of the taximeter screen.</summary>
        private static void OpenTaximeterCommands()
        {
            Assert.True(AppSession.WaitFor(() => AndroidHost.Top is Taximeter.ActivityTaximeter && !Taximeter.ActivityCommandsTaximeter.Running));
            var items = Screen.Describe(System.IO.TextWriter.Null).ToList();
            var card = FindView<UIOrderDetailView>(((UI.UIActivity)AndroidHost.Top).Container, v => true);
            Screen.Tap(items.IndexOf(card) + 1);
            Assert.True(AppSession.WaitFor(() => AndroidHost.Top is Taximeter.ActivityCommandsTaximeter && Taximeter.ActivityCommandsTaximeter.Running), "taximeter commands did not open");
        }

        /// <summary>The screen as the user sees it, for a failure message.</summary>
        private static string Describe()
        {
            var w = new System.IO.StringWriter();
            Screen.Describe(w);
            return "\n" + w;
        }

        private static void TapTile(int labelId)
        {
            var label = Global.ResourceGetString(labelId);
            var items = Screen.Describe(System.IO.TextWriter.Null).ToList();
            var tile = FindView<CommandButton>(((UI.UIActivity)AndroidHost.Top).Container, b => FindView<Android.Widget.TextView>(b, t => t.Text == label) != null);
            Assert.True(tile.IsActive);
            Screen.Tap(items.IndexOf(tile.GetChildAt(0)) + 1);
        }
    }
}
