using System;
using WelviRex;

namespace ManageGeoInfoCommon
{
    /// <summary>
    /// Computes a linear distance for a point array, returned as an Int32.
    /// </summary>
    public delegate Int32 CalculateLinearDistanceDelegate(Point[] points);
}
