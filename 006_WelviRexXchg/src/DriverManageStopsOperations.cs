namespace WelviRex.Xchg
{
    /// <summary>
    /// Operations on a driver's place at an auto stop.
    /// </summary>
    public enum DriverManageStopsOperations
    {
        SetToStop,
        LeaveStop,
        BalkTurn,
        DeleteFromQueue,
        MoveToQueueEnd,
        PutInQueue,
        RequestStop,
        SetAutoStopOff,
        SetAutoStopOn,
        Remove,
        PutOnAutoStop
    }
}
