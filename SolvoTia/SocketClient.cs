/*
 * Keeps one TCP link to a configured host and port. A background worker resolves the host,
 * connects and writes the stored sign-in before any other frame. It then reads, splits frames
 * through an Accumulator and passes each message to the current data processor, sending back its
 * answer. A one-second timer sends heartbeats and closes a silent link; any close, whether from
 * Start, the timer or a failed write, makes the worker's blocking calls fail, so it reports
 * ConnectionError, pauses and connects again. Shared state changes under _lock, frames go out one
 * at a time under _sendLock, and a run counter retires a worker left over from an earlier Start.
 * Until the worker is online, Send only stores to the delivery queue and returns false.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelviRex.Xchg;
using MelneRia;
using MelneRia.Cryptography;

namespace SolvoTia
{
    /// <summary>
    /// The app's link to its dispatch server: one TCP connection per session, framed as the
    /// Accumulator reads it (length, CRC-32, payload, delimiter). While started it reconnects
    /// after every loss and signs in again with CurrentUser.
    /// </summary>
    public class SocketClient
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Held for a whole frame, so frames from the worker, the timer and app threads never
        /// interleave; the worker takes it before _lock, and no code waits for it while holding
        /// _lock.
        /// </summary>
        private readonly object _sendLock = new object();
        private readonly object _timerLock = new object();

        private volatile bool _started;
        private volatile bool _online;
        private volatile bool _error;
        /// <summary>
        /// True once a sign-in was given and not dropped by Stop or a server change; it tells the
        /// worker to resend CurrentUser after every connect.
        /// </summary>
        private volatile bool _authenticate;
        /// <summary>
        /// True while the data processor runs; the timer then does not treat the server's silence
        /// as a dead link.
        /// </summary>
        private volatile bool _processing;
        private volatile AcceptedDataProcessor _dataProcessor;
        private volatile Socket _socket;

        private string _address;
        private int _port;
        private int _sendTimeout;
        /// <summary>
        /// Raised by every Start and Stop; a worker compares its captured value with it in
        /// IsCurrent and leaves once they differ.
        /// </summary>
        private int _run;
        private Thread _thread;
        private Timer _timer;
        private ManualResetEvent _stop;
        private long _lastSent;
        private long _lastReceived;

        public event XchgClientStatusChangedEventHandler XchgClientStatusChangedEvent;

        /// <summary>
        /// The last sign-in given to SendMessageAuthentication; kept after Stop.
        /// </summary>
        public DataDriverAuthentication CurrentUser { get; private set; }

        public bool Started { get { return _started; } }
        public bool Online { get { return _online; } }
        public bool Error { get { return _error; } }

        /// <summary>
        /// Read again for every message, so a processor may replace itself.
        /// </summary>
        public AcceptedDataProcessor DataProcessor { set { _dataProcessor = value; } }

        /// <summary>
        /// Stores a message to the app's delivery queue; set by the app, called by Send when asked.
        /// </summary>
        public Action<DataTransport> DeliveryQueueStore { get; set; }

        public void Start(EvbeBexServerCenter.TaxiService service, int sendTimeout)
        {
            var address = service.ServerAddress;
            // int.Parse throws on a port that is not a number, before any state changes.
            var port = int.Parse(service.ServerPort);
            lock (_lock)
            {
                _sendTimeout = sendTimeout;
                if (_started)
                {
                    // Same server: only the live socket's send timeout changes, with no reconnect
                    // and no status event.
                    if (address == _address && port == _port)
                    {
                        var socket = _socket;
                        if (socket != null)
                            try { socket.SendTimeout = sendTimeout; } catch { }
                        return;
                    }
                    // Another server: the worker reconnects to it, without the old sign-in.
                    _address = address;
                    _port = port;
                    _authenticate = false;
                    // Closing makes the worker's Receive fail, so it reports ConnectionError and
                    // waits out the reconnect pause; it then reads the new address and port.
                    Close(_socket);
                    return;
                }
                _address = address;
                _port = port;
                _authenticate = false;
                _online = false;
                _error = false;
                _started = true;
                // The worker gets its run number and stop event as arguments, so fields replaced
                // by a later Start never pass for its own.
                var run = ++_run;
                var stop = _stop = new ManualResetEvent(false);
                _thread = new Thread(() => Run(run, stop)) { IsBackground = true, Name = "SocketClient" };
                _thread.Start();
                _timer = new Timer(o => OnTimer(), null, 1000, 1000);
            }
            RaiseStatus(XchgClientStatus.ClientStarted);
        }

        public void Stop(bool immediately)
        {
            Thread thread;
            Timer timer;
            Socket socket;
            ManualResetEvent stop;
            lock (_lock)
            {
                if (!_started)
                    return;
                _started = false;
                _online = false;
                _error = false;
                _authenticate = false;
                _run++;
                thread = _thread;
                timer = _timer;
                socket = _socket;
                stop = _stop;
                _thread = null;
                _timer = null;
                _socket = null;
                _stop = null;
            }
            timer?.Dispose();
            // Setting the event wakes the worker from its reconnect pause; closing the socket
            // breaks a blocked Receive or Send.
            stop?.Set();
            Close(socket);
            // Never waits for itself: Stop may be called from a data processor.
            if (!immediately && thread != null && thread != Thread.CurrentThread)
                thread.Join(Constants.XchgThreadShutdownWaitTimeout);
            RaiseStatus(XchgClientStatus.ClientStopped);
        }

        /// <summary>
        /// Returns true only when online and the frame was written; either way CurrentUser is
        /// replaced and resent after each reconnect.
        /// </summary>
        public bool SendMessageAuthentication(DataDriverAuthentication data)
        {
            bool online;
            lock (_lock)
            {
                CurrentUser = data;
                _authenticate = true;
                online = _online;
            }
            // Offline, it goes out as the first message once connected.
            return online && SendAuthentication(data);
        }

        public bool SendMessage(string data, MessageClasses messageClass)
        {
            return SendMessage(DataTransportManager.CreateMessage(data, messageClass), messageClass);
        }

        public bool SendMessage(object data, MessageClasses messageClass)
        {
            return SendMessage(DataTransportManager.CreateMessage(data, messageClass), messageClass);
        }

        private bool SendMessage(DataTransport message, MessageClasses messageClass)
        {
            // Every class but Unknown asks for a confirmation and is kept in the delivery queue.
            if (messageClass != MessageClasses.Unknown)
                message.Command = Commands.ConfirmProceeded;
            return Send(message, true);
        }

        public bool Send(DataTransport data, bool storeToDeliveryQueue)
        {
            if (data == null)
                return false;
            // Stored before the online test, so a message given offline, or one that fails to
            // serialize, still sits in the delivery queue; a failing store is only logged.
            if (storeToDeliveryQueue)
            {
                try { DeliveryQueueStore?.Invoke(data); }
                catch (Exception ex) { LogException("Send", ex); }
            }
            if (!_online)
                return false;
            byte[] bytes;
            try { bytes = DataTransportManager.Serialize(data); }
            catch (Exception ex) { LogException("Send", ex); return false; }
            RaiseStatus(XchgClientStatus.SendingData);
            // On failure Write has already closed the link, so the worker goes on to report
            // ConnectionError.
            var ok = Write(bytes);
            if (ok)
                RaiseStatus(XchgClientStatus.ConnectionEstablished);
            return ok;
        }

        private bool SendAuthentication(DataDriverAuthentication user)
        {
            // Built again each time: InitialLogin is cleared after the first answer.
            return Send(DataTransportManager.CreateMessage((object)user, MessageClasses.Unknown), false);
        }

        private void Run(int run, ManualResetEvent stop)
        {
            var buffer = new byte[Constants.ClientXchgBufferSize];
            var accumulator = new Accumulator(LogError, LogException);
            while (IsCurrent(run))
            {
                Socket socket = null;
                try
                {
                    string address;
                    int port;
                    lock (_lock)
                    {
                        if (!IsCurrent(run))
                            break;
                        address = _address;
                        port = _port;
                    }
                    // Prefers an IPv4 address, else takes the first one; an empty result makes
                    // First throw, which ends like any failure in ConnectionError and a retry.
                    var ip = Dns.GetHostAddresses(address).OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).First();
                    socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    // The socket is published only while the run is current, so Start and Stop can
                    // close it; after a Stop, break leaves and the finally closes the unpublished
                    // socket.
                    lock (_lock)
                    {
                        if (!IsCurrent(run))
                            break;
                        _socket = socket;
                        socket.SendTimeout = _sendTimeout;
                    }
                    SetKeepAlive(socket);
                    // The timeout constant is in seconds; a connect that takes longer throws
                    // TimeoutException and takes the retry path.
                    if (!socket.ConnectAsync(ip, port).Wait(NorviVik.Constants.ServerXchgTimeout * 1000))
                        throw new TimeoutException($"connect {address}:{port}");
                    // Drops bytes of a frame cut short by the previous link, so they never join
                    // the new stream.
                    accumulator.Clear(false);
                    DataDriverAuthentication user;
                    // The sign-in goes first: other senders wait on the send lock until it is out.
                    lock (_sendLock)
                    {
                        lock (_lock)
                        {
                            // Leaving through continue runs the finally, which closes the socket,
                            // and skips the error report and pause; a stale run then ends at the
                            // loop test.
                            if (!IsCurrent(run) || _socket != socket)
                                continue;
                            // Both stamps restart, so the timer measures silence from this connect
                            // and not from the last link.
                            _lastReceived = _lastSent = Environment.TickCount64;
                            _online = true;
                            _error = false;
                            user = _authenticate ? CurrentUser : null;
                        }
                        RaiseStatus(XchgClientStatus.ConnectionEstablished);
                        // The result is ignored: a failed write has closed the socket, so the
                        // Receive below fails and the worker reconnects.
                        if (user != null)
                            SendAuthentication(user);
                    }
                    while (IsCurrent(run))
                    {
                        int size = socket.Receive(buffer);
                        if (size <= 0)
                            break;
                        // Stamped before and after processing, so time spent in the processor is
                        // not counted as silence.
                        _lastReceived = Environment.TickCount64;
                        accumulator.Add(buffer, size);
                        string input;
                        // IsCurrent is tested per message, so a Stop from inside the processor
                        // drops the rest of the batch.
                        while (IsCurrent(run) && (input = accumulator.Dequeue()) != null)
                            Process(input);
                        _lastReceived = Environment.TickCount64;
                    }
                }
                catch (Exception ex)
                {
                    if (IsCurrent(run))
                        LogException("Run", ex);
                }
                finally
                {
                    lock (_lock)
                    {
                        // Cleared only if it is still this socket, so a newer worker's socket
                        // after Stop and Start stays published.
                        if (_socket == socket && socket != null)
                            _socket = null;
                    }
                    Close(socket);
                }
                lock (_lock)
                {
                    if (!IsCurrent(run))
                        break;
                    _online = false;
                    _error = true;
                }
                RaiseStatus(XchgClientStatus.ConnectionError);
                stop.WaitOne(NorviVik.Constants.ServerXchgTimeoutSleep * 1000);
            }
        }

        private bool IsCurrent(int run)
        {
            return _started && run == _run;
        }

        /// <summary>
        /// One message at a time, in arrival order. Heartbeats only show the link is alive;
        /// envelopes without Data are control commands and never reach the processor.
        /// </summary>
        private void Process(string input)
        {
            DataTransport message;
            try { message = DataTransportManager.Deserialize(input); }
            catch (Exception ex) { LogException("Process", ex); return; }
            if (message == null || message.Command == Commands.Heartbeat || message.Data == null)
                return;
            RaiseStatus(XchgClientStatus.ReceivingData);
            DataTransport answer = null;
            _processing = true;
            // Read once per message; with no processor set, the message gets no answer. The
            // processor runs on the worker thread, so no reading happens until it returns, and an
            // exception counts as no answer.
            try { answer = _dataProcessor?.Invoke(message); }
            catch (Exception ex) { LogException("Process", ex); }
            finally { _processing = false; }
            // An answer goes through Send with delivery-queue storage, like any app message;
            // without one, the status goes back to ConnectionEstablished while online.
            if (answer != null)
                Send(answer, true);
            else if (_online)
                RaiseStatus(XchgClientStatus.ConnectionEstablished);
        }

        /// <summary>
        /// Sends a heartbeat when nothing went out for half the ping timeout, and drops a link
        /// that stayed silent for the ping and echo timeouts together (seconds).
        /// </summary>
        private void OnTimer()
        {
            if (!_online || !Monitor.TryEnter(_timerLock))
                return;
            try
            {
                var parameters = EvbeBexConfig.Config.MobileClientParams;
                var now = Environment.TickCount64;
                // With PingTimeout 30 and EchoTimeout 10, the link closes after more than 40000 ms
                // without received bytes; a running processor suspends this check.
                if (!_processing && now - _lastReceived > (parameters.PingTimeout + parameters.EchoTimeout) * 1000L)
                {
                    LogError("OnTimer", "no data from the server");
                    Close(_socket);
                    return;
                }
                // With PingTimeout 30, a heartbeat goes out once 15000 ms pass without any frame
                // sent, since every written frame resets _lastSent.
                if (now - _lastSent >= parameters.PingTimeout * 1000L / 2)
                    Write(DataTransportManager.Heartbeat);
            }
            catch (Exception ex)
            {
                LogException("OnTimer", ex);
            }
            finally
            {
                Monitor.Exit(_timerLock);
            }
        }

        /// <summary>
        /// Frames the payload, gzipped when over 128 bytes and smaller so: length (int32), CRC-32
        /// (the Hash bytes as they are), payload, delimiter.
        /// </summary>
        private bool Write(byte[] payload)
        {
            // A null result from Compress keeps the plain payload; without CompressionUtils set
            // up, nothing is compressed.
            if (payload.Length > 128 && CompressionUtils.Initialized)
                payload = CompressionUtils.Compress(payload) ?? payload;
            byte[] hash;
            using (var algo = new Crc32())
            {
                algo.Initialize();
                algo.ComputeHash(payload, 0, payload.Length);
                hash = algo.Hash;
            }
            // A 100-byte payload gives a frame of 108 bytes plus the delimiter size; the length is
            // written in the machine byte order that BitConverter uses.
            var frame = new byte[8 + payload.Length + Constants.ClientDataDelimiterSize];
            Buffer.BlockCopy(BitConverter.GetBytes(payload.Length), 0, frame, 0, 4);
            Buffer.BlockCopy(hash, 0, frame, 4, 4);
            Buffer.BlockCopy(payload, 0, frame, 8, payload.Length);
            Buffer.BlockCopy(Constants.ClientDataDelimiterArray, 0, frame, 8 + payload.Length, Constants.ClientDataDelimiterSize);
            Socket socket = null;
            try
            {
                lock (_sendLock)
                {
                    socket = _socket;
                    // Tested inside the send lock, so no frame can overtake the sign-in the worker
                    // writes while holding it.
                    if (socket == null || !_online)
                        return false;
                    // Send may take fewer bytes than offered, so the loop goes on from the count
                    // sent; a send timeout throws and drops the link.
                    for (int sent = 0; sent < frame.Length;)
                        sent += socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
                    _lastSent = Environment.TickCount64;
                }
                return true;
            }
            catch (Exception ex)
            {
                // A failed write drops the link; the worker then reconnects.
                LogException("Write", ex);
                Close(socket);
                return false;
            }
        }

        private void RaiseStatus(XchgClientStatus status)
        {
            // Handler exceptions are logged and swallowed so they never break the worker, the
            // timer or a send; handlers run on whichever of those threads raised the status.
            try { XchgClientStatusChangedEvent?.Invoke(this, status); }
            catch (Exception ex) { LogException("RaiseStatus", ex); }
        }

        private static void SetKeepAlive(Socket socket)
        {
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, Constants.XchgSocketKeepAliveTime / 1000);
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, Constants.XchgSocketKeepAliveInterval / 1000);
            }
            catch { }
        }

        private static void Close(Socket socket)
        {
            if (socket == null)
                return;
            try { socket.Shutdown(SocketShutdown.Both); } catch { }
            try { socket.Close(); } catch { }
        }

        // The log needs the platform set up; without it an entry is dropped.
        private static void LogError(string method, string s)
        {
            try { EvbeBexConfig.Logger.Error($"SocketClient.{method}: {s}"); } catch { }
        }

        private static void LogException(string method, Exception ex, string header = null)
        {
            try { EvbeBexConfig.Logger.Exception(ex, $"SocketClient.{method}"); } catch { }
        }
    }
}
