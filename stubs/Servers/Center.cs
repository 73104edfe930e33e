// Stands in for the service-list center (HTTP, /BradeLinCenter/EvbeBexHdCommon): service list, client logs, feedback, update info; /EvbeBexHdGetClient: the client package.
// Its port is also the phone's HTTPS proxy, with a stand-in for the outside geocoding service behind it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// A plain HTTP/1.1 server on 127.0.0.1: one request per connection. Requests come in origin form
    /// or, through http_proxy, in absolute form; only path and query count, the host is ignored.
    /// Through https_proxy, CONNECT to the geocoder's host opens a TLS tunnel with a certificate made
    /// at start (written to certFile, which the phone trusts through SSL_CERT_FILE); any other host
    /// is out of reach, as outside the closed network.
    /// </summary>
    public class Center
    {
        private const string GeocoderHost = "maps.googleapis.com";

        private readonly string _dataDir;
        private readonly string _storeDir;
        private readonly Func<int> _dispatchPort;
        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;

        public Center(string dataDir, string storeDir, int port, Func<int> dispatchPort, string certFile = null)
        {
            _dataDir = dataDir;
            _storeDir = storeDir;
            _dispatchPort = dispatchPort;
            _listener = new TcpListener(IPAddress.Loopback, port);
            if (certFile != null)
                _certificate = Certificate(certFile);
        }

        /// <summary>A self-signed certificate for the geocoder's host; the file holds it (no key) for the phone to trust.</summary>
        private static X509Certificate2 Certificate(string file)
        {
            var request = new CertificateRequest("CN=" + GeocoderHost, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(GeocoderHost);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            File.WriteAllText(file, certificate.ExportCertificatePem());
            return certificate;
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }) { IsBackground = true, Name = "center" }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    stream.ReadTimeout = 30000;
                    Serve(stream, null);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("center: " + ex.Message);
                }
            }
        }

        /// <summary>One request: the center's own, or (host given) one that came through the tunnel to that host.</summary>
        private void Serve(Stream stream, string host)
        {
            var requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
                return;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            var body = ReadBody(stream, headers);

            var parts = requestLine.Split(' ');
            var target = parts.Length > 1 ? parts[1] : "/";
            if (parts[0] == "CONNECT" && host == null)
            {
                Tunnel(stream, target.Split(':')[0]);
                return;
            }
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var slash = target.IndexOf('/', target.IndexOf("//", StringComparison.Ordinal) + 2);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            var q = target.IndexOf('?');
            var path = q < 0 ? target : target.Substring(0, q);
            var query = ParseQuery(q < 0 ? "" : target.Substring(q + 1));

            int status;
            string contentType;
            var reply = host == null ? Answer(parts[0], path, query, body, out status, out contentType) : Geocode(path, query, out status, out contentType);
            Console.WriteLine($"center: {parts[0]} {host}{target} -> {status} ({reply.Length} B)");
            var head = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Not Found")}\r\nContent-Type: {contentType}\r\nContent-Length: {reply.Length}\r\nConnection: close\r\n\r\n";
            Write(stream, Encoding.ASCII.GetBytes(head));
            Write(stream, reply);
        }

        /// <summary>CONNECT: a TLS tunnel to the geocoder's stand-in; other hosts (and all without a certificate) are not reached.</summary>
        private void Tunnel(Stream stream, string host)
        {
            if (_certificate == null || !string.Equals(host, GeocoderHost, StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine($"center: CONNECT {host} -> 502");
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                return;
            }
            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            using (var tls = new SslStream(stream))
            {
                tls.AuthenticateAsServer(_certificate);
                Serve(tls, host);
            }
        }

        /// <summary>
        /// The geocoder: latlng=LAT,LON is answered with the nearest address of data/addresses.json (in the
        /// service's result form); any other request as the service answers one it does not serve.
        /// </summary>
        private byte[] Geocode(string path, Dictionary<string, string> query, out int status, out string contentType)
        {
            status = 200;
            contentType = "application/json; charset=UTF-8";
            var answer = new JObject { ["status"] = "REQUEST_DENIED", ["results"] = new JArray() };
            var point = query.TryGetValue("latlng", out var latlng) ? latlng.Split(',') : new string[0];
            if (path == "/maps/api/geocode/json" && point.Length == 2 && double.TryParse(point[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) && double.TryParse(point[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
            {
                // The key parameter is never checked here, and at most one result, the single
                // nearest address, is returned; the public Geocoding API answers a request without
                // a valid key with REQUEST_DENIED.
                var nearest = (DispatchState.Read<JArray>(_dataDir, "addresses.json") ?? new JArray())
                    .OrderBy(a => DispatchState.Distance(lat, lon, (double)a["geometry"]["location"]["lat"], (double)a["geometry"]["location"]["lng"])).FirstOrDefault();
                answer["status"] = nearest == null ? "ZERO_RESULTS" : "OK";
                if (nearest != null)
                    ((JArray)answer["results"]).Add(nearest);
            }
            return Encoding.UTF8.GetBytes(answer.ToString());
        }

        private byte[] Answer(string method, string path, Dictionary<string, string> query, byte[] body, out int status, out string contentType)
        {
            status = 200;
            contentType = "application/octet-stream";
            if (path.EndsWith("/EvbeBexHdCommon", StringComparison.OrdinalIgnoreCase))
            {
                query.TryGetValue("command", out var command);
                query.TryGetValue("params", out var parameters);
                switch (command)
                {
                    case "GetResource":
                    case "GetResourceCompressed":
                        var resource = Resource(parameters);
                        if (resource == null)
                            break;
                        if (command == "GetResource")
                        {
                            contentType = "text/xml; charset=utf-8";
                            return resource;
                        }
                        return Gzip.Pack(resource);
                    case "StoreClientLog":
                    case "StoreClientFeedback":
                        if (body.Length == 0)
                            break;
                        Directory.CreateDirectory(_storeDir);
                        var file = Path.Combine(_storeDir, $"{command}_{DateTime.Now:yyyyMMdd_HHmmss_fff}.txt");
                        File.WriteAllBytes(file, MelneRia.CompressionUtils.Decompress(body) ?? body);
                        Console.WriteLine($"center: stored {file}");
                        contentType = "text/plain";
                        return Encoding.UTF8.GetBytes("OK");
                    case "ClientUpdate":
                    case "GetClientInfo":
                        // The newest client the center offers, as the update check reads it.
                        var info = Path.Combine(_dataDir, "ClientInfo.json");
                        if (!File.Exists(info))
                            break;
                        contentType = "application/json";
                        return File.ReadAllBytes(info);
                }
            }
            else if (path.EndsWith("/EvbeBexHdGetClient", StringComparison.OrdinalIgnoreCase))
            {
                // The package named in ClientInfo.json: the files of data/<package>/, zipped.
                query.TryGetValue("package", out var package);
                var folder = Path.Combine(_dataDir, package ?? "");
                if (!string.IsNullOrEmpty(package) && package == ClientInfo.Load(_dataDir).package && Directory.Exists(folder))
                {
                    contentType = "application/vnd.android.package-archive";
                    using (var zip = new MemoryStream())
                    {
                        ZipFile.CreateFromDirectory(folder, zip);
                        return zip.ToArray();
                    }
                }
            }
            status = 404;
            contentType = "text/plain";
            return Encoding.UTF8.GetBytes("Not Found");
        }

        /// <summary>
        /// The named XML data file; each service's Server names the dispatch server actually running.
        /// </summary>
        private byte[] Resource(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Any(c => !char.IsLetterOrDigit(c) && c != '_' && c != '-'))
                return null;
            var file = Path.Combine(_dataDir, name + ".xml");
            if (!File.Exists(file))
                return null;
            var xml = XDocument.Load(file);
            foreach (var server in xml.Descendants().Where(e => e.Name.LocalName == "Server"))
            {
                server.SetAttributeValue("address", IPAddress.Loopback.ToString());
                server.SetAttributeValue("port", _dispatchPort().ToString());
            }
            using (var mem = new MemoryStream())
            {
                using (var writer = new StreamWriter(mem, new UTF8Encoding(false)))
                    xml.Save(writer);
                return mem.ToArray();
            }
        }

        /// <summary>
        /// The query as the center's clients write it: not URL-encoded, so a value runs to the next '&'.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = eq < 0 ? pair : pair.Substring(0, eq);
                if (!result.ContainsKey(key))
                    result[key] = eq < 0 ? "" : pair.Substring(eq + 1);
            }
            return result;
        }

        private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            var mem = new MemoryStream();
            if (headers.TryGetValue("Transfer-Encoding", out var te) && te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                while (true)
                {
                    var sizeLine = ReadLine(stream).Split(';')[0].Trim();
                    var size = Convert.ToInt32(sizeLine, 16);
                    if (size == 0)
                    {
                        while (!string.IsNullOrEmpty(ReadLine(stream))) { }
                        break;
                    }
                    Copy(stream, mem, size);
                    ReadLine(stream);
                }
            }
            else if (headers.TryGetValue("Content-Length", out var cl) && int.TryParse(cl, out var length))
            {
                Copy(stream, mem, length);
            }
            return mem.ToArray();
        }

        private static void Copy(Stream from, Stream to, int count)
        {
            var buffer = new byte[8192];
            while (count > 0)
            {
                var n = from.Read(buffer, 0, Math.Min(buffer.Length, count));
                if (n <= 0)
                    throw new EndOfStreamException();
                to.Write(buffer, 0, n);
                count -= n;
            }
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                bytes.Add((byte)b);
            if (b < 0 && bytes.Count == 0)
                return null;
            return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
