/*
 * Two outcome codes: ServerError is 0, the default, Success is 1.
 */
namespace WelviRex.Xchg
{
    public enum DataRegistersQueryResult
    {
        ServerError,
        Success
    }
}
