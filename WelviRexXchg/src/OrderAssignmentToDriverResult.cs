/*
 * Assignment outcomes are numbered 0 to 17, and the last four names alias earlier members.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Assignment refusals; the same names appear in OrderDriverCommandResult for shared cases.
    /// </summary>
    public enum OrderAssignmentToDriverResult
    {
        ServerError,
        Success,
        OrderIsAbsent,
        DriverIsNotOnShift,
        DriverBalanceIsTooLow,
        DriverIsOnOrder,
        AnotherDriverAssigned,
        OrderBroadcasted,
        DriverCanNotPerformOrder,
        /// <summary>
        /// DriverNotAcceptBankCard is 9 here but 10 in OrderDriverCommandResult, so values from 9
        /// up differ between the two enums.
        /// </summary>
        DriverNotAcceptBankCard,
        DriverClientDisabled,
        ClientDriverDisabled,
        AlreadyConfirmed,
        DeclinedByServer,
        DeclinedOrderRecipientCondition,
        DeclinedStartTimeElapsed,
        NoAssignmentToAnyHomes,
        OrderCanceled,
        /// <summary>
        /// The four aliases share values: Confirmed is 1, AssignedToOtherDrv 6,
        /// DeclinedBalanceTooLow 4 and DeclinedORderHasNoRecipient 2.
        /// </summary>
        Confirmed = Success,
        AssignedToOtherDrv = AnotherDriverAssigned,
        DeclinedBalanceTooLow = DriverBalanceIsTooLow,
        DeclinedORderHasNoRecipient = OrderIsAbsent
    }
}
