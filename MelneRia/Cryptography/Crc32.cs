using System.Security.Cryptography;

namespace MelneRia.Cryptography
{
    /// <summary>
    /// Standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final XOR 0xFFFFFFFF).
    /// Hash holds the 4 bytes big-endian. As its callers use it: each ComputeHash goes on from the
    /// bytes given before (only Initialize starts again), and Hash is the held array itself.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        private static readonly uint[] Table = CreateTable();

        private uint _crc;
        private bool _computed;

        public Crc32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        /// <summary>Starts again, except when ComputeHash calls it after handing out a hash.</summary>
        public override void Initialize()
        {
            if (!_computed)
                _crc = 0xFFFFFFFF;
            _computed = false;
        }

        public override byte[] Hash => HashValue;

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            uint crc = _crc;
            for (int i = ibStart; i < ibStart + cbSize; i++)
                crc = (crc >> 8) ^ Table[(crc ^ array[i]) & 0xFF];
            _crc = crc;
        }

        protected override byte[] HashFinal()
        {
            _computed = true;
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
