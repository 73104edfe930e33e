namespace WelviRex.Xchg
{
    /// <summary>
    /// Outcome of a registration parameters query.
    /// </summary>
    public enum DriverRegistrationParametersQueryResult
    {
        ServerError,
        Forbidden,
        Success,
        UnknownProvider,
        OK = Success
    }
}
