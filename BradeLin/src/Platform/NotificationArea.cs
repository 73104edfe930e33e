using System;

using AndroidX.Core.App;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Util;

using BradeLin.Common;

using EvbeBexConfig;
using EvbeBexServerCenter;
using GarvoNo;

namespace BradeLin.Platform
{
    /// <summary>
    /// Для показа уведомлений.
    /// </summary>
    [Service]
    public class NotificationArea : Service
    {
        /// <summary>
        /// Название канала.
        /// </summary>
        private const string NotificationChannelId = @"BradeLin_NotificationChannel";

        /// <summary>
        /// Название уведомления.
        /// </summary>
        private const string NotificationName = @"BradeLin";

        /// <summary>
        /// Запустить запрос.
        /// </summary>
        public const string ActionStartService =    @"NotificationArea.action.START_SERVICE";

        /// <summary>
        /// Остановить запрос.
        /// </summary>
        public const string ActionStopService =     @"NotificationArea.action.STOP_SERVICE";

        /// <summary>
        /// Перезапустить запрос.
        /// </summary>
        public const string ActionRestartService =  @"NotificationArea.action.RESTART_SERVICE";

        /// <summary>
        /// Запустить основной интерфейс.
        /// </summary>
        public const string ActionStartActivity =   @"NotificationArea.action.MAIN_ACTIVITY";

        /// <summary>
        /// ИД уведомления о запущенном сервисе.
        /// </summary>
        public const int ServiceRunningNotificationId = 10_000;

        /// <summary>
        /// Синхронизация.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Уведомление.
        /// </summary>
        private static Notification _notification;

        /// <summary>
        /// Канал уведомлений приложения.
        /// </summary>
        private static NotificationChannel _notificationChannel;

        /// <summary>
        /// Менеджер уведомлений приложения.
        /// </summary>
        private static NotificationManager _notificationManager;

        /// <summary>
        /// Окно, которое запустит приложение из уведомления о запущенном сервисе.
        /// </summary>
        private static Type _activityType;

        /// <summary>
        /// Запуск сервиса.
        /// </summary>
        private static Intent _startServiceIntent;

        /// <summary>
        /// Остановка сервиса.
        /// </summary>
        private static Intent _stopServiceIntent;

        /// <summary>
        /// Перезапуск сервиса.
        /// </summary>
        private static Intent _restartServiceIntent;

        /// <summary>
        /// Запущен ли сервис.
        /// </summary>
        private static bool _isStarted;

        /// <summary>
        /// Сервис инициализирован.
        /// </summary>
        private static bool _isInitialized;

        /// <summary>
        /// Работает перезапуск.
        /// </summary>
        private static bool _isRestarting;

