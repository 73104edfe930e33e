using System;
using Newtonsoft.Json;

namespace WelviRex
{
  /// <summary>
  /// Модель GPS-точки
  /// </summary>
  public class Point
  {
    /// <summary>
    /// Rounds to 5 decimals, about 1.1 m of latitude (0.00001 × 111000 m). For example, 55.7558261
    /// becomes 55.75583.
    /// </summary>
    public Point(double lat, double lon)
    {
      this.lat = Math.Round(lat, 5);
      this.lon = Math.Round(lon, 5);
    }

    public Point(Point point)
    {
      this.lat = point.lat;
      this.lon = point.lon;
    }

    public Point()
    {
      this.lat = 0;
      this.lon = 0;
    }

    /// <summary>
    /// Широта
    /// </summary>
    [JsonProperty]
    public double lat { get; private set; }

    /// <summary>
    /// Долгота
    /// </summary>
    [JsonProperty]
    public double lon { get; private set; }

    /// <summary>
    /// Синоним для широты
    /// </summary>
    [JsonIgnore]
    public double x { get { return this.lat; } }

    /// <summary>
    /// Синоним для долготы
    /// </summary>
    [JsonIgnore]
    public double y { get { return this.lon; } }

    /// <summary>
    /// Координаты установлены: и широта, и долгота не равны 0 с учетом повышенной точности
    /// </summary>
    [JsonIgnore]
    public bool Defined
    {
      // Both coordinates must be non-zero, so a point exactly on the equator or the prime meridian
      // counts as undefined, as does new Point().
      get { return Math.Abs(this.lat) >= Constants.GeoDataPrecision && Math.Abs(this.lon) >= Constants.GeoDataPrecision; }
    }

    /// <summary>
    /// Задать новые координаты точки
    /// </summary>
    public void Set(double lat, double lon)
    {
      // Uses the same rounding as the constructor.
      this.lat = Math.Round(lat, 5);
      this.lon = Math.Round(lon, 5);
    }

    public override string ToString()
    {
      return String.Format("latitude: '{0}', longitude: '{1}'", lat, lon);
    }
  }

  /// <summary>
  /// Приближенная точка, например подъезд к дому
  /// </summary>
  public class PointNearly : Point
  {
    public PointNearly(string nearlyHouse, double lat, double lon) : base(lat, lon)
    {
      this.nearlyHouse = nearlyHouse;
    }

    /// <summary>
    /// Подъезд, номер и буквенное указание дома как указано пользователем
    /// </summary>
    private string _nearlyHouse = null;
    public string nearlyHouse
    {
      get
      {
        // Never returns null or blank: a stored null or whitespace value reads back as "-".
        return !String.IsNullOrWhiteSpace(_nearlyHouse) ? _nearlyHouse : "-";
      }
      set
      {
        _nearlyHouse = value;
      }
    }
  }
}
