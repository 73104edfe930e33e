/*
 * Reasons the taximeter can or cannot be used, from GPS and tariffs to driver and current order
 * state.
 */
namespace BradeLin.Taximeter.Calculations
{
    public enum TaximeterAvailability
    {
        Available,
        GPSTurnedOff,
        TariffsAbsent,
        DriverNotLoggedIn,
        DriverNotOnShift,
        NoCurrentOrder,
        CurrentOrderNotExecuted,
        CurrentOrderNotCalculatingByTaximeter,
        CurrentOrderTaximeterForbidden
    }
}
