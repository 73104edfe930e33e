using System.IO;

namespace MelneRia
{
    /// <summary>
    /// Single static entry point to compression. Call Setup before any other member: until then
    /// every forwarder hits a null instance and throws NullReferenceException.
    /// </summary>
    public static class CompressionUtils
    {
        /// <summary>
        /// Shared for callers to lock on. Nothing in this class locks on it.
        /// </summary>
        public static readonly object KeeperHook = new object();

        private static ICompressionUtils _Instance;

        public static bool Initialized { get { return _Instance != null; } }

        /// <summary>
        /// Calling this again replaces the current instance for all later calls.
        /// </summary>
        public static void Setup(ICompressionUtils instance) { _Instance = instance; }

        public static bool IsCompressed(byte[] data, int index = 0, int count = -1) { return _Instance.IsCompressed(data, index, count); }
        public static byte[] Compress(byte[] data) { return _Instance.Compress(data); }
        public static byte[] Decompress(byte[] data, int index = 0, int count = -1) { return _Instance.Decompress(data, index, count); }
        public static MemoryStream Decompress(Stream data) { return _Instance.Decompress(data); }
    }
}
