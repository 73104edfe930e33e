/*
 * Registration outcomes are numbered 0 to 17, with four trailing aliases.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Outcome of driver registration, including the existing account state.
    /// </summary>
    public enum DriverRegistrationResult
    {
        ServerError,
        Success,
        LoginAlreadyUsed,
        CarAlreadyRegistered,
        RegistrarAbsent,
        Active,
        Inactive,
        Registering,
        Rejected,
        Dismissed,
        BadParameters,
        CannotRetrievePhotoFromLicense,
        ClientVersionMismatch,
        IpAddressBlocked,
        PhoneIsAlreadyUsed,
        PhoneIsFrequentlyUsed,
        /// <summary>
        /// ServerInternalError is 16, a separate value from ServerError (0), so a test against one
        /// misses the other.
        /// </summary>
        ServerInternalError,
        SmsIsSentButAccountIsBlocked,
        /// <summary>
        /// Accepted and Ok both equal Success (1), Suspended is 6 and WaitingForModerator is 7.
        /// </summary>
        Accepted = Success,
        Suspended = Inactive,
        WaitingForModerator = Registering,
        Ok = Success
    }
}
