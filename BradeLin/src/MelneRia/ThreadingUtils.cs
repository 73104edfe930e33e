/*
 * Runs several IThreadRunner jobs in parallel on the thread pool and blocks until all of them
 * finish or the timeout passes. It then rethrows the first captured exception in list order.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace MelneRia
{
    public static class ThreadingUtils
    {
        public static void RunAndWait(IList<IThreadRunner> runners, int millisecondsTimeout = -1)
        {
            if (runners == null)
                throw new ArgumentNullException(nameof(runners));
            // An empty list throws as well.
            if (runners.Count <= 0)
                throw new ArgumentException(nameof(runners));

            AutoResetEvent signal = new AutoResetEvent(false);
            int runnersCount = runners.Count;
            ThreadInfo[] threadInfos = new ThreadInfo[runners.Count];
            for (int i = 0; i < runners.Count; i++)
            {
                threadInfos[i] = new ThreadInfo { Runner = runners[i] };
                ThreadPool.QueueUserWorkItem(state =>
                {
                    ThreadInfo threadInfo = (ThreadInfo)state;
                    try
                    {
                        threadInfo.Runner?.Run();
                    }
                    catch (Exception exception)
                    {
                        threadInfo.Exception = exception;
                    }
                    finally
                    {
                        // Each job decrements the shared count whether it succeeded or threw, and
                        // the last one to finish wakes the waiter.
                        if (Interlocked.Decrement(ref runnersCount) <= 0)
                            signal.Set();
                    }
                },
                threadInfos[i]);
            }

            // The default of -1 waits without limit. The result is ignored, so after a timeout the
            // method goes on while jobs may still be running, and exceptions those jobs raise
            // later are not seen.
            signal.WaitOne(millisecondsTimeout);

            for (int i = 0; i < runners.Count; i++)
                if (threadInfos[i].Exception != null)
                    throw threadInfos[i].Exception;
        }

        private class ThreadInfo
        {
            public Exception Exception;

            public IThreadRunner Runner;
        }
    }
}
