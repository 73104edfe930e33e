/*
 * Fetches a road distance and a reverse-geocoded address from Google's Distance Matrix and
 * Geocoding web APIs, and falls back to other providers when Google gives no usable answer.
 * RouteDistance runs only with the configured Google key; without it, or on any network, parse or
 * status failure, it hands the same arguments to HereGeoService. LocationGeocode starts without a
 * key and retries with the key when Google reports a quota limit or a denial. A shared static
 * counter then keeps the key in use for the next ten calls, and other failures go to
 * ArcGISGeoService. Responses are parsed by private nested classes that swallow exceptions and
 * expose HasError, and errorCallback is only forwarded, never invoked here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using BradeLin.Common;

using WelviRex;

using BradeLin.Platform;

using EvbeBexConfig;

namespace BradeLin.Common.GeoServices
{
    /// <summary>
    /// Сервис геопозиционирования Google.
    /// </summary>
    public static class GoogleGeoService
    {
        /// <summary>
        /// Высчитывает расстояние по дорогам между двумя точками.
        /// При ошибке или отсутствии ключа обращается к сервису Here.
        /// </summary>
        /// <param name="fromPoint">Начальная точка.</param>
        /// <param name="toPoint">Конечная точка.</param>
        /// <param name="resultCallback">Вызов метода при получении ответа.</param>
        /// <param name="errorCallback">Вызов метода при ошибке. null - ошибки обрабатывать не нужно.</param>
        /// <param name="networkTimeout">Сколько миллисекунд ожидаем подключения/выполнения запроса.</param>
        /// <param name="synchronous">В синхронном режиме - блокирует выполнение потока до получения ответа.</param>
        public static void RouteDistance(
            Point fromPoint,
            Point toPoint,
            RouteDistanceResultDelegate resultCallback,
            GeoServiceErrorDelegate errorCallback = null,
            int networkTimeout = 10000,
            bool synchronous = false)
        {
            var googleGeoInfoKey = ServiceSettings.I?.GoogleGeoInfoKey;
            // An empty or whitespace key is treated like a missing one, so Google is not asked at
            // all and the fallback provider gets every argument unchanged.
            if (string.IsNullOrWhiteSpace(googleGeoInfoKey))
            {
                HereGeoService.RouteDistance(fromPoint, toPoint, resultCallback, errorCallback, networkTimeout, synchronous);
                return;
            }

            // InvariantCulture keeps a decimal point in the coordinates, so a latitude of 55.75 is
            // never written as 55,75, which would break the comma-separated origin and destination
            // pairs.
            var url = string.Format(
                CultureInfo.InvariantCulture,
                @"{0}json?origins={1},{2}&destinations={3},{4}&mode=driving&language={5}{6}&{7}",
                @"https://maps.googleapis.com/maps/api/distancematrix/",
                fromPoint.lat,
                fromPoint.lon,
                toPoint.lat,
                toPoint.lon,
                CommonGeoService.ServiceLanguage,
                string.IsNullOrWhiteSpace(googleGeoInfoKey) ? null : @"&key=" + googleGeoInfoKey,
                CommonGeoService.NoCache);
            // The handler ignores its first argument and gets the response stream plus two error
            // flags; the request is started by Invoke, with the timeout and synchronous flag
            // passed through.
            new WebRequestAsync(url, null,
                (_, data, networkError, internalError) =>
                {
                    var success = false;
                    // Missing data or either error flag skips parsing, leaving success false so
                    // control drops to the fallback.
                    if (data != null && !networkError && !internalError)
                    {
                        var result = new GoogleDistanceResult(data);
                        if (!result.HasError)
                        {
                            success = true;
                            resultCallback?.Invoke(result.Distance);
                        }
                    }

                    // Any path that delivered no distance, including a non-OK Google status,
                    // retries with HereGeoService using the original arguments.
                    if (!success)
                    {
                        HereGeoService.RouteDistance(fromPoint, toPoint, resultCallback, errorCallback, networkTimeout, synchronous);
                    }
                },
                null,
                CommonGeoService.Headers,
                networkTimeout,
                synchronous).Invoke();
        }

        /// <summary>
        /// Reads the whole response stream and deserializes it into RouteDistanceResult; empty text
        /// or malformed JSON leaves the parsed result null, which HasError reports as an error.
        /// </summary>
        private class GoogleDistanceResult
        {
            private readonly RouteDistanceResult _googleResult;

            public GoogleDistanceResult(Stream data)
            {
                _googleResult = null;
                // Disposing the reader also disposes the response stream it was given.
                using (var sr = new StreamReader(data))
                {
                    var jsonData = sr.ReadToEnd();
                    if (!string.IsNullOrWhiteSpace(jsonData))
                        try
                        {
                            _googleResult = JsonConvert.DeserializeObject<RouteDistanceResult>(jsonData);
                        }
                        catch
                        {
                        }
                }
            }

            /// <summary>
            /// Tests run left to right, so each null or count test guards the index used by the
            /// next one. A result passes only with top-level status OK, at least one row, at least
            /// one element, element status OK and a distance object; for example, status OK with
            /// element status NOT_FOUND is still an error.
            /// </summary>
            public bool HasError => _googleResult == null || !string.Equals(_googleResult.status, "OK", StringComparison.OrdinalIgnoreCase) ||
                                    _googleResult.rows == null || _googleResult.rows.Count <= 0 ||
                                    _googleResult.rows[0].elements == null || _googleResult.rows[0].elements.Count <= 0 ||
                                    !string.Equals(_googleResult.rows[0].elements[0].status, "OK", StringComparison.OrdinalIgnoreCase) ||
                                    _googleResult.rows[0].elements[0].distance == null;

            public string Status => _googleResult?.status;
            /// <summary>
            /// Yields 0 when any link is missing; the caller reads it only after HasError is false,
            /// which guarantees that index 0 exists.
            /// </summary>
            public int Distance => _googleResult?.rows?[0]?.elements?[0]?.distance?.value ?? 0;
        }

        /// <summary>
        /// Property names match the JSON field names of the response, so Newtonsoft.Json fills them
        /// without attributes.
        /// </summary>
        private class RouteDistanceResult
        {
            public List<RouteDistanceResultRow> rows { get; set; }
            public string status { get; set; }
        }

        /// <summary>
        /// Shared shape for distance and duration; only the distance value is read here.
        /// </summary>
        private class RouteDistanceResultNameValue
        {
            public string text { get; set; }
            public int value { get; set; }
        }

        private class RouteDistanceResultRow
        {
            public List<RouteDistanceResultElement> elements { get; set; }
        }

        private class RouteDistanceResultElement
        {
            public RouteDistanceResultNameValue distance { get; set; }
            public RouteDistanceResultNameValue duration { get; set; }
            public string status { get; set; }
        }

        /// <summary>
        /// Holds how many upcoming LocationGeocode calls send the key straight away; it is set to
        /// 10 after a keyless request hits a limit and drops by one per call that uses it.
        /// </summary>
        private static volatile int locationGeocodePreferKey;

        /// <summary>
        /// По координатам находит адрес.
        /// При прохождении всех попыток через Google обращается к сервису Arcgis.
        /// </summary>
        /// <param name="location">Координаты.</param>
        /// <param name="resultCallback">Вызов метода при получении ответа.</param>
        /// <param name="errorCallback">Вызов метода при ошибке. null - ошибки обрабатывать не нужно.</param>
        /// <param name="networkTimeout">Сколько миллисекунд ожидаем подключения/выполнения запроса.</param>
        /// <param name="synchronous">В синхронном режиме - блокирует выполнение потока до получения ответа.</param>
        /// <param name="useKey">Использовать ключ на вызов к сервису геолокации Google.</param>
        public static void LocationGeocode(
            Point location,
            LocationGeoCodeResultDelegate resultCallback,
            GeoServiceErrorDelegate errorCallback = null,
            int networkTimeout = 10000,
            bool synchronous = false,
            bool useKey = false)
        {
            // Example: after a limit hit the counter is 10, so each of the next ten keyless calls
            // takes one step and uses the key, and the eleventh tries without it again. The keyed
            // retry passes useKey true and does not consume a step.
            if (!useKey && locationGeocodePreferKey > 0)
            {
                locationGeocodePreferKey--;
                useKey = true;
            }

            // If useKey is true but no key is configured, the request still goes out, just without
            // a key segment.
            var googleGeoInfoKey = useKey ? ServiceSettings.I?.GoogleGeoInfoKey : null;
            var url = string.Format(
                CultureInfo.InvariantCulture,
                @"{0}json?latlng={1},{2}&language={3}{4}&{5}",
                @"https://maps.googleapis.com/maps/api/geocode/",
                location.lat,
                location.lon,
                CommonGeoService.ServiceLanguage,
                string.IsNullOrWhiteSpace(googleGeoInfoKey) ? null : @"&key=" + googleGeoInfoKey,
                CommonGeoService.NoCache);
            new WebRequestAsync(url, null,
                (_, data, networkError, internalError) =>
                {
                    var success = false;
                    if (data != null && !networkError && !internalError)
                    {
                        var result = new GoogleGeoCodeResult(data);
                        // REQUEST_DENIED counts as a limit only for keyless requests; with the
                        // key, both statuses simply fail HasError and lead to ArcGIS.
                        var overRequestsLimit = string.Equals(result.Status, @"OVER_QUERY_LIMIT", StringComparison.OrdinalIgnoreCase) ||
                            !useKey && string.Equals(result.Status, @"REQUEST_DENIED", StringComparison.OrdinalIgnoreCase);
                        if (overRequestsLimit && !useKey)
                        {
                            // Without a configured key there is nothing to retry with, so the
                            // non-OK status falls through to the ArcGIS fallback.
                            if (!string.IsNullOrWhiteSpace(ServiceSettings.I?.GoogleGeoInfoKey))
                            {
                                // The return skips the ArcGIS call below; the keyed retry runs its
                                // own fallback if it fails.
                                success = true;
                                locationGeocodePreferKey = 10;
                                LocationGeocode(location, resultCallback, errorCallback, networkTimeout, synchronous, true);
                                return;
                            }
                        }

                        if (!result.HasError)
                        {
                            success = true;
                            resultCallback?.Invoke(result.Address);
                        }
                    }

                    if (!success)
                    {
                        ArcGISGeoService.LocationGeocode(location, resultCallback, errorCallback, networkTimeout, synchronous);
                    }
                },
                null,
                CommonGeoService.Headers,
                networkTimeout,
                synchronous).Invoke();
        }

        /// <summary>
        /// Parses the Geocoding response as a JObject; Status is filled for any parsable response,
        /// Address only when the status is OK.
        /// </summary>
        private class GoogleGeoCodeResult
        {
            public GoogleGeoCodeResult(Stream data)
            {
                Address = null;
                Status = null;
                using (var sr = new StreamReader(data))
                {
                    var jsonData = sr.ReadToEnd();
                    if (!string.IsNullOrWhiteSpace(jsonData))
                        try
                        {
                            var result = JsonConvert.DeserializeObject<JObject>(jsonData);

                            Status = result["status"]?.ToObject<string>();
                            if (string.Equals(Status, "OK", StringComparison.OrdinalIgnoreCase))
                            {
                                Address = result["results"]?.FirstOrDefault()?["formatted_address"]?.ToObject<string>();

                                // Without a formatted address, the long_name values of the first
                                // two address_components are joined, e.g. components A and B give
                                // "A, B"; a component lacking long_name is skipped.
                                if (string.IsNullOrWhiteSpace(Address))
                                {
                                    var address = result["results"]?.FirstOrDefault()?["address_components"];
                                    // When address_components is missing, Count() is null and i <
                                    // null is false, so the loop does not run.
                                    for (var i = 0; i < 2 && i < address?.Count(); i++)
                                    {
                                        var elem = address[i]?["long_name"];
                                        if (elem != null)
                                        {
                                            if (!string.IsNullOrWhiteSpace(Address))
                                                Address += ", ";
                                            Address += elem.ToObject<string>();
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                }
            }

            /// <summary>
            /// An OK status is not enough on its own: an empty address also counts as an error and
            /// sends the call to ArcGIS.
            /// </summary>
            public bool HasError => string.IsNullOrWhiteSpace(Status) || !string.Equals(Status, "OK", StringComparison.OrdinalIgnoreCase) ||
                                    string.IsNullOrWhiteSpace(Address);

            public string Address { get; }

            public string Status { get; }
        }
    }
}
