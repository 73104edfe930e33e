/*
 * Shift operations are numbered 0 to 15 in declaration order, followed by four aliases onto
 * EndShift, SetState and GetState.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Shift operations, including app lifecycle and GPS events.
    /// </summary>
    public enum DriverManageShiftsOperations
    {
        BeginShift,
        EndShift,
        GetState,
        SetState,
        ApplicationExited,
        ApplicationClosed,
        GpsTurnedOff,
        ApplicationOpened,
        PutOnStop,
        ToWork,
        ShiftClosing,
        ShiftOpening,
        OpenStore,
        change_car,
        AcquiringShiftAvocation,
        RegisterShiftStopDriverAppGpsOff,
        /// <summary>
        /// Finish and End are both 1, so a switch cannot list them beside EndShift as separate
        /// cases.
        /// </summary>
        Finish = EndShift,
        End = EndShift,
        Set = SetState,
        ReceiveInfo = GetState
    }
}
