namespace WelviRex.Xchg
{
    /// <summary>
    /// Why a login failed; anything besides Success denies the session, including shift-off reasons
    /// and client version or clock mismatches.
    /// </summary>
    public enum DriverAuthenticationResult
    {
        ServerError,
        Success,
        InvalidUserOrPassword,
        Inactive,
        Registering,
        Rejected,
        Dismissed,
        ShiftOffByOverman,
        ShiftOffDirtyCar,
        ShiftOffByDispatcher,
        ShiftOffOrderObstruction,
        ShiftOffByAdministration,
        ShiftOffNonPayment,
        IncompatibleClientVersion,
        InvalidClientDateTime,
        DisallowedDevice,
        Ill,
        Vacation,
        Lost
    }
}
