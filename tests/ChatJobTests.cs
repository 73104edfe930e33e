using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;
using BradeLin.UI;
using Newtonsoft.Json;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using Xunit;

namespace BradeLin.Tests
{
    [CollectionDefinition("Jobs 5 chat", DisableParallelization = true)]
    public class ChatJobsCollection
    {
    }

    /// <summary>Chat, SOS, the message log, the order archive and income, as driver1 on the phone (driver2 on a socket of his own).</summary>
    [Collection("Jobs 5 chat")]
    public class ChatJobTests
    {
        private static string Quoted(int id) { return "\"" + Phone.Text(id) + "\""; }

        /// <summary>Commands, the Orders tile (its icon, the item before its label), then the entry of its menu.</summary>
        private static void OrdersMenu(int entry)
        {
            Phone.Command(Resource.String.CDOrders);
            Phone.Tap(Quoted(entry));
            Phone.Tap(Quoted(Resource.String.MENU_LBL_ARCHIVE_ORDERS_PERIOD_1D));
        }

        private static int Total(string screen, int label)
        {
            var m = Regex.Match(screen, Regex.Escape(Phone.Text(label)) + @":?""\s*\[\d+\] UILabelValue ""(\d+)""");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        private static int Sign(int driver)
        {
            return (int)Phone.Driver(driver)["Profile"]["DRVSIGN"];
        }

        [Fact]
        public void ChatLineToAllReachesAnotherDriverAndHisAnswerComesBack()
        {
            Phone.Desktop();
            using (var olena = new OtherDriver(1))
            {
                Phone.Page(ActivityDesktop.PageNumbers.Chat);
                var line = "to all " + Guid.NewGuid().ToString("N").Substring(0, 8);
                Phone.Type<UINumberEditBox>("");
                Phone.Type<UIMultiLineEditBox>(line);
                Phone.Tap(Quoted(Resource.String.const_struct_name_send));
                olena.WaitFor<DataDriverChatDataAcquisitionResult>(r => r.TodayMessagesUnreaded?.Any(m => m.MessageText == line) ?? false);
                // Addressed to everyone, as the app shows it.
                Phone.WaitForText("\"" + Phone.Text(Resource.String.const_struct_value_All_) + " (");

                var answer = "answer " + Guid.NewGuid().ToString("N").Substring(0, 8);
                olena.Send(new DataDriverChatDataAcquisition { NewMessage = new DriverChatMessage { MessageType = MessageType.Text, MessageText = answer }, NewMessageRecipientDriverSign = Sign(0) });
                Phone.WaitForText(answer);
            }
            Phone.Page(ActivityDesktop.PageNumbers.Status);
        }

        [Fact]
        public void SosReachesAnotherDriverAndHisOpensTheAlert()
        {
            Phone.Desktop();
            Phone.OnShift();
            using (var olena = new OtherDriver(1))
            {
                // Two taps on the tile: the SOS reaches the other driver online.
                Phone.Tap(Quoted(Resource.String.desk_CommandsMenu));
                Phone.WaitFor(() => AndroidHost.Top is Desktop.ActivityCommandsStatus);
                Phone.Tap("button_command_sos");
                Phone.Tap("button_command_sos");
                olena.WaitFor<DataDriverChatDataAcquisitionResult>(r => r.TodayMessagesUnreaded?.Any(m => m.MessageType == MessageType.SOS && m.DriverFromId == (int)Phone.Driver()["Profile"]["RID"]) ?? false);

                // Hers opens the alert; a long press on it in the chat opens it again.
                var text = "sos " + Guid.NewGuid().ToString("N").Substring(0, 8);
                Phone.Desktop();
                olena.Send(new DataDriverChatDataAcquisition { NewMessage = new DriverChatMessage { MessageType = MessageType.SOS, MessageText = JsonConvert.SerializeObject(new SOSDataBlock { MessageText = text, Coordinates = new WelviRex.Point(50.45, 30.52) }) } });
                Phone.WaitForText("popup: DriverChatSOSAlert");
                Phone.Desktop();
                Phone.Page(ActivityDesktop.PageNumbers.Chat);
                Phone.Hold(text);
                Phone.WaitForText("popup: DriverChatSOSAlert");
            }
            Phone.Desktop();
            Phone.Page(ActivityDesktop.PageNumbers.Status);
        }

        [Fact]
        public void MessageLogReadsTheBalanceChangeAndDeletesAll()
        {
            Phone.Desktop();
            var details = "bonus " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Phone.Dispatcher("message " + Phone.Driver()["Login"] + " 500 " + details);
            Phone.Page(ActivityDesktop.PageNumbers.Messages);
            Phone.WaitForText("\"" + Phone.Text(Resource.String.driverOrderResultBalanceChange) + " 5.00 " + Common.ServiceSettings.I.CurrencyCode + ", " + details + "\"");

            // A message that comes while the page is shown renews its list; a long press there opens the page's menu too.
            var later = "later " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Phone.Dispatcher("message " + Phone.Driver()["Login"] + " 100 " + later);
            Phone.Hold(later);
            Phone.WaitForText(Quoted(Resource.String.MessagesMenu_DeleteAllItems));
            AndroidHost.Back();
            Assert.True(Phone.WaitFor(() => AndroidHost.Popups.Count == 0), Phone.Describe().Text);

            // The page's menu: delete all, confirmed.
            Phone.Tap("MessageListItem");
            Phone.Tap(Quoted(Resource.String.MessagesMenu_DeleteAllItems));
            Phone.Tap(Quoted(Resource.String.generic_yes));
            Phone.WaitForText(Quoted(Resource.String.noItems));
            Phone.Page(ActivityDesktop.PageNumbers.Status);
        }

        [Fact]
        public void ArchiveCountsTheCancelledOrderAndKeepsTheClientRelation()
        {
            Phone.Desktop();
            Phone.OnShift();
            OrdersMenu(Resource.String.my_orders);
            var unsuccessful = Total(Phone.WaitForText("\"901\""), Resource.String.LBL_ORDERS_TOTAL_UNSUCCESSFUL);

            // The dispatcher gives driver1 an order and cancels it: it is archived as unsuccessful.
            Phone.Desktop();
            var id = Regex.Match(Phone.Dispatcher("new 50.4476 30.5226 9000 Khreshchatyk 5"), @"order (\d+)").Groups[1].Value;
            Phone.Dispatcher("assign " + id + " driver1");
            Phone.WaitForText("popup: OrderAssignmentConfirmDialog");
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
            Phone.Tap("\"Order commission\"");
            Phone.WaitForText("\"105.00 " + Common.ServiceSettings.I.CurrencyCode + "\"");
            AndroidHost.Back();
            Phone.Tap("\"Shift fee\"");
            Phone.WaitForText(Phone.Text(Resource.String.CalcsDetails_ShiftStartDt));
            Phone.Desktop();
        }
    }
}
