using System.Security.Cryptography;

namespace MelneRia.Cryptography
{
    /// <summary>
    /// Standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final XOR 0xFFFFFFFF).
    /// Hash holds the 4 bytes big-endian.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        private static readonly uint[] Table = CreateTable();

        private uint _crc;

        public Crc32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            _crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            uint crc = _crc;
            for (int i = ibStart; i < ibStart + cbSize; i++)
                crc = (crc >> 8) ^ Table[(crc ^ array[i]) & 0xFF];
            _crc = crc;
        }

        protected override byte[] HashFinal()
        {
            uint crc = ~_crc;
            return new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint entry = i;
                for (int j = 0; j < 8; j++)
                    entry = (entry & 1) != 0 ? (entry >> 1) ^ 0xEDB88320 : entry >> 1;
                table[i] = entry;
            }
            return table;
        }
    }
}
