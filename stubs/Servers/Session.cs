// Stands in for the dispatch server's end of one driver's socket: framing, envelope, acknowledgements and heartbeats.
using System;
using System.Net.Sockets;
using System.Threading;
using MelneRia.Cryptography;
using Newtonsoft.Json;
using SolvoTia;
using WelviRex.Xchg;

namespace Servers
{
    /// <summary>
    /// One connection = one session. Frames are read through the app's own Accumulator and written
    /// the same way the app writes them: length, CRC-32, payload (gzipped when over 128 bytes and
    /// smaller so), delimiter.
    /// </summary>
    public class Session
    {
        private readonly Dispatch _dispatch;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        private Timer _heartbeat;
        private volatile bool _closed;

        public Session(Dispatch dispatch, TcpClient client)
        {
            _dispatch = dispatch;
            _client = client;
            _stream = client.GetStream();
            Name = client.Client.RemoteEndPoint.ToString();
        }

        public string Name { get; }

        /// <summary>The driver signed in on this connection, null before.</summary>
        public DriverRecord Driver { get; set; }

        public void Run()
        {
            // The app takes about 20 s of silence for a dead link: a heartbeat every 5 s.
            _heartbeat = new Timer(_ => Write(DataTransportManager.Heartbeat), null, 5000, 5000);
            var accumulator = new Accumulator((source, text) => Console.WriteLine($"dispatch {Name}: {source}: {text}"), (source, ex, header) => Console.WriteLine($"dispatch {Name}: {source}: {ex.Message}"));
            var buffer = new byte[Constants.ClientXchgBufferSize];
            try
            {
                int size;
                while ((size = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    accumulator.Add(buffer, size);
                    string text;
                    while ((text = accumulator.Dequeue()) != null)
                        Receive(text);
                }
            }
            catch (Exception ex)
            {
                if (!_closed)
                    Console.WriteLine($"dispatch {Name}: {ex.Message}");
            }
            Close();
        }

        private void Receive(string text)
        {
            DataTransport message;
            try
            {
                message = DataTransportManager.Deserialize(text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"dispatch {Name}: bad envelope: {ex.Message}");
                return;
            }
            if (message == null)
                return;
            if (message.Command == Commands.Heartbeat)
            {
                Write(DataTransportManager.Heartbeat);
                return;
            }
            if (message.Data == null)
                return;

            // Every client message that wants it is acknowledged, a repeated one too; only its
            // processing is skipped.
            var fresh = true;
            if (!string.IsNullOrWhiteSpace(message.MessageId) && message.Command != Commands.Answer && message.MessageClass != MessageClasses.Unknown)
            {
                Answer(new DataConfirmationProceeded { MessageId = message.MessageId });
                fresh = _dispatch.FirstDelivery(message.MessageId);
            }
            if (fresh)
                _dispatch.Handle(this, message);
        }

        /// <summary>
        /// A reply: sent once, neither acknowledged nor de-duplicated by the app.
        /// </summary>
        public void Answer(object data)
        {
            var message = DataTransportManager.CreateMessage(data, MessageClasses.Unknown);
            message.Command = Commands.Answer;
            Send(message);
        }

        /// <summary>
        /// A message the app must acknowledge: fresh id, the class the rules give pushes.
        /// </summary>
        public void Push(object data, MessageClasses messageClass)
        {
            var message = DataTransportManager.CreateMessage(data, messageClass);
            message.Command = Commands.ConfirmProceeded;
            Send(message);
        }

        private void Send(DataTransport message)
        {
            Console.WriteLine($"dispatch {Name} <- {Tag(message.Data)} {Short(message.Data)}");
            Write(DataTransportManager.Serialize(message));
        }

        private void Write(byte[] payload)
        {
            if (_closed)
                return;
            if (payload.Length > 128)
                payload = MelneRia.CompressionUtils.Compress(payload) ?? payload;
            byte[] hash;
            using (var algo = new Crc32())
            {
                algo.Initialize();
                algo.ComputeHash(payload, 0, payload.Length);
                hash = (byte[])algo.Hash.Clone();
            }
            var frame = new byte[8 + payload.Length + Constants.ClientDataDelimiterSize];
            Buffer.BlockCopy(BitConverter.GetBytes(payload.Length), 0, frame, 0, 4);
            Buffer.BlockCopy(hash, 0, frame, 4, 4);
            Buffer.BlockCopy(payload, 0, frame, 8, payload.Length);
            Buffer.BlockCopy(Constants.ClientDataDelimiterArray, 0, frame, 8 + payload.Length, Constants.ClientDataDelimiterSize);
            try
            {
                lock (_sendLock)
                    _stream.Write(frame, 0, frame.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"dispatch {Name}: write: {ex.Message}");
                Close();
            }
        }

        public void Close()
        {
            if (_closed)
                return;
            _closed = true;
            _heartbeat?.Dispose();
            try { _client.Close(); } catch { }
            _dispatch.Closed(this);
            Console.WriteLine($"dispatch {Name}: closed");
        }

        public static string Tag(string data)
        {
            try { return JsonConvert.DeserializeObject<DataTag>(data)?.Tag; } catch { return null; }
        }

        public static string Short(string data)
        {
            return data.Length > 300 ? data.Substring(0, 300) + "…" : data;
        }
    }
}
