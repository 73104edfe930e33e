using System;
using System.Collections.Generic;
using System.Linq;
using WelviRex;
using WelviRex.App.Enums;
using WelviRex.App.GeoInfo;
using WelviRex.Xchg;
using EvbeBexConfig;
using GarvoNo;
using MelneRia;
using Exception = System.Exception;


using BradeLin.Common.Registers;
using BradeLin.Desktop;
using BradeLin.Taximeter.Calculations;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterChats;
using BradeLin.SolvoTia.RegisterMessages;

namespace BradeLin.Common
{
    public class SessionData
    {
        public static readonly SessionData I = new SessionData();
        /// <summary>
        /// Serialises OrderChanging so that two updates for the same order cannot interleave
        /// between reading the stored copy and replacing it.
        /// </summary>
        public static readonly object CurrentOrderLocker = new object();

        private volatile bool _running;
        public DateTime StartTime;

        public ManageRegisters.Driver Profile;
        public double RateTotal;
        public List<ManageRegisters.DriverOrderTypes> OrderTypes;
        public List<ManageRegisters.Car> Cars;
        public List<ManageRegisters.DriverHome> Homes;
        public ManageDriverShifts.DriverShift Shift;
        public WelviRex.App.Enums.CarClasses[] ShiftCarClasses;
        public WelviRex.App.Enums.CarClasses[] OwnOrderCarClasses;
        public bool ShiftLoaded;

        public event SessionDataChangedEventHandler OnDataChanged;

        public delegate void SessionDataChangedEventHandler(bool dictionariesChanged);

        public event SessionEndEventHandler OnEnd;

        public delegate void SessionEndEventHandler();

        /// <summary>
        /// Handlers run on the caller's thread, one at a time, because of the lock on this
        /// instance. A slow handler delays every caller that raises the event.
        /// </summary>
        public void RaiseOnDataChanged(bool dictionariesChanged = false)
        {
            lock (this)
            {
                if (OnDataChanged != null)
                {
                    OnDataChanged.Invoke(dictionariesChanged);
                }
            }
        }

        /// <summary>
        /// Calling this again while running does nothing. It subscribes the same five location
        /// handlers that Shutdown removes, acquires the wake lock that EndSession releases, and
        /// starts the periodic housekeeping thread.
        /// </summary>
        public void Startup()
        {
            if (_running)
            {
                return;
            }

            _running = true;
            Config.RegionName = Global.I?.Region?.Name;
            Config.ServiceName = Global.I?.Service?.Name;
            Config.DriverSignAndName = DriverSignAndName;
            // Off shift, this clears the captured order and the order list, so nothing stale stays
            // visible or capturable after the shift ends.
            OnDataChanged += dictionariesChanged =>
            {
                if (Loaded && ShiftLoaded && IsOnShift)
                {
                    Global.I?.Location?.StartAcquireLocation();
                }
                else
                {
                    Global.I?.Location?.StopAcquireLocation();
                    CapturedOrderId = 0;
                    Orders.Clear();
                }

                Global.I?.Location?.CheckLocationServices();
            };
            OnEnd += EndSession;

            if (Global.I?.Location != null)
            {
                Global.I.Location.LocationChangeEvent += CurrentOrderLocationProcessorCarWaiting;
                Global.I.Location.LocationChangeEvent += CurrentOrderLocationProcessorInProgress;
                Global.I.Location.GPSStatusChangeEvent += CurrentOrderLocationProcessorCarWaiting;
                Global.I.Location.GPSStatusChangeEvent += CurrentOrderLocationProcessorInProgress;
                Global.I.Location.GPSStatusChangeEvent += GPSInactivityInformDriver;
            }

            try
            {
                SystemServices.WakeLock?.Acquire();
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            ClientUpdateInfo.Initialize();
            StoredUserDataManager.BeginSession();
            // Restarting must be read here, before it is reset on the next line. A restart skips
            // the ShiftOpening message, and EndSession reads the same flag to skip ShiftClosing.
            ProcessStartSession(Global.I?.Restarting == true);
            if (Global.I != null) Global.I.Restarting = false;
            StartTime = DateTime.Now;

            var thShutdown = new System.Threading.Thread(() =>
            {
                if (Global.I == null)
                {
                    Shutdown();
                    return;
                }

                ManageTaximeterCalcStore.I?.Actualize();

                // Start as "was in background" if the thread begins while the app is hidden. The
                // first return to foreground then triggers the location restart check.
                var inBackgroundAfterResumed = BradeLinLifecycleHandler.AppInBackground;
                var previousLocationReloadByMinutes = DateTime.Now;

                while (_running)
                {
                    if (Global.I == null) // приложение вышло и самоуничтожилось
                    {
                        Shutdown();
                        return;
                    }

                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                    {
                        GC.Collect();
                        UIStyle.ActualizeColorScheme();
                        if (Loaded && ShiftLoaded && IsOnShift)
                        {
                            Orders?.Actualize();
                            Orders?.PreorderNotification();
                            SendDriverInfoAcquisition();
                        }
                        else
                        {
                            Global.I?.Location?.StopAcquireLocation();
                            CapturedOrderId = 0;
                            Orders?.Clear();
                        }

                        Global.I?.Location?.CheckLocationServices();
                        
                        if (!Global.IsSystemAlertWindowPermissionGranted)
                        {
                            Global.I?.ShowMessageDialog(Resource.String.ymes_system_allert_handle_refused, Songs.Exiting, false,
                                (s, e) => Global.I?.ExitApplication(),
                                (s, e) => Global.I?.ExitApplication());
                        }

                        if (!Global.IsIgnoranceBatteryOptimizationsGranted)
                        {
                            Global.I?.ShowMessageDialog(Resource.String.ymes_ignorance_battery_optimizations, Songs.Exiting, false,
                                (s, e) => Global.I?.ExitApplication(),
                                (s, e) => Global.I?.ExitApplication());
                        }
                        
                        if (Global.IsPowerSaveModeOn)
                        {
                            Global.I?.ShowMessageDialog(Resource.String.ymes_power_save_mode_on, Songs.Exiting, false,
                                (s, e) => Global.I?.ExitApplication(),
                                (s, e) => Global.I?.ExitApplication());
                        }

                        // While the driver holds an order with an id, work continues offline. Only
                        // without an order does a lost connection force the exit dialog.
                        if (!IsOnOrder || !(CurrentOrder?.OrderId > 0)) // если есть заявка, то продолжение работы независимо от того, доступен ли интернет
                        {
                            if (!Global.IsInternetConnectionEnabled)
                            {
                                Global.I?.ShowMessageDialog(Resource.String.ymes_internet_off, Songs.Exiting, false,
                                    (s, e) => Global.I?.ExitApplication(),
                                    (s, e) => Global.I?.ExitApplication());
                            }
                        }

                        ClientUpdateInfo.AcquireInfo();
                    });

                    // The outer loop runs once every 15 * 1000 / 10 = 1500 sleeps of 100 ms, so
                    // the queued housekeeping runs about every 150 s. This inner loop checks the
                    // shift and location state every 100 ms and breaks early when _running turns
                    // false.
                    for (var n = 0; _running && n < 15 * 1000 / 10; n++)
                    {
                        System.Threading.Thread.Sleep(100);
                        
                        if (Global.I == null) // приложение вышло и самоуничтожилось
                        {
                            Shutdown();
                            break;
                        }
                        
                        if (Loaded && ShiftLoaded && IsOnShift)
                        {
                            Global.I?.Location?.StartAcquireLocation();
                            TaximeterCalculate.I?.StartInBackgroundWhenAvailable();
                        }
                        else
                        {
                            Global.I?.Location?.StopAcquireLocation();
                        }

                        if (BradeLinLifecycleHandler.AppInBackground) // Если вышли из приложения, отслеживаем, когда вернулись.
                        {
                            inBackgroundAfterResumed = true;
                        }

                        // After the app returns from background, wait until an activity exists
                        // before acting. The location restart is limited to once per 3 minutes, so
                        // repeated switching between apps does not keep restarting GPS.
                        if (inBackgroundAfterResumed && BradeLinLifecycleHandler.AppInForeground) // после выхода из фонового состояния ждём основное активити
                        {
                            if (Global.I?.CurrentActivity != null)
                            {
                                inBackgroundAfterResumed = BradeLinLifecycleHandler.AppInBackground;
                                if ((DateTime.Now - previousLocationReloadByMinutes).TotalMinutes >= 3)
                                {
                                    Global.I?.Location?.RestartAcquireLocation();
                                    previousLocationReloadByMinutes = DateTime.Now;
                                }
                            }
                        }

                        // This is true at n = 0, 100, 200 and so on, so the location service,
                        // power save and internet checks repeat every 100 * 100 ms = 10 s.
                        if (n % 100 == 0)
                        {
                            Global.I?.Location?.CheckLocationServices();

                            if (Global.IsPowerSaveModeOn)
                            {
                                Global.I?.ShowMessageDialog(Resource.String.ymes_power_save_mode_on, Songs.Exiting, false,
                                    (s, e) => Global.I?.ExitApplication(),
                                    (s, e) => Global.I?.ExitApplication());
                            }
                            
                            if (!IsOnOrder || !(CurrentOrder?.OrderId > 0)) // если есть заявка, то продолжение работы независимо от того, доступен ли интернет
                            {
                                if (!Global.IsInternetConnectionEnabled)
                                {
                                    Global.I?.ShowMessageDialog(Resource.String.ymes_internet_off, Songs.Exiting, false,
                                        (s, e) => Global.I?.ExitApplication(),
                                        (s, e) => Global.I?.ExitApplication());
                                }
                            }
                            
                            GC.Collect(0);
                        }
                    }
                }
            });
            thShutdown.Start();
        }

