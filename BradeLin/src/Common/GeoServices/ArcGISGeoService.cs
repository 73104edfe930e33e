/*
 * Turns a coordinate into a street address by calling the ArcGIS World GeocodeServer
 * reverseGeocode endpoint, and reports the outcome through one of two callbacks. LocationGeocode
 * builds the query URL and hands it to WebRequestAsync together with a completion lambda. The
 * lambda reads the response stream through the nested result class. It passes the address to
 * resultCallback, or calls errorCallback on a network or internal failure, a missing stream or an
 * empty address. The language, the cache-busting parameter and the request headers all come from
 * CommonGeoService.
 */
using System;
using System.Globalization;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelviRex;

using BradeLin.Platform;

namespace BradeLin.Common.GeoServices
{
    public static class ArcGISGeoService
    {
        public static void LocationGeocode(Point location, LocationGeoCodeResultDelegate resultCallback,
                                           GeoServiceErrorDelegate errorCallback = null, Int32 networkTimeout = 10000, Boolean synchronous = false)
        {
            // ArcGIS takes the location as x,y, so longitude goes before latitude.
            // InvariantCulture keeps the decimal point as a dot (55.75, not 55,75) whatever the
            // device culture is. The distance of 100 is the search radius in metres.
            String rs = String.Format(CultureInfo.InvariantCulture,
                                      "{0}reverseGeocode?location={1},{2}&f=json&featureTypes=PointAddress&forStorage=false&distance={3}&langCode={4}&{5}",
                                      "https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/",
                                      location.lon, location.lat, 100, CommonGeoService.ServiceLanguage, CommonGeoService.NoCache);
            // Both callbacks are optional. When the matching one is null, the outcome is dropped
            // without any signal.
            WebRequestAsync webReq = new WebRequestAsync(rs, null,
                                                         (String url, Stream data, Boolean networkError, Boolean internalError) =>
                                                         {
                                                             if (data == null || networkError || internalError)
                                                             {
                                                                 errorCallback?.Invoke();
                                                                 return;
                                                             }

                                                             ArcGISGeoCodeResult geoCodeResult = new ArcGISGeoCodeResult(data);
                                                             // An empty address covers an ArcGIS error reply,
                                                             // malformed JSON and a blank body alike, so all
                                                             // three reach errorCallback the same way.
                                                             if (String.IsNullOrWhiteSpace(geoCodeResult.Address))
                                                             {
                                                                 errorCallback?.Invoke();
                                                                 return;
                                                             }

                                                             resultCallback?.Invoke(geoCodeResult.Address);
                                                         },
                                                         null, CommonGeoService.Headers, networkTimeout, synchronous);
            webReq.Invoke();
        }

        #region Internal implementation

        /// <summary>
        /// Reads the whole response body once in its constructor. Address stays null unless the
        /// JSON parses and carries no error member.
        /// </summary>
        private class ArcGISGeoCodeResult
        {
            public ArcGISGeoCodeResult(Stream data)
            {
                using (StreamReader sr = new StreamReader(data))
                {
                    String json = sr.ReadToEnd();
                    if (!String.IsNullOrWhiteSpace(json))
                    {
                        Address = null;
                        // The catch swallows every parse or conversion failure, so a bad reply
                        // ends as a null Address rather than an exception inside the request
                        // callback.
                        try
                        {
                            JObject dbg = JsonConvert.DeserializeObject<JObject>(json);
                            // The address is read from address.Match_addr only when the top-level
                            // error member is absent or blank. If error holds a JSON object,
                            // converting it to a string throws; the catch below handles that and
                            // Address stays null.
                            Error = dbg["error"]?.ToObject<String>();
                            if (String.IsNullOrWhiteSpace(Error))
                                Address = dbg["address"]?["Match_addr"]?.ToObject<String>();
                        }
                        catch
                        {
                        }
                    }
                }
            }

            public String Address { get; }
            public String Error { get; }
        }

        #endregion Internal implementation
    }
}
