/*
 * Forbidden is 1, Success 2; UnknownProvider and OK alias them respectively.
 */
namespace WelviRex.Xchg
{
    public enum DriverRegistrationParametersQueryResult
    {
        ServerError,
        Forbidden,
        Success,
        OK = Success,
        UnknownProvider = Forbidden
    }
}
