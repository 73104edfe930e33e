/*
 * An Android service that owns the app-wide objects such as Global, SessionData and the taximeter
 * classes, exposed as properties. OnStartCommand asks for sticky restarts, and OnBind hands out a
 * KeeperServiceBinder that points back to the service. When the service connects,
 * KeeperServiceConnection marks the binder bound, calls Initialize to create any missing objects,
 * and then raises ServiceConnected.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using BradeLin.Common;
using BradeLin.Taximeter.Calculations;

namespace BradeLin.Platform
{
    [Service]
    internal class KeeperService : Service
    {
        public Global Global { get; private set; }

        public SessionData SessionData { get; private set; }

        public ServiceSettings ServiceSettings { get; private set; }

        public AudioPlayer AudioPlayer { get; private set; }

        public ManageMessages ManageMessages { get; private set; }

        public PowerManagement PowerManagement { get; private set; }

        public ManageTaximeterCalcStore ManageTaximeterCalcStore { get; private set; }

        public TaximeterCalculate TaximeterCalculate { get; private set; }

        #region Hook
        /// <summary>
        /// These fields only store the KeeperHook objects of several libraries and are not read
        /// here.
        /// </summary>
        object HookConfig;
        object HookCompressionUtils;
        object HookServerVersion;
        object HookDataTransportManager;
        object HookPlatform;
        object HookStoredDataDriverRegistrationManager;
        object HookStoredUserDataManager;
        #endregion Hook


        public override IBinder OnBind(Intent intent)
        {
            // A new binder is made for every bind, each pointing to this same service.
            KeeperServiceBinder binder = new KeeperServiceBinder(this);
            return binder;
        }


        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Sticky asks the system to recreate the service after it has been killed.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Hook fields are reassigned on every call, while ?? keeps objects that already exist, so
        /// repeated connects do not replace state; Global is created last.
        /// </summary>
        public void Initialize()
        {
            #region Hook
            HookConfig = EvbeBexConfig.Config.KeeperHook;
            HookCompressionUtils = MelneRia.CompressionUtils.KeeperHook;
            HookServerVersion = MelneRia.ServerVersion.KeeperHook;
            HookDataTransportManager = WelviRex.Xchg.DataTransportManager.KeeperHook;
            HookPlatform = NorviVik.Platform.KeeperHook;
            HookStoredDataDriverRegistrationManager = GarvoNo.StoredDataDriverRegistrationManager.KeeperHook;
            HookStoredUserDataManager = GarvoNo.StoredUserDataManager.KeeperHook;
            #endregion Hook
            SessionData = SessionData ?? new SessionData();
            ServiceSettings = ServiceSettings ?? new ServiceSettings();
            AudioPlayer = AudioPlayer ?? new AudioPlayer();
            ManageMessages = ManageMessages ?? new ManageMessages();
            PowerManagement = PowerManagement ?? new PowerManagement();
            ManageTaximeterCalcStore = ManageTaximeterCalcStore ?? new ManageTaximeterCalcStore();
            TaximeterCalculate = TaximeterCalculate ?? new TaximeterCalculate();
            Global = Global ?? new Global();
        }
    }


    internal class KeeperServiceBinder : Binder
    {
        private readonly KeeperService _service;


        public KeeperServiceBinder(KeeperService service)
        {
            _service = service;
        }


        public KeeperService Service
        {
            get { return _service; }
        }

        /// <summary>
        /// Set by KeeperServiceConnection on connect and disconnect.
        /// </summary>
        public bool IsBound { get; set; }
    }


    public class ServiceConnectedEventArgs : EventArgs
    {
        public IBinder Binder { get; set; }
    }


    internal class KeeperServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public KeeperServiceConnection(KeeperServiceBinder binder)
        {
            if (binder != null)
                Binder = binder;
        }

        public KeeperServiceBinder Binder { get; set; }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            var keeperServiceBinder = service as KeeperServiceBinder;
            // Binders of other types are ignored, and then no event is raised.
            if (keeperServiceBinder != null)
            {
                Binder = keeperServiceBinder;
                Binder.IsBound = true;
                // Initialize runs before ServiceConnected, so handlers see the objects already
                // created.
                keeperServiceBinder.Service.Initialize();
                ServiceConnected(this, new ServiceConnectedEventArgs { Binder = service });
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Only marks the binder unbound; the service objects are kept.
            Binder.IsBound = false;
        }

        /// <summary>
        /// Starts with an empty delegate, so raising the event needs no null check.
        /// </summary>
        public event EventHandler<ServiceConnectedEventArgs> ServiceConnected = delegate { };
    }
}
