/*
 * Stop outcomes run 0 to 9; the three trailing names reuse existing values rather than adding new
 * ones.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Outcome of a stop operation.
    /// </summary>
    public enum DriverManageStopsResult
    {
        ServerError,
        Success,
        DriverIsNotOnShift,
        DriverIsNotOnStop,
        DriverIsAlreadyOnStop,
        OpenedOrdersPresent,
        DriverCanNotPerformOperation,
        BalanceIsTooLowToStop,
        ChangedBySystem,
        StopIsNotPossible,
        /// <summary>
        /// OK equals Success (1), DriverCanNotPerform is 6 and DriverIsAlreadyOnTheStopOrder is 4.
        /// </summary>
        OK = Success,
        DriverCanNotPerform = DriverCanNotPerformOperation,
        DriverIsAlreadyOnTheStopOrder = DriverIsAlreadyOnStop
    }
}
