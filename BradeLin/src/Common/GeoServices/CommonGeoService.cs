/*
 * Shared query parts and request headers for the geo services. Every property builds a new value
 * each time it is read.
 */
using System;
using System.Collections.Specialized;

using WelviRex;
using NorviVik;

namespace BradeLin.Common.GeoServices
{
    public static class CommonGeoService
    {
        /// <summary>
        /// Ticks change between calls, so each request URL is unique.
        /// </summary>
        public static String NoCache => "randomseed=" + DateTime.Now.Ticks.ToString();
        public static String ServiceLanguage => NorviVik.Platform.Language.ToString().ToLower();
        public static NameValueCollection Headers => new NameValueCollection
        {
            { "Accept-Language", ServiceLanguage }
        };
    }
}