        /// <summary>
        /// The order here matters. OnEnd runs EndSession, which calls ProcessEndSession, and that
        /// reads IsOnShift and CurrentOrder. So OnEnd must fire while Profile, Shift and Orders are
        /// still set. Clearing them first would mean no ShiftClosing message is ever sent.
        /// </summary>
        public void Shutdown()
        {
            if (!_running)
            {
                return;
            }

            _running = false;
            if (Global.I?.Location != null)
            {
                Global.I.Location.LocationChangeEvent -= CurrentOrderLocationProcessorCarWaiting;
                Global.I.Location.LocationChangeEvent -= CurrentOrderLocationProcessorInProgress;
                Global.I.Location.GPSStatusChangeEvent -= CurrentOrderLocationProcessorCarWaiting;
                Global.I.Location.GPSStatusChangeEvent -= CurrentOrderLocationProcessorInProgress;
                Global.I.Location.GPSStatusChangeEvent -= GPSInactivityInformDriver;
            }

            OnEnd?.Invoke();
            OnDataChanged = null;
            OnEnd = null;
            Profile = null;
            ShiftLoaded = false;
            Shift = null;
            OrderTypes = null;
            Homes = null;
            Cars = null;
            Orders?.Clear();
            LogMessages?.Clear();
            ChatsRead?.Clear();
            ChatsUnread?.Clear();
            CapturedOrderId = 0;
            Logger.Phone = null;
        }

