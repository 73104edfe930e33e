/*
 * OK aliases Success (1); ServerError is 0, which unset fields hold.
 */
namespace WelviRex.Xchg
{
    public enum OrderArchiveAcquisitionResult
    {
        ServerError,
        Success,
        OK = Success
    }
}
