namespace WelviRex.App.Enums
{
    /// <summary>
    /// Names match DriverShiftEvents members but numbers differ; convert by name, never cast.
    /// </summary>
    public enum DriverApplicationExitCause
    {
        ApplicationExited,
        ApplicationClosed,
        GpsTurnedOff
    }
}
