/*
 * Six command values, implicitly numbered 0 (Start) through 5 (ConfirmProceeded).
 */
namespace WelviRex.Xchg
{
    public enum Commands
    {
        Start,
        Stop,
        Heartbeat,
        Transfer,
        Answer,
        ConfirmProceeded
    }
}
