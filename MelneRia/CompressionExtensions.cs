namespace MelneRia
{
    /// <summary>
    /// Byte-array forms of CompressionUtils, for a part of a buffer.
    /// </summary>
    public static class CompressionExtensions
    {
        public static bool IsCompressed(this byte[] data, int index, int count)
        {
            return CompressionUtils.IsCompressed(data, index, count);
        }

        public static byte[] Decompress(this byte[] data, int index, int count)
        {
            return CompressionUtils.Decompress(data, index, count);
        }
    }
}
