extern alias ServersA;

using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Android.StandIn;

namespace BradeLin.Tests
{
    /// <summary>Starts the stand-in servers and then the app once per test run on the Android stand-in, as the README's start commands do.</summary>
    public static class AppHost
    {
        private static readonly object Sync = new object();
        private static bool _started;

        /// <summary>Where the stand-in servers read their data (drivers, service list, rules).</summary>
        public static string ServersData { get { return Path.Combine(AppContext.BaseDirectory, "data"); } }

        public static void EnsureStarted()
        {
            lock (Sync)
            {
                if (_started)
                    return;
                var home = Path.Combine(Path.GetTempPath(), "bradelin-tests-" + Environment.ProcessId);
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("HOME", home);

                // The app's own compression, as in a process of its own (other tests may have put in theirs).
                BradeLin.Platform.CompressionUtils.Setup();

                // The servers on free ports (0), in this process.
                var dispatch = Dispatch = new ServersA::Servers.Dispatch(ServersA::Servers.DispatchState.Load(ServersData), 0);
                dispatch.Start();
                var certFile = Path.Combine(home, "geocoder.crt");
                var center = new ServersA::Servers.Center(ServersData, Path.Combine(home, "received"), 0, () => dispatch.Port, certFile);
                center.Start();

                // The center's host reaches the stand-in through http_proxy, the geocoder's through the same proxy for https;
                // the process may have read its proxy already.
                var proxy = "http://127.0.0.1:" + center.Port;
                Environment.SetEnvironmentVariable("http_proxy", proxy);
                WebRequest.DefaultWebProxy = new WebProxy(proxy);
                // The center's certificate is trusted, as SSL_CERT_FILE makes it for the phone (a variable set now would not
                // reach the process's native TLS).
                var certificate = X509Certificate2.CreateFromPem(File.ReadAllText(certFile));
                ServicePointManager.ServerCertificateValidationCallback = (s, c, chain, errors) => errors == SslPolicyErrors.None || c?.GetCertHashString() == certificate.Thumbprint;

                AndroidHost.Start(typeof(BradeLin.Resource).Assembly);
                _started = true;

                // The splash loads the service list and opens sign-in: what that screen first showed is kept.
                for (var waited = 0; waited < 30000 && !(AndroidHost.Top is ActivityLogin); waited += 100)
                    Thread.Sleep(100);
                var screen = new StringWriter();
                Screen.Describe(screen);
                FirstScreen = screen.ToString();
            }
        }

        /// <summary>The stand-in dispatch server the app is joined to (its Dispatcher takes the console's lines).</summary>
        public static ServersA::Servers.Dispatch Dispatch { get; private set; }

        /// <summary>The screen after the splash (sign-in, once the service list has loaded).</summary>
        public static string FirstScreen { get; private set; }
    }
}
