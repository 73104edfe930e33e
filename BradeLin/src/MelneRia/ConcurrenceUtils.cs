/*
 * Takes a list snapshot of a SynchronizedCollection while holding its SyncRoot, so iterating the
 * copy needs no lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelneRia
{
    public static class ConcurrenceUtils
    {
        public static List<T> Clone<T>(this SynchronizedCollection<T> collection)
        {
            lock (collection.SyncRoot)
                return collection.ToList();
        }
    }
}
