using System;
using System.Linq;
using System.Threading;
using Android.StandIn;
using BradeLin.Desktop;
using BradeLin.UI;
using Xunit;

namespace BradeLin.Tests
{
    [CollectionDefinition("Jobs 1 enums", DisableParallelization = true)]
    public class EnumJobsCollection
    {
    }

    /// <summary>The pages whose colour tables are keyed by message group, chat type and pay type open with entries.</summary>
    [Collection("Jobs 1 enums")]
    public class EnumJobTests
    {
        /// <summary>
        /// Turns the desktop pager back to the status page, where the other tests expect to start.
        /// </summary>
        private static void BackToStatusPage()
        {
            Phone.Pager(Phone.Text(Resource.String.desk_Title));
        }

        [Fact]
        public void MessagesPageShowsTheLog()
        {
            Phone.Desktop();
            // The tag is the first 8 hex digits of a new GUID in "N" form.
            var details = "log " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Phone.Dispatcher("message " + Phone.Driver()["Login"] + " 0 " + details);
            // The session log is searched on a copy made by ConcurrenceUtils.Clone rather than on
            // the live list.
            Assert.True(Phone.WaitFor(() => MelneRia.ConcurrenceUtils.Clone(Common.SessionData.I.LogMessages).Any(m => m.MSGTEXT.Contains(details))), "no log entry");

            Phone.Pager(Phone.Text(Resource.String.Tab_Messages));
            Phone.WaitForText(details);
            Assert.Contains("MessageListItem", Phone.Describe().Text);
            BackToStatusPage();
        }

        [Fact]
        public void ChatPageShowsTheDispatchersLineAndTheDriversOwn()
        {
            Phone.Desktop();
            var line = "dispatch " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Phone.Dispatcher("chat " + Phone.Driver()["Login"] + " " + line);
            // The dispatcher's line also opens a dialog over the desktop.
            Phone.WaitForText(line);
            Phone.Desktop();

            Phone.Pager(Phone.Text(Resource.String.title_Chat));
            Phone.WaitForText(line);
            var own = "own " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Phone.Type<UIMultiLineEditBox>(own);
            Phone.Tap(Phone.Text(Resource.String.const_struct_name_send));
            Phone.WaitForText(own);
            var chat = Phone.Describe().Text;
            // Both texts must appear as UITextView labels: the dispatcher's line and the one the
            // driver sent.
            Assert.Equal(2, new[] { line, own }.Count(t => chat.Contains("UITextView \"" + t + "\"")));
            Assert.Contains("ChatListItem", chat);
            BackToStatusPage();
        }

        [Fact]
        public void SettingsOpensEveryPage()
        {
            Phone.Desktop();
            // Settings is reached here through the commands menu and the command button's id, not
            // through Phone.Command.
            Phone.Tap(Phone.Text(Resource.String.desk_CommandsMenu));
            Phone.Tap("button_command_settings");
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivitySettings), "no settings: " + Phone.Describe().Text);

            // The messages page: a row for each message group and pay type, each with its colour.
            Phone.Pager(Phone.Text(Resource.String.settings_messages_title));
            var page = Phone.Describe().Text;
            // Three message-group rows and two pay-type rows must all be on the messages page.
            foreach (var row in new[] { Resource.String.title_settings_log_message_from_driver, Resource.String.title_settings_log_message_information, Resource.String.title_settings_log_message_important, Resource.String.title_paytype_bankcard, Resource.String.title_paytype_noncash })
                Assert.Contains(Phone.Text(row), page);
            Phone.Pager(Phone.Text(Resource.String.stringAbout));

            Phone.Desktop();
        }
    }
}
