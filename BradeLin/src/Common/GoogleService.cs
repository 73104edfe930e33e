/*
 * Builds query URLs for a distance-matrix web service and a reverse-geocoding web service, sends
 * them with WelviRex's WebRequestAsync, and turns the JSON reply into a DistanceResult or a
 * GeoCodeResult for the caller. The query language argument and the Accept-Language header both
 * come from NorviVik.Platform.Language. The call returns at once, and the outcome arrives later
 * through the callback or the error handler. Every failure calls the error handler with true, and
 * both handlers always get null as the sender. The nested RouteDistance* classes copy the JSON
 * layout, and Json.NET fills their lowercase fields by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeLin.Platform;
using WelviRex;
using NorviVik;

namespace BradeLin.Common
{
    /// <summary>
    /// Служба в интернет – расстояние только по автомобильным дорогам до метра.
    /// </summary>
    public static class GoogleService
    {
        #region Константы

        /// <summary>
        /// Содержимое запроса http.
        /// </summary>
        private const string CONTENT_TYPE = "application/json";

        /// <summary>
        /// Адрес сервиса расстояний.
        /// </summary>
        private const string DISTANCE_SERVICE_URL = "http://maps.googleapis.com/maps/api/distancematrix/";

        /// <summary>
        /// Адрес сервиса геокодирования.
        /// </summary>
        private const string GEOCODING_SERVICE_URL = "http://maps.googleapis.com/maps/api/geocode/";

        #endregion

        #region Свойства

        /// <summary>
        /// Заголовок запроса.
        /// </summary>
        private static NameValueCollection Headers
        {
            // Each read builds a new collection that holds only the Accept-Language entry.
            get
            {
                NameValueCollection result = new NameValueCollection();
                result.Add("Accept-Language", ServiceAcceptLanguage);

                return result;
            }
        }

        /// <summary>
        /// Аргумент блокирования кэширования запроса.
        /// </summary>
        private static string NoCache
        {
            // Uses the tick count of the current local time, so two requests for the same points
            // get different URLs.
            get { return "randomseed=" + DateTime.Now.Ticks; }
        }

        /// <summary>
        /// Аргумент языка сервиса для заголовка запроса.
        /// </summary>
        private static string ServiceAcceptLanguage
        {
            get
            {
                // Anything other than Ru or Ua falls back to en-US, the same way ServiceLanguage
                // falls back to en.
                switch (NorviVik.Platform.Language)
                {
                    case SysLangs.Ru:
                        return "ru-RU";

                    case SysLangs.Ua:
                        return "uk-UA";

                    default:
                        return "en-US";
                }
            }
        }

        /// <summary>
        /// Аргумент языка сервиса для запроса.
        /// </summary>
        private static string ServiceLanguage
        {
            get
            {
                // Two-letter form of the same choice ServiceAcceptLanguage makes, used as the
                // language query argument.
                switch (NorviVik.Platform.Language)
                {
                    case SysLangs.Ru:
                        return "ru";

                    case SysLangs.Ua:
                        return "uk";

                    default:
                        return "en";
                }
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Asks for the route distance between two points in the given travel mode, which is
        /// formatted into the URL by its enum name.
        /// </summary>
        public static void RouteDistance(Point fromPoint, Point toPoint, EventHandler<DistanceResult> callback, EventHandler<bool> error = null,
                                         GoogleMapMode mapMode = GoogleMapMode.driving)
        {
            // Placeholders follow the argument list: {6} is the language and {7} the no-cache
            // argument. InvariantCulture keeps the decimal point in
            // coordinates, e.g. 50.45 and not 50,45.
            string url = string.Format(CultureInfo.InvariantCulture, "{0}json?origins={1},{2}&destinations={3},{4}&mode={5}&sensor=false&language={6}&{7}",
                                       DISTANCE_SERVICE_URL, fromPoint.lat, fromPoint.lon, toPoint.lat, toPoint.lon, mapMode, ServiceLanguage, NoCache);

            // Invoke starts the request, and this method does not wait for the reply.
            new WebRequestAsync(url, null, delegate(string _, Stream data, bool networkError, bool internalError)
                {
                    // A missing stream or either error flag ends here, and the error handler is
                    // optional.
                    if ((data == null) || networkError || internalError)
                    {
                        if (error != null)
                            error(null, true);
                        return;
                    }
                        
                    // The constructor reads the whole stream and, through its StreamReader,
                    // disposes it.
                    DistanceResult distance = new DistanceResult(data);
                    // HasError covers an empty body, bad JSON and non-OK statuses, so the callback
                    // only receives results whose first element has a distance.
                    if (distance.HasError)
                    {
                        if (error != null)
                            error(null, true);
                        return;
                    }

                    // With no callback, a good result is dropped without notice.
                    if (callback != null)
                        callback(null, distance);
                }, CONTENT_TYPE, Headers, 10000).Invoke();
        }

        /// <summary>
        /// Asks for an address for one coordinate and passes it on only when some text was found.
        /// </summary>
        public static void LocationGeocode(Point location, EventHandler<GeoCodeResult> callback, EventHandler<bool> error = null)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}json?latlng={1},{2}&sensor=false&language={3}&{4}",
                                       GEOCODING_SERVICE_URL, location.lat, location.lon, ServiceLanguage, NoCache);

            new WebRequestAsync(url, null, delegate(string _, Stream data, bool networkError, bool internalError)
                {
                    if ((data == null) || networkError || internalError)
                    {
                        if (error != null)
                            error(null, true);
                        return;
                    }

                    // Parsing errors are swallowed inside the constructor, so the only failure
                    // signal is an empty address.
                    GeoCodeResult geocode = new GeoCodeResult(data);
                    // FullAddress is null when the body was blank and "" when parsing failed
                    // before the first component, and both go to the error handler.
                    if (string.IsNullOrWhiteSpace(geocode.FullAddress))
                    {
                        if (error != null)
                            error(null, true);
                        return;
                    }

                    if (callback != null)
                        callback(null, geocode);
                }, CONTENT_TYPE, Headers, 10000).Invoke();
        }

        #endregion

        #region Структуры

        public class DistanceResult
        {
            /// <summary>
            /// Stays null when the body is blank or cannot be deserialized, and HasError reports
            /// that as an error.
            /// </summary>
            private readonly RouteDistanceResult googleResult;

            public DistanceResult(Stream data)
            {
                using (var reader = new StreamReader(data))
                {
                    string json = reader.ReadToEnd();
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        try
                        {
                            googleResult = JsonConvert.DeserializeObject<RouteDistanceResult>(json);
                        }
                        catch
                        {
                            googleResult = null;
                        }
                    }
                }
            }

            public bool HasError
            {
                get
                {
                    // The checks run in order so that each index is read only after the list
                    // holding it has been checked; for example, status "OK" with an empty rows
                    // list gives true.
                    return ((googleResult == null)
                            || (googleResult.status != "OK")
                            || (googleResult.rows == null)
                            || (googleResult.rows.Count <= 0)
                            || (googleResult.rows[0].elements == null)
                            || (googleResult.rows[0].elements.Count <= 0)
                            || (googleResult.rows[0].elements[0].status != "OK")
                            || (googleResult.rows[0].elements[0].distance == null));
                }
            }

            /// <summary>
            /// Reads the same first element that HasError checks, so it belongs after a false
            /// HasError.
            /// </summary>
            public int Distance
            {
                get
                {
                    return googleResult.rows[0].elements[0].distance.value;
                }
            }

            /// <summary>
            /// Reads the integer value of the first element's duration, widened to double.
            /// </summary>
            public double Duration
            {
                get
                {
                    return googleResult.rows[0].elements[0].duration.value;
                }
            }

            /// <summary>
            /// The first entry, matching the single origin that RouteDistance sends.
            /// </summary>
            public string FromPointAddress
            {
                get
                {
                    return googleResult.origin_addresses[0];
                }
            }

            public string ToPointAddress
            {
                get
                {
                    return googleResult.destination_addresses[0];
                }
            }
        }

        /// <summary>
        /// Builds a short address from the first geocoding result, along with the time it was read.
        /// </summary>
        public class GeoCodeResult
        {
            public GeoCodeResult(Stream data)
            {
                using (var reader = new StreamReader(data))
                {
                    string json = reader.ReadToEnd();
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        // Set to "" only for a non-blank body, so a blank reply leaves it null.
                        FullAddress = "";
                        // A missing key or a shape mismatch stops the loop, but any parts already
                        // appended are kept.
                        try
                        {
                            JObject jsons = JsonConvert.DeserializeObject<JObject>(json);
                            JToken jToken = jsons["results"][0]["address_components"];
                            // Takes at most the first two components; for example, 5 components
                            // give 2 and 1 component gives 1.
                            int max = jToken.Count() >= 2 ? 2 : jToken.Count();
                            // Each part gets a leading ", ", so two parts A and B give ", A, B".
                            for (int i = 0; i < max; i++)
                                FullAddress += ", " + jToken[i]["long_name"].ToObject<string>();
                        }
                        catch
                        {
                        }
                        // Stamped even when parsing failed, but only when the body had text.
                        LocationAddressAcquisitionTime = DateTime.Now;
                    }
                }
            }

            /// <summary>
            /// Полный адрес.
            /// </summary>
            public string FullAddress { get; set; }

            /// <summary>
            /// Время получения адреса последнего расположения.
            /// </summary>
            public DateTime LocationAddressAcquisitionTime { get; set; }
        }

        /// <summary>
        /// Top level of the distance reply, holding address lists, rows and an overall status.
        /// </summary>
        public class RouteDistanceResult
        {
            public List<string> destination_addresses;
            public List<string> origin_addresses;
            public List<RouteDistanceResultRow> rows;
            public string status;
        }

        /// <summary>
        /// One origin-destination pair, with its own status, checked separately from the top-level
        /// one.
        /// </summary>
        public class RouteDistanceResultElement
        {
            public RouteDistanceResultNameValue distance;
            public RouteDistanceResultNameValue duration;
            public string status;
        }

        /// <summary>
        /// A pair of human-readable text and an integer value.
        /// </summary>
        public class RouteDistanceResultNameValue
        {
            public string text;
            public int value;
        }

        public class RouteDistanceResultRow
        {
            public List<RouteDistanceResultElement> elements;
        }

        #endregion
    }
}
