/*
 * Six values 0–5; OrderChange aliases OrderCommand (2) and ProviderChange aliases DriverCommand
 * (3).
 */
namespace WelviRex.Xchg
{
    public enum DriverMessageType
    {
        SOS,
        CallRequest,
        OrderCommand,
        DriverCommand,
        OrderReject,
        ServiceChange,
        OrderChange = OrderCommand,
        ProviderChange = DriverCommand
    }
}
