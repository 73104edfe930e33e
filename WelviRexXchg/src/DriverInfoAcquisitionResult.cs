/*
 * ResultOk aliases Success (1) and ResultNotLogged aliases NotAuthenticated (2).
 */
namespace WelviRex.Xchg
{
    public enum DriverInfoAcquisitionResult
    {
        ServerError,
        Success,
        NotAuthenticated,
        ResultOk = Success,
        ResultNotLogged = NotAuthenticated
    }
}
