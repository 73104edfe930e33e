// Stands in for the taxi service's servers: starts the service-list center and the dispatch server on 127.0.0.1 and reads the dispatcher's typed lines.
using System;
using System.IO;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var centerPort = int.Parse(Option(args, "--center-port", "CENTER_PORT", "8000"));
            var dispatchPort = int.Parse(Option(args, "--dispatch-port", "DISPATCH_PORT", "9000"));
            var dataDir = Option(args, "--data", "SERVERS_DATA", Path.Combine(AppContext.BaseDirectory, "data"));
            var storeDir = Option(args, "--store", "SERVERS_STORE", Path.Combine(AppContext.BaseDirectory, "received"));
            var certFile = Option(args, "--cert", "SERVERS_CERT", Path.Combine(AppContext.BaseDirectory, "geocoder.crt"));

            MelneRia.CompressionUtils.Setup(new BradeLin.Platform.CompressionUtils());
            var state = DispatchState.Load(dataDir);
            var dispatch = new Dispatch(state, dispatchPort);
            dispatch.Start();
            var center = new Center(dataDir, storeDir, centerPort, () => dispatch.Port, certFile);
            center.Start();
            Console.WriteLine($"center http://127.0.0.1:{center.Port}/ (also the https proxy to the geocoder, certificate {certFile}), dispatch tcp 127.0.0.1:{dispatch.Port}, data {dataDir}; type 'help'");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    return 0;
                try
                {
                    Console.WriteLine(dispatch.Dispatcher(line));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
            // No console (started in the background): keep serving.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static string Option(string[] args, string name, string env, string byDefault)
        {
            var i = Array.IndexOf(args, name);
            if (i >= 0 && i + 1 < args.Length)
                return args[i + 1];
            var value = Environment.GetEnvironmentVariable(env);
            return string.IsNullOrWhiteSpace(value) ? byDefault : value;
        }
    }
}
