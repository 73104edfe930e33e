/*
 * Formats order times: dates from today as hours and minutes only, and second counts as
 * hours:minutes:seconds.
 */
using System;

namespace BradeLin.Common
{   public  static class    OrderHelpers
    {   public  static  string  GetDateTimeAsString ( this DateTime dt )
        {   string  format = dt.Date == DateTime.Today ? "HH:mm" : "dd.MM.yy HH:mm";
            return  dt.ToString ( format );
        }

        public  static  string  FormatTime ( int seconds )
        {   TimeSpan    strTime = TimeSpan.FromSeconds ( seconds );
            // Negative or over-48-hour values show ??:??:??; days fold into hours, so 90061
            // seconds gives 25:01:01.
            string  timeString = strTime.TotalMilliseconds < 0  ||  strTime.TotalHours > 48 ? "??:??:??" : string.Format ( "{0:00}:{1:00}:{2:00}" , strTime.Days * 24 + strTime.Hours , strTime.Minutes , strTime.Seconds );
            return  timeString;
        }
    }
}
