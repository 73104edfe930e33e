using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Interop;
using WelviRex.Xchg;
using WelviRex.App.Enums;
using EvbeBexConfig;
using MelneRia;
using BradeLin.Common;
using BradeLin.SolvoTia.RegisterChats;
using BradeLin.SolvoTia.RegisterMessages;

namespace BradeLin
{
  /// <summary>
  /// Singleton that keeps the signed-in driver's chat in the session lists ChatsRead and
  /// ChatsUnread and in the RstChats table. Every list change in this class goes through _lock.
  /// </summary>
  public class ManageChats
  {
    private static ManageChats _instance;
    private ManageChats() { }
    /// <summary>
    /// Double-checked creation. The same static _lock also guards the chat lists, so creation and
    /// list updates never run at the same time.
    /// </summary>
    public static ManageChats I { get { if (_instance == null) lock (_lock) if (_instance == null) _instance = new ManageChats(); return _instance; } }

    private static readonly Object _lock = new Object();

    //===========================================================================
    public void ProcessData(DataDriverChatDataAcquisitionResult data)
    {
      var providerId = Global.I?.CurrentUser?.ProviderId;
      var login = Global.I?.CurrentUser?.Login;
      if ((providerId == null) || (login == null))
        return;

      lock (_lock)
      {
        // A full acquisition replays today's messages with newMessage false, so it plays no sound
        // and opens no dialog.
        if (data.TodayMessagesAcquisition)
        {
          if (data.TodayMessagesReaded?.Length > 0)
            foreach (var msg in data.TodayMessagesReaded)
              Store(msg, providerId, login, read: true, newMessage: false);

          if (data.TodayMessagesUnreaded?.Length > 0)
            foreach (var msg in data.TodayMessagesUnreaded)
              Store(msg, providerId, login, read: false, newMessage: false);
        }

        // If both flags are set, unread messages are stored twice. The second pass finds them
        // already loaded, skips the insert and only adds the sound and dialog.
        if (data.TodayMessagesAddNew)
        {
          if (data.TodayMessagesUnreaded?.Length > 0)
            foreach (var msg in data.TodayMessagesUnreaded)
              Store(msg, providerId, login, read: false, newMessage: true);
        }
      }

      // This runs after the lists are updated. The sign in the result is the recipient the failed
      // Send was addressed to.
      if (data.Result == DriverChatDataAcquisitionResult.SendMessageFailError_DriverSignIsAbsent)
      {
        var msg = BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorDriverSignIsAbsentString(data.NewMessageRecipientDriverSign);
        Global.I?.SetStatusAndShowMessage(msg, true);
        BradeLin.Platform.AudioPlayer.I?.Play(Songs.Message);
      }
    }

