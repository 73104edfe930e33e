namespace WelviRex.Xchg
{
    /// <summary>
    /// Message type names sent as text through ToString, so renaming a member changes the wire
    /// value and breaks peers still using the old name; reordering is harmless for the text form.
    /// </summary>
    public enum Tags
    {
        ConfirmationProceeded,
        DriverRegistration,
        DriverRegistrationResult,
        RegistersQuery,
        RegistersData,
        DriverAuthentication,
        DriverAuthenticationResult,
        DriverInfoAcquisition,
        DriverInfoAcquisitionResult,
        DriverManageShiftsOperation,
        DriverManageShiftsResult,
        OrderBroadcastedToDriver,
        DriverCurrentLocation,
        OrderInfoAcquisition,
        OrderInfoAcquisitionResult,
        OrderAppointedToDriver,
        OrderDisappointedFromDriver,
        OrderAssignmentToDriver,
        OrderAssignmentToDriverResult,
        DriverManageStopsOperation,
        DriverManageStopsResult,
        OrderArchiveAcquisition,
        OrderArchiveAcquisitionResult,
        OrderDriverCommand,
        OrderDriverCommandResult,
        DriverChangePassword,
        DriverChangePasswordResult,
        UtilitiesQuery,
        UtilitiesResult,
        DriverCalcsAcquisition,
        DriverCalcsAcquisitionResult,
        ServerMessage,
        DriverShiftInfoAcquisition,
        DriverShiftInfoAcquisitionResult,
        DriverUserData,
        DriverParameters,
        DriverChatDataAcquisition,
        DriverChatDataAcquisitionResult,
        ParametersBroadcastedToDriver,
        DriverRegistrationParametersQuery,
        DriverRegistrationParametersData,
        DriverPaymentSystemRegistration,
        DriverPaymentSystemRegistrationResult,
        DriverPaymentBalanceReplenishment,
        DriverPaymentBalanceReplenishmentResult,
        DriverCommand,
        DriverCommandResult,
        DriverMessageFeedback
    }
}
