/*
 * Three integer timeouts sent in DataDriverAuthenticationResult.MobileClientParams.
 */
namespace WelviRex.Xchg
{
    public class MobileClientParams
    {
        public int EchoTimeout;

        public int PingTimeout;

        public int ServerSendTimeout;
    }
}
