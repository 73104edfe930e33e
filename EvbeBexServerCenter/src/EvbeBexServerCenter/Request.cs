/*
 * Turns the asynchronous HttpWebRequest calls into a blocking pair of calls. Invoke starts a GET,
 * or a POST when a body is given. GetResult then waits on a ManualResetEvent that the callbacks
 * set after they copy the reply into memory or record an error. The error flags and the result
 * stream are shared between the callback thread and the caller, so Invoke must precede every
 * GetResult. Abort marks a network error and cancels the live request, which makes the pending
 * callback fail and release the wait.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using WelviRex.Exceptions;
using System.IO;

namespace EvbeBexServerCenter
{
    /// <summary>
    /// Запрос к серверу разработчика
    /// </summary>
    public class Request
    {
        public Request(string cmd, string cmdParams = null, string url = null)
        {

            // The default base URL is kept unless a non-blank URL is passed. The command and then
            // the params are appended as query parameters, so params are dropped when no command
            // is given: cmd X with params Y gives ?command=X&params=Y.
            _url = string.IsNullOrWhiteSpace(url) ? _url : url;
            if (!string.IsNullOrWhiteSpace(cmd))
            {
                _url += "?command=" + cmd;
                if(!string.IsNullOrWhiteSpace(cmdParams))
                    _url += "&params="+cmdParams;
            }
        }

        /// <summary>
        /// post запрос с необязательным телом
        /// или get запрос, если тело пусто
        /// Состояние ошибки сбрасываеться
        /// </summary>
        /// <param name="data">данные тела запроса</param>
        public void Invoke(byte[] data = null)
        {
            // The previous reply is disposed and the flags and event are reset, so one Request can
            // be reused for several sends, as the log upload does.
            if(_result != null)
            {
                _result.Dispose();
                _result = null;
            }

            _NetworkError = false;
            _InternalError = false;
            _allDone.Reset();

            _req = (HttpWebRequest)WebRequest.Create(_url);

            if (data != null)
            {
                _data = data;

                // The body is written from _data in GetRequestStreamCallback, which then starts
                // reading the response.
                _req.Method = "POST";
                _req.ContentType = "text";

                _req.BeginGetRequestStream(GetRequestStreamCallback, _req);
            }
            else
            {
                _req.Method = "GET";

                _req.BeginGetResponse(GetResponseCallback, _req);
            }
        }

        /// <summary>
        /// post запрос с обязательным телом
        /// Состояние ошибки сбрасываеться
        /// </summary>
        /// <param name="data">данные тела запроса</param>
        public void Invoke(string data)
        {
            Invoke(string.IsNullOrWhiteSpace(data) ? null : Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// получение результата
        /// метод ожидает результата в течении 10 секунд
        /// Если время ожидания вышло, возвращает причину
        /// </summary>
        /// <returns>результат</returns>
        public Stream GetResult()
        {
            // If 10 seconds pass without the event being set, Abort raises the network-error flag,
            // so the checks below throw NetworkError.
            if (!_allDone.WaitOne(10000))
                Abort();

            _req = null;

            if (_NetworkError)
                throw new NetworkError();

            if (_InternalError)
                throw new InternalError();

            // A reply with zero bytes also counts as a failure and produces ServerError.
            if (_result == null || _result.Length <= 0)
                throw new ServerError();

            // Rewound because the copy made in the callback leaves the position at the end.
            _result.Seek(0, SeekOrigin.Begin);

            return _result;
        }

        /// <summary>
        /// Отмена обменного процесса с сервером
        /// </summary>
        public void Abort()
        {
            // Does nothing once GetResult has cleared _req, so an abort that arrives after the
            // wait has finished cannot change the outcome.
            if(_req != null)
            {
                //система вызовет исключение для GetResult чтобы освободить вызывающий контекст
                _NetworkError = true;
                _req.Abort();
            }
        }

        private const string webPage = "/EvbeBexHdCommon";
        private readonly ManualResetEvent _allDone = new ManualResetEvent(false);
        private readonly string _url = "http://center.example:8000/BradeLinCenter" + webPage;

        private byte[] _data;
        private Stream _result;

        private bool _InternalError;
        private bool _NetworkError;

        private HttpWebRequest _req;

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                //http ответ
                using (var response = (HttpWebResponse)((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult))
                {
                    //стрим ответа
                    using (var str = response.GetResponseStream())
                    {
                        //копируем стрим
                        var destmemstream = new MemoryStream();
                        str?.CopyTo(destmemstream);
                        _result = destmemstream;
                    }
                }
                _allDone.Set();
            }
            catch (WebException)
            {
                // A WebException, including the one raised after Abort, counts as a network error,
                // and any other exception counts as an internal error. Every path sets the event
                // so that GetResult is released.
                _NetworkError = true;
                _allDone.Set();
            }
            catch (Exception)
            {
                _InternalError = true;
                _allDone.Set();
            }
        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                //строим поток запроса
                using (var stream = ((HttpWebRequest)asynchronousResult.AsyncState).EndGetRequestStream(asynchronousResult))
                {
                    // Пишем данные в поток запроса
                    stream.Write(_data, 0, _data.Length);
                }

                // The event is not set here; GetResponseCallback sets it once the reply arrives.
                _req.BeginGetResponse(GetResponseCallback, _req);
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
        }
    }
}
