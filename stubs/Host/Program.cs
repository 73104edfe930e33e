// Stands in for Android's part: starts the app on the Android stand-in, prints the screen, takes a user's typed lines.
using System;
using System.Globalization;
using System.Threading;
using Android.StandIn;

namespace Host
{
    public static class Program
    {
        private static int _changed;

        public static int Main(string[] args)
        {
            AndroidHost.Changed += () => Interlocked.Exchange(ref _changed, 1);
            AndroidHost.Start(typeof(BradeLin.Resource).Assembly);
            var printer = new Thread(PrintLoop) { IsBackground = true };
            printer.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                try
                {
                    switch (parts[0])
                    {
                        case "tap":
                            Screen.Tap(int.Parse(parts[1]));
                            break;
                        case "hold":
                            Screen.LongTap(int.Parse(parts[1]));
                            break;
                        case "type":
                            Screen.Type(int.Parse(parts[1]), parts.Length > 2 ? parts[2] : "");
                            break;
                        case "back":
                            AndroidHost.Back();
                            break;
                        case "gps" when parts.Length == 2 && (parts[1] == "off" || parts[1] == "on"):
                            AndroidHost.SetLocationProviderEnabled(Android.Locations.LocationManager.GpsProvider, parts[1] == "on");
                            break;
                        case "gps":
                            var gps = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                            AndroidHost.FeedLocation(double.Parse(gps[1], CultureInfo.InvariantCulture), double.Parse(gps[2], CultureInfo.InvariantCulture),
                                gps.Length > 3 ? float.Parse(gps[3], CultureInfo.InvariantCulture) : 0f);
                            break;
                        case "quit":
                            // The app's own threads (socket, refresh loops) keep a process alive: it ends as Android kills an app.
                            Environment.Exit(0);
                            return 0;
                        default:
                            Console.WriteLine("commands: tap N | hold N | type N TEXT | back | gps LAT LON [SPEED] | gps off | gps on | quit");
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                Interlocked.Exchange(ref _changed, 1);
            }
            return 0;
        }

        private static void PrintLoop()
        {
            string last = null;
            while (true)
            {
                Thread.Sleep(300);
                if (Interlocked.Exchange(ref _changed, 0) != 1)
                    continue;
                var screen = new System.IO.StringWriter();
                AndroidHost.Invoke(() => Screen.Describe(screen));
                if (screen.ToString() != last)
                    Console.Write(last = screen.ToString());
            }
        }
    }
}