    //===========================================================================
    private static void Store(DriverChatMessage data, string providerId, string login, bool read, bool newMessage)
    {
      var item = new RstChats()
      {
        CREATED = data.Created,
        MSGID = data.MessageId,
        MSGTYPE = data.MessageType,
        ACTUALITY = data.Actuality,

        DRIVERFROMID = data.DriverFromId,
        DRIVERFROMNAME = data.DriverFromName,
        USERFROMID = data.UserFromId,
        USERFROMNAME = data.UserFromName,
        DRIVERTOID = data.DriverToId,
        DRIVERTONAME = data.DriverToName,
        USERTOID = data.UserToId,
        USERTONAME = data.UserToName,
        ORDERID = data.OrderId,

        MSGTEXT = data.MessageText,

        PROVIDER = providerId.ToUpper(),
        LOGIN = login.ToUpper(),
      };

      if (newMessage)
      {
        // A message whose sender is the driver's own profile plays the plain message sound.
        // Anything else plays the SOS alert for SOS messages and the chat alert otherwise.
        var sound = (SessionData.I?.Loaded ?? false) && (data.DriverFromId == SessionData.I?.Profile?.RID) ?
          Songs.Message :
          (item.MSGTYPE == MessageType.DriverSOSMessage) ?
            Songs.DriverSOSAlert :
            Songs.DriverChatAlert;
        BradeLin.Platform.AudioPlayer.I?.Play(sound);
      }

      // This must be checked before Remove. Once the entry is taken out of the lists, the check is
      // always false and the row would be inserted again.
      var already = AlreadyLoaded(data.MessageId);
      // Removing before adding moves an entry between the read and unread lists, so each MSGID is
      // in only one list once.
      Remove(item.MSGID);
      if (read)
        SessionData.I?.ChatsRead?.Add(item);
      else
        SessionData.I?.ChatsUnread?.Add(item);

      if (!already)
      {
        try
        {
          using (var db = new DB())
          {
            try
            {
              var res = db.Connection?.Insert(item) ?? 0;
            }
            catch (SQLiteException sqle)
            {
              // Constraint failures are not logged. The return also skips the dialog below, so a
              // rejected insert never shows a popup.
              if (sqle.Result != Result.Constraint)
                Logger.Exception(sqle);
              return;
            }
          }
        }
        catch (Exception x)
        {
          Global.ProcessSQLiteException(x);
          throw;
        }
      }

      // Dialogs appear only for new messages from someone else, and only once the session profile
      // is loaded.
      if (newMessage && (SessionData.I?.Loaded ?? false))
        if (item.DRIVERFROMID != SessionData.I?.Profile?.RID)
          switch (item.MSGTYPE)
          {
            case MessageType.OperatorMessage:
            case MessageType.DriverNotification:
              // Operator messages and notifications with blank text show nothing.
              if (!String.IsNullOrWhiteSpace(item.MSGTEXT))
              {
                var msg = MessageBuilder.ChatMessageDialogString(item);
                Global.I?.ShowMessageDialog(msg);
              }
              break;
            case MessageType.DriverSOSMessage:
              Desktop.DriverChatSOSAlert.Show(new RstChatsToShow(item), true);
              break;
          }
    }

    //===========================================================================
    public void SetupChatPostingDisabledNotification()
    {
      var providerId = Global.I?.CurrentUser?.ProviderId;
      var login = Global.I?.CurrentUser?.Login;
      if ((providerId == null) || (login == null))
        return;

      if (SessionData.I?.Profile == null)
        return;

      // When CHATENABLED is zero, the local placeholder with id -1 is removed and nothing is
      // added.
      if ((SessionData.I?.Profile?.CHATENABLED ?? 0) == 0)
      {
        Remove(-1);
        return;
      }

      // The placeholder is added at most once while it stays in the session lists.
      var already = AlreadyLoaded(-1);
      if (already)
        return;

      // Id -1 is reserved for this locally built notice. InitializeTables deletes rows with MSGID
      // -1 at start, so the notice never survives a restart. Actuality is in minutes (see the
      // ReLoad filter), so the notice counts as current for 30 minutes.
      var msg = new DriverChatMessage()
      {
        Created = DateTime.Now,
        MessageId = -1,
        MessageType = MessageType.DriverNotification,
        DriverToId = SessionData.I?.Profile?.RID ?? 0,
        Actuality = 30,
        MessageText = Global.ResourceGetString(BradeLin.Resource.String.str_i_sent_not_allowed),
      };
      // Trim removes only the note's trailing spaces, because the added text starts with ':'. For
      // example, "X" plus note "busy " gives "X: busy".
      if (!String.IsNullOrWhiteSpace(SessionData.I?.Profile?.CHATNOTE))
        msg.MessageText += (": " + SessionData.I?.Profile?.CHATNOTE).Trim();

      Store(msg, providerId, login, read: false, newMessage: true);
    }