        public static void EndSession()
        {
            ProcessEndSession(Global.I?.Restarting == true);

            BradeLin.Platform.AudioPlayer.I?.Stop();
            TaximeterCalculate.I?.Interrupt();

            Global.I?.SetCurrentViewIsOrderView(false);
            Global.I?.Location?.StopAcquireLocation();
            Global.I?.Location?.EmulationStop();
            Global.I?.UserLoginStatus(false);
            Config.DriverParametersClean();
            StoredUserDataManager.EndSession(Global.I?.Restarting == true);
            try
            {
                SystemServices.WakeLock?.Release();
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            BradeLin.Platform.NotificationArea.Reset();
        }

        /// <summary>
        /// Sends ShiftOpening with the position when one is known. It is skipped on restart, so the
        /// server shift continues.
        /// </summary>
        private static void ProcessStartSession(bool restart)
        {
            if (restart)
            {
                return;
            }

            var message = new DataDriverManageShiftsOperation {Command = DriverManageShiftsOperations.ShiftOpening, Acquired = DateTime.Now};
            var location = Global.I?.Location?.CurrentLocation?.Clone;
            if (location?.Defined == true)
            {
                message.GPSlat = location.lat;
                message.GPSlon = location.lon;
            }

            Global.I?.ClientSendMessage(message, MessageClasses.Current);
        }

        public static void ProcessEndSession(bool restart = false)
        {
            if (restart)
            {
                return;
            }

            // ShiftClosing is sent only while on shift. The order id is attached only for an own
            // order that has not reached ClientDeparture.
            if (I?.IsOnShift == true)
            {
                var message = new DataDriverManageShiftsOperation {Command = DriverManageShiftsOperations.ShiftClosing, Acquired = DateTime.Now};
                var location = Global.I?.Location?.CurrentLocation?.Clone;
                if (location?.Defined == true)
                {
                    message.GPSlat = location.lat;
                    message.GPSlon = location.lon;
                }

                var currentOrder = I?.CurrentOrder;
                if (I?.IsOnOrder == true && currentOrder != null && currentOrder.OrderId > 0 && currentOrder.Stt < OrderStt.ClientDeparture)
                {
                    message.OrderId = currentOrder.OrderId;
                }

                Global.I?.ClientSendMessage(message, MessageClasses.Current);
            }
        }

        /// <summary>
        /// Returns "" without a profile. The shift call sign takes precedence and the profile call
        /// sign is the fallback. This gives "12: First Last", or just the name when both signs are
        /// 0. Trim drops the extra space when a name part is empty.
        /// </summary>
        public string DriverSignAndName
        {
            get
            {
                if (!Loaded)
                {
                    return "";
                }

                var sign = 0;
                if (IsOnShift)
                {
                    sign = Shift.CURSIGN;
                }

                if (sign == 0 && Loaded)
                {
                    sign = Profile.DRVSIGN;
                }

                var res = sign != 0 ? sign + ": " : "";
                res += Profile.FIRSTNM + " " + Profile.LASTNM;
                return res.Trim();
            }
        }

        public int CapturedOrderId { get; set; }

        public bool Loaded => Profile != null;

        public bool IsOnShift => Loaded && ShiftLoaded && Shift != null;

        public bool IsOnOrder => IsOnShift && Shift?.STT == DriverShiftStt.ExecutingOrder;

        public bool IsDining => IsOnShift && Shift?.STT == DriverShiftStt.Break;

        /// <summary>
        /// A preorder still in Preliminary status does not count as being executed.
        /// </summary>
        public bool IsOnExecutingOrder
        {
            get
            {
                var o = CurrentOrder;
                return IsOnOrder && o != null && o.OrderId > 0 && (o.Preorder == false || o.Stt != OrderStt.Preliminary);
            }
        }

        public readonly OrdersList Orders = new OrdersList();
        public readonly MessagesList LogMessages = new MessagesList();
        public readonly ChatsList ChatsRead = new ChatsList();
        public readonly ChatsList ChatsUnread = new ChatsList();
        private readonly object _autoCaptureLocker = new object();

        public int DriverShiftStatusTextResource
        {
            get
            {
                if (!IsOnShift) // не на смене
                {
                    if (Global.I == null || Global.I.ClientStarted == false || Global.I.ClientError)
                    {
                        return Resource.String.ydrv_shift_status_no_shift____________offline;
                    }

                    return Resource.String.ydrv_shift_status_no_shift___________________online;
                }

                switch (Shift.STT)
                {
                    case DriverShiftStt.NoOrder: // водитель свободен
                        return Resource.String.ydrv_shift_status_free_driver__________online;
                    case DriverShiftStt.ExecutingOrder: // выполняет заявку
                        return Resource.String.ydrv_shift_status_executing_order______online;
                    case DriverShiftStt.Break: // свободен и на обед
                        return Resource.String.ydrv_shift_status_free_dining_________online;
                    default:
                        return Resource.String.ydrv_shift_status_no_shift___________________online;
                }
            }
        }

        /// <summary>
        /// Свободные заявки для показа водителю, с учётом фильтра водителя
        /// </summary>
        public List<DataOrder> OrdersToShow
        {
            get
            {
                if (Global.I?.UserData == null || ServiceSettings.I == null)
                {
                    return null;
                }

                if (!IsOnShift)
                {
                    return null;
                }

                if (Orders.Count == 0)
                {
                    return null;
                }

                List<DataOrder> list;
                bool lastOnBottom = Global.I?.UserData?.OrdersListLastOnBottom == true;
                lock (Orders.SyncRoot)
                {
                    // Only open, free, unassigned orders. Preliminary orders are listed
                    // separately.
                    list = Orders.Where(x => x.Stt == OrderStt.Opened && x.SubStt == OrderSubStt.Free && x.DriverId == 0).ToList(); // предварительные не включаются
                }

                // Keys are ToHome, then Acquired, then PlannedBegin, then OrderId. A missing time
                // sorts as the minimum. All keys ascend when the latest should be at the bottom
                // and descend otherwise. Because false sorts before true, orders to home end up at
                // the bottom or at the top to match.
                list.Sort((x, y) =>
                {
                    int result;
                    result = x.ToHome.CompareTo(y.ToHome);
                    if (result != 0)
                    {
                        if (!lastOnBottom)
                            result = -result;
                        return result;
                    }

                    result = DateTime.Compare(x.Acquired ?? DateTime.MinValue, y.Acquired ?? DateTime.MinValue);
                    if (result != 0)
                    {
                        if (!lastOnBottom)
                            result = -result;
                        return result;
                    }

                    result = DateTime.Compare(x.PlannedBegin ?? DateTime.MinValue, y.PlannedBegin ?? DateTime.MinValue);
                    if (result != 0)
                    {
                        if (!lastOnBottom)
                            result = -result;
                        return result;
                    }

                    result = x.OrderId.CompareTo(y.OrderId);
                    if (!lastOnBottom)
                        result = -result;
                    return result;
                });

                var filter = Global.I?.UserData;
                if (filter != null && filter.IsFilterEnabled && ServiceSettings.I?.DriverCanFiltrateOrders == true)
                {
                    var suitable = list.Where(IsOrderInFilter).ToList();
                    var unsuitable = list.Where(x => suitable.All(y => y.OrderId != x.OrderId)).ToList();
                    var ret = new List<DataOrder>(list.Count);
                    if (lastOnBottom)
                    {
                        if (filter.FilterShowUnsuitable)
                        {
                            ret.AddRange(unsuitable);
                        }

                        if (Global.I?.Location?.GPSIsOn == true)
                        {
                            ret.Add(null);
                        }

                        ret.AddRange(suitable);
                    }
                    else
                    {
                        ret.AddRange(suitable);

                        if (Global.I?.Location?.GPSIsOn == true)
                        {
                            ret.Add(null);
                        }

                        if (filter.FilterShowUnsuitable)
                        {
                            ret.AddRange(unsuitable);
                        }
                    }

                    return ret;
                }

                // Without an active filter, the null marker goes at the end when filtering or
                // auto-capture is allowed and GPS is on.
                if ((ServiceSettings.I?.DriverCanFiltrateOrders == true || ServiceSettings.I?.DriverCanAutoCaptureOrders == true) && Global.I?.Location?.GPSIsOn == true)
                {
                    list.Add(null);
                }

                return list;
            }
        }

        public List<DataOrder> PreliminaryOrdersToShow
        {
            get
            {
                if (Global.I?.UserData == null || ServiceSettings.I == null)
                {
                    return null;
                }

                if (!IsOnShift)
                {
                    return null;
                }

                if (Orders.Count == 0)
                {
                    return null;
                }

                List<DataOrder> list;
                bool lastOnBottom = Global.I?.UserData?.PreliminaryOrdersListLastOnBottom == true;
                lock (Orders.SyncRoot)
                {
                    // Only unassigned preorders in Preliminary status, sorted by the same keys as
                    // OrdersToShow.
                    list = Orders.Where(x => x.Preorder && x.Stt == OrderStt.Preliminary && x.DriverId == 0).ToList();
                }

                list.Sort((x, y) =>
                {
                    int result;
                    result = x.ToHome.CompareTo(y.ToHome);
                    if (result != 0)
                    {
                        if (!lastOnBottom)
                            result = -result;
                        return result;
                    }

                    result = DateTime.Compare(x.Acquired ?? DateTime.MinValue, y.Acquired ?? DateTime.MinValue);
                    if (result != 0)
                    {
                        if (!lastOnBottom)
                            result = -result;
                        return result;
                    }

                    result = DateTime.Compare(x.PlannedBegin ?? DateTime.MinValue, y.PlannedBegin ?? DateTime.MinValue);
                    if (result != 0)
                    {
                        if (!lastOnBottom)
                            result = -result;
                        return result;
                    }

                    result = x.OrderId.CompareTo(y.OrderId);
                    if (!lastOnBottom)
                        result = -result;
                    return result;
                });

                return list;
            }
        }

        public List<DataOrder> OwnOrdersToShow
        {
            get
            {
                if (Global.I?.UserData == null || ServiceSettings.I == null)
                {
                    return null;
                }

                if (!IsOnShift)
                {
                    return null;
                }

                if (Orders.Count == 0)
                {
                    return null;
                }

                List<DataOrder> list;
                lock (Orders.SyncRoot)
                {
                    list = Orders.Where(x => x.DriverId == Profile?.RID).ToList();
                }

                // Own orders always ascend by Acquired, PlannedBegin and OrderId, whatever the
                // display setting.
                list.Sort((x, y) =>
                {
                    var result = DateTime.Compare(x.Acquired ?? DateTime.MinValue, y.Acquired ?? DateTime.MinValue);
                    if (result != 0)
                        return result;
                    result = DateTime.Compare(x.PlannedBegin ?? DateTime.MinValue, y.PlannedBegin ?? DateTime.MinValue);
                    if (result != 0)
                        return result;
                    result = x.OrderId.CompareTo(y.OrderId);
                    return result;
                });

                return list;
            }
        }

        public List<RstMessages> MessagesToShow
        {
            get
            {
                List<RstMessages> list;
                if (Global.I?.UserData?.LogMessageVisibility == null)
                {
                    lock (LogMessages.SyncRoot)
                    {
                        list = LogMessages.Where(x => x != null).ToList();
                    }
                }
                else
                {
                    lock (LogMessages.SyncRoot)
                    {
                        list = LogMessages.Where(x => x != null && Global.I?.UserData?.LogMessageVisibility[x.GROUP] == true).ToList();
                    }
                }

                list.Sort((x, y) => DateTime.Compare(x.CREATED, y.CREATED));
                return list;
            }
        }

        public List<RstChatsToShow> ChatsToShow
        {
            get
            {
                try
                {
                    var lastChatCleanTime = Global.I?.UserData?.LastChatCleanTime ?? DateTime.MinValue;

                    List<RstChatsToShow> list;
                    lock (ChatsRead.SyncRoot)
                    {
                        // A chat is listed only if its actuality window ends after the last chat
                        // clean time.
                        list = ChatsRead.Where(x => x != null && x.CREATED.AddMinutes(x.ACTUALITY) > lastChatCleanTime).Select(x => new RstChatsToShow(x) {Unread = false}).ToList();
                    }

                    lock (ChatsUnread.SyncRoot)
                    {
                        list.AddRange(ChatsUnread.Where(x => x != null && x.CREATED.AddMinutes(x.ACTUALITY) > lastChatCleanTime).Select(x => new RstChatsToShow(x) {Unread = true}));
                    }

                    // Sorted by creation time. Chats still within ACTUALITY minutes of CREATED are
                    // then moved to the end, keeping their order. For example, created at 10:00
                    // with ACTUALITY 30, a chat stays at the end until 10:30.
                    list.Sort((x, y) => DateTime.Compare(x.CREATED, y.CREATED));
                    var now = DateTime.Now;
                    var actual = list.Where(x => x.ACTUALITY > 0 && now >= x.CREATED && (now - x.CREATED).TotalMinutes < x.ACTUALITY).ToList();
                    list = list.Where(x => actual.All(y => y.MSGID != x.MSGID)).ToList();
                    list.AddRange(actual);

                    return list;
                }
                catch (Exception e)
                {
                    // On any failure, both chat lists are cleared and today's messages are
                    // requested from the server again. Null is returned meanwhile.
                    Logger.Exception(e);
                    
                    ChatsRead?.Clear();
                    ChatsUnread?.Clear();
                    var message = new DataDriverChatDataAcquisition {TodayMessagesAcquisition = true};
                    Global.I?.ClientSendMessage(message, MessageClasses.Regular);
                }

                return null;
            }
        }

        public List<ManageRegisters.AutoStop> StopsToShow
        {
            get
            {
                // Returns an empty list, never null, so callers can bind it directly.
                if (RegistersData.AutoStops == null || RegistersData.AutoStops.Length == 0)
                {
                    return new List<ManageRegisters.AutoStop>();
                }

                // Only named stops with ACTIVE == 0, ordered by ORDERNUM and then by name,
                // ignoring case.
                var list = RegistersData.AutoStops.Where(x => !string.IsNullOrWhiteSpace(x?.NM) && x?.ACTIVE == 0).ToList();
                list.Sort((x, y) =>
                {
                    var result = x.ORDERNUM.CompareTo(y.ORDERNUM);
                    if (result != 0)
                        return result;
                    result = string.Compare(x.NM, y.NM, StringComparison.CurrentCultureIgnoreCase);
                    return result;
                });
                return list;
            }
        }

        /// <summary>
        /// The null separator is not counted.
        /// </summary>
        public int OrdersActualCount => OrdersToShow?.Count(x => x != null) ?? 0;

        public int OrdersPreliminaryCount => PreliminaryOrdersToShow?.Count ?? 0;

        public int OrdersOwnCount => OwnOrdersToShow?.Count ?? 0;

        /// <summary>
        /// Текущая заявка водителя
        /// </summary>
        public DataOrder CurrentOrder
        {
            get
            {
                // Null when no profile is loaded or no order belongs to this driver.
                if (!Loaded)
                {
                    return null;
                }

                List<DataOrder> list;
                lock (Orders.SyncRoot)
                {
                    list = Orders.Where(x => x.DriverId == Profile?.RID).ToList();
                    if (list.Count <= 0)
                    {
                        return null;
                    }

                    // If this driver has any order with status from DriverReady through Archive,
                    // those orders become the candidates.
                    // Otherwise the candidates are this driver's orders.
                    var activeOrders = list.Where(x => OrderStt.DriverReady <= x.Stt && x.Stt <= OrderStt.Archive).ToList();
                    if (activeOrders.Count > 0)
                    {
                        list = activeOrders;
                    }
                }

                // The latest status comes first, then the latest sub-status, then the earliest
                // PlannedBegin, then the lowest id. This relies on the enum value order of
                // OrderStt and OrderSubStt.
                list.Sort((x, y) =>
                {
                    var result = y.Stt.CompareTo(x.Stt);
                    if (result != 0)
                        return result;
                    result = y.SubStt.CompareTo(x.SubStt);
                    if (result != 0)
                        return result;
                    result = DateTime.Compare(x.PlannedBegin ?? DateTime.MinValue, y.PlannedBegin ?? DateTime.MinValue);
                    if (result != 0)
                        return result;
                    result = x.OrderId.CompareTo(y.OrderId);
                    return result;
                });
                return list.First();
            }
        }

        public string CurrentStopText
        {
            get
            {
                if (IsOnShift && Shift.STOPID > 0 && RegistersData.AutoStops != null)
                {
                    var stop = RegistersData.Find(RegistersData.AutoStops, Shift.STOPID);
                    if (stop != null)
                    {
                        // Shows the stop name, the driver's place in the stop queue and the stop
                        // capacity, for example "Station 3/10".
                        return string.Format("{0} {1}/{2}", stop.NM, Shift.STOPORDER, stop.NUMBEROFCARS);
                    }
                }

                return null;
            }
        }

        public Point CurrentStopCoordinates
        {
            get
            {
                if (IsOnShift && Shift.STOPID > 0 && RegistersData.AutoStops != null)
                {
                    var stop = RegistersData.Find(RegistersData.AutoStops, Shift.STOPID);
                    // A stop whose latitude or longitude is below GeoDataPrecision in absolute
                    // value counts as having no coordinates.
                    if (stop != null && Math.Abs(stop.GPSLAT) >= WelviRex.Constants.GeoDataPrecision && Math.Abs(stop.GPSLON) >= WelviRex.Constants.GeoDataPrecision)
                    {
                        return new Point(stop.GPSLAT, stop.GPSLON);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// BALANCE is kept in hundredths. For example, 12345 shows as "123.45", always with a dot.
        /// It shows "?" without a profile or without the service setting.
        /// </summary>
        public string BalanceText => Profile != null
            ? ServiceSettings.I?.DriverCanSeeBalance == true
                ? Math.Round(Profile.BALANCE / 100.0, 2).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
                : "?"
            : "?";

        /// <summary>
        /// Returns false for an order whose driving distance is not known yet, and starts the route
        /// calculation. When that finishes, the order is checked again and the new-order sound
        /// plays if it now passes. So an order can first show as unsuitable and move to suitable
        /// later.
        /// </summary>
        private static bool IsOrderInFilter(DataOrder order)
        {
            var filter = Global.I?.UserData;
            if (filter == null || !filter.IsFilterEnabled)
            {
                return true;
            }

            // The price limit applies only when the route is offered to the driver, either on the
            // order or by service setting, and not in the car-waiting variant.
            if (order.RouteOffered || ServiceSettings.I?.OfferOrderRouteToDriver == true && ServiceSettings.I?.OfferOrderRouteToDriverSttCarWaiting != true)
            {
                if (filter.FilterMinPrice > 0 && order.FactPaymentOwn < filter.FilterMinPrice * 100)
                {
                    return false;
                }
            }

            // Service limits and filter values are in kilometres; distances are in metres. For
            // example, a limit of 3 is compared against 3000.
            var linearDistanceMax = ServiceSettings.I?.DriverOrderCarToStartLinearDistanceMax ?? 0;
            if (linearDistanceMax > 0)
            {
                var location = Global.I?.Location?.CurrentLocation?.Clone; 
                // When a radius limit is set, an order is rejected if either its pickup point or
                // the driver's own position is unknown.
                if (!(order.From?.Coordinates?.Defined == true && Global.I?.Location?.CurrentLocationAvailable == true && location?.Defined == true))
                {
                    return false;
                }

                // CalculatedRadius is cached on the order and computed only while it is zero or
                // less. Later checks reuse the distance from the first driver position seen.
                if (order.CalculatedRadius <= 0)
                {
                    order.CalculatedRadius = GeoInfo.LinearDistance(location, order.From.Coordinates);
                }

                if (order.CalculatedRadius > linearDistanceMax * 1000)
                {
                    return false;
                }
            }

            if (filter.FilterRadius > 0)
            {
                var location = Global.I?.Location?.CurrentLocation?.Clone;
                if (!(order.From?.Coordinates?.Defined == true && Global.I?.Location?.CurrentLocationAvailable == true && location?.Defined == true))
                {
                    return false;
                }

                if (order.CalculatedRadius <= 0)
                {
                    order.CalculatedRadius = GeoInfo.LinearDistance(location, order.From.Coordinates);
                }

                if (order.CalculatedRadius > filter.FilterRadius * 1000)
                {
                    return false;
                }
            }

            var drivingDistanceMax = ServiceSettings.I?.DriverOrderCarToStartDrivingDistanceMax ?? 0;
            if (drivingDistanceMax > 0)
            {
                if (!order.DistanceCalculationComplete)
                {
                    order.RouteDistance(o => { if (IsOrderInFilter(o)) BradeLin.Platform.AudioPlayer.I?.Play(Songs.NewOrder); });
                    return false;
                }

                if (order.CalculatedDistance > drivingDistanceMax * 1000)
                {
                    return false;
                }
            }

            if (filter.UseGeoDistanceService && filter.FilterDistance > 0)
            {
                if (!order.DistanceCalculationComplete)
                {
                    order.RouteDistance(o => { if (IsOrderInFilter(o)) BradeLin.Platform.AudioPlayer.I?.Play(Songs.NewOrder); });
                    return false;
                }

                if (order.CalculatedDistance > filter.FilterDistance * 1000)
                {
                    return false;
                }
            }

            return true;
        }

        public delegate void RouteDistanceResultDelegate(DataOrder result);
        
        /// <summary>
        /// Calls resultCallback with the order when it passes, and with null when a price, radius
        /// or distance check rejects it. When a route distance is still pending, the answer comes
        /// later from the route callback.
        /// </summary>
        private static void IsOrderInCaptureFilter(DataOrder order, RouteDistanceResultDelegate resultCallback)
        {
            var filter = Global.I?.UserData;
            if (filter == null)
            {
                return;
            }

            // With a home direction on the shift, only orders to home are considered.
            if (I?.Shift?.DRVHOMEID > 0 && !order.ToHome)
            {
                resultCallback?.Invoke(null);
                return;
            }

            if (order.RouteOffered || ServiceSettings.I?.OfferOrderRouteToDriver == true && ServiceSettings.I?.OfferOrderRouteToDriverSttCarWaiting != true)
            {
                // FactPaymentOwn is in hundredths of the filter's unit. For example, a minimum of
                // 150 is compared against 15000.
                if (filter.AutoCaptureMinPrice > 0 && order.FactPaymentOwn < filter.AutoCaptureMinPrice * 100)
                {
                    resultCallback?.Invoke(null);
                    return;
                }
            }

            if (filter.AutoCaptureRadius > 0)
            {
                var location = Global.I?.Location?.CurrentLocation?.Clone;
                if (!(order.From?.Coordinates?.Defined == true && Global.I?.Location?.CurrentLocationAvailable == true && location?.Defined == true))
                {
                    resultCallback?.Invoke(null);
                    return;
                }

                if (order.CalculatedRadius <= 0)
                {
                    order.CalculatedRadius = GeoInfo.LinearDistance(location, order.From.Coordinates);
                }

                if (order.CalculatedRadius > filter.AutoCaptureRadius * 1000)
                {
                    resultCallback?.Invoke(null);
                    return;
                }
            }

            if (filter.UseGeoDistanceService && filter.AutoCaptureDistance > 0)
            {
                if (!order.DistanceCalculationComplete)
                {
                    // When the route distance completes, the whole filter runs again with the
                    // distance known. If RouteDistance cannot start, or finishes without a
                    // distance, the order is rejected.
                    if (!order.RouteDistance(o =>
                    {
                        if (o.DistanceCalculationComplete)
                        {
                            IsOrderInCaptureFilter(o, resultCallback);
                        }
                        else
                        {
                            resultCallback?.Invoke(null);
                        }
                    }))
                    {
                        resultCallback?.Invoke(null);
                    }

                    return;
                }

                if (order.CalculatedDistance > filter.AutoCaptureDistance * 1000)
                {
                    resultCallback?.Invoke(null);
                    return;
                }
            }

            resultCallback?.Invoke(order);
        }

        public void OrderTryCapture(DataOrder capturedOrder)
        {
            // These cheap checks run without the lock. AfterLogin orders, orders that are not
            // free, a driver on an order or on a break, disabled auto-capture, or an already
            // pending capture all skip capturing.
            if (capturedOrder.AfterLogin || capturedOrder.SubStt != OrderSubStt.Free || IsOnOrder || IsDining || Global.I?.UserData?.IsAutoCaptureEnabled != true || ServiceSettings.I?.DriverCanAutoCaptureOrders != true || CapturedOrderId != 0)
            {
                return;
            }

            // Second check of CapturedOrderId under the lock, so only one order can be claimed at
            // a time even when several arrive together.
            lock (_autoCaptureLocker)
            {
                if (CapturedOrderId != 0)
                {
                    return;
                }

                CapturedOrderId = capturedOrder.OrderId;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                // The filter may wait for a route distance, so it runs on the thread pool. The
                // callback can arrive later on another thread.
                IsOrderInCaptureFilter(capturedOrder, order =>
                {
                    // The claim is still valid only if CapturedOrderId was not cleared or changed
                    // meanwhile. OrderChanging clears it once the order stops being free.
                    if (order != null && CapturedOrderId == order.OrderId)
                    {
                        // In confirmation mode the claim is released before the dialog opens. The
                        // driver then decides, and another order can be captured meanwhile.
                        if (Global.I?.UserData?.AutoCaptureConfirmation == true)
                        {
                            CapturedOrderId = 0;
                            Global.RunOnUiThread(() => { OrderSelectionConfirmDialog.Show(order, true); });
                            return;
                        }

                        var message = MessageBuilder.OrderCaptureString(order);
                        ManageMessages.I?.StoreOutput(message, Tags.Coding.ToString(), true);
                        Global.I?.ShowMessage(message, false);
                        // AutoCaptureTime is passed as the waiting duration. With no user data it
                        // is 0.
                        SendOrderAssignmentToDriver(order.OrderId, Global.I?.UserData?.AutoCaptureTime ?? 0);
                    }
                    else
                    {
                        CapturedOrderId = 0;
                    }
                });
            });
        }

        /// <summary>
        /// Изменения заявки
        /// </summary>
        /// <param name="order">DataOrder</param>
        public void OrderChanging(DataOrder order)
        {
            // Merges an incoming order update into Orders. It also raises the matching notices,
            // dialogs and taximeter actions, and finally raises OnDataChanged.
            if (order == null)
            {
                return;
            }

            // Updates for an order marked as removed are dropped, so a late update cannot bring it
            // back.
            if (Orders.IsRemoved(order))
            {
                return; // заявка была помечена как удалённая
            }

            lock (CurrentOrderLocker)
            {
                bool calculationNeeded;
                var ownOrderNewDriver = false;
                var finish = false;
                DataOrder storedOrder;
                lock (Orders.SyncRoot)
                {
                    storedOrder = Orders.FirstOrDefault(x => x.OrderId == order.OrderId);
                }

                if (storedOrder != null)
                {
                    finish = true;
                    // Set only when the order has just been assigned to this driver (its driver id
                    // changed to ours) and is not closed. It drives the assignment notices below.
                    calculationNeeded = Loaded && order.DriverId == Profile?.RID && order.DriverId != storedOrder.DriverId && order.Closed() == false;
                    // Reset so that the arrival and "client in car" commands can be sent again
                    // after the server changes the order.
                    storedOrder.CarArrivedSent = false;
                    storedOrder.WithClientSent = false;
                    storedOrder.DriverId = order.DriverId;
                    ownOrderNewDriver = Loaded && order.DriverId == Profile?.RID;
                    // The order went to another driver, so it is removed from this driver's list.
                    if (!ownOrderNewDriver && order.DriverId != 0)
                    {
                        OrderRemoving(order.OrderId); // заявка водителя слетела
                        return;
                    }

                    if (ownOrderNewDriver)
                    {
                        var currentOrder = CurrentOrder;
                        if (NorviVik.Constants.TestingMode && NorviVik.Constants.DebugGPSEmulation && IsOnOrder && currentOrder?.OrderId == order.OrderId && currentOrder.Stt >= OrderStt.DriverReady && currentOrder.Stt < OrderStt.ClientDeparture)
                        {
                            if (storedOrder.Stt != order.Stt)
                                Global.I?.Location?.EmulationSwitch(true);
                        }

                        TaximeterCalculate.I?.OrderChangesImplement(order);
                    }
                    else
                    {
                        TaximeterCalculate.I?.Terminate(order.OrderId);
                    }
                }
                else
                {
                    // A new order is kept only if it has no driver or belongs to this driver, and
                    // is not complete.
                    if (order.DriverId != 0 && Loaded && order.DriverId != Profile?.RID)
                    {
                        return;
                    }

                    if (order.Complete())
                    {
                        return;
                    }

                    calculationNeeded = Loaded && order.DriverId == Profile?.RID && order.Closed() == false;
                    if (order.Closed() == false)
                    {
                        // The new-order sound plays only if the order passes the filter, and only
                        // while the order view is open or the driver has no order.
                        if (Global.I?.IsCurrentViewOrderView == true || IsOnOrder == false)
                        {
                            if (IsOrderInFilter(order)) BradeLin.Platform.AudioPlayer.I?.Play(Songs.NewOrder);
                        }

                        OrderTryCapture(order);
                    }

                    // AfterLogin orders get the minimum time, so they sort as the oldest in the
                    // lists.
                    order.Acquired = order.AfterLogin ? DateTime.MinValue : DateTime.Now;
                    // If Orders refuses the order, nothing else is done, including the
                    // data-changed event.
                    if (!Orders.Add(order))
                    {
                        return;
                    }

                    storedOrder = order;
                    if (calculationNeeded)
                    {
                        var currentOrder = CurrentOrder;
                        if (NorviVik.Constants.TestingMode && NorviVik.Constants.DebugGPSEmulation && IsOnOrder && currentOrder?.OrderId == order.OrderId && currentOrder.Stt >= OrderStt.DriverReady && currentOrder.Stt < OrderStt.ClientDeparture)
                        {
                            Global.I?.Location?.EmulationSwitch(true);
                        }

                        TaximeterCalculate.I?.OrderChangesImplement(order);
                    }
                }

                if (Loaded && order.DriverId == Profile?.RID)
                {
                    if (order.Stt != storedOrder.Stt)
                    {
                        // A cancel is announced only if the previous status was no later than
                        // ClientDeparture. An archive is announced only if it came from an active
                        // status. Any other status change gets a sound and status text.
                        if (OrdersHelper.EventType(order.Stt) == OrderEvents.Canceling && storedOrder.Stt <= OrderStt.ClientDeparture)
                        {
                            var message = MessageBuilder.OrderNotBelongToDriverString(order, storedOrder, OrderDriverDisappointmentSources.Dispatcher);
                            ManageMessages.I?.StoreInput(message, Tags.CarCancel.ToString(), false);
                            Global.I?.ShowMessageDialog(message, Songs.OrderDeleted, true);
                        }
                        else if (order.Stt == OrderStt.Archive && (storedOrder.Stt == OrderStt.DriverReady || storedOrder.Stt == OrderStt.ClientMeet || storedOrder.Stt == OrderStt.InProgress || storedOrder.Stt == OrderStt.ClientDeparture))
                        {
                            var message = MessageBuilder.OrderStatusChangedString(order);
                            Global.I?.ShowMessageDialog(message, Songs.OrderDeleted, true);
                        }
                        else
                        {
                            BradeLin.Platform.AudioPlayer.I?.Play(Songs.OrderStatusChanged);
                            Global.I?.SetStatusAndShowMessage(order.StatusText());
                        }
                    }

                    if (calculationNeeded)
                    {
                        Global.I?.ResumeApplication();

                        ManageMessages.I?.StoreInput(MessageBuilder.AssignmentOrderString(order), Tags.YmesIncomeMsgs.ToString(), true);
                        Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_confirmation_order_assignment_on_driver);

                        // Which confirmation appears depends on the source. It is the capture
                        // confirmation for this driver's own auto-capture. It is the taken-order
                        // confirmation for a newly arrived non-site order already at DriverReady
                        // or later. It is the assignment confirmation for an AfterLogin order
                        // waiting for the driver.
                        if (CapturedOrderId != 0 && order.OrderId == CapturedOrderId)
                        {
                            OrderCapturedConfirmDialog.Show(order, false);
                        }
                        else if (!finish && !order.AfterLogin && order.Stt >= OrderStt.DriverReady && order.Source != OrderSources.Sites)
                        {
                            OrderCapturedConfirmDialog.Show(order, true);
                        }
                        else if (order.AfterLogin && order.SubStt == OrderSubStt.DriverNotReady)
                        {
                            OrderAssignmentConfirmDialog.Show(order);
                        }

                        // The pending capture is released once the assignment has arrived,
                        // whatever its source.
                        CapturedOrderId = 0;
                    }
                    else
                    {
                        var handled = false;
                        // Payment done takes priority over a price change. Either one suppresses
                        // the status notices below.
                        if (storedOrder.PaymentDone == false && order.PaymentDone && Loaded && order.DriverId == Profile?.RID)
                        {
                            var message = MessageBuilder.OrderPaymentDoneString(order);
                            ManageMessages.I?.StoreInput(message, Tags.YmesIncomeMsgs.ToString(), false);
                            Global.I?.ShowMessageDialog(message, Songs.SendPosition, false);
                            handled = true;
                        }
                        else if (storedOrder.FactPayment != order.FactPayment && Loaded && order.DriverId == Profile?.RID && (storedOrder.Stt != OrderStt.InProgress || storedOrder.SubStt != OrderSubStt.CalcProgressResumed) && (!TaximeterCalculate.InProgress || TaximeterCalculate.OrderId != order.OrderId)) // если таксометром выполняется, то операторская не действует
                        {
                            // A price change is shown only when the route is offered to the driver
                            // and no assignment confirmation is queued for this order.
                            if (!OrderAssignmentConfirmDialog.OrderInQueue(order.OrderId) && order.IsOfferOrderRoute())
                            {
                                var message = MessageBuilder.OrderPriceChangedString(order);
                                ManageMessages.I?.StoreInput(message, Tags.YmesIncomeMsgs.ToString(), false);
                                if (Global.I?.CurrentActivityIsDesktop == true)
                                {
                                    Global.I?.ShowMessageDialog(message, Songs.SendPosition, false);
                                }
                                else
                                {
                                    BradeLin.Platform.AudioPlayer.I?.Play(Songs.SendPosition);
                                    Global.I?.SetStatusAndShowMessage(message);
                                }

                                handled = true;
                            }
                        }

                        if (!handled)
                        {
                            if (storedOrder.SubStt != OrderSubStt.DriverNotReady && order.SubStt == OrderSubStt.DriverNotReady)
                            {
                                OrderAssignmentConfirmDialog.Show(order);
                            }
                            else if (OrderStt.DriverReady <= order.Stt && order.Stt <= OrderStt.ClientMeet && Loaded && order.DriverId == Profile?.RID && storedOrder.DriverId == Profile?.RID && order.IsOfferOrderRoute())
                            {
                                var message = MessageBuilder.OrderChangedString(order, storedOrder);
                                if (!string.IsNullOrWhiteSpace(message))
                                {
                                    ManageMessages.I?.StoreInput(message, Tags.YmesIncomeMsgs.ToString(), false);
                                    BradeLin.Platform.AudioPlayer.I?.Play(Songs.OrderStatusChanged);
                                    Global.I?.SetStatusAndShowMessage(message);
                                }
                            }
                            else if (order.Stt == storedOrder.Stt && order.SubStt != storedOrder.SubStt)
                            {
                                BradeLin.Platform.AudioPlayer.I?.Play(Songs.OrderStatusChanged);
                                Global.I?.SetStatusAndShowMessage(order.StatusText());
                            }
                        }
                    }
                }

                if (!order.AfterLogin)
                {
                    if (order.OrderId == CurrentOrder?.OrderId)
                    {
                        // Open the taximeter screen in two cases. The first is when calculation
                        // just started on an order newly this driver's, or a site order just
                        // assigned, while the taximeter is idle. The second is when calculation
                        // resumed after being started. Both need UsingTaximeter and
                        // CanBeSwitchedTo.
                        if (order.SubStt == OrderSubStt.CalcProgressStarted && ((ownOrderNewDriver && storedOrder.SubStt != OrderSubStt.CalcProgressStarted || calculationNeeded && order.Source == OrderSources.Sites) && (order.UsingTaximeter && TaximeterCalculate.CanBeSwitchedTo && TaximeterCalculate.InProgress == false)) || order.SubStt == OrderSubStt.CalcProgressResumed && storedOrder.SubStt == OrderSubStt.CalcProgressStarted && order.UsingTaximeter && TaximeterCalculate.CanBeSwitchedTo)
                        {
                            var activity = Global.I?.CurrentActivity;
                            var current = (activity as Taximeter.ActivityTaximeter);
                            if (activity != null && current == null)
                            {
                                // Started from the thread pool with NeedStartTaximeterWhenOpenForm
                                // set first, so the taximeter form starts calculating as soon as
                                // it opens.
                                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                                {
                                    Global.I.NeedStartTaximeterWhenOpenForm = true;
                                    activity.StartActivity(typeof(Taximeter.ActivityTaximeter));
                                });
                            }
                        }
                    }
                }

                if (NorviVik.Constants.TestingMode && NorviVik.Constants.DebugGPSEmulation && IsOnOrder && CurrentOrder?.OrderId == order.OrderId && order.Stt >= OrderStt.DriverReady && order.Stt < OrderStt.ClientDeparture && CurrentOrder?.Stt != order.Stt)
                {
                    Global.I?.Location?.EmulationSwitch(true);
                }

                // An update without a From point is treated as a status-only update. Only these
                // fields are copied onto the stored order, and the stored object stays in the
                // list.
                if (order.From == null)
                {
                    storedOrder.DriverId = order.DriverId;
                    storedOrder.Stt = order.Stt;
                    storedOrder.SubStt = order.SubStt;
                    storedOrder.TaximeterStt = order.TaximeterStt;
                    storedOrder.UseTaximeter = order.UseTaximeter;
                    storedOrder.Preorder = order.Preorder;
                    storedOrder.ToHome = order.ToHome;
                }
                else
                {
                    // A full update replaces the stored object in place at the same index, so the
                    // list order is kept.
                    DataOrder exists = null;
                    lock (Orders.SyncRoot)
                    {
                        var idx = Orders.IndexOf(storedOrder);
                        if (idx >= 0)
                        {
                            exists = Orders[idx];
                            Orders[idx] = order;
                        }
                    }

                    if (exists != null)
                    {
                        // The capture claim is released once the order is no longer free.
                        if (CapturedOrderId == order.OrderId && order.SubStt != OrderSubStt.Free)
                        {
                            CapturedOrderId = 0;
                        }

                        // Acquired is kept while the status and sub-status are unchanged.
                        // Otherwise it becomes now, and the order moves in the time-sorted lists.
                        order.Acquired = order.Stt == exists.Stt && order.SubStt == exists.SubStt ? exists.Acquired : DateTime.Now;
                        // The hint flags live on the order object, so they are copied over to keep
                        // a replaced order from offering the same hint again.
                        order.DriverHintProposedCarWaiting = storedOrder.DriverHintProposedCarWaiting;
                        order.DriverHintProposedInProgress = storedOrder.DriverHintProposedInProgress;
                        if (Loaded && order.DriverId == Profile?.RID)
                        {
                            order.RouteDistance(null);
                        }
                    }
                }
            }

            // These run outside CurrentOrderLocker.
            TaximeterCalculate.I?.StartInBackgroundWhenAvailable();
            TaximeterCalculate.OnDataChanged(order.OrderId);
            RaiseOnDataChanged();
        }

        /// <summary>
        /// Назначения заявки
        /// </summary>
        /// <param name="order">DataOrder</param>
        public void OrderAppointion(DataOrder order)
        {
            if (order == null)
            {
                return;
            }

            if (OrderAssignmentConfirmDialog.OrderInQueue(order.OrderId))
            {
                return;
            }

            order.Acquired = DateTime.Now;
            foreach (var clone in ConcurrenceUtils.Clone(Orders).Where(x => x.OrderId == order.OrderId))
            {
                // Any stored copies of the order are replaced by the assignment version. Skipped
                // if the assignment confirmation for this order is already queued.
                Orders.Remove(clone, false);
            }

            if (!Orders.Add(order))
            {
                return;
            }

            if (Loaded && order.DriverId == Profile?.RID)
            {
                if (order.Stt == OrderStt.Opened)
                {
                    OrderAssignmentConfirmDialog.Show(order);
                }
                else
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_confirmation_order_assignment_on_driver);
                }

                ManageMessages.I?.StoreInput(MessageBuilder.AssignmentOrderString(order), Tags.YmesIncomeMsgs.ToString(), order.Stt != OrderStt.Opened);
            }
            else
            {
                BradeLin.Platform.AudioPlayer.I?.Play(Songs.NewOrder);
            }

            TaximeterCalculate.I?.Terminate(order.OrderId);
            RaiseOnDataChanged();
        }