        /// <summary>
        /// Расширяет базовый класс <see cref="Service"/> исполняемым кодом,
        /// который будет выполняться при запуске сервиса выполняющего задачу смены экрана.
        /// </summary>
        /// <param name="intent">Действие для обработки.</param>
        /// <param name="flags">Флаги и параметры запуска.</param>
        /// <param name="startId">ИД процесса.</param>
        /// <returns>Режим перезапуска сервиса системой.</returns>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // All state here is static and shared by every instance, so commands are handled one
            // at a time under _lock.
            try
            {
                lock (_lock)
                {
                    switch (intent?.Action)
                    {
                        case ActionStartService:
                            if (!_isStarted)
                            {
                                RegisterForegroundService();
                                _isStarted = true;
                                // Starting clears the restart flag, so OnDestroy saves emergency
                                // data again from now on.
                                _isRestarting = false;
                            }
                            break;
                        case ActionStopService:
                            if (_isStarted)
                            {
                                UnregisterForegroundService();
                                Shutdown();
                                // The activity type is cleared so a later Set with any type starts
                                // a new service instead of restarting.
                                _activityType = null;
                                _isStarted = false;
                            }
                            break;
                        case ActionRestartService:
                            if (_isStarted)
                            {
                                // The restart flag is set before the service stops itself, so the
                                // OnDestroy this causes skips saving emergency data.
                                _isRestarting = true;
                                UnregisterForegroundService();
                                _isStarted = false;
                                try
                                {
                                    // Starts the same service again; a fresh START command then
                                    // builds a new channel and notification. If the start fails,
                                    // the flag is cleared so a later OnDestroy saves data again.
                                    Application.Context.StartService(_startServiceIntent);
                                }
                                catch
                                {
                                    _isRestarting = false;
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, @"Action: " + (intent?.Action ?? @"null"));
            }
            // NotSticky: the system does not recreate the service by itself after killing it.
            return StartCommandResult.NotSticky;
        }

        /// <summary>
        /// Регистрирует сервис на переднем плане.
        /// </summary>
        private void RegisterForegroundService()
        {
            try
            {
                var context = Application.Context;

                var nm = _notificationManager ?? (_notificationManager = (NotificationManager)context.GetSystemService(NotificationService));

                // Создаем новый канал для уведомлений
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && _notificationChannel == null)
                {
#pragma warning disable 618
                    _notificationChannel = new NotificationChannel(NotificationChannelId, NotificationName, NotificationImportance.Low);
#pragma warning restore 618
                    // A silent, low-importance channel without lights or vibration, so the
                    // permanent notification does not compete with the app's own alert sounds.
                    _notificationChannel.SetSound(null, null);
                    _notificationChannel.EnableLights(false);
                    _notificationChannel.EnableVibration(false);
                    _notificationChannel.SetBypassDnd(true);
                    _notificationManager?.CreateNotificationChannel(_notificationChannel);
                }

                // Before Android 8.0 the channel id is null, which the compat builder accepts.
                using (var builder = new NotificationCompat.Builder(context, _notificationChannel?.Id)
                                            .SetContentTitle(Global.ResourceGetString(Resource.String.ServiceRunning))
                                            .SetSmallIcon(Resource.Drawable.BradeLinIcon)
                                            .SetVisibility(NotificationCompat.VisibilityPublic)
                                            .SetOngoing(true))
                {
                    // _activityType must have been set through Set before the start; it opens the
                    // app's main window when the notification is tapped.
                    using (var intent = new Intent(context, _activityType)
                                        .SetAction(ActionStartActivity)
                                        .SetFlags(ActivityFlags.NoHistory |
                                                  ActivityFlags.SingleTop |
                                                  ActivityFlags.ClearTop |
                                                  ActivityFlags.PreviousIsTop))
                    {
                        var pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent);
                        builder.SetContentIntent(pendingIntent);
                
                        _notification = builder.Build();
                        // Flags make the notification impossible to clear while the service runs.
                        _notification.Flags = NotificationFlags.OngoingEvent | NotificationFlags.NoClear;

                        //  Register notification as foreground notification
                        StartForeground(ServiceRunningNotificationId, _notification);
                    }
                }
            }
            catch
            {
                // The caller logs the failure and leaves the service marked as not started.
                throw;
            }
        }

        /// <summary>
        /// Убирает сервис с переднего плана.
        /// </summary>
        private void UnregisterForegroundService()
        {
            try
            {
                // The notification is removed and the service stopped before the shared objects
                // are released, so the system no longer holds the notification when it is
                // disposed.
                StopForeground(true);
                StopSelf();
            
                try
                {
                    // CancelAll removes every notification of the app, not only the service
                    // notification.
                    _notificationManager?.CancelAll();
                }
                catch { }
                try
                {
                    _notificationManager?.Dispose();
                }
                catch { }
                try
                {
                    _notificationChannel?.Dispose();
                }
                catch { }
                try
                {
                    _notification?.Dispose();
                }
                catch { }
                _notificationManager    = null;
                _notificationChannel    = null;
                _notification           = null;
            }
            catch { }
        }

