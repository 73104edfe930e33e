/*
 * Eighteen distinct outcome codes numbered 0 (ServerError, also the default) to 17
 * (WithoutBlackBox), plus five aliases that share values with them.
 */
namespace WelviRex.Xchg
{
    public enum DriverManageShiftsResult
    {
        ServerError,
        Success,
        DriverIsNotOnShift,
        DriverIsNotAuthenticated,
        CarAlreadyIsOnShift,
        DriverSignAlreadyUsed,
        CarIsNotRegistered,
        OpenedOrdersPresent,
        DriverIsAlreadyOnShiftOnAnotherCar,
        TariffNotDefined,
        DisallowedDevice,
        DriverCanNotPerformOperation,
        Banned,
        ClientSideError,
        DriverBlocked,
        NotCorrectParams,
        OkWithoutSignature,
        WithoutBlackBox,
        /// <summary>
        /// Aliases equal their targets; Enum.ToString may print either name for a shared value.
        /// </summary>
        Ok = Success,
        CanNotPerformOperation = DriverCanNotPerformOperation,
        HasUnfinishedOrder = OpenedOrdersPresent,
        NoActiveShift = DriverIsNotOnShift,
        ServerSideError = ServerError
    }
}
