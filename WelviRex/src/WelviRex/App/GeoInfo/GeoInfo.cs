using System;
using System.Collections.Generic;

namespace WelviRex.App.GeoInfo
{
  /// <summary>
  /// Функции для работы с географическими координатами
  /// </summary>
  public static class GeoInfo
  {
    /// <summary>
    /// Радиус Земли в метрах
    /// </summary>
    public const int EarthRadius = 6372795;

    /// <summary>
    /// Длина окружности Земли, м
    /// </summary>
    public const int EarthCircumference = 40041451; // EarthRadius * 2 * PI

    /// <summary>
    /// 1 градус широты равен этому расстоянию, м
    /// </summary>
    public const double LatitudeDegreeDistance = 111000;

    /// <summary>
    /// Указанная точка находится внутри многоугольника?
    /// </summary>
    public static bool PointInPolygon(IList<Point> polygon, Point point)
    {
      if (polygon == null)
        throw new ArgumentNullException("polygon");

      if (point == null || !point.Defined)
        throw new ArgumentNullException("point");

      if (polygon.Count < 3)
        throw new ArgumentException("polygon.Count < 3");

      var polyCorners = polygon.Count;
      var polyX = point.x;
      var polyY = point.y;
      // j starts at the last vertex, so the first edge tested runs from last to first; the polygon
      // need not repeat its first point to close.
      var j = polyCorners - 1;
      bool oddNodes = false;

      for (var i = 0; i < polyCorners; i++)
      {
        // Counts only edges that straddle the line through the point at its y. The < / >= split
        // counts a vertex lying on that line once and keeps the two y values distinct, so the
        // division below never divides by zero.
        if (polygon[i].y < polyY && polygon[j].y >= polyY ||
          polygon[j].y < polyY && polygon[i].y >= polyY)
        {
          if (polygon[i].x <= polyX || polygon[j].x <= polyX)
          {
            // Flips on each crossing to the left of the point; an odd count means inside. Here x
            // is latitude and y is longitude.
            oddNodes ^= (polygon[i].x + (polyY - polygon[i].y) / (polygon[j].y - polygon[i].y) * (polygon[j].x - polygon[i].x) < polyX);
          }
        }
        j = i;
      }

      return oddNodes;
    }

    /// <summary>
    /// Указанная точка находится внутри прямоугольника, который задан нижним левым и верхним правым углами?
    /// </summary>
    public static bool PointInRectangle(Point lowerCorner, Point upperCorner, Point point)
    {
      if (lowerCorner == null || !lowerCorner.Defined)
        throw new ArgumentNullException("lowerCorner");

      if (upperCorner == null || !upperCorner.Defined)
        throw new ArgumentNullException("upperCorner");

      if (point == null || !point.Defined)
        throw new ArgumentNullException("point");

      // Corners are added in order around the rectangle so that no two edges cross.
      var polyPoints = new List<Point>();
      polyPoints.Add(lowerCorner);
      polyPoints.Add(new Point(upperCorner.lat, lowerCorner.lon));
      polyPoints.Add(upperCorner);
      polyPoints.Add(new Point(lowerCorner.lat, upperCorner.lon));

      return PointInPolygon(polyPoints, point);
    }

    /// <summary>
    /// Расстояние между точками на поверхности сферы, м
    /// </summary>
    /// <returns>Расстояние между точками</returns>
    public static int LinearDistance(Point point1, Point point2)
    {
      if (point1 == null || !point1.Defined)
        throw new ArgumentNullException("point1");

      if (point2 == null || !point2.Defined)
        throw new ArgumentNullException("point2");

      var lat1 = point1.lat * Math.PI / 180.0;
      var lat2 = point2.lat * Math.PI / 180.0;
      var long1 = point1.lon * Math.PI / 180.0;
      var long2 = point2.lon * Math.PI / 180.0;
      var cl1 = Math.Cos(lat1);
      var cl2 = Math.Cos(lat2);
      var sl1 = Math.Sin(lat1);
      var sl2 = Math.Sin(lat2);
      var delta = long2 - long1;
      var cdelta = Math.Cos(delta);
      var sdelta = Math.Sin(delta);
      var y = Math.Sqrt(Math.Pow(cl2 * sdelta, 2) + Math.Pow(cl1 * sl2 - sl1 * cl2 * cdelta, 2));
      var x = sl1 * sl2 + cl1 * cl2 * cdelta;

      // Returns whole metres. The largest result, half the circumference (about 20,020,726), fits
      // in int. One degree of latitude gives about 111,226.
      return (int)Math.Round((Math.Atan2(y, x) * EarthRadius));
    }