        /// <summary>
        /// Удаление заявки из списка
        /// </summary>
        /// <param name="orderId">Идентификатор удаляемой заявки</param>
        public void OrderRemoving(int orderId)
        {
            if (orderId == 0)
            {
                return;
            }

            // Read before removal, so the deletion sound reflects whether this was the driver's
            // active order between DriverReady and ClientDeparture.
            var current = CurrentOrder;
            foreach (var clone in ConcurrenceUtils.Clone(Orders).Where(x => x.OrderId == orderId))
            {
                Orders.Remove(clone, false);
            }

            if (current != null && current.OrderId == orderId && current.Stt >= OrderStt.DriverReady && current.Stt <= OrderStt.ClientDeparture && Loaded && current.DriverId == Profile?.RID)
            {
                BradeLin.Platform.AudioPlayer.I?.Play(Songs.OrderDeleted);
            }

            TaximeterCalculate.I?.Terminate(orderId);
            RaiseOnDataChanged();
        }

        /// <summary>
        /// Suggests "arrived, start waiting" while the order is DriverReady. The first position
        /// within 200 m of the pickup starts a timer. Still being within 200 m after 60 s asks the
        /// driver once. Moving beyond 200 m resets the timer.
        /// </summary>
        private void CurrentOrderLocationProcessorCarWaiting(ManageLocation.CurrentLocation currentLocation)
        {
            if (!(currentLocation?.Defined == true))
            {
                return;
            }

            var order = CurrentOrder;
            if (order?.From?.Coordinates?.Defined != true)
            {
                return;
            }

            lock (order.DriverHintLock)
            {
                // A hint state from ClientMeet onward belongs to the in-progress processor. It is
                // cleared only if the order's status has gone back below ClientMeet.
                if (order.DriverHintStt != null && order.DriverHintStt >= OrderStt.ClientMeet)
                {
                    if (order.Stt < OrderStt.ClientMeet)
                    {
                        order.DriverHintStt = null;
                        order.DriverHintSubStt = null;
                        order.DriverHintSttStartTime = null;
                    }
                    else
                    {
                        return;
                    }
                }

                // When the service lets the driver continue after start, no hint is given until
                // the sub-status reaches DriverCarWaiting.
                if (order.Stt != OrderStt.DriverReady || ServiceSettings.I?.DriverCanContinueProcessOrderAfterStarts == true && order.SubStt < OrderSubStt.DriverCarWaiting)
                {
                    return;
                }

                var distance = GeoInfo.LinearDistance(currentLocation, order.From.Coordinates);
                if (distance > 200)
                {
                    order.DriverHintStt = null;
                    order.DriverHintSubStt = null;
                    order.DriverHintSttStartTime = null;
                }
                else if (order.DriverHintSttStartTime != null)
                {
                    if ((DateTime.Now - order.DriverHintSttStartTime.Value).TotalSeconds >= 60)
                    {
                        if (order.DriverHintProposedCarWaiting)
                        {
                            return;
                        }

                        if (order.DriverHintProposedCarWaiting)
                        {
                            return;
                        }

                        // Marked before the dialog, so the question is asked at most once per
                        // order even if the driver ignores it.
                        order.DriverHintProposedCarWaiting = true;

                        if (order.CarArrivedSent)
                        {
                            return;
                        }

                        if (TaximeterCalculate.IsRunningOrFinished)
                        {
                            return;
                        }

                        BradeLin.UI.UIDialogYesNo.Show(Resource.String.ymsg_order_status__________arrive_at_and_start_waiting, (s, a) =>
                        {
                            // The dialog answer can come much later, so the order is looked up
                            // again by id. All conditions are checked again before PutCoordinates
                            // is sent.
                            lock (Orders.SyncRoot)
                            {
                                order = Orders.FirstOrDefault(x => x.OrderId == order.OrderId);
                            }

                            if (order == null ||
                                order.CarArrivedSent ||
                                TaximeterCalculate.IsRunningOrFinished ||
                                order.Stt != OrderStt.DriverReady ||
                                ServiceSettings.I?.DriverCanContinueProcessOrderAfterStarts == true && order.SubStt < OrderSubStt.DriverCarWaiting)
                            {
                                return;
                            }

                            // CarArrivedSent blocks a second PutCoordinates for the same order
                            // until OrderChanging resets it.
                            order.CarArrivedSent = true;
                            SendOrderDriverCommand(OrderDriverCommands.PutCoordinates, order.OrderId, 0, 0, MessageClasses.Current);
                        });
                    }
                }
                else
                {
                    order.DriverHintStt = order.Stt;
                    order.DriverHintSubStt = order.SubStt;
                    order.DriverHintSttStartTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// When GPS turns on, the hint runs at once with the current fix instead of waiting for the
        /// next location change.
        /// </summary>
        private void CurrentOrderLocationProcessorCarWaiting(Platform.GPSStatus status)
        {
            if (status == Platform.GPSStatus.On)
            {
                CurrentOrderLocationProcessorCarWaiting(Global.I?.Location?.CurrentLocation?.Clone);
            }
        }

        /// <summary>
        /// This is the reverse of the car-waiting hint, for ClientMeet up to but not including
        /// InProgress. The timer starts once the car is more than 200 m from the pickup. After 60 s
        /// away, the driver is asked once whether the client is in the car, or whether to start the
        /// stopped taximeter.
        /// </summary>
        private void CurrentOrderLocationProcessorInProgress(ManageLocation.CurrentLocation currentLocation)
        {
            if (!(currentLocation?.Defined == true))
            {
                return;
            }

            var order = CurrentOrder;
            if (order?.From?.Coordinates?.Defined != true)
            {
                return;
            }

            lock (order.DriverHintLock)
            {
                // Both processors share the DriverHint fields. They apply to separate status
                // ranges, so each clears the other's state only after a status step back.
                if (order.DriverHintStt != null && order.DriverHintStt >= OrderStt.InProgress)
                {
                    if (order.Stt < OrderStt.InProgress)
                    {
                        order.DriverHintStt = null;
                        order.DriverHintSubStt = null;
                        order.DriverHintSttStartTime = null;
                    }
                    else
                    {
                        return;
                    }
                }

                if (order.Stt < OrderStt.ClientMeet || order.Stt >= OrderStt.InProgress)
                {
                    return;
                }

                var distance = GeoInfo.LinearDistance(currentLocation, order.From.Coordinates);
                if (distance <= 200)
                {
                    order.DriverHintStt = null;
                    order.DriverHintSubStt = null;
                    order.DriverHintSttStartTime = null;
                }
                else if (order.DriverHintSttStartTime != null)
                {
                    if ((DateTime.Now - order.DriverHintSttStartTime.Value).TotalSeconds >= 60)
                    {
                        if (order.DriverHintProposedInProgress)
                        {
                            return;
                        }

                        if (order.DriverHintProposedInProgress)
                        {
                            return;
                        }

                        order.DriverHintProposedInProgress = true;

                        // With a stopped taximeter available, the question sends
                        // SetWithClientState and opens the taximeter screen. Otherwise PutInCar is
                        // sent once, guarded by WithClientSent.
                        if (order.UsingTaximeter && TaximeterCalculate.Available && TaximeterCalculate.State == TaximeterState.Finished)
                        {
                            BradeLin.UI.UIDialogYesNo.Show(Resource.String.ymsg_order_status____available_taximeter_is_stopped, (s, a) =>
                            {
                                lock (Orders.SyncRoot)
                                {
                                    order = Orders.FirstOrDefault(x => x.OrderId == order.OrderId);
                                }

                                if (order == null || order.Stt < OrderStt.ClientMeet || order.Stt >= OrderStt.InProgress)
                                {
                                    return;
                                }

                                SendOrderDriverCommand(OrderDriverCommands.SetWithClientState, order.OrderId, 0, 0, MessageClasses.Current);

                                var activity = Global.I?.CurrentActivity;
                                var current = (activity as Taximeter.ActivityTaximeter);
                                if (activity != null && current == null)
                                {
                                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                                    {
                                        Global.I.NeedStartTaximeterWhenOpenForm = true;
                                        activity.StartActivity(typeof(Taximeter.ActivityTaximeter));
                                    });
                                }
                            });
                        }
                        else if (!order.WithClientSent && !TaximeterCalculate.IsRunningOrFinished)
                        {
                            BradeLin.UI.UIDialogYesNo.Show(Resource.String.ymsg_order_status__client_in_car, (s, a) =>
                            {
                                lock (Orders.SyncRoot)
                                {
                                    order = Orders.FirstOrDefault(x => x.OrderId == order.OrderId);
                                }

                                if (order == null || order.WithClientSent || TaximeterCalculate.IsRunningOrFinished || order.Stt < OrderStt.ClientMeet || order.Stt >= OrderStt.InProgress)
                                {
                                    return;
                                }

                                order.WithClientSent = true;
                                SendOrderDriverCommand(OrderDriverCommands.PutInCar, order.OrderId, 0, 0, MessageClasses.Current);

                                if (order.UsingTaximeter && TaximeterCalculate.Available)
                                {
                                    var activity = Global.I?.CurrentActivity;
                                    var current = (activity as Taximeter.ActivityTaximeter);
                                    if (activity != null && current == null)
                                    {
                                        System.Threading.ThreadPool.QueueUserWorkItem(o =>
                                        {
                                            Global.I.NeedStartTaximeterWhenOpenForm = true;
                                            activity.StartActivity(typeof(Taximeter.ActivityTaximeter));
                                        });
                                    }
                                }
                            });
                        }
                    }
                }
                else
                {
                    order.DriverHintStt = order.Stt;
                    order.DriverHintSubStt = order.SubStt;
                    order.DriverHintSttStartTime = DateTime.Now;
                }
            }
        }

        private void CurrentOrderLocationProcessorInProgress(Platform.GPSStatus status)
        {
            if (status == Platform.GPSStatus.On)
            {
                CurrentOrderLocationProcessorInProgress(Global.I?.Location?.CurrentLocation?.Clone);
            }
        }

        private DateTime _previousGPSInactivitySoundPlayed = DateTime.MinValue;
        /// <summary>
        /// Off shift, this does nothing and resets the sound timer. On shift, the alert plays at
        /// most every 10 s. It plays while no location is available, or while GPS is not on and the
        /// last fix is 30 s old or more.
        /// </summary>
        private void GPSInactivityInformDriver(Platform.GPSStatus status)
        {
            if (!IsOnShift)
            {
                _previousGPSInactivitySoundPlayed = DateTime.MinValue;
                return;
            }

            var lastLocation = Global.I?.Location?.LastLocationAcquisition ?? DateTime.MinValue;
            if (Global.I?.Location?.CurrentLocationAvailable != true || (status != Platform.GPSStatus.On && (DateTime.Now - lastLocation).TotalSeconds >= 30))
            {
                if ((DateTime.Now - _previousGPSInactivitySoundPlayed).TotalSeconds >= 10)
                {
                    _previousGPSInactivitySoundPlayed = DateTime.Now;
                    BradeLin.Platform.AudioPlayer.I?.Play(Songs.ExclamationCommon, false, true);
                }
            }
            else
            {
                _previousGPSInactivitySoundPlayed = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Запрос обновления списка заявок на текущей странице рабочего стола
        /// </summary>
        public static void RefreshOrdersList()
        {
            if (Global.I?.CurrentActivity is ActivityDesktop pld)
            {
                (pld.CurrentPage as DesktopOrdersBaseView)?.Refresh();
            }
        }

        /// <summary>
        /// Сохранение экстренных данных сессии
        /// </summary>
        /// <param name="dataManager">StoredEmergencyDataManager</param>
        public void StoreEmergencyData(StoredEmergencyDataManager dataManager)
        {
            var stored = dataManager?.Data;
            if (stored == null)
            {
                return;
            }

            if (Global.I?.Service != null && IsOnShift)
            {
                var location = Global.I?.Location?.CurrentLocation?.Clone;
                if (location?.Defined == true)
                {
                    stored.GPSlat = location.lat;
                    stored.GPSlon = location.lon;
                }
                else
                {
                    // Without a fix, zero coordinates are stored rather than the previous values.
                    stored.GPSlat = 0;
                    stored.GPSlon = 0;
                }

                var currentOrder = CurrentOrder;
                // As with ShiftClosing, the order id is stored only for an order that has not
                // reached ClientDeparture.
                if (IsOnOrder && currentOrder != null && currentOrder.OrderId > 0 && currentOrder.Stt < OrderStt.ClientDeparture)
                {
                    stored.OrderId = currentOrder.OrderId;
                }

                stored.Present = true;
            }
            else
            {
                // Present is false when there is no service or no shift.
                stored.Present = false;
            }
        }

        /// <summary>
        /// Отправить запрос сведений о водителе
        /// При ожидании запрос повторяется, пока не получен профиль водителя
        /// </summary>
        public void SendDriverInfoAcquisition(bool needWait = false)
        {
            var thSendDriverInfoAcquisition = new System.Threading.Thread(() =>
            {
                var message = new DataDriverInfoAcquisition
                {
                    Lang = NorviVik.Platform.Language
                };
                Global.I?.ClientSendMessage(message, MessageClasses.Regular);
                if (!needWait)
                {
                    return;
                }

                // With needWait, the request repeats every ServerSendTimeout * 2 ms until a
                // profile arrives or the client stops. For example, with 5000 it repeats about
                // every 10 s.
                while (true)
                {
                    int timeo;
                    for (timeo = 0; Global.I?.ClientStarted == true && Profile == null && timeo < EvbeBexConfig.Config.MobileClientParams.ServerSendTimeout * 2; timeo += 100)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    if (Global.I?.ClientStarted != true || Profile != null)
                    {
                        break;
                    }

                    Global.I?.ClientSendMessage(message, MessageClasses.Regular);
                }
            });
            thSendDriverInfoAcquisition.Start();
        }

        /// <summary>
        /// Запрос операции со сменой
        /// При отсутствии связи запрос не делается
        /// </summary>
        /// <param name="operation">Вид операции со сменой</param>
        /// <param name="state">Состояние смены</param>
        /// <param name="carId">Идентификатор автомобиля</param>
        /// <param name="homeId">Идентификатор направления домой</param>
        public void SendDriverManageShiftsOperations(DriverManageShiftsOperations operation, DriverShiftStt state = DriverShiftStt.NoOrder, int carId = 0, int homeId = 0)
        {
            // Offline, the shift operation is only reported to the driver. Nothing is queued.
            if (Global.I?.ClientOnline != true)
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off); //"Нет связи по HTTP протоколу"
                return;
            }

            var message = new DataDriverManageShiftsOperation
            {
                Command = operation,
                State = state,
                CarId = carId,
                HomeId = homeId
            };
            var location = Global.I?.Location?.CurrentLocation?.Clone;
            if (location?.Defined == true)
            {
                message.GPSlat = location.lat;
                message.GPSlon = location.lon;
            }

            Global.I?.ClientSendMessage(message, MessageClasses.Regular);
        }

        /// <summary>
        /// Отправить запрос назначения заявки на водителя (OrderAssignmentToDriver)
        /// </summary>
        /// <param name="orderId">идентификатор заявки</param>
        /// <param name="waitingDuration">время на согласование</param>
        public void SendOrderAssignmentToDriver(int orderId, int waitingDuration)
        {
            if (Global.I?.ClientOnline != true)
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off); //"Нет связи по HTTP протоколу"
                return;
            }

            var message = new DataOrderAssignmentToDriver
            {
                OrderId = orderId,
                WaitingDuration = waitingDuration
            };

            Global.I?.ClientSendMessage(message, MessageClasses.Regular);
        }

