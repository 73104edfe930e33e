using System;
using System.IO;
using Android.StandIn;

namespace BradeLin.Tests
{
    /// <summary>Starts the app once per test run on the Android stand-in, as stubs/Host does.</summary>
    public static class AppHost
    {
        private static readonly object Sync = new object();
        private static bool _started;

        public static void EnsureStarted()
        {
            lock (Sync)
            {
                if (_started)
                    return;
                var home = Path.Combine(Path.GetTempPath(), "bradelin-tests-" + Environment.ProcessId);
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("HOME", home);
                AndroidHost.Start(typeof(BradeLin.Resource).Assembly);
                _started = true;
            }
        }
    }
}
