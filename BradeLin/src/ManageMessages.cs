using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Interop;
using BradeLin.Common;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using MelneRia;
using EvbeBexConfig;
using NorviVik;
using BradeLin.SolvoTia.RegisterMessages;

namespace BradeLin
{
  /// <summary>
  /// Keeps the status message log for the signed-in driver in session LogMessages and the
  /// RstMessages table.
  /// </summary>
  public class ManageMessages
  {
    public ManageMessages() { }
    public static readonly ManageMessages I = new ManageMessages();

    private RstMessages _lastMessage = null;
    private readonly object _lock = new object();

    public enum Direction { Input = 1, Output = -1 };

    //===========================================================================
    public void StoreInput(int msgResource, string cmd, bool sound = true)
    {
      // Enum.Parse throws for a cmd that is not a Tags name. Matching is case-sensitive, and
      // numeric strings are accepted.
      Store(Global.ResourceGetString(msgResource), Direction.Input, (Tags)System.Enum.Parse(typeof(Tags), cmd), sound);
    }

    public void StoreInput(string msgText, string cmd, bool sound = true)
    {
      Store(msgText, Direction.Input, (Tags)System.Enum.Parse(typeof(Tags), cmd), sound);
    }

    public void StoreOutput(int msgResource, string cmd, bool sound = true)
    {
      Store(Global.ResourceGetString(msgResource), Direction.Output, (Tags)System.Enum.Parse(typeof(Tags), cmd), sound);
    }

    public void StoreOutput(string msgText, string cmd, bool sound = true)
    {
      Store(msgText, Direction.Output, (Tags)System.Enum.Parse(typeof(Tags), cmd), sound);
    }

    public void Store(string msgText, Direction direction, Tags cmd, bool sound = true)
    {
      var providerId = Global.I?.CurrentUser?.ProviderId;
      var login = Global.I?.CurrentUser?.Login;
      if ((providerId == null) || (login == null))
        return;

      var message = new RstMessages()
      {
        CREATED = System.DateTime.Now,
        DIRECTION = direction,
        GROUP = MessageGroup(direction, cmd),
        MSGCOMMAND = cmd,
        MSGID = System.Guid.NewGuid().ToString(),
        MSGTEXT = msgText,

        PROVIDER = providerId.ToUpper(),
        LOGIN = login.ToUpper(),
      };

      // The sound plays before the duplicate check, so a suppressed repeat still sounds.
      if (sound)
        BradeLin.Platform.AudioPlayer.I?.Play((message.GROUP == MessageGroups.ImportantMessage) ? Songs.Notification : Songs.Message);

      // Only the last stored message is compared. A, A stores one copy, while A, B, A stores all
      // three.
      if (this.CheckDuplicated(message))
        return;

      // The message is added to the session before the insert. If the insert fails, it stays in
      // memory, but _lastMessage is not updated, so a repeat is not suppressed.
      SessionData.I?.LogMessages?.Add(message);

      try 
      {
        using (var db = new DB()) 
        {
          try 
          {
            var res = db.Connection?.Insert(message) ?? 0;
            if (res <= 0)
              return;
          }
          catch (SQLiteException sqle)
          {
            if (sqle.Result != Result.Constraint)
              Logger.Exception(sqle);
            return;
          }
        }
      }
      catch (System.Exception x) 
      {
        Global.ProcessSQLiteException(x);
        throw;
      }
      
      // This is set only after a successful insert.
      lock (_lock)
        _lastMessage = message;
    }

    private MessageGroups MessageGroup(Direction direction, WelviRex.Xchg.Tags cmd)
    {
      switch (direction)
      {
        // Output messages always belong to the output group, whatever the command.
        case Direction.Output:
          return MessageGroups.OutputMessage;
      }

      switch (cmd)
      {
        case Tags.DriverMessageNothingFound:
        case Tags.DriverMessageNotAllowed:
        case Tags.DriverMessageProcessingError:
        case Tags.DriverMessageException:
        case Tags.DriverMessageFAIL:
        case Tags.DriverMessageTariffNotFound:
        case Tags.DriverMessageTariffMismatch:
          return MessageGroups.ImportantMessage;
      }

      return MessageGroups.TrivialMessage;
    }
    //===========================================================================
    public static void InitializeTables()
    {
      var con = SQLiteDB.I?.Connection;

      SQLiteDB.I?.ReCreateTable<RstMessages>(NorviVik.Constants.TestingMode);

      try
      {
        // Messages older than 3 days are dropped at start.
        var lastMessagesCleanTime = System.DateTime.Now.AddDays(-3);
        con?.Execute(
          @"
delete from RstMessages
where CREATED < ?
",
          lastMessagesCleanTime);
      }
      catch (ThreadAbortException) { }
      catch (Exception ex) when (ex.InnerException is ThreadAbortException) { }
      catch (Exception x1)
      {
        Logger.Exception(x1);
        // A failed cleanup recreates the table and discards all stored messages.
        BradeLin.Common.SQLiteDB.I?.ReCreateTable<RstMessages>(true);
      }
    }

    //===========================================================================
    public void ReLoad()
    {
      var providerId = Global.I?.CurrentUser?.ProviderId;
      var login = Global.I?.CurrentUser?.Login;
      var session = SessionData.I;
      if ((providerId == null) || (login == null) || (session == null))
      {
        // The reset happens without the lock, on the signed-out path.
        this._lastMessage = null;
        return;
      }

      lock (this._lock)
        session.LogMessages?.Clear();

      try
      {
        using (var db = new DB())
        {
          var list = db.Connection?.
            Query<RstMessages>(
              @"
select *
from RstMessages
where PROVIDER = ? and LOGIN = ?
order by CREATED
",
              providerId.ToUpper(),
              login.ToUpper());
          if ((list?.Count ?? 0) > 0)
          {
            foreach (var x in list)
              x.CREATED = x.CREATED.ToLocalTime();

            lock (this._lock)
            {
              session.LogMessages?.AddRange(list);
              // Rows are ordered by CREATED, so the newest becomes _lastMessage. Duplicate
              // suppression therefore continues after a reload.
              this._lastMessage = session.LogMessages?.Clone().LastOrDefault();
            }
          }
        }
      }
      catch (System.Exception x)
      {
        if (!Global.ProcessSQLiteException(x))
          Logger.Exception(x);
      }
    }

    //===========================================================================
    public void Clear()
    {
      if ((Global.I?.CurrentUser?.ProviderId == null) || (Global.I?.CurrentUser?.Login == null))
        return;

      using (var db = new DB())
      {
        // Dropping the table removes the messages of every provider and login, not only the
        // current user's.
        db.Connection?.DropTable<RstMessages>();
        db.Connection?.CreateTable<RstMessages>();
      }

      lock (this._lock)
      {
        SessionData.I?.LogMessages?.Clear();
        this._lastMessage = null;
      }
    }

    //===========================================================================
    private bool CheckDuplicated(RstMessages message)
    {
      lock (_lock)
      {
        if ((this._lastMessage == null) || (message == null))
          return false;

        // CREATED and MSGID are ignored. Everything else must match for a message to count as a
        // repeat.
        return (
          (this._lastMessage.PROVIDER == message.PROVIDER) &&
          (this._lastMessage.LOGIN == message.LOGIN) &&
          (this._lastMessage.GROUP == message.GROUP) &&
          (this._lastMessage.MSGCOMMAND == message.MSGCOMMAND) &&
          (this._lastMessage.DIRECTION == message.DIRECTION) &&
          (this._lastMessage.MSGTEXT == message.MSGTEXT)
        );
      }
    }
    //===========================================================================
  }
}
