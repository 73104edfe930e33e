/*
 * Declares a callback that takes one Xchg transport message and returns another.
 */
namespace SolvoTia
{
    public delegate WelviRex.Xchg.DataTransport AcceptedDataProcessor(WelviRex.Xchg.DataTransport message);
}
