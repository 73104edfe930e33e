/*
 * Sends one HTTP request through the begin/end asynchronous calls and reports the outcome once
 * through a callback. It uses POST when there is a body and GET otherwise. Invoke starts the
 * request and then WaitResponse, which runs either inline or on the thread pool and waits on
 * _allDone up to the timeout. The completion callbacks set that event, and whichever side first
 * flips _callbackDone makes the report. On timeout, the request is aborted and the callback gets a
 * null stream with networkError true.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using BradeLin.Platform;

namespace BradeLin.Platform
{
    public class WebRequestAsync
    {
        #region Members

        /// <summary>
        /// Every completion path sets this event, on success or failure, and it is never reset, so
        /// each instance serves only one Invoke.
        /// </summary>
        private readonly ManualResetEvent _allDone = new ManualResetEvent(false);

        private readonly string _contentType;

        private readonly byte[] _data;

        private readonly NameValueCollection _headers;

        private readonly int _networkTimeout;

        private readonly WebRequestAsyncResponseCallback _responseCallback;

        private readonly bool _synchronous;

        private readonly string _url;

        private bool _InternalError;

        private bool _NetworkError;

        private HttpWebRequest _req;

        /// <summary>
        /// Stays 0 until some path claims the right to call _responseCallback. Interlocked.Exchange
        /// lets exactly one of the timeout and completion paths report.
        /// </summary>
        private int _callbackDone;

        #endregion Members

        #region Construction

        public WebRequestAsync(string url, byte[] data, WebRequestAsyncResponseCallback responseCallback, string contentType, NameValueCollection headers = null, int networkTimeout = 10000, bool synchronous = false)
        {
            _url = url;
            _data = data;
            _responseCallback = responseCallback;
            _headers = headers;
            _networkTimeout = networkTimeout;
            _contentType = contentType;
            _synchronous = synchronous;
            _NetworkError = false;
            _InternalError = false;
        }

        #endregion Construction

        #region Methods

        public void Invoke()
        {
            _req = (HttpWebRequest)WebRequest.Create(_url);
            if (_headers != null)
                _req.Headers.Add(_headers);

            if (_data != null)
            {
                _req.Method = "POST";
                _req.ContentType = _contentType;
                _req.BeginGetRequestStream(GetRequestStreamCallback, _req);
            }
            else
            {
                _req.Method = "GET";
                _req.BeginGetResponse(GetResponseCallback, _req);
            }

            // In synchronous mode, Invoke blocks until _allDone is set or the timeout elapses; the
            // callback itself still runs on the completion thread.
            if (_synchronous)
                WaitResponse();
            else
                ThreadPool.QueueUserWorkItem(o => WaitResponse());
        }

        private void WaitResponse()
        {
            // Returning here means a completion path has already signaled or claimed the report.
            // Otherwise this path claims it before aborting. The abort then raises a WebException
            // in the pending callback, which finds _callbackDone at 1 and stays silent.
            if (_allDone.WaitOne(_networkTimeout) || Interlocked.Exchange(ref _callbackDone, 1) != 0)
                return;

            // Abort the request if the timer fires.
            try
            {
                Abort();
            }
            catch (WebException)
            {
                _NetworkError = true;
            }
            catch (Exception)
            {
                _InternalError = true;
            }

            _req = null;

            try
            {
                _responseCallback?.Invoke(_url, null, _NetworkError, _InternalError);
            }
            catch
            {
                _InternalError = true;
            }
        }

        private void Abort()
        {
            if (_req == null)
                return;

            // The flag is set before aborting, so the timeout report says networkError even when
            // Abort itself succeeds.
            _NetworkError = true;
            _req.Abort();
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // retrieve the original state object
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

                // create a new response
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                using (Stream streamResponse = response.GetResponseStream())
                using (Stream stream = new MemoryStream())
                {
                    streamResponse?.CopyTo(stream);

                    // pass the result stream to the callback
                    _allDone.Set();

                    // The stream is rewound for the reader and disposed once the callback returns,
                    // so the callback must consume it before returning.
                    stream.Seek(0, SeekOrigin.Begin);

                    if (Interlocked.Exchange(ref _callbackDone, 1) == 0)
                        _responseCallback?.Invoke(_url, stream, false, false);
                }

                return;
            }
            catch (WebException)
            {
                // If the callback on the success path throws, the exception lands in these
                // handlers. _InternalError is set, but no second report follows, because
                // _callbackDone is already 1.
                _NetworkError = true;
                _allDone.Set();
            }
            catch (Exception)
            {
                _InternalError = true;
                _allDone.Set();
            }

            try
            {
                if (Interlocked.Exchange(ref _callbackDone, 1) == 0)
                    _responseCallback?.Invoke(_url, null, _NetworkError, _InternalError);
            }
            catch
            {
                _InternalError = true;
            }
        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // After the body is written, the response phase continues in GetResponseCallback,
                // which makes the single report. A failure while writing the body is reported here
                // instead, with a null stream.
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

                // add some data to the request
                using (Stream stream = request.EndGetRequestStream(asynchronousResult))
                    stream.Write(_data, 0, _data.Length);

                // get the response back
                _req.BeginGetResponse(GetResponseCallback, _req);
                return;
            }
            catch (WebException)
            {
                _NetworkError = true;
                _allDone.Set();
            }
            catch (Exception)
            {
                _InternalError = true;
                _allDone.Set();
            }

            try
            {
                if (Interlocked.Exchange(ref _callbackDone, 1) == 0)
                    _responseCallback?.Invoke(_url, null, _NetworkError, _InternalError);
            }
            catch
            {
                _InternalError = true;
            }
        }

        #endregion Methods
    }
}
