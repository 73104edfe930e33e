namespace WelviRex.Xchg
{
    /// <summary>
    /// Kinds of utility lookup.
    /// </summary>
    public enum UtilityTypes
    {
        BelongAutoStop,
        PointByAddress,
        AutostopList,
        RoadQualityEvaluation,
        NearestStop,
        Coordinates
    }
}
