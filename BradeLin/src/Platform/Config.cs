/*
 * Captures the display metrics and the status bar height once, at construction, and registers them
 * with EvbeBexConfig through Setup. The values do not follow later display changes.
 */
using Android.App;
using System.Globalization;
using EvbeBexConfig;

namespace BradeLin.Platform
{
    internal class Config : IConfig
    {
        #region Construction

        private Config()
        {
            global::Android.Content.Context context = Application.Context;
            StatusBarHeightPX = 0;
            // GetIdentifier returns 0 when the system dimension is absent, so the height then
            // stays 0.
            int resourceId = context.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceId > 0)
                StatusBarHeightPX = context.Resources.GetDimensionPixelSize(resourceId);
            TotalWidthPX = context.Resources.DisplayMetrics.WidthPixels;
            TotalHeightPX = context.Resources.DisplayMetrics.HeightPixels;
            Density = context.Resources.DisplayMetrics.Density;
            // Uses the short date pattern of the UI culture at construction time.
            DateFormat = CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;
        }

        #endregion Construction

        #region Public

        public static void Setup()
        {
            global::EvbeBexConfig.Config.Setup(new Config());
        }

        #endregion Public

        #region IConfig

        public int StatusBarHeightPX { get; }

        public int TotalWidthPX { get; }

        public int TotalHeightPX { get; }

        public float Density { get; }

        public string DateFormat { get; }

        #endregion IConfig
    }
}
