/*
 * GPS states, plus callback types reporting GPS status changes and new current locations from
 * ManageLocation.
 */
using BradeLin.Common;
using BradeLin.Platform;
using NorviVik;

namespace BradeLin.Platform
{
    public enum GPSStatus
    {
        Off,
        On,
        Trying,
        Unknown
    }

    public delegate void GPSStatusChangeNotifier(GPSStatus status);
    public delegate void LocationChangeNotifier(ManageLocation.CurrentLocation currentLocation);
}
