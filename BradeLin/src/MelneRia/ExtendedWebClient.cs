using System;
using System.Net;

namespace MelneRia
{
    /// <summary>
    /// WebClient with a per-request timeout; the default of 0 keeps the request's own timeout.
    /// </summary>
    public class ExtendedWebClient : WebClient
    {
        #region Properties

        // Timeout in milliseconds
        public virtual int Timeout { get; set; }

        #endregion Properties

        #region Methods

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            if (request != null && Timeout > 0)
                request.Timeout = Timeout;
            return request;
        }

        #endregion Methods
    }
}
