using System;

namespace MelneRia.DateAndTime
{
    /// <summary>
    /// Sunrise and sunset by the almanac algorithm (official zenith 90°50'), accurate to a few
    /// minutes. Latitude north and longitude east are positive.
    /// </summary>
    public static class TimeSunRiseSetUtils
    {
        private const double Zenith = 90.833;

        /// <returns>Sunrise in UTC on the date's day, or null when the sun does not rise that day.</returns>
        public static DateTime? SunriseTimeUtc(DateTime date, double latitude, double longitude)
        {
            return Calculate(date, latitude, longitude, true);
        }

        /// <returns>Sunset in UTC on the date's day, or null when the sun does not set that day.</returns>
        public static DateTime? SunsetTimeUtc(DateTime date, double latitude, double longitude)
        {
            return Calculate(date, latitude, longitude, false);
        }

        private static DateTime? Calculate(DateTime date, double latitude, double longitude, bool sunrise)
        {
            const double rad = Math.PI / 180;
            int dayOfYear = date.DayOfYear;
            double lngHour = longitude / 15;
            double t = dayOfYear + ((sunrise ? 6 : 18) - lngHour) / 24;
            // Sun's mean anomaly and true longitude
            double m = 0.9856 * t - 3.289;
            double l = Normalize(m + 1.916 * Math.Sin(m * rad) + 0.020 * Math.Sin(2 * m * rad) + 282.634, 360);
            // Right ascension, in the same quadrant as l, in hours
            double ra = Normalize(Math.Atan(0.91764 * Math.Tan(l * rad)) / rad, 360);
            ra += Math.Floor(l / 90) * 90 - Math.Floor(ra / 90) * 90;
            ra /= 15;
            double sinDec = 0.39782 * Math.Sin(l * rad);
            double cosDec = Math.Cos(Math.Asin(sinDec));
            double cosH = (Math.Cos(Zenith * rad) - sinDec * Math.Sin(latitude * rad)) / (cosDec * Math.Cos(latitude * rad));
            if (cosH > 1 || cosH < -1)
                return null;
            double h = (sunrise ? 360 - Math.Acos(cosH) / rad : Math.Acos(cosH) / rad) / 15;
            double localMean = h + ra - 0.06571 * t - 6.622;
            double ut = Normalize(localMean - lngHour, 24);
            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Utc).AddHours(ut);
        }

        private static double Normalize(double value, double range)
        {
            value %= range;
            return value < 0 ? value + range : value;
        }
    }
}
