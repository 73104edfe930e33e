/*
 * There are two lookup kinds, 0 and 1, and the four trailing names are aliases, so NearestStop
 * equals BelongAutoStop.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Kinds of utility lookup.
    /// </summary>
    public enum UtilityTypes
    {
        BelongAutoStop,
        PointByAddress,
        AutostopList = BelongAutoStop,
        NearestStop = BelongAutoStop,
        RoadQualityEvaluation = PointByAddress,
        Coordinates = PointByAddress
    }
}
