/*
 * Ten kinds, 0 (CarColors) to 9 (CarsOnStops); keys of RegisterHashes and entries of Requested.
 */
namespace WelviRex.Xchg
{
    public enum RegisterTypes
    {
        CarColors,
        CarMakers,
        CarModels,
        CarClasses,
        OrderTypes,
        Towns,
        Streets,
        Tariffs,
        AutoStops,
        CarsOnStops
    }
}
