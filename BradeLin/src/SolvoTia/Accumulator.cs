/*
 * Reassembles delimited, checksummed frames from raw byte chunks into a thread-safe queue of
 * strings. Add appends bytes to a growable buffer and immediately runs Parse. Parse walks each
 * delimiter position, checks the 8-byte header and CRC of the frame before it, decodes the payload
 * as UTF-8 (decompressing it first when flagged) and enqueues the text. Bytes after the last
 * delimiter are shifted to the buffer start and kept for the next Add. Every public member locks
 * the instance, so Parse always runs under that lock.
 */
using System;
using System.Collections.Generic;
using WelviRex.Xchg;
using MelneRia;
using MelneRia.Collections;
using MelneRia.Cryptography;

namespace SolvoTia
{
    public class Accumulator : Queue<string>
    {
        /// <summary>
        /// Both loggers are optional; every call site uses ?.Invoke, so null silences reporting.
        /// </summary>
        private readonly LoggerErrorDelegate LoggerError;
        private readonly LoggerExceptionDelegate LoggerException;

        public Accumulator(LoggerErrorDelegate loggerError = null, LoggerExceptionDelegate loggerException = null)
        {
            LoggerError = loggerError;
            LoggerException = loggerException;
        }

        /// <summary>
        /// Holds unparsed bytes from index 0 up to AcceptedSize and grows in Add when a chunk does
        /// not fit.
        /// </summary>
        private byte[] _buffer = new byte[8192];

        public int AcceptedSize { get; private set; }
        /// <summary>
        /// Hides Queue.Count so the read happens under the same lock as Parse's enqueues.
        /// </summary>
        public new int Count { get { lock (this) { return base.Count; } } }

        public void Add(byte[] data, int size)
        {
            lock (this)
            {
                if (AcceptedSize + size > _buffer.Length)
                {
                    // Resizes to exactly the needed length while keeping existing bytes, e.g. 8000
                    // accepted plus 500 new gives 8500.
                    Array.Resize(ref _buffer, AcceptedSize + size);
                }
                Buffer.BlockCopy(data, 0, _buffer, AcceptedSize, size);
                AcceptedSize += size;
                Parse();
            }
        }

        new private void Enqueue(string item)
        {
            lock (this)
            {
                base.Enqueue(item);
            }
        }

        new public string Dequeue()
        {
            lock (this)
            {
                // Returns null on an empty queue instead of throwing as Queue.Dequeue does.
                return (base.Count > 0 ? base.Dequeue() : null);
            }
        }

        new public string Peek()
        {
            lock (this)
            {
                if (base.Count <= 0)
                {
                    return null;
                }
                return base.Peek();
            }
        }

        public void Clear(bool processRest = true)
        {
            lock (this)
            {
                ClearAccepted(processRest);
                base.Clear();
            }
        }

        public void ClearAccepted(bool processRest = true)
        {
            lock (this)
            {
                if (processRest)
                {
                    Parse();
                }
                // Drops any tail left by Parse, such as a partial frame still waiting for its
                // delimiter.
                AcceptedSize = 0;
            }
        }

        public void MoveBuffer(Accumulator accumulator)
        {
            lock (this)
            {
                // Pending bytes are parsed first; afterwards both instances reference the same
                // array, not a copy.
                Parse();
                _buffer = accumulator._buffer;
                AcceptedSize = accumulator.AcceptedSize;
            }
        }

        private void Parse()
        {
            try
            {
                int done = 0;
                // done marks the start of the current frame; each i is a delimiter position within
                // the accepted bytes.
                foreach (int i in _buffer.Locate(index: 0, size: AcceptedSize, Constants.ClientDataDelimiterArray))
                {
                    // When i equals done, the frame between two delimiters is empty and is skipped
                    // without logging.
                    if (i > done)
                    {
                        int num = i - done, streamSize = 0;
                        bool ok = false;
                        // HeaderSize: StreamSize (4) + Crc32 (4)
                        if (num >= 8)
                        {
                            // For a delimiter at 20 with done 0, num is 20 and the header takes 8,
                            // leaving 12, so streamSize must be 1 to 12.
                            streamSize = BitConverter.ToInt32(_buffer, done);
                            uint crc32 = BitConverter.ToUInt32(_buffer, done + 4);
                            done += 8;
                            num -= 8;
                            if (streamSize > 0 && num >= streamSize)
                            {
                                using (var algo = new Crc32())
                                {
                                    algo.Initialize();
                                    algo.ComputeHash(_buffer, done, num);
                                    uint hash = BitConverter.ToUInt32(algo.Hash, 0);
                                    if (crc32 == hash)
                                    {
                                        ok = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            LoggerError?.Invoke("Parse", $"num ({num}) < HeaderSize ({8})");
                        }
                        if (ok)
                        {
                            try
                            {
                                bool isCompressed = _buffer.IsCompressed(done, streamSize);
                                if (isCompressed)
                                {
                                    byte[] plainBytes = _buffer.Decompress(done, streamSize);
                                    if (plainBytes != null && plainBytes.Length > 0)
                                    {
                                        string input = System.Text.Encoding.UTF8.GetString(plainBytes, 0, plainBytes.Length);
                                        if (input.Length > 0)
                                        {
                                            Enqueue(input);
                                        }
                                    }
                                }
                                else
                                {
                                    string input = System.Text.Encoding.UTF8.GetString(_buffer, done, streamSize);
                                    if (input.Length > 0)
                                    {
                                        Enqueue(input);
                                    }
                                }
                            }
                            // при фатальной ошибке отбрасываем
                            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
                            {
                                LoggerException?.Invoke("Parse", ex);
                            }
                        }
                    }
                    else if (i < done)
                    {
                        LoggerError?.Invoke("Parse", $"idx ({i}) < previous ({done})");
                    }
                    // The next frame starts right after the delimiter, whether or not this frame
                    // was accepted.
                    done = i + Constants.ClientDataDelimiterSize;
                }
                // Bytes past the last delimiter move to the front. With no delimiter found, done
                // stays 0 and everything is kept.
                int left = AcceptedSize - done;
                Buffer.BlockCopy(_buffer, done, _buffer, 0, left);
                AcceptedSize = left;
            }
            catch (Exception ex)
            {
                // AcceptedSize is only updated after the loop, so an exception leaves it unchanged
                // and the same bytes are scanned again on the next call.
                LoggerException?.Invoke("Parse", ex);
            }
        }
    }
}
