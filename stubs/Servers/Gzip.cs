// Stand-in service-list center: the gzip body it serves.
using System.IO;
using System.IO.Compression;

namespace Servers
{
    /// <summary>
    /// The service list goes out gzipped; framing uses the app's own BradeLin.Platform.CompressionUtils.
    /// </summary>
    public static class Gzip
    {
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
