/*
 * Only DriverBalanceChange, value 0, so default-initialized Type fields equal it.
 */
namespace WelviRex.Xchg
{
    public enum ServerMessageTypes
    {
        DriverBalanceChange
    }
}
