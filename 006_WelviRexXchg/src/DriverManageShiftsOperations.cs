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
        Finish,
        PutOnStop,
        ToWork,
        ShiftClosing,
        ShiftOpening,
        End,
        Set,
        OpenStore,
        change_car,
        ReceiveInfo,
        AcquiringShiftAvocation,
        RegisterShiftStopDriverAppGpsOff
    }
}