        /// <summary>
        /// Операция со стоянкой
        /// </summary>
        public void SendDriverManageStopsOperation(DriverManageStopsOperations operation, int stopId)
        {
            if (Global.I?.ClientOnline != true)
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off); //"Нет связи по HTTP протоколу"
                return;
            }

            var message = new DataDriverManageStopsOperation
            {
                Operation = operation,
                StopId = stopId
            };

            Global.I?.ClientSendMessage(message, MessageClasses.Regular);
        }

        /// <summary>
        /// Отправить команду водителя по заявке
        /// </summary>
        /// <param name="command">Команда по заявке</param>
        /// <param name="orderId">Идентификатор заявки</param>
        /// <param name="waitingDuration">Длительность ожидания</param>
        /// <param name="factPayment">Фактическая стоимость заказа</param>
        /// <param name="messageClass">Класс сообщения</param>
        public void SendOrderDriverCommand(OrderDriverCommands command, int orderId, int waitingDuration = 0, int factPayment = 0, MessageClasses messageClass = MessageClasses.Regular)
        {
            // Offline, a Current-class command still goes to ClientSendMessage and the driver is
            // told it will go out on reconnect. Other classes are dropped with a notice.
            if (Global.I?.ClientOnline != true)
            {
                if (messageClass == MessageClasses.Current)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off_assignment_completed); // "Нет связи по HTTP протоколу. Сообщение будет отправлено при возобновлении"
                }
                else
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off); //"Нет связи по HTTP протоколу"
                    return;
                }
            }

            var message = new DataOrderDriverCommand
            {
                Command = command,
                OrderId = orderId,
                FactPayment = factPayment,
                WaitingDuration = waitingDuration,
                Acquired = messageClass == MessageClasses.Current ? DateTime.Now : (DateTime?) null
            };

            Global.I?.ClientSendMessage(message, messageClass);
        }

        /// <summary>
        /// Отправить команду водителя по заявке
        /// </summary>
        /// <param name="command">Команда по заявке</param>
        /// <param name="orderId">Идентификатор заявки</param>
        /// <param name="usePhoneAux">Использовать дополнительный телефон</param>
        /// <param name="messageClass">Класс сообщения</param>
        public void SendOrderDriverCommand(OrderDriverCommands command, int orderId, bool usePhoneAux, MessageClasses messageClass = MessageClasses.Regular)
        {
            if (Global.I?.ClientOnline != true)
            {
                if (messageClass == MessageClasses.Current)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off_assignment_completed); // "Нет связи по HTTP протоколу. Сообщение будет отправлено при возобновлении"
                }
                else
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off); //"Нет связи по HTTP протоколу"
                    return;
                }
            }

            var message = new DataOrderDriverCommand
            {
                Command = command,
                OrderId = orderId,
                UsePhoneAux = usePhoneAux,
                Acquired = messageClass == MessageClasses.Current ? DateTime.Now : (DateTime?) null
            };

            Global.I?.ClientSendMessage(message, messageClass);
        }

        /// <summary>
        /// Отправить команду водителя по заявке с расчётами таксометра
        /// </summary>
        /// <param name="command">Команда по заявке</param>
        /// <param name="orderId">Идентификатор заявки</param>
        /// <param name="taximeterCalculations">Расчёты таксометра</param>
        /// <param name="messageClass">Класс сообщения</param>
        public void SendOrderDriverCommand(OrderDriverCommands command, int orderId, OrderCalculations.OrderTaximeterCalculations taximeterCalculations, MessageClasses messageClass = MessageClasses.Regular)
        {
            if (Global.I?.ClientOnline != true)
            {
                if (messageClass == MessageClasses.Current)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off_assignment_completed); // "Нет связи по HTTP протоколу. Сообщение будет отправлено при возобновлении"
                }
                else
                {
                    // Offline, a Regular-class command is dropped. The notice appears only for
                    // SetTaximeterCalculations, or for OrderCompleted when no taximeter stop is
                    // pending. Other commands are dropped without a word.
                    if (command == OrderDriverCommands.SetTaximeterCalculations || command == OrderDriverCommands.OrderCompleted && TaximeterCalculate.I?.NeedSendStop != true)
                    {
                        Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off); //"Нет связи по HTTP протоколу"
                    }

                    return;
                }
            }

            var message = new DataOrderDriverCommand
            {
                Command = command,
                OrderId = orderId,
                TaximeterCalculations = taximeterCalculations,
                Acquired = messageClass == MessageClasses.Current ? DateTime.Now : (DateTime?) null
            };

            Global.I?.ClientSendMessage(message, messageClass);
        }

        /// <summary>
        /// Отправить команду водителя с новой заявкой
        /// </summary>
        /// <param name="command">Команда по заявке</param>
        /// <param name="factPayment">Фактическая стоимость заказа</param>
        /// <param name="messageClass">Класс сообщения</param>
        /// <param name="carClass">Класс автомобиля</param>
        /// <param name="useTaximeter">Пользоваться таксометром</param>
        public void SendOrderDriverCommand(OrderDriverCommands command, WelviRex.App.Enums.CarClasses carClass, bool useTaximeter, int factPayment = 0, MessageClasses messageClass = MessageClasses.Regular)
        {
            if (Global.I?.ClientOnline != true)
            {
                if (messageClass == MessageClasses.Current)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off_assignment_completed); // "Нет связи по HTTP протоколу. Сообщение будет отправлено при возобновлении"
                }
                else
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ymsg_http_connection_is_off); //"Нет связи по HTTP протоколу"
                    return;
                }
            }

            var message = new DataOrderDriverCommand
            {
                Command = command,
                FactPayment = factPayment,
                NewOrder = new NewOrder
                {
                    CarClass = carClass,
                    StartPoint = Global.I?.Location?.CurrentLocation?.Clone,
                    UseTaximeter = useTaximeter
                },
                Acquired = messageClass == MessageClasses.Current ? DateTime.Now : (DateTime?) null
            };

            Global.I?.ClientSendMessage(message, messageClass);
        }

        /// <summary>
        /// Отправить GPS координаты водителя
        /// </summary>
        public void SendDriverCurrentLocation(ManageLocation.CurrentLocation currentLocation = null)
        {
            if (!IsOnShift)
            {
                Global.I?.Location?.StopAcquireLocation();
                return;
            }

            currentLocation = currentLocation ?? Global.I?.Location?.CurrentLocation?.Clone;
            if (currentLocation?.Defined != true)
            {
                return;
            }

            // Send period in ms, 15000 by default. If the car has moved less than
            // GeoDataPrecisionForTransfer in both latitude and longitude, the period is at least
            // 15 s. If it is over the speed limit and CheckSpeedLimit is on, the period is at most
            // 5 s. For example, a 3000 ms setting becomes 15000 when standing still, and a 10000
            // ms setting becomes 5000 when speeding.
            var requestPeriod = ServiceSettings.I?.ClientLocationAcquisitionInterval ?? 15000;
            if (Math.Abs(currentLocation.lat - _previousLatitude) < WelviRex.Constants.GeoDataPrecisionForTransfer && Math.Abs(currentLocation.lon - _previousLongitude) < WelviRex.Constants.GeoDataPrecisionForTransfer)
            {
                requestPeriod = Math.Max(requestPeriod, 15000); // если без движения - не дёргать сервер таким темпом
            }
            else if (currentLocation.SpeedLimit > 0 && currentLocation.Speed > currentLocation.SpeedLimit)
            {
                if (ServiceSettings.I?.CheckSpeedLimit == true)
                {
                    requestPeriod = Math.Min(requestPeriod, 5000);
                }
            }

            if ((DateTime.Now - _previousSendLocation).TotalMilliseconds < requestPeriod)
            {
                return;
            }

            // The last sent position is kept in static fields. Movement is measured from the last
            // position sent, not the last one received.
            _previousSendLocation = DateTime.Now;
            _previousLatitude = currentLocation.lat;
            _previousLongitude = currentLocation.lon;

            var message = new DataDriverCurrentLocation
            {
                Acquired = DateTime.Now,
                Location = currentLocation
            };
            SetExecutedOrderNearStartFinish(message);
            Global.I?.ClientSendMessage(message, MessageClasses.Current);
        }

        /// <summary>
        /// Static state for location sending and the near start/finish timers. It is shared by
        /// every caller of SessionData.
        /// </summary>
        private static DateTime _previousSendLocation = DateTime.MinValue;
        private static double _previousLatitude;
        private static double _previousLongitude;
        private static int _executedOrderId;
        private static DateTime _executedOrderNearStart = DateTime.MinValue;
        private static DateTime _executedOrderNearFinish = DateTime.MinValue;

        /// <summary>
        /// Определение признаков нахождения рядом с началом и концом маршрута текущей заявки
        /// </summary>
        /// <param name="message">Собираемое сообщение</param>
        private void SetExecutedOrderNearStartFinish(DataDriverCurrentLocation message)
        {
            // Flags are set only after the driver has stayed within DriverNearStartFinishDistance
            // for DriverNearStartFinishDuration minutes. For example, with 100 and 2, the first
            // send inside 100 m starts the timer, and sends 2 minutes or more later carry the
            // flag. Leaving the zone resets the timer.
            message.ExecutedOrderId = 0;
            message.ExecutedOrderNearStart = false;
            message.ExecutedOrderNearFinish = false;
            if (message.Location == null)
            {
                return;
            }

            var nearDistanceTolerance = ServiceSettings.I?.DriverNearStartFinishDistance ?? 0;
            var nearDurationTolerance = ServiceSettings.I?.DriverNearStartFinishDuration ?? 0;
            // Either tolerance at zero or below turns the feature off and clears the tracked
            // state.
            if (nearDistanceTolerance <= 0 || nearDurationTolerance <= 0)
            {
                _executedOrderId = 0;
                _executedOrderNearStart = DateTime.MinValue;
                _executedOrderNearFinish = DateTime.MinValue;
                return;
            }
            
            var order = CurrentOrder;
            if (order == null || order.OrderId <= 0)
            {
                _executedOrderId = 0;
                _executedOrderNearStart = DateTime.MinValue;
                _executedOrderNearFinish = DateTime.MinValue;
                return;
            }

            // Timers are kept per order id. A different current order starts both timers over.
            if (order.OrderId != _executedOrderId)
            {
                _executedOrderId = order.OrderId;
                _executedOrderNearStart = DateTime.MinValue;
                _executedOrderNearFinish = DateTime.MinValue;
            }

            message.ExecutedOrderId = order.OrderId;
            var posstart = order.From?.Coordinates;
            if (posstart?.Defined == true)
            {
                var distance = GeoInfo.LinearDistance(message.Location, posstart);
                if (distance <= nearDistanceTolerance)
                {
                    if (_executedOrderNearStart <= DateTime.MinValue)
                        _executedOrderNearStart = DateTime.Now;
                    else if ((DateTime.Now - _executedOrderNearStart).TotalMinutes >= nearDurationTolerance)
                        message.ExecutedOrderNearStart = true;
                }
                else
                {
                    _executedOrderNearStart = DateTime.MinValue;
                }
            }

            var posto = order.To?.Coordinates;
            if (posto?.Defined == true)
            {
                var distanceToFinish = GeoInfo.LinearDistance(message.Location, posto);
                if (distanceToFinish <= nearDistanceTolerance)
                {
                    if (_executedOrderNearFinish <= DateTime.MinValue)
                        _executedOrderNearFinish = DateTime.Now;
                    else if ((DateTime.Now - _executedOrderNearFinish).TotalMinutes >= nearDurationTolerance)
                        message.ExecutedOrderNearFinish = true;
                }
                else
                {
                    _executedOrderNearFinish = DateTime.MinValue;
                }
            }
        }
    }
}
