/*
 * Works out the driving distance between two points with the HERE Routing v8 API and reports it
 * through callbacks. RouteDistance first needs an API key from ServiceSettings. It builds the
 * request URL and passes it to WebRequestAsync with a completion lambda. The lambda deserializes
 * the reply through HereDistanceResult into the nested RouteDistanceResult/Route/Section/Summary
 * classes. It then reports the length from the first section of the first route, or calls
 * errorCallback when the request failed or that summary is missing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

using WelviRex;

using BradeLin.Platform;

namespace BradeLin.Common.GeoServices
{
    public static class HereGeoService
    {
        public static void RouteDistance(Point fromPoint, Point toPoint, RouteDistanceResultDelegate resultCallback,
                                         GeoServiceErrorDelegate errorCallback = null, Int32 networkTimeout = 10000, Boolean synchronous = false)
        {
            String hereGeoKey = ServiceSettings.I?.HereGeoInfoKey;
            // With no key, errorCallback runs directly inside this call and no request is built.
            if (String.IsNullOrWhiteSpace(hereGeoKey))
            {
                errorCallback?.Invoke();
                return;
            }

            // HERE takes the coordinates as lat,lon, the reverse of the ArcGIS call.
            // InvariantCulture keeps decimal points as dots. return=summary limits the reply to
            // summaries, and alternatives=0 asks for a single route.
            String rs = String.Format(CultureInfo.InvariantCulture,
                                      "{0}?origin={1},{2}&destination={3},{4}&transportMode=car&routingMode=fast&return=summary&units=metric&alternatives=0&apikey={5}&{6}",
                                      "https://router.hereapi.com/v8/routes",
                                      fromPoint.lat, fromPoint.lon, toPoint.lat, toPoint.lon, hereGeoKey,
                                      CommonGeoService.NoCache);
            WebRequestAsync webReq = new WebRequestAsync(rs, null,
                                                         (String url, Stream data, Boolean networkError, Boolean internalError) =>
                                                         {
                                                             if (data == null || networkError || internalError)
                                                             {
                                                                 errorCallback?.Invoke();
                                                                 return;
                                                             }

                                                             HereDistanceResult hereResult = new HereDistanceResult(data);
                                                             // HasError is true whenever any link in
                                                             // routes[0].sections[0].summary is missing. That
                                                             // includes a blank body and JSON that failed to
                                                             // parse.
                                                             if (hereResult.HasError)
                                                            {
                                                                errorCallback?.Invoke();
                                                                return;
                                                            }

                                                            resultCallback?.Invoke(hereResult.Distance);
                                                         },
                                                         null, CommonGeoService.Headers, networkTimeout, synchronous);
            webReq.Invoke();
        }

        #region Internal implementation

        /// <summary>
        /// Wraps the deserialized reply. Both properties look only at the first section of the
        /// first route.
        /// </summary>
        private class HereDistanceResult
        {
            private readonly RouteDistanceResult _hereResult;

            public HereDistanceResult(Stream data)
            {
                using (StreamReader sr = new StreamReader(data))
                {
                    String json = sr.ReadToEnd();
                    if (!String.IsNullOrWhiteSpace(json))
                    {
                        try
                        {
                            _hereResult = JsonConvert.DeserializeObject<RouteDistanceResult>(json);
                        }
                        catch
                        {
                            // Malformed JSON leaves _hereResult null, which HasError then reports
                            // as an error. A blank body also leaves it null, because the try block
                            // is skipped.
                            _hereResult = null;
                        }
                    }
                }
            }

            public Boolean HasError => (_hereResult?.routes?.FirstOrDefault()?.sections?.FirstOrDefault()?.summary == null);
            /// <summary>
            /// The value is the summary length of the first section, in metres because
            /// units=metric. It is 0 when that summary is missing, but callers only read it after
            /// checking HasError.
            /// </summary>
            public Int32 Distance => _hereResult?.routes?.FirstOrDefault()?.sections?.FirstOrDefault()?.summary?.length ?? 0;
        }
        /// <summary>
        /// The lowercase field names match the JSON member names, so Json.NET binds them by name.
        /// </summary>
        internal class RouteDistanceResult
        {
            public Route[] routes;
        }
        internal class Route
        {
            public Section[] sections;
        }
        internal class Section
        {
            public Summary summary;
        }
        internal class Summary
        {
            public Int32 duration;
            public Int32 length;
        }

        #endregion Internal implementation
    }
}
