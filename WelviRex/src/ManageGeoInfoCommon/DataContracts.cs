using WelviRex;
using WelviRex.App;

namespace ManageGeoInfoCommon
{
  public class PointRoute
  {
    public Point PointA { get; set; }

    public Point PointB { get; set; }

    public int Distance { get; set; }

    public int Duration { get; set; }

    public Point[] PassPoints { get; set; }
  }

  /// <summary>
  /// Distance and Duration are stored separately from Route and are not recomputed when Route
  /// changes.
  /// </summary>
  public class PointSetRoute
  {
    public PointRoute[] Route { get; set; }

    public int Distance { get; set; }

    public int Duration { get; set; }
  }
}