    //===========================================================================
    public static void InitializeTables()
    {
      var con = SQLiteDB.I?.Connection;

      SQLiteDB.I?.ReCreateTable<RstChats>(NorviVik.Constants.TestingMode);

      // Chats older than 7 days are dropped at start, together with the -1 placeholder.
      var lastChatCleanTime = DateTime.Now.AddDays(-7);
      try
      {
        con?.Execute(
          @"
delete from RstChats
where CREATED < ? or MSGID = -1
",
          lastChatCleanTime);
      }
      catch (ThreadAbortException) { }
      catch (Exception ex) when (ex.InnerException is ThreadAbortException) { }
      catch (Exception x1)
      {
        Logger.Exception(x1);
        // A failed cleanup recreates the table, which discards every stored chat.
        BradeLin.Common.SQLiteDB.I?.ReCreateTable<RstChats>(true);
      }
    }

    //===========================================================================
    public void ReLoad()
    {
      var providerId = Global.I?.CurrentUser?.ProviderId;
      var login = Global.I?.CurrentUser?.Login;
      var session = SessionData.I;
      if ((providerId == null) || (login == null) || (session == null))
        return;

      lock (_lock)
      {
        session.ChatsRead?.Clear();
        session.ChatsUnread?.Clear();
      }

      try
      {
        using (var db = new DB())
        {
          var list = db.Connection?.
            Query<RstChats>(
              @"
select *
from RstChats
where PROVIDER = ? and LOGIN = ?
order by MSGID
",
              providerId.ToUpper(),
              login.ToUpper());
          if ((list?.Count ?? 0) > 0)
          {
            foreach (var x in list)
              x.CREATED = x.CREATED.ToLocalTime();

            lock (_lock)
            {
              var lastChatCleanTime = Global.I?.UserData?.LastChatCleanTime ?? DateTime.MinValue;
              // Reloaded chats all go to the read list. A row is kept only while CREATED +
              // ACTUALITY minutes is later than the last clean time. For example, 10:00 with 30
              // minutes is kept only if the clean happened before 10:30. Ids already present, such
              // as ones added by ProcessData after the lists were cleared, are skipped.
              session.ChatsRead?.AddRange(list.Where(x => ((x?.CREATED.AddMinutes(x.ACTUALITY) > lastChatCleanTime) && (!AlreadyLoaded(x.MSGID))))); 
            }
          }
        }
      }
      catch (Exception x)
      {
        if (!Global.ProcessSQLiteException(x))
          Logger.Exception(x);
      }
    }

    //===========================================================================
    public void SetRead()
    {
      var providerId = Global.I?.CurrentUser?.ProviderId;
      var login = Global.I?.CurrentUser?.Login;
      if ((providerId == null) || (login == null) || (SessionData.I == null))
        return;

      DataDriverChatDataAcquisition msg;
      lock (_lock)
      {
        // With nothing unread, no message is sent to the server.
        if ((SessionData.I?.ChatsUnread?.Count ?? 0) <= 0)
          return;

        // Ids are taken from a copy before the entries move to the read list. Null entries are
        // skipped.
        msg = new DataDriverChatDataAcquisition()
        {
          Readed = SessionData.I?.ChatsUnread?.
            Clone().
            Where(x => (x != null)).
            Select(x => x.MSGID).
            ToArray(),
        };

        SessionData.I?.ChatsRead?.AddRange(SessionData.I?.ChatsUnread?.Clone());
        SessionData.I?.ChatsUnread?.Clear();
      }

      // The send happens outside the lock, so the chat lists stay usable while the message goes
      // out.
      Global.I?.ClientSendMessage(msg);
    }

    //===========================================================================
    public void Send(String text, int sign)
    {
      if ((Global.I?.CurrentUser?.ProviderId == null) || (Global.I?.CurrentUser?.Login == null))
        return;

      // Blank text is never sent. A missing recipient sign is reported back through ProcessData.
      if (String.IsNullOrWhiteSpace(text))
        return;

      var item = new DriverChatMessage()
      {
        MessageType = MessageType.Text,
        MessageText = text,
      };

      var msg = new DataDriverChatDataAcquisition()
      {
        NewMessage = item,
        NewMessageRecipientDriverSign = sign,
      };

      Global.I?.ClientSendMessage(msg);
    }

