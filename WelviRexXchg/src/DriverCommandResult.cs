/*
 * Error aliases ServerError, which is 0 and the default; Success 1.
 */
namespace WelviRex.Xchg
{
    public enum DriverCommandResult
    {
        ServerError,
        Success,
        Error = ServerError
    }
}
