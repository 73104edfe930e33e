/*
 * Uploads every file in the application log folder to the server, one POST per file, and deletes
 * each file only after the server returns a non-empty reply. A volatile started flag allows only
 * one upload at a time. A volatile stop flag and the shared static request let Abort, called from
 * another thread, end the loop and cancel the request in flight. Errors for one file are
 * swallowed, so the remaining files are still tried and the failed file stays on disk for a later
 * run.
 */
using System.Linq;
using NorviVik;
using MelneRia;
using WelviRex.Center.Enums;

namespace EvbeBexServerCenter
{
    /// <summary>
    /// Отсыл журнала регистраций клиента на сервер разработчика
    /// </summary>
    public static class MaintenanceLog
    {
        /// <summary>
        /// Запрос к серверу разработчика
        /// </summary>
        private static Request _request;

        /// <summary>
        /// признак запущенного процесса (только 1 процесс)
        /// </summary>
        private static volatile bool _started;

        /// <summary>
        /// признак необходимости прервать процесс
        /// </summary>
        private static volatile bool _stop;

        /// <summary>
        /// Отправка журнала регистраций клиента на сервер с последующим удалением после подтверждения принятия сервером.
        /// Файл передается целиком, при размере более 128 байт - в сжатом виде.
        /// Посыл журнала может быть прерван методом Abort. Последуется исключение и файл не будет удален
        /// Метод испльзует вызывающий контекст
        /// </summary>
        public static void SendToCenter()
        {
            //процесс запущен ранее и ещё не закончился
            if (_started)
                return;

            //взводим признак запущенного процесса
            _started = true;
            // Cleared on each start so that an Abort from an earlier run does not end this run
            // before it begins.
            _stop = false;

            try
            {
                //выбираем файлы из папки журналов
                var files = Platform.DirectoryGetFiles(Platform.AppLogFolder);

                //журналов нет
                if (files == null || files.Length == 0)
                    return;

                //формируем запрос для посыла журнала на сервер
                try
                {
                    // One Request object is reused for every file, and each Invoke creates a fresh
                    // HTTP request to the same URL.
                    _request = new Request(Commands.StoreClientLog.ToString(), null, null);
                }
                catch
                {
                    return;
                }

                //перебор файлов пока не закончатся или не поступит команда остановиться
                foreach (var file in files.TakeWhile(file => !_stop))
                {
                    // GetResult throws on network errors, internal errors and empty replies, so
                    // FileDelete is reached only after a successful exchange.
                    try
                    {
                        //читаем файл целиком
                        var bytes = Platform.FileReadAllBytes(file);

                        //сжимаем файл
                        if(bytes.Length > 128)
                            bytes = CompressionUtils.Compress(bytes);

                        //выполнить запрос - отослать журнал
                        _request.Invoke(bytes);

                        //прочитать результат
                        _request.GetResult()?.Dispose();

                        //удалить журнал с устройства
                        Platform.FileDelete(file);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                return;
            }
            finally
            {
                // Runs on every exit path, including the early returns for no files or a request
                // that could not be built, so a later call can start again.
                _started = false; //при выходе снимаем его
            }
        }

        /// <summary>
        /// прервать процесс посыла журнала
        /// </summary>
        public static void Abort()
        {
            _stop = true;
            if (_request != null)
            {
                _request.Abort();
                _request = null;
            }
        }
    }
}
