// Stands in for the phone platform's gzip behind MelneRia.CompressionUtils (the app's Platform/CompressionUtils), so the server frames and unframes as the app does.
using System.IO;
using System.IO.Compression;
using MelneRia;

namespace Servers
{
    /// <summary>
    /// gzip as the app's own: Compress returns the input when gzip is not smaller, Decompress
    /// returns null for data without the gzip magic.
    /// </summary>
    public class Gzip : ICompressionUtils
    {
        public bool IsCompressed(byte[] data, int index = 0, int count = -1)
        {
            if (data == null || data.Length < index + 2 || count >= 0 && count <= 2)
                return false;
            return data[index] == 0x1F && data[index + 1] == 0x8B;
        }

        public byte[] Compress(byte[] data)
        {
            if (data == null || data.Length == 0)
                return data;
            using (var mem = new MemoryStream())
            {
                using (var gz = new GZipStream(mem, CompressionMode.Compress))
                    gz.Write(data, 0, data.Length);
                var packed = mem.ToArray();
                return packed.Length == 0 || packed.Length > data.Length ? data : packed;
            }
        }

        public byte[] Decompress(byte[] data, int index = 0, int count = -1)
        {
            if (!IsCompressed(data, index, count))
                return null;
            try
            {
                using (var input = new MemoryStream(data, index, count < 0 ? data.Length - index : count))
                using (var gz = new GZipStream(input, CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    gz.CopyTo(output);
                    return output.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        public MemoryStream Decompress(Stream data)
        {
            if (data == null)
                return null;
            try
            {
                var output = new MemoryStream();
                using (var gz = new GZipStream(data, CompressionMode.Decompress))
                    gz.CopyTo(output);
                output.Seek(0, SeekOrigin.Begin);
                return output;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Always gzip, for the service list the center serves compressed whatever its size.
        /// </summary>
        public static byte[] Pack(byte[] data)
        {
            using (var mem = new MemoryStream())
            {
                using (var gz = new GZipStream(mem, CompressionLevel.Optimal))
                    gz.Write(data, 0, data.Length);
                return mem.ToArray();
            }
        }
    }
}
