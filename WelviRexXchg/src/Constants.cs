/*
 * Shared numeric limits, timeouts and a message delimiter, whose UTF-8 bytes and byte count are
 * computed once when the type initializes.
 */
using System.Text;

namespace WelviRex.Xchg
{
    public static class Constants
    {
        public const string ClientDataDelimiter = "Y=T=A=X=I=M=S=G=";
        public static readonly byte[] ClientDataDelimiterArray;
        public static readonly int ClientDataDelimiterSize;
        /// <summary>
        /// Equals 1024 × 1024.
        /// </summary>
        public const int ClientMaxMessageSize = 1048576;
        public const int ClientXchgBufferSize = 8192;
        public const int NoClientDataWaitTimeout = 10;
        public const int NoServerDataWaitTimeout = 10;
        public const int XchgThreadShutdownWaitTimeout = 100;

        //keep-alive
        public const int XchgSocketKeepAliveTime = 300000;
        public const int XchgSocketKeepAliveInterval = 1000;

        static Constants()
        {
            ClientDataDelimiterArray = Encoding.UTF8.GetBytes(ClientDataDelimiter);
            // Taken from the encoded bytes, not the string length; for this ASCII delimiter both
            // are 16.
            ClientDataDelimiterSize = ClientDataDelimiterArray.Length;
        }
    }
}
