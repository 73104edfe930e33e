/*
 * Command outcomes are numbered 0 to 25, with five trailing aliases onto earlier members.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Driver command outcome; adds operation, tariff, phone call and payment failures to the
    /// assignment refusals.
    /// </summary>
    public enum OrderDriverCommandResult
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
        /// This extra member at 9 shifts every later shared name up by one against
        /// OrderAssignmentToDriverResult; for example, DriverNotAcceptBankCard is 10 here and 9
        /// there.
        /// </summary>
        DriverCanNotPerformOperation,
        DriverNotAcceptBankCard,
        DriverClientDisabled,
        ClientDriverDisabled,
        TariffNotDetermined,
        PhoneCallError,
        OrderPaymentError,
        ChangedBySystem,
        CommandNotAllowed,
        DriverRatingBelowTheClass,
        DriverRatingIsLow,
        /// <summary>
        /// OKAndAutoStop (20) and OKWithoutData (21) are not equal to Success (1), so a test for
        /// Success alone misses them.
        /// </summary>
        OKAndAutoStop,
        OKWithoutData,
        OrderAlreadyAssigned,
        OrderNotAvailableReadState,
        Refused,
        RefusedAndOrderDeleted,
        OK = Success,
        DriverCanNotPerform = DriverCanNotPerformOperation,
        OrderNotFound = OrderIsAbsent,
        NotEnoughBalance = DriverBalanceIsTooLow,
        IsAlreadyTaken = AnotherDriverAssigned
    }
}
