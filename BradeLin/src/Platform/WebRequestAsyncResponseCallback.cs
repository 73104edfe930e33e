/*
 * Result callback: data is null on failure, and the error flags say which kind of failure
 * occurred.
 */
using System.IO;

namespace BradeLin.Platform
{
    public delegate void WebRequestAsyncResponseCallback(string url, Stream data, bool networkError, bool internalError);
}
