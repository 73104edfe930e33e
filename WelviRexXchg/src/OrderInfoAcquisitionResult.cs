/*
 * OK aliases Success (1); OrderNotFound aliases OrderIsAbsent (2).
 */
namespace WelviRex.Xchg
{
    public enum OrderInfoAcquisitionResult
    {
        ServerError,
        Success,
        OrderIsAbsent,
        OK = Success,
        OrderNotFound = OrderIsAbsent
    }
}