    /// <summary>
    /// Линейное расстояние (здесь - кратчайшая дистанция между точками на поверхности сферы) в метрах.
    /// Например:
    /// для 2 точек a, b. Считается расстояние между a и b
    /// для 3 точек a, b, c. Считается расстояние между a и b, плюс кратчайшая дистанция между точками b и c
    /// для 4 точек a, b, c, d. Считается расстояние между a и b, плюс кратчайшая дистанция между точками b и c плюс кратчайшая дистанция между точками c и d
    /// и т.д.
    /// </summary>
    public static int LinearDistance(Point[] points)
    {
      if (points == null)
        throw new ArgumentNullException("points");

      if (points.Length < 2)
        throw new ArgumentException("points.Length < 2");

      // Each leg is rounded before summing, so the total can differ by up to 0.5 m per leg from a
      // single rounding of the exact sum.
      var r = 0;
      for (var i = 0; i < points.Length - 1; i++)
      {
        r += LinearDistance(points[i], points[i + 1]);
      }

      return r;
    }

    /// <summary>
    /// Great-circle midpoint, rounded to 5 decimals by Point. A null argument throws
    /// NullReferenceException. Along one meridian it averages latitudes: (55, 37) and (57, 37) give
    /// (56, 37).
    /// </summary>
    public static Point MidPoint(Point posA, Point posB)
    {
      var dLng = DegreesToRadians(posB.lon - posA.lon);
      var Bx = Math.Cos(DegreesToRadians(posB.lat)) * Math.Cos(dLng);
      var By = Math.Cos(DegreesToRadians(posB.lat)) * Math.Sin(dLng);

      var newLat = RadiansToDegrees(Math.Atan2(Math.Sin(DegreesToRadians(posA.lat)) + Math.Sin(DegreesToRadians(posB.lat)), Math.Sqrt((Math.Cos(DegreesToRadians(posA.lat)) + Bx) * (Math.Cos(DegreesToRadians(posA.lat)) + Bx) + By * By)));
      var newLng = posA.lon + RadiansToDegrees(Math.Atan2(By, Math.Cos(DegreesToRadians(posA.lat)) + Bx));

      return new Point(newLat, newLng);
    }

    /// <summary>
    /// posA is the lower corner and posB the upper, radius metres away in each direction, in
    /// PointInRectangle's argument order. At latitude 60 with radius 1000, latitude moves about
    /// 0.00899° and longitude about 0.01798°, because cos(60°) halves the circle radius.
    /// </summary>
    public static void AreaAroundPoint(Point point, double radius, out Point posA, out Point posB)
    {
      var radLat = DegreesToRadians(point.lat);
      var radLon = DegreesToRadians(point.lon);

      // Вычисление радиуса широты для данной долготы
      // Radius of latitude for the given longitude
      var radiusLatitude = EarthRadius*Math.Cos(radLat);

      // Координаты угла-А
      var radALat = radLat - radius/EarthRadius;
      // At the poles radiusLatitude is 0, which makes this offset infinite.
      var radALon = radLon - radius/radiusLatitude;

      // Координаты угла-Б
      var radBLat = radLat + radius / EarthRadius;
      var radBLon = radLon + radius / radiusLatitude;

      posA = new Point(RadiansToDegrees(radALat), RadiansToDegrees(radALon));
      posB = new Point(RadiansToDegrees(radBLat), RadiansToDegrees(radBLon));
    }

    public static double DegreesToRadians(double angle)
    {
      return Math.PI * angle / 180.0;
    }

    public static double RadiansToDegrees(double angle)
    {
      return 180.0 * angle / Math.PI;
    }
  }
}