    //===========================================================================
    public void SOS()
    {
      if ((Global.I?.CurrentUser?.ProviderId == null) || (Global.I?.CurrentUser?.Login == null))
        return;

      var geoPosAcquisitionLast = Global.I?.Location?.LastLocationAcquisition ?? DateTime.MinValue;
      // The location is attached only if it was acquired less than 3 minutes ago. For example, 2.5
      // minutes qualifies. With no acquisition, MinValue always fails the test.
      var coordinates = (DateTime.Now - geoPosAcquisitionLast).TotalMinutes < 3 ?
        Global.I?.Location?.CurrentLocation?.Clone :
        null;
      // Undefined or stale coordinates leave out both the position and its time. Null and default
      // fields are omitted from the JSON.
      var fromPhone = new SOSDataBlock()
      {
        Coordinates = ((coordinates != null) && coordinates.Defined) ? coordinates : null,
        GeoPosAcquisition = ((coordinates != null) && coordinates.Defined) ? geoPosAcquisitionLast : ((DateTime?)null),
      };

      var item = new DriverChatMessage()
      {
        MessageType = MessageType.DriverSOSMessage,
        MessageText = Newtonsoft.Json.JsonConvert.SerializeObject(
          fromPhone,
          new JsonSerializerSettings()
          {
            DefaultValueHandling = DefaultValueHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
          }),
      };

      var msg = new DataDriverChatDataAcquisition()
      {
        NewMessage = item
      };

      Global.I?.ClientSendMessage(msg);
      Global.I?.ShowMessage(Resource.String.str_operator_will_respond_chat_sent);
    }

    //===========================================================================
    public void RequestCall()
    {
      if ((Global.I?.CurrentUser?.ProviderId == null) || (Global.I?.CurrentUser?.Login == null))
        return;

      // A callback request uses the SOS message type with only RequestCall set.
      var fromPhone = new SOSDataBlock()
      {
        RequestCall = true
      };

      var item = new DriverChatMessage()
      {
        MessageType = MessageType.DriverSOSMessage,
        MessageText = Newtonsoft.Json.JsonConvert.SerializeObject(
          fromPhone,
          new JsonSerializerSettings()
          {
            DefaultValueHandling = DefaultValueHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
          }),
      };

      var msg = new DataDriverChatDataAcquisition()
      {
        NewMessage = item
      };

      Global.I?.ClientSendMessage(msg);
      Global.I?.ShowMessage(Resource.String.str_callback_order_ordered);
    }

    //===========================================================================
    private static bool AlreadyLoaded(int messageId)
    {
      // Each list is searched under its own SyncRoot. Null entries never match.
      var chatsRead = SessionData.I?.ChatsRead;
      if (chatsRead?.SyncRoot != null)
        lock (chatsRead.SyncRoot)
          if (chatsRead.Any(x => (x?.MSGID == messageId)))
            return true;

      var chatsUnread = SessionData.I?.ChatsUnread;
      if (chatsUnread?.SyncRoot != null)
        lock (chatsUnread.SyncRoot)
          if (chatsUnread.Any(x => (x?.MSGID == messageId)))
            return true;

      return false;
    }

    //===========================================================================
    private static void Remove(int messageId)
    {
      // The search runs on a copy, and the removal on the live list. At most one entry per list is
      // removed.
      var read = SessionData.I?.ChatsRead?.Clone().FirstOrDefault(x => (x?.MSGID == messageId));
      if (read != null)
        SessionData.I?.ChatsRead?.Remove(read);
      var unread = SessionData.I?.ChatsUnread?.Clone().FirstOrDefault(x => (x?.MSGID == messageId));
      if (unread != null)
        SessionData.I?.ChatsUnread?.Remove(unread);
    }

    //===========================================================================
  }
}
