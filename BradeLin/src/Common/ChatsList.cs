/*
 * Keeps a thread-safe list of RstChats capped at 300, removing the oldest entry (index 0) first.
 */
using System;
using System.Collections.Generic;
using BradeLin.SolvoTia.RegisterChats;

namespace BradeLin.Common
{
  public class ChatsList : SynchronizedCollection<RstChats>
  {
    public void Add(RstChats item)
    {
      lock (SyncRoot)
      {
        // Trimming runs before the append, so Add can leave 301 items, while AddRange trims again
        // afterwards and ends at 300 or fewer.
        Normalize();
        base.Add(item);
      }
    }

    public void AddRange(IEnumerable<RstChats> collection)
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
      while (Count > 300)
        try { RemoveAt(0); } catch (ArgumentOutOfRangeException) { break; }
    }
  }
}
