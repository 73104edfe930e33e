using WelviRex;

namespace ManageGeoInfoCommon
{
    /// <summary>
    /// Takes the route points as an array and returns a PointSetRoute.
    /// </summary>
    public delegate PointSetRoute CalculateRouteDelegate(Point[] points);
}
