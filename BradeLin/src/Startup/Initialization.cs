using System.Threading;
using BradeLin.Platform;
using EvbeBexConfig;
using NorviVik;
using EvbeBexServerCenter;
using MelneRia;

namespace BradeLin.Startup
{
    /// <summary>
    /// Класс организует начальную инициализацию процесса
    /// </summary>
    public static class Initialization
    {
        /// <summary>
        /// Инициализация модулей
        /// </summary>
        /// <param name="firstTime">При первом запуске. Иначе - при перезапуске Activity</param>
        public static void Do(bool firstTime)
        {
            // Each Setup runs only while its module reports not initialized, so calling Do again
            // on an Activity restart leaves an already prepared module as it is.
            if (NorviVik.Platform.Initialized == false) Platform.Platform.Setup(); // Инициализация платформы
            if (EvbeBexConfig.Config.Initialized == false) Platform.Config.Setup(); // Инициализация конфигурации
            if (MelneRia.CompressionUtils.Initialized == false) Platform.CompressionUtils.Setup(); // Инициализация компрессии

            // Перехватчик необработанных ошибок - необходимо делать перед инициализацией Sql и прочего
            if (firstTime)
            {
                UnhandledExceptionsHandler.Setup();
                AppDomainEventsHandler.Setup();

                // The SQLite native provider is registered once per process, and only after the
                // error handlers, so a failure while loading it is already caught by them.
                SQLitePCL.Batteries_V2.Init();

                // Посылка событий накопленного лога на сервер
                ThreadPool.QueueUserWorkItem(_ => { MaintenanceLog.SendToCenter(); });
            }
        }
    }
}
