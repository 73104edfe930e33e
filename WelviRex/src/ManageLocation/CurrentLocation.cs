using Newtonsoft.Json;
using System;

namespace ManageLocation
{
    /// <summary>
    /// Point extended with speed and speed limit. Reads and writes of the position and speed go
    /// through lock(this) so that a reader sees latitude, longitude and speed from the same update.
    /// </summary>
    public class CurrentLocation : WelviRex.Point
    {
        #region constructor
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="lat">Широта.</param>
        /// <param name="lon">Долгота.</param>
        /// <param name="speed">Скорость.</param>
        /// <param name="speedLimit">Скоростной лимит.</param>
        public CurrentLocation(double lat = 0, double lon = 0, double speed = 0, double speedLimit = 0)
            : base(lat, lon)
        {
            // Speed is rounded to 5 decimals on the way in, for example 12.3456789 becomes
            // 12.34568. Set does the same, so stored values never carry more precision than that.
            Speed = Math.Round(speed, 5);
            // SpeedLimit is stored as given, without rounding.
            SpeedLimit = speedLimit;
        }

        /// <summary>
        /// Конструктор копирования.
        /// </summary>
        /// <param name="location">Копируемое местоположение.</param>
        public CurrentLocation(CurrentLocation location)
            : base(location)
        {
            // Copied without rounding again because the source value was already rounded when it
            // was set.
            Speed = location.Speed;
            SpeedLimit = location.SpeedLimit;
        }

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        public CurrentLocation()
        {
            // Parameterless constructor used when building an empty instance, for example during
            // deserialization; the base Point keeps its own defaults.
            Speed = 0.0;
            SpeedLimit = 0.0;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Скорость.
        /// </summary>
        [JsonProperty]
        public double Speed { get; private set; }

        /// <summary>
        /// Скоростной лимит.
        /// </summary>
        [JsonProperty]
        public double SpeedLimit { get; set; }

        /// <summary>
        /// Метод установки значений.
        /// </summary>
        /// <param name="lat">Широта.</param>
        /// <param name="lon">Долгота.</param>
        /// <param name="speed">Скорость.</param>
        public void Set(double lat = 0, double lon = 0, double speed = 0)
        {
            // Position and speed are updated under one lock so that Clone and ToString never see a
            // new position with an old speed. SpeedLimit is not touched by Set.
            lock (this)
            {
                base.Set(lat, lon);
                // Rounded the same way as in the constructor, so values compare the same whichever
                // path set them.
                Speed = Math.Round(speed, 5);
            }
        }

        /// <summary>
        /// Полная копия текущего объекта.
        /// </summary>
        [JsonIgnore]
        public CurrentLocation Clone { get { lock (this) { return new CurrentLocation(this); } } }

        /// <summary>
        /// Вернуть строку со значениями.
        /// </summary>
        public override string ToString()
        {
            // Locked so the printed coordinates and speed come from the same update.
            lock (this)
            {
                return $"{base.ToString()}, speed: '{Speed}'";
            }
        }
        #endregion
    }
}
