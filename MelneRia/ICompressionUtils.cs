using System.IO;

namespace MelneRia
{
    /// <summary>
    /// Compression service a platform implements; CompressionUtils forwards every call to one
    /// instance of it.
    /// </summary>
    public interface ICompressionUtils
    {
        bool IsCompressed(byte[] data, int index = 0, int count = -1);
        byte[] Compress(byte[] data);
        byte[] Decompress(byte[] data, int index = 0, int count = -1);
        MemoryStream Decompress(Stream data);
    }
}
