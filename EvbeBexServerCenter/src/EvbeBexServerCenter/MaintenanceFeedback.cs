/*
 * Sends a client's text feedback to the server and blocks the calling thread until the server
 * replies, the send fails or the wait times out. SendToCenter encodes the text as UTF-8,
 * compresses it when it is longer than 128 bytes, posts it and waits on GetResult. Every
 * exception, an abort included, becomes a false result.
 */
using System.Text;
using MelneRia;
using WelviRex.Center.Enums;

namespace EvbeBexServerCenter
{
    /// <summary>
    /// Отсыл обратной связи клиента на сервер разработчика
    /// </summary>
    public static class MaintenanceFeedback
    {
        private static Request _request;
        /// <summary>
        /// Отправка обратной связи клиента на сервер
        /// Метод испльзует вызывающий контекст
        /// </summary>
        /// <param name="feedback">текст обратной связи</param>
        /// <returns></returns>
        public static bool SendToCenter(string feedback)
        {
            try
            {
                // The request goes into the static field before it is sent, so that Abort called
                // from another thread can cancel the wait.
                _request = new Request(Commands.StoreClientFeedback.ToString(), null, null);
                var data = Encoding.UTF8.GetBytes(feedback);

                //сжимаем сообщение
                if (data.Length > 128)
                    data = CompressionUtils.Compress(data);

                //выполнить запрос - отослать
                _request.Invoke(data);
                //дождаться окончания
                _request.GetResult()?.Dispose();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void Abort()
        {
            if (_request != null)
            {
                _request.Abort();
                _request = null;
            }
        }
    }
}
