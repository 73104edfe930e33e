/*
 * Error aliases ServerError, value 0 and the default; Success is 1.
 */
namespace WelviRex.Xchg
{
    public enum DriverCalcsAcquisitionResult
    {
        ServerError,
        Success,
        Error = ServerError
    }
}
