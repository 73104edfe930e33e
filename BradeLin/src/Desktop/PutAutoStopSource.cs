/*
 * Sources of an automatic stop. OrderFinish shares ClosedOrder's value, so the two cannot be told
 * apart.
 */
namespace BradeLin.Desktop
{
    public enum PutAutoStopSource
    {
        ClosedOrder,
        BeginShift,
        ByGPS,
        OrderFinish = ClosedOrder
    }
}
