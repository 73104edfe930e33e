/*
 * Keeps a thread-safe list of RstMessages capped at 100, removing the oldest entry (index 0)
 * first.
 */
using System;
using System.Collections.Generic;
using BradeLin.SolvoTia.RegisterMessages;

namespace BradeLin.Common
{
  public class MessagesList : SynchronizedCollection<RstMessages>
  {
    public void Add(RstMessages item)
    {
      lock (SyncRoot)
      {
        // Trimming runs before the append, so Add can leave 101 items, while AddRange trims again
        // afterwards and ends at 100 or fewer.
        Normalize();
        base.Add(item);
      }
    }

    public void AddRange(IEnumerable<RstMessages> collection)
    {
      lock (SyncRoot)
      {
        Normalize();
        if (collection != null)
        foreach (var i in collection)
          base.Add(i);
        Normalize();
      }
    }

    public void Normalize()
    {
      while (Count > 100)
        try { RemoveAt(0); } catch (ArgumentOutOfRangeException) { break; }
    }
  }
}
