/*
 * Values 0–4 from ServerError to AlreadyRegistered; Error aliases ServerError.
 */
namespace WelviRex.Xchg
{
    public enum DriverPaymentSystemRegistrationResult
    {
        ServerError,
        Success,
        Confirmed,
        Refused,
        AlreadyRegistered,
        Error = ServerError
    }
}
