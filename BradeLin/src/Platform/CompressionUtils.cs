using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using BradeLin.Platform;
using MelneRia;

namespace BradeLin.Platform
{
    /// <summary>
    /// Содержит методы сжатия и разжатия потоков, данных в массивах.
    /// </summary>
    public class CompressionUtils : ICompressionUtils
    {
        /// <summary>
        /// Проверяет, является ли массив данных сжатым.
        /// </summary>
        /// <param name="data">Данные, который могут быть сжатыми.</param>
        /// <param name="index">Начальный позиция данных в массиве.</param>
        /// <param name="count">Количество данных в массиве.</param>
        /// <returns>true - данные сжаты.</returns>
        public bool IsCompressed(byte[] data, int index = 0, int count = -1)
        {
            // A count from 1 to 2 is too short to hold the two-byte gzip header, so the data is
            // reported as not compressed. A count of 0 or less does not take this branch.
            if (data == null || data.Length == 0 || count > 0 && count <= sizeof(short))
                return false;
            try
            {
                // Reads two bytes at index in the machine's byte order; this assumes a
                // little-endian device, so a gzip stream starting 1F 8B reads as 0x8B1F. An index
                // too close to the end throws, which the catch below turns into false.
                if (BitConverter.ToUInt16(data, index) != 0x8B1F)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сжимает массив данных.
        /// </summary>
        /// <param name="data">Данные, которые нужно сжать.</param>
        /// <returns>Данные после сжатия или null.</returns>
        public byte[] Compress(byte[] data)
        {
            // Null or empty input is returned as it is, not as null.
            if (data == null || data.Length == 0)
                return data;
            try
            {
                using (var fromStream = new MemoryStream())
                {
                    // The GZipStream must be disposed before ToArray, because disposing flushes
                    // the final block and trailer; reading earlier would give a truncated stream.
                    using (var ds = new GZipStream(fromStream, CompressionMode.Compress))
                    {
                        ds.Write(data, 0, data.Length);
                    }
                    var compressedData = fromStream.ToArray();
                    // When gzip would not make the data smaller, the original bytes are returned
                    // instead, so callers must use IsCompressed to tell which form they got.
                    if (compressedData.Length == 0 || compressedData.Length > data.Length)
                        return data;
                    return compressedData;
                }
            }
            catch {}
            // Any failure during compression also returns the original input unchanged.
            return data;
        }

        /// <summary>
        /// Расжимает массив данных.
        /// </summary>
        /// <param name="data">Данные, которые нужно разжать.</param>
        /// <param name="index">Начальный позиция данных в массиве.</param>
        /// <param name="count">Количество данных в массиве.</param>
        /// <returns>Данные после расжатия или null, если данные не сжаты.</returns>
        public byte[] Decompress(byte[] data, int index = 0, int count = -1)
        {
            if (data == null || data.Length == 0)
                return null;
            // Input without the gzip header gives null rather than the same bytes, so null means
            // "not compressed" as well as "failed".
            if (!IsCompressed(data, index, count))
                return null;

            try
            {
                using (var outStream = new MemoryStream())
                {
                    // A negative count means everything from index to the end. A positive count is
                    // used as given, so index plus count must not run past the array, or the
                    // constructor throws and the method returns null.
                    using (var inStream = new MemoryStream(data, index, count < 0 ? data.Length - index : count))
                    {
                        using (var ds = new GZipStream(inStream, CompressionMode.Decompress))
                        {
                            ds.CopyTo(outStream);
                        }
                    }
                    return outStream.ToArray();
                }
            }
            catch {}
            return null;
        }

        /// <summary>
        /// Расжимает поток данных.
        /// </summary>
        /// <param name="data">Данные, которые нужно разжать.</param>
        /// <returns>Данные после расжатия или null.</returns>
        public MemoryStream Decompress(Stream data)
        {
            // Needs a seekable stream, because Length is read. The GZipStream disposes the source
            // stream when it finishes.
            if (data == null || data.Length <= 0)
                return null;
            try
            {
                var outMemory = new MemoryStream();
                using (var gzipStream = new GZipStream(data, CompressionMode.Decompress))
                {
                    gzipStream.CopyTo(outMemory);
                }
                // The result is rewound to the start so the caller can read it right away; the
                // caller owns and must dispose it.
                outMemory.Seek(0, SeekOrigin.Begin);
                return outMemory;
            }
            catch {}
            return null;
        }

        /// <summary>
        /// Установка сервиса.
        /// </summary>
        public static void Setup()
        {
            MelneRia.CompressionUtils.Setup(new CompressionUtils());
        }
    }
}
