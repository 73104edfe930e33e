/*
 * SetClientRelation aliases SetDriverClientRelations, value 1; Logout 2, SendLocation 3.
 */
namespace WelviRex.Xchg
{
    public enum DriverCommands
    {
        DispatcherCallsMe,
        SetDriverClientRelations,
        Logout,
        SendLocation,
        SetClientRelation = SetDriverClientRelations
    }
}
