/*
 * Callback types for geocoded addresses, integer route distances, geo-service errors and current
 * address changes.
 */
namespace BradeLin.Common.GeoServices
{
    public delegate void LocationGeoCodeResultDelegate(string address);
    public delegate void RouteDistanceResultDelegate(int distance);
    public delegate void GeoServiceErrorDelegate();
}

namespace BradeLin.Platform
{
    public delegate void CurrentAddressChangeNotifier(string address);
}
