/*
 * Holds session orders capped near 300 and remembers ids the user removed, so Add rejects those
 * orders while they stay cancelled with substatus 1006. Actualize requests info for stale orders,
 * and PreorderNotification shows a dialog for the driver's upcoming preorders on a pool thread.
 * Both of these and Clear serialize on lock(this).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using EvbeBexConfig;
using NorviVik;
using MelneRia;

namespace BradeLin.Common
{
  public class OrdersList : SynchronizedCollection<DataOrder>
  {
    private readonly SynchronizedCollection<int> _removed = new SynchronizedCollection<int>();

    public bool Add(DataOrder item)
    {
      if (IsRemoved(item))
        return false;
      base.Add(item);
      // Trims only when Count is a multiple of ten, so a Count of 310 triggers Normalize but 311
      // does not.
      if (Count % 10 == 0)
        Normalize();
      return true;
    }

    public bool Remove(DataOrder item, bool byUser = false)
    {
      if (SessionData.I == null)
        return false;
      // Runs before base.Remove, so the captured id is cleared even when the item is not in the
      // list.
      if (item.OrderId == SessionData.I.CapturedOrderId)
        SessionData.I.CapturedOrderId = 0;
      if (base.Remove(item))
      {
        if (byUser)
        {
          _removed.Add(item.OrderId);
          if (_removed.Count % 10 == 0)
            NormalizeRemoved();
        }
        return true;
      }

      return false;
    }

    public bool IsRemoved(DataOrder item)
    {
      // Any order not in this state leaves the removed set, so it can be added again later.
      if (item.Stt != OrderStt.Cancelled || item.SubStt != (OrderSubStt)1006)
      {
        _removed.Remove(item.OrderId);
        return false;
      }

      lock (_removed.SyncRoot)
        return _removed.Any(x => x == item.OrderId);
    }

    private void Normalize()
    {
      if (SessionData.I == null)
        return;
      var delta = Count - 300;
      if (delta > 0)
      {
        // Before loading, the oldest entries go; afterwards only other drivers' orders are
        // dropped, at most delta of them, so Count may stay above 300.
        if (!(SessionData.I?.Loaded ?? false))
        {
          while (Count > 300)
            try { RemoveAt(0); } catch (ArgumentOutOfRangeException) { return; }
        }
        else
        {
          var driverId = SessionData.I?.Profile?.RID;
          foreach (var o in this.Clone().Where(x => x.DriverId != driverId).Take(delta))
            Remove(o);
        }
      }
    }

    private void NormalizeRemoved()
    {
      while (_removed.Count > 300)
        try { _removed.RemoveAt(0); } catch (ArgumentOutOfRangeException) { break; }
    }

    public void Actualize(bool afterLogin = false)
    {
      lock (this)
      {
        List<DataOrder> orders;
        lock (SyncRoot)
          orders = this.Where(x => afterLogin || (DateTime.Now - x.LastUpdated).TotalMilliseconds >= 300000d).ToList();
        foreach (var order in orders)
        {
          if (Global.I == null)
            return;
          var info = new DataOrderInfoAcquisition { Archived = false, Lang = NorviVik.Platform.Language, OrderId = order.OrderId };
          Global.I?.ClientSendMessage(info, MessageClasses.Direct);
          order.LastUpdated = DateTime.Now;
        }
      }
    }

    public void PreorderNotification()
    {
      // A zero or negative notification interval disables this; for example, 30 plus a start
      // interval of 15 selects preorders planned less than 45 minutes ahead.
      var interval = ServiceSettings.I?.PreorderNotificationInterval ?? 0;
      if (interval <= 0) return;
      interval += ServiceSettings.I?.PreorderStartInterval ?? 0;
      ThreadPool.QueueUserWorkItem(o =>
      {
        lock (this)
        {
          List<DataOrder> orders;
          lock (SyncRoot)
            orders = this.Where(x => x.Preorder && !x.PreorderNotified && x.Stt == OrderStt.New && x.DriverId == SessionData.I?.Profile?.RID && x.PlannedBegin.HasValue && (x.PlannedBegin.Value - DateTime.Now).TotalMinutes < interval).ToList();
          if (orders.Count <= 0) return;
          var r = MessageBuilder.PreorderNotificationString(orders);
          // Flags are set before the dialog, so each preorder is reported once even if the built
          // string is blank.
          orders.ForEach(x => x.PreorderNotified = true);
          if (!string.IsNullOrWhiteSpace(r))
            Global.I?.ShowMessageDialog(r, Songs.NewOrder);
        }
      });
    }

    public new void Clear()
    {
      lock (this)
      {
        base.Clear();
        _removed.Clear();
      }
    }
  }
}
