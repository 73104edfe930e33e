/*
 * Callback type raised when a data order is clicked.
 */
namespace BradeLin.Desktop
{
    internal delegate void OrderClickDelegate(WelviRex.Xchg.DataOrder order);
}
