/*
 * Error aliases ServerError, the 0 default; NoData aliases DriverShiftIsAbsent (2).
 */
namespace WelviRex.Xchg
{
    public enum DriverShiftInfoAcquisitionResult
    {
        ServerError,
        Success,
        DriverShiftIsAbsent,
        Error = ServerError,
        NoData = DriverShiftIsAbsent
    }
}
