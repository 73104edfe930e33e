/*
 * Error and NoSuchDriver alias ServerError (0) and InvalidUserOrPassword (2).
 */
namespace WelviRex.Xchg
{
    public enum DriverChangePasswordResult
    {
        ServerError,
        Success,
        InvalidUserOrPassword,
        Error = ServerError,
        NoSuchDriver = InvalidUserOrPassword
    }
}
