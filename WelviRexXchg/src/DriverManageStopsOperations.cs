/*
 * Seven operations valued 0–6; PutInQueue, DeleteFromQueue, Remove and MoveToQueueEnd alias
 * SetToStop, LeaveStop (both) and BalkTurn.
 */
namespace WelviRex.Xchg
{
    public enum DriverManageStopsOperations
    {
        SetToStop,
        LeaveStop,
        BalkTurn,
        RequestStop,
        SetAutoStopOff,
        SetAutoStopOn,
        PutOnAutoStop,
        PutInQueue = SetToStop,
        DeleteFromQueue = LeaveStop,
        Remove = LeaveStop,
        MoveToQueueEnd = BalkTurn
    }
}
