/*
 * Tests the library parts without the UI. The service list is fetched as a gzip body through a
 * local HTTP proxy, and the DataTransport envelope is checked in a round trip. The tests also
 * cover the JSON of taximeter calculations and the version comparison that decides on updates.
 * Only the service-list test touches static facades: it sets up NorviVik.Platform with a
 * temp-folder TestPlatform, resets CompressionUtils, and serves one canned HTTP answer from a
 * thread on a loopback listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvbeBexServerCenter;
using MelneRia;
using Newtonsoft.Json;
using NorviVik;
using OrderCalculations;
using WelviRex;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using Xunit;

// The parts keep their services in static facades (NorviVik.Platform, MelneRia.CompressionUtils),
// so test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BradeLin.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// File and thread services over the local file system, for the parts that save what they
        /// load (the service list is kept in AppDataFolder).
        /// </summary>
        private class TestPlatform : IPlatform
        {
            public PlatformType PlatformTp => PlatformType.Android;
            public string AppPackageName => "test";
            public string AppVersion => "1.0";
            public DateTime AppLastUpdate => DateTime.MinValue;
            /// <summary>
            /// A new temp subdirectory is created once for each TestPlatform; the logs, updater and
            /// images folders all point to it.
            /// </summary>
            public string AppDataFolder { get; } = Directory.CreateTempSubdirectory("bradelin").FullName;
            public string AppLogsFolder => AppDataFolder;
            public string AppUpdaterFolder => AppDataFolder;
            public string AppImagesFolder => AppDataFolder;
            /// <summary>
            /// Device details are null, capabilities are false and memory figures are 0.
            /// </summary>
            public string MyPhoneNumber => null;
            public string OSVersion => null;
            public string Device => null;
            public string DeviceId => null;
            public string Serial => null;
            public bool CanDoPhoneCall => false;
            public bool CanTakePicture => false;
            public bool CanAcquireGPS => false;
            public int ProcessorsCount => 1;
            public int TotalMemory => 0;
            public int AvailableMemory => 0;
            public SysLangs Language => SysLangs.EN;
            public string StackTrace => null;
            public byte[] FileReadAllBytes(string path) => File.ReadAllBytes(path);
            public void FileWriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);
            public string FileReadAllText(string path) => File.ReadAllText(path);
            public void FileWriteAllText(string path, string contents) => File.WriteAllText(path, contents);
            public void FileAppendAllText(string path, string contents) => File.AppendAllText(path, contents);
            public bool FileExists(string path) => File.Exists(path);
            public void FileDelete(string path) => File.Delete(path);
            public void DirectoryCreateDirectory(string path) => Directory.CreateDirectory(path);
            public string[] DirectoryGetFiles(string path) => Directory.GetFiles(path);
            public string[] DirectoryGetFiles(string path, string searchPattern) => Directory.GetFiles(path, searchPattern);
            public string PathCombine(params string[] paths) => Path.Combine(paths);
            public void ThreadSleep(long time) => Thread.Sleep((int)time);
            public void SetupDeviceData() { }
        }

        /// <summary>
        /// One region holds two services listed Zeta before Alpha, and a second region has none.
        /// The latitude is written with a comma and the longitude with a point; the test expects
        /// the comma form back as 54.6872.
        /// </summary>
        private const string ServiceList =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<Services>" +
            "<Country id=\"LT\" nameEN=\"Lithuania\">" +
            "<Region nameEN=\"Vilnius\"><Description lang=\"EN\">Capital</Description>" +
            "<GPScenter latitude=\"54,6872\" longitude=\"25.2797\" radius=\"30\" />" +
            "<Service id=\"5d1c0a7e-3f43-4c1e-9a52-0c6f2b8f0a11\" nameEN=\"Zeta Taxi\"><Description lang=\"EN\">Z</Description>" +
            "<Server address=\"127.0.0.1\" port=\"7001\" /><Phone provider=\"any\" numbers=\"+370 5 000\" /></Service>" +
            "<Service id=\"9b2e6c1d-8a4f-4e7b-b1c3-2d5e6f7a8b90\" nameEN=\"Alpha Taxi\"><Description lang=\"EN\">A</Description>" +
            "<Server address=\"127.0.0.1\" port=\"7002\" /></Service>" +
            "</Region>" +
            "<Region nameEN=\"Nowhere\"><Description lang=\"EN\">No services yet</Description></Region>" +
            "</Country>" +
            "</Services>";

        /// <summary>
        /// The center's answer to GetResourceCompressed is a gzip body; BradeLinServices fetches it
        /// (here through a proxy on 127.0.0.1), unpacks it and builds the regions and services the
        /// login screen offers.
        /// </summary>
        [Fact]
        public void ServiceListFromGzipBodyGivesRegionsAndServers()
        {
            // The platform is set up only once per process; later runs keep the first
            // TestPlatform.
            if (!NorviVik.Platform.Initialized)
                NorviVik.Platform.Setup(new TestPlatform());
            // Set up as the app does at start, whatever another test put there before.
            CompressionUtils.Setup(new BradeLin.Platform.CompressionUtils());

            byte[] body;
            using (var mem = new MemoryStream())
            {
                using (var gzip = new GZipStream(mem, CompressionMode.Compress))
                    gzip.Write(Encoding.UTF8.GetBytes(ServiceList));
                // The GZipStream is disposed before ToArray, so its final block and footer are
                // already in mem.
                body = mem.ToArray();
            }

            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to
            // build the proxy address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string requestLine = null;
            var server = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var head = new StringBuilder();
                    // The request head is read byte by byte up to the blank line, and its first
                    // line is kept for the assertion below.
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                        head.Append((char)stream.ReadByte());
                    requestLine = head.ToString().Split("\r\n")[0];
                    // Content-Length plus Connection: close lets the client read exactly the gzip
                    // body and finish.
                    var answer = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                    stream.Write(answer);
                    stream.Write(body);
                }
            });
            server.Start();
            // Swapping the default proxy sends the app's request to the listener whatever host it
            // names. A proxied HTTP request line carries the full URL, so the query can be
            // checked.
            var proxy = WebRequest.DefaultWebProxy;
            try
            {
                WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
                new BradeLinServices().Init();
            }
            finally
            {
                // Restored in finally; Join waits at most 5 seconds for the server thread before
                // the listener stops.
                WebRequest.DefaultWebProxy = proxy;
                server.Join(5000);
                listener.Stop();
            }

            Assert.Contains("command=GetResourceCompressed&params=BradeLinServices", requestLine);
            // Only one region is expected: the region without services is left out.
            var region = Assert.Single(BradeLinServices.TaxiRegions);
            Assert.Equal("Vilnius", region.Name);
            Assert.Equal(54.6872, region.GPScenter.Latitude, 4);
            // Services come back sorted by name, so Alpha (port 7002) is at index 0 and Zeta, the
            // one with a phone, is at index 1.
            Assert.Equal(new[] { "Alpha Taxi", "Zeta Taxi" }, region.Services.Select(x => x.Name));
            Assert.Equal("7002", region.Services[0].ServerPort);
            Assert.Equal("+370 5 000", region.Services[1].Phones.Single().Numbers);
        }

        /// <summary>
        /// Every exchange message travels in the DataTransport envelope, the payload as JSON text.
        /// </summary>
        [Fact]
        public void EnvelopeRoundTripKeepsPayloadAndClass()
        {
            // Serialize gives bytes and Deserialize takes a string, so the UTF-8 decode between
            // them is part of the round trip; the command, class and MessageId must survive it.
            var sent = DataTransportManager.CreateMessage(new DataDriverAuthentication { Login = "driver7", PasswordSeed = "S", PasswordHash = "H" }, MessageClasses.Mandatory);

            var received = DataTransportManager.Deserialize(Encoding.UTF8.GetString(DataTransportManager.Serialize(sent)));

            Assert.Equal(Commands.Transfer, received.Command);
            Assert.Equal(MessageClasses.Mandatory, received.MessageClass);
            Assert.Equal(sent.MessageId, received.MessageId);
            // Data holds the payload as JSON text, which is deserialized on its own into the
            // payload type.
            var payload = JsonConvert.DeserializeObject<DataDriverAuthentication>(received.Data);
            Assert.Equal("driver7", payload.Login);
            Assert.Equal("H", payload.PasswordHash);
            // Heartbeat is a ready serialized envelope whose command reads back as Heartbeat.
            Assert.Equal(Commands.Heartbeat, DataTransportManager.Deserialize(Encoding.UTF8.GetString(DataTransportManager.Heartbeat)).Command);
        }

        /// <summary>
        /// The taximeter keeps and sends its calculations as JSON: the price to pay must survive,
        /// with segment types and provisions written by name.
        /// </summary>
        [Fact]
        public void TaximeterCalculationsKeepPriceAndNames()
        {
            // Two segments, a start and a stop; the stop carries the total of 125 and one
            // provision costing 20.
            var calc = new OrderTaximeterCalculations
            {
                OrderId = 42,
                Segments = new List<OrderTaximeterCalcSegment>
                {
                    new OrderTaximeterCalcSegment { Number = 1, Type = SegmentType.Start },
                    new OrderTaximeterCalcSegment
                    {
                        Number = 2, Type = SegmentType.Stop, TotalCostToPay = 125,
                        Provisions = new List<OrderTaximeterProvision> { new OrderTaximeterProvision { Provision = OrderTypes.OrderToShop, Cost = 20 } }
                    }
                }
            };

            string json = JsonConvert.SerializeObject(calc);
            var back = JsonConvert.DeserializeObject<OrderTaximeterCalculations>(json);

            // Enums must be written by name, such as "Type":"Stop", not by number.
            Assert.Contains("\"Type\":\"Stop\"", json);
            Assert.Contains("\"Provision\":\"OrderToShop\"", json);
            // Last must give the final segment, here the stop with 125.
            Assert.Equal(125, back.Last.TotalCostToPay);
            Assert.Equal(OrderTypes.OrderToShop, back.Last.Provisions.Single().Provision);

            // Clone must copy the provisions too: setting the copy's cost to 0 must leave the
            // original's 20.
            var copy = back.Last.Clone();
            copy.Provisions[0].Cost = 0;
            Assert.Equal(20, back.Last.Provisions[0].Cost);
        }

        /// <summary>
        /// A newer version on the server makes the update available (and, when recommended,
        /// pressed on the driver); the same or an older one does not.
        /// </summary>
        [Theory]
        [InlineData("2.10.0", "2.9.5", true)]
        [InlineData("2.9.5", "2.9.5", false)]
        [InlineData("2.9", "2.9.0", false)]
        [InlineData("0", "2.9.5", false)]
        public void VersionComparisonDecidesUpdate(string server, string installed, bool update)
        {
            // An update is due only when CompareVersions is positive. 2.10.0 beats 2.9.5 because
            // 10 > 9 is compared as a number, not as text. 2.9 against 2.9.0, equal versions, and
            // a server version of 0 all give no update.
            Assert.Equal(update, ServerVersion.CompareVersions(server, installed) > 0);
        }
    }
}
