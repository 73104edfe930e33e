using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MelneRia;
using MelneRia.Cryptography;
using Newtonsoft.Json;
using SolvoTia;
using WelviRex.Xchg;
using Xunit;

namespace BradeLin.Tests
{
    public class SocketClientTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, which the constructor reads back from
        /// LocalEndpoint after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly SocketClient _client = new SocketClient();

        /// <summary>
        /// The listener is started before the client so the client's connection attempt has
        /// something to reach; each test then takes that connection through Accept.
        /// </summary>
        public SocketClientTests()
        {
            // CompressionUtils is set up through a type-level flag, so only the first test
            // instance installs the implementation.
            if (!CompressionUtils.Initialized)
                CompressionUtils.Setup(new BradeLin.Platform.CompressionUtils());
            _listener.Start();
            var port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _client.Start(new EvbeBexServerCenter.TaxiService { ServerAddress = "127.0.0.1", ServerPort = port.ToString() }, 2000);
        }

        public void Dispose()
        {
            // The client is stopped before the listener, so the client is halted before the
            // listening socket goes away.
            _client.Stop(false);
            _listener.Stop();
        }

        private Socket Accept()
        {
            // Fails the test if the client has not connected within 8 seconds.
            var task = _listener.AcceptSocketAsync();
            Assert.True(task.Wait(8000), "no connection");
            // Set on the accepted socket so a silent client makes Receive throw after 5 seconds
            // instead of blocking the test forever.
            task.Result.ReceiveTimeout = 5000;
            return task.Result;
        }

        private static void SendFrame(Socket socket, string messageId, bool badCrc = false)
        {
            // The frame sent is a 4-byte length from BitConverter in machine byte order, the CRC32
            // of the payload, the payload, then the client delimiter.
            var payload = DataTransportManager.Serialize(new DataTransport { Command = Commands.Transfer, Created = DateTime.Now, MessageId = messageId, Data = "{\"Tag\":\"ServerMessage\"}" });
            byte[] hash;
            using (var algo = new Crc32())
            {
                algo.Initialize();
                algo.ComputeHash(payload, 0, payload.Length);
                // Copied out before the using block disposes the algorithm.
                hash = (byte[])algo.Hash.Clone();
            }
            if (badCrc)
                hash[0] ^= 0xFF;
            socket.Send(BitConverter.GetBytes(payload.Length));
            socket.Send(hash);
            socket.Send(payload);
            socket.Send(Constants.ClientDataDelimiterArray);
        }

        /// <summary>
        /// Reads frames from the client until one carries Data (heartbeats are skipped).
        /// </summary>
        private static DataTransport ReadMessage(Socket socket, Accumulator accumulator)
        {
            var buffer = new byte[8192];
            while (true)
            {
                string s;
                // Messages already complete in the accumulator are drained first; only when none
                // carries Data does the loop read more bytes from the socket.
                while ((s = accumulator.Dequeue()) != null)
                {
                    var message = DataTransportManager.Deserialize(s);
                    if (message.Data != null)
                        return message;
                }
                int size = socket.Receive(buffer);
                // Receive returns 0 only when the client has closed the connection.
                Assert.True(size > 0, "link closed");
                accumulator.Add(buffer, size);
            }
        }

        [Fact]
        public void SocketClient_FramedMessageReachesProcessorAndAnswerGoesBack()
        {
            DataTransport received = null;
            // The processor records the incoming message and replies with one that repeats its
            // MessageId, so the test can see the reply come back over the same socket.
            _client.DataProcessor = m =>
            {
                received = m;
                return new DataTransport { Command = Commands.Transfer, Created = DateTime.Now, MessageId = "answer", Data = "{\"Tag\":\"ConfirmationProceeded\",\"MessageId\":\"" + m.MessageId + "\"}" };
            };
            using (var server = Accept())
            {
                SendFrame(server, "m1");
                var answer = ReadMessage(server, new Accumulator());
                Assert.Equal("answer", answer.MessageId);
                Assert.Contains("\"m1\"", answer.Data);
                Assert.Equal("m1", received?.MessageId);
            }
        }

        [Fact]
        public void SocketClient_FrameWithBadCrcIsDropped()
        {
            var ids = new ConcurrentQueue<string>();
            var good = new ManualResetEventSlim();
            _client.DataProcessor = m =>
            {
                ids.Enqueue(m.MessageId);
                if (m.MessageId == "good")
                    good.Set();
                return null;
            };
            using (var server = Accept())
            {
                // The bad frame goes first on the same connection, so the final assertion shows it
                // was dropped and the following good frame was still read correctly.
                SendFrame(server, "bad", badCrc: true);
                SendFrame(server, "good");
                Assert.True(good.Wait(5000), "good frame not processed");
                Assert.Equal(new[] { "good" }, ids.ToArray());
            }
        }

        [Fact]
        public void SocketClient_LostLinkIsReEstablishedAndReAuthenticated()
        {
            // Queued before any connection is accepted.
            _client.SendMessageAuthentication(new DataDriverAuthentication { Login = "driver7", ProviderId = "p" });
            // Each pass closes the accepted socket when its using block ends, so the second pass
            // proves that the client reconnects and sends the authentication again on the new
            // link.
            for (int i = 0; i < 2; i++)
            {
                using (var server = Accept())
                {
                    var auth = ReadMessage(server, new Accumulator());
                    var user = JsonConvert.DeserializeObject<DataDriverAuthentication>(auth.Data);
                    Assert.Equal(Tags.DriverAuthentication.ToString(), user.Tag);
                    Assert.Equal("driver7", user.Login);
                }
            }
            Assert.True(_client.Started);
        }
    }
}