        /// <summary>
        /// Перехватчик сообщений.
        /// </summary>
        /// <param name="intent">Действие для обработки.</param>
        /// <returns>Возвращаемое значение.</returns>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Расширяет базовый класс <see cref="Service"/> исполняемым кодом,
        /// который будет выполняться при остановке сервиса выполняющего задачу смены экрана.
        /// </summary>
        public override void OnDestroy()
        {
            //  Сбойная ситуация (задание уничтожается при любом выходе из приложения не перезапускаясь)
            if (!_isRestarting)
            {
                if (!(Global.I?.Restarting ?? false))
                {
                    // The store is keyed by the current service id as text; with no service the
                    // key is null.
                    var emergencyData = new StoredEmergencyDataManager(Global.I?.Service?.Id.ToString());
                    SessionData.I?.StoreEmergencyData(emergencyData);
                    emergencyData.Save();
                }
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Расширяет базовый класс <see cref="Service"/> исполняемым кодом,
        /// который будет выполняться при закрытии сервиса выполняющего задачу смены экрана.
        /// </summary>
        /// <param name="rootIntent">Запустивший действие Intent.</param>
        public override void OnTaskRemoved(Intent rootIntent)
        {
            // Emergency data is saved every time the task is swiped away, before any restart is
            // tried.
            var emergencyData = new StoredEmergencyDataManager(Global.I?.Service?.Id.ToString());
            SessionData.I?.StoreEmergencyData(emergencyData);
            emergencyData.Save();

            base.OnTaskRemoved(rootIntent);
            
            if (Global.I?.Service != null)
            {
                //  Если мы работаем - перезапускаемся
                if (SessionData.I?.IsOnShift == true)
                {
                    Global.I?.SetCredentials(null, null, false);
                    try
                    {
                        if (Global.I != null)
                            Global.I.Restarting = true;
                        using (var intent = new Intent(global::Android.App.Application.Context, typeof(ActivityMain)).AddFlags(ActivityFlags.NewTask | ActivityFlags.MultipleTask))
                        {
                            global::Android.App.Application.Context.StartActivity(intent);
                        }
                    }
                    catch (Exception e)
                    {
                        // If the relaunch fails, the restart flag is reset and the client and
                        // session are shut down.
                        Logger.Exception(e);
                        if (Global.I != null)
                            Global.I.Restarting = false;
                        Global.I?.ClientStop(false);
                        SessionData.I?.Shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// Расширяет базовый класс <see cref="Service"/> исполняемым кодом,
        /// который будет выполняться при падении памяти.
        /// </summary>
        /// <param name="level">Текущая необходимость в памяти.</param>
        public override void OnTrimMemory(TrimMemory level)
        {
            // Forces a full garbage collection on every memory warning, whatever the level.
            GC.Collect();
            base.OnTrimMemory(level);
        }

        /// <summary>
        /// Инициализирует действия для управления сервисом.
        /// </summary>
        private static void Setup()
        {
            // Builds the three control intents once; Shutdown disposes them and allows building
            // them again.
            if (_isInitialized)
                return;
            var context = Application.Context;
            
            _startServiceIntent = new Intent(context, typeof(NotificationArea));
            _startServiceIntent.SetAction(ActionStartService);

            _stopServiceIntent = new Intent(context, typeof(NotificationArea));
            _stopServiceIntent.SetAction(ActionStopService);

            _restartServiceIntent = new Intent(context, typeof(NotificationArea));
            _restartServiceIntent.SetAction(ActionRestartService);

            _isInitialized = true;
        }

        /// <summary>
        /// Освобождает действия для управления сервисом.
        /// </summary>
        private static void Shutdown()
        {
            if (!_isInitialized)
                return;

            try
            {
                _startServiceIntent?.Dispose();
            }
            catch { }
            try
            {
                _stopServiceIntent?.Dispose();
            }
            catch { }
            try
            {
                _restartServiceIntent?.Dispose();
            }
            catch { }

            _startServiceIntent     = null;
            _stopServiceIntent      = null;
            _restartServiceIntent   = null;
            
            _isInitialized          = false;
        }

        /// <summary>
        /// Запускает сервис отображения уведомлений.
        /// </summary>
        /// <param name="activityType">Окно, которое запустит приложение из уведомления.</param>
        public static void Set(Type activityType = null)
        {
            // Calling again with the same type does nothing. A null argument reuses the type
            // already stored, and does nothing if none is stored.
            if (activityType == _activityType)
                return;
            if (activityType != null)
                _activityType = activityType;
            if (_activityType == null)
                return;

            // Once the intents exist, a new type restarts the service so the notification opens
            // the new activity.
            if (_isInitialized && _restartServiceIntent != null)
            {
                try
                {
                    Application.Context.StartService(_restartServiceIntent);
                }
                catch { }
                return;
            }

            Setup();
            if (_startServiceIntent == null)
                return;
            try
            {
                Application.Context.StartService(_startServiceIntent);
            }
            catch { }
        }

        /// <summary>
        /// Останавливает сервис отображения уведомлений.
        /// </summary>
        public static void Reset()
        {
            // Does nothing before Set has started the service; the STOP command then releases the
            // intents through Shutdown.
            if (!_isInitialized)
                return;
            if (_stopServiceIntent == null)
                return;
            try
            {
                Application.Context.StartService(_stopServiceIntent);
            }
            catch { }
        }
    }
}
