using WelviRex;
using NorviVik;

namespace WelviRex
{
	/// <summary>
	/// Target width, height, DPI and JPEG quality for one photo kind; fixed after construction.
	/// </summary>
	public class PhotoParams
	{
		public PhotoParams(int width, int height, int densityDpi, int quality)
		{
			Width = width;
			Height = height;
			DensityDpi = densityDpi;
			Quality = quality;
		}

		/// <summary>
		/// Photo width
		/// </summary>
		public int Width { get; }

		/// <summary>
		/// Photo height
		/// </summary>
		public int Height { get; }

		/// <summary>
		/// Dots Per Inch for the jpeg image
		/// </summary>
		public int DensityDpi { get; }

		/// <summary>
		/// Image quality (0..100) for compression
		/// </summary>
		public int Quality { get; }
	}
	/// <summary>
	/// Connection timing values. Unlike PhotoParams this is mutable through Set, so a shared
	/// instance changed at runtime changes it for every holder of that reference.
	/// </summary>
	public class MobileClientParams
	{
		public MobileClientParams(int pingTimeout, int echoTimeout, int serverSendTimeout)
		{
			Set(pingTimeout, echoTimeout, serverSendTimeout);
		}

		public int PingTimeout { get; private set;}
		public int EchoTimeout { get; private set;}
		public int ServerSendTimeout { get; private set;}

		/// <summary>
		/// Assigns all three values together, with no validation.
		/// </summary>
		public void Set(int pingTimeout, int echoTimeout, int serverSendTimeout)
		{
			PingTimeout = pingTimeout;
			EchoTimeout = echoTimeout;
			ServerSendTimeout = serverSendTimeout;
		}
	}
	public static class Constants
	{
		/// <summary>
		/// Минимальная поддерживаемая версия клиентского ПО
		/// </summary>
		public const string MinimalClientVersion = "1.1.9.22019";
		/// <summary>
		/// Рекомендуемая версия клиентского ПО
		/// </summary>
		public const string RecommendedClientVersion = "1.1.9.22019";

		/// <summary>
		/// Client auto-update check interval (in minutes)
		/// </summary>
		public const int ClientUpdateCheckInterval = 1;

		/// <summary>
		/// Client auto-update availability on server check interval
		/// </summary>
		public const int ClientUpdateAvailabilityOnServerCheckInterval = 4;

		/// <summary>
		/// Client software downloading time
		/// </summary>
		public const int ClientDownloadTimeout = 30000; // in miliseconds

		public const int LogFilesHoldingPeriod = 30; // in days

		/// <summary>
		/// MobileClient ping timeout
		/// </summary>
		public const int MobileClientDefaultPingTimeout = 10; // in seconds
		/// <summary>
		/// MobileClient echo timeout
		/// </summary>
		public const int MobileClientDefaultEchoTimeout = 5; // in seconds
		/// <summary>
		/// Client inactivity timeout
		/// </summary>
		public const int MobileClientDefaultInactivityTimeout = 30; // in seconds
		/// <summary>
		/// Maximum duration to deliver the server's message
		/// </summary>
		public const int MobileClientDefaultServerSendTimeout = 10000; // in miliseconds
		/// <summary>
		/// Maximum duration to deliver the message from client
		/// </summary>
		public const int MobileClientDefaultClientSendTimeout = MobileClientDefaultServerSendTimeout; // in miliseconds

		public const int DefaultMaxClients = 1000;
		public const int DefaultClientsQueue = 100;
		/// <summary>
		/// 24 * 60 = 1440 minutes, one day.
		/// </summary>
		public const int MaintenanceIntervalDefault = 24 * 60; // in minutes
		public const string Namespace = "http://taxi-dev.example/YourTaxi";
		public const int WebServicesDefaultRequestTimeout = 10000; // in miliseconds
		public const int ThreadPoolMinSize = 1000;
		public const int ThreadPoolMaxSize = 32767;

		public const string SMSEnginesConfigSectionName = "SMSEngines";
		public const int SMSEngineDefaultRequestTimeout = WebServicesDefaultRequestTimeout; // in miliseconds
		public const string SMSSenderNameDefault = "BRADELIN";

		public const string PaymentSystemsConfigSectionName = "PaymentSystems";

		public const int PaymentSystemsDefaultRequestTimeout = WebServicesDefaultRequestTimeout; // in miliseconds

		public const string PBXEnginesConfigSectionName = "PBXEngines";
		public const int PBXEngineDefaultRequestTimeout = 5000; // in miliseconds
		/// <summary>
		/// Six PBX request timeouts: 6 * 5000 = 30000 ms.
		/// </summary>
		public const int PBXEngineDefaultRequestTimeoutHuman = (6 * PBXEngineDefaultRequestTimeout);

		public const string GeoInfoEnginesConfigSectionName = "GeoInfoEngines";
		public const int GeoInfoEngineDefaultRequestTimeout = WebServicesDefaultRequestTimeout; // in miliseconds
		public const int GeoInfoEngineRetryPause = 100; // in miliseconds
		public const int GeoInfoEngineAnswerMinLength = 10;
		/// <summary>
		/// Limit for address search results during first search iteration
		/// </summary>
		public const int GeoInfoEngineMaxSearchMatches = 5;
		public const int GeoInfoGetAddressByPointRadius = 100; // in metres
		/// <summary>
		/// Powers of ten used below: exponent 5 gives 0.00001, the transfer exponent 4 gives
		/// 0.0001.
		/// </summary>
		public const int GeoDataPrecisionExponent = 5;
		public const int GeoDataPrecisionForTransferExponent = 4;
		/// <summary>
		/// 10^-3 = 0.001, matching the three decimals of the register format; the client format
		/// shows at most two.
		/// </summary>
		public const int DriverRatingPrecisionExponent = 3;
		public const string DriverRatingFormatStringClient = "0.##";
		public const string DriverRatingFormatStringRegisters = "0.###";
		public const int SelectAddressesFromOrdersPeriod = 3; // in minutes

		public const string APIWebServicesConfigSectionName = "YourTaxiAPIServices";
		public const string HTTPRequestsConfigSectionName = "HTTPRequests";
		public const string EmailsConfigSectionName = "Emails";
		public const int APIWebServiceDefaultRequestTimeout = 10000; // in miliseconds

		public const string APIClientSMSSenderNameDefault = "BRADELIN Client";
		public const int DeviceConfirmationCodeMin = 1000;
		public const int DeviceConfirmationCodeMax = 10000;
		public const int DeviceRegistrationConfirmationMaxTimeMinutes = 120;
		public const string DeviceConfirmationMessageDefault = "Confirmation code:";

		public const string Mail2SMSServicesConfigSectionName = "Mail2SMSServices";

		public const string PushNotificationServicesConfigSectionName = "PushNotificationServices";
		public const int PushNotificationServicesDefaultRequestTimeout = 10000; // in miliseconds
		public const int EMailSendTimeout = 10000; // in seconds

		public const int ThreadSleep = 100; // in miliseconds
		public const int Second = 1000; // in miliseconds
		public const int ThreadLockSleep = 10; // in miliseconds

		public const int ClientSendInfoInterval = 1; // in seconds

		public const int ClientDateTimeTolerance = 300; // in seconds

		public const string SystemAdministratorLoginName = "Administrator";
		public const int SystemAdministratorRecordId = 0;
		public const int SystemProviderRecordId = 0;

		public const string PseudoClientPhoneNumber = "0000000000";

		public const int CarSearchRepeatIntervalMin = 1; // in min
		public const int CarSearchRepeatIntervalMax = 24 * 60; // in min
		public const int OrderDefaultsUseLastPointIntervalHours = 20; // in hours
		public const int OrderCalcLogMaintenanceInterval = 4; // in hours

		public const int UsersInactivityTimeout = 15; // in minutes
		public const int WebSessionTimeoutWithoutProviderSelected = 5; // in minutes
		public const int WebSessionInactivityTimeoutMin = 15; // in minutes
		public const int WebSessionInactivityTimeoutMax = 120; // in minutes
		public const int ArchiveOrderViewPeriodMin = 4; // in hours
		public const int ArchiveOrderViewPeriodMax = 24; // in hours
		public const int DriverOutOfShiftActualityPeriodMin = 1; // in hours
		public const int DriverOutOfShiftActualityPeriodMax = 7 * 24; // in hours
		public const int PreorderStartIntervalMin = 15; // in min
		public const int PreorderStartIntervalMax = 240; // in min
		public const int PreorderBroadcastIntervalMin = 1; // in hours
		public const int PreorderBroadcastIntervalMax = 7 * 24; // in hours
		public const int PreorderNotificationIntervalMin = 0; // in minutes
		public const int PreorderNotificationIntervalMax = 8 * 60; // in minutes
		public const int PreorderMaxPostponeDays = 60; // in days
		public const int OrderCarSearchPeriodMin = 15; // in seconds
		public const int OrderCarSearchPeriodMax = 24 * 60 * 60; // in seconds
		public const SysLangs DefaultLanguage = SysLangs.EN;
		public const int DriverConfirmOrderProcessingTimeMin = 5; // in seconds
		/// <summary>
		/// 15 * 20 = 300 seconds, five minutes.
		/// </summary>
		public const int DriverConfirmOrderProcessingTimeMax = 15 * 20; // in seconds
		public const int DriverConfirmOrderProcessingTimeDef = 15; // default, in seconds
		public const int OperativeRegistersRefreshTimeoutDefault = 10; // in seconds
		public const int OperativeRegistersRefreshTimeoutMin = 1; // in seconds
		public const int OperativeRegistersRefreshTimeoutMax = 60 * 10; // in seconds
		public const int DriversRefreshTimeoutDefault = 10; // in seconds
		public const int DriversRefreshTimeoutMin = 1; // in seconds
		public const int DriversRefreshTimeoutMax = 60 * 10; // in seconds
		public const int ClientOrdersListMaxSize = 300;
		public const int ClientMessagesListMaxSize = 100;
		public const int ClientChatListMaxSize = 300;
		public const int ChatPostingDisabledNotificationActuality = 30; // in sec
		public const int ChatPanelOrdersMaxRows = 50;
		public const int ClientOrderListUpdateInterval = 5 * 60 * 1000; // in msec

		public const int DefaultCarsPhotosMaxNumber = 4;

		public const int MinDriverAgeYears = 0;

		public const int MaxCarAgeYears = 10000;

		public const int ServicePingTimeout = 15; // in seconds

		public const int UserPingTimeout = 60; // in seconds
		public const int ReceivedMessagesIdsKeepTime = 5; // in min
		public const int UnconfirmedSentMessagesKeepTime = 10; // in min
		public const int PBXLineCheckTimeout = 5;
		public const int CompressionThreshold = 128;
		public const int RegisterMessagesLifetime = 3;
		public const int RegisterChatsLifetime = 7;
		public const int DeliveryMessagesLifetime = 60;
		public const int DeliveredMessagesLifetime = 3;
		public const int ClientRegistersRequestMinInterval = 60;
		public const int OrderArchiveRequestSpanMaxDays = 45;
		public const int ClientLocationAcquisitionIntervalMin = 5; // in seconds
		public const int ClientLocationAcquisitionIntervalMax = 60 * 2; // in seconds
		public const int CalculationLogsExpirationDaysMin = 7; // days
		public const int CalculationLogsExpirationDaysMax = 36 * 30; // days
		public const int OrdersHistoryExpirationDaysMin = 30; // days
		public const int OrdersHistoryExpirationDaysMax = 36 * 30; // days
		public const int LogGpsHistoryExpirationDaysMin = 7; // days
		public const int LogGpsHistoryExpirationDaysMax = 60 * 30; // days
		public const int LogGpsHistoryExpirationDaysDef = 60; // default, days
		public const int OrdersArchiveExpirationMonthsMin = 6; // months
		public const int OrdersArchiveExpirationMonthsMax = 12 * 30; // months
		public const int ChatsHistoryExpirationDaysMin = 30; // days
		public const int ChatsHistoryExpirationDaysMax = 12 * 30; // days
		public const int PhoneStationaryDigitsMin = 5;
		public const int PhoneStationaryDigitsMax = 7;
		public const int PhoneStationaryDigitsDef = 7;
		public const string PhonePrefixDefault = "";
		public const string PhoneMobilePrefix = "";
		public const string PhoneAreaCodeDefault = "044";
		public const string PhoneMaskDefault = "(999) 999-99-99";

		public const int LocationAcquisitionInterval = 2000; // in miliseconds
		public const int LocationUnchangedTransferInterval = 15; // in seconds
		public const int LocationBounceDistanceThresholdGPS = 15; // in metres
		public const int LocationBounceDistanceThresholdNetwork = 50; // in metres
		public const int LocationBounceDistanceThresholdDiff = 150; // in metres
		public const int LocationAcquisitionTolerance = 10; // in metres
		public const int MinimalClientLocationAcquisitionDistance = 2; // in metres
		/// <summary>
		/// In metres per hour, unlike the m/s speeds that follow: 30000 m/h is 30 km/h.
		/// </summary>
		public const int AverageCarSpeed = 30 * 1000; // in m/hour
		/// <summary>
		/// Speeds below are in m/s: 1 km/h = 1000 / 3600 ≈ 0.278 m/s, and 200 km/h ≈ 55.6 m/s.
		/// </summary>
		public const double MinimalCarSpeed = 1.0 * 1000 / 3600; // 1 km/h (or m/s)
		public const double MaximalCarSpeed = 200.0 * 1000 / 3600; // 200 km/h (or m/s)
		public const double InMotionMinimalCarSpeed = 30.0 * 1000 / 3600; // 30 km/h (or m/s)
		public const int OrderWaitsProcessIntervalCommon = 1000; // in miliseconds
		/// <summary>
		/// Half the common interval, 500 ms, so car search is processed twice as often as the other
		/// waits.
		/// </summary>
		public const int OrderWaitsProcessIntervalCarSearch = OrderWaitsProcessIntervalCommon / 2; // in miliseconds
		public const int OrderWaitsProcessIntervalClaimedToClose = OrderWaitsProcessIntervalCommon; // in miliseconds
		public const int OrderWaitsProcessIntervalClaimedToExternStatusCheck = OrderWaitsProcessIntervalCommon; // in miliseconds
		public const int OrderWaitsProcessIntervalScheduledEvents = OrderWaitsProcessIntervalCommon; // in miliseconds
		public const int OrderTimeComeProcessInterval = 60 * 1000; // in miliseconds
		public const int OrderClientConfirmationTimeoutMinutes = 10; // in minutes
		public const int GlobalEventsProcessInterval = 1000; // in miliseconds
		public const int MaxConcurrentCalculations = 10;
		public const int MaxShowLogGPSDays = 3;
		public const int MaxDriverGPSInactiveMinutes = 15;
		/// <summary>
		/// The inform repeat period is derived from this: 30 / 3 = 10, in the same unit.
		/// </summary>
		public const int GPSInactivityIntervalForInformDriver = 30;
		/// <summary>
		/// Minimum period between consequetive services GPS inactivity messages
		/// </summary>
		public const int GPSInactivityInformRepeatPeriod = GPSInactivityIntervalForInformDriver / 3;
		public const int InternetConnectionInactivePeriod = 15; // in minutes
		public const int SMSDeliveryDuration = 5; // in seconds
		public const int SMSDeliveryAttempts = 100;
		public const int SMSSentCheckStatusDuration = 10; // in seconds
		public const int SMSSentCheckStatusDurationMax = 5 * 60;
		public const int PushNotificationsParametersActuality = 30; // in seconds
		public const int ChatMessagesShowDurationYears = 3;
		public const int ChatSOSMessageActualityMinutes = 3; // in minutes
		public const int TaximeterCalculationInterval = 10; // in seconds
		public const int TaximeterDataSaveInterval = 30; // in seconds
		public const int TaximeterTooShortRunningThreshold = 2 * 60;
		public const int SpeedViolationEventStoreInterval = 5 * 60; // in seconds
		public const int SpeedViolationLocationAcquisitionInterval = 5; // in seconds
		public const int SpeedViolationResetPeriod = 15; // in minutes
		public const int SpeedViolationDataExpirationDays = 365;
		/// <summary>
		/// 0.1 km/h ≈ 0.0278 m/s, in the same unit as the car speeds above.
		/// </summary>
		public const double SpeedViolationGap = 0.1 * 1000 / 3600; // 0.1 km/h (or m/s)
		public const string MapYandexMapAPIurl = "https://api-maps.yandex.ru/2.1/?load=package.full";
		public const int MapZoomCoefficient = 10;
		public const string GoogleRoutingServiceUrl = "https://maps.googleapis.com/maps/api/distancematrix/";
		public const string GoogleGeocodingServiceUrl = "https://maps.googleapis.com/maps/api/geocode/";
		public const string MapGoogleMapAPIUrl = "https://maps.googleapis.com/maps/api/";
		public const string MapHereMapAPIUrl = "https://js.api.here.com/v3/3.1/";
		public const string ArcGISGeocodingServiceUrl = "https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/";
		public const string HereRoutingServiceUrl = "https://router.hereapi.com/v8/routes";
		public const int MapSearchRadius = 100000; // in meters
		public const int GoogleErrorPreferArcGIS = 1000;
		public const int GoogleErrorPreferKey = 10;
		public const string OverQueryLimit = "OverQueryLimit";
		public const int SMSMaxConcurrentThreads = 10;

		public const int DriverHintInvokeDistance = 200; // in metres
		public const int DriverHintInvokeTimeout = 60; // in seconds

		public const string ReportDataSourceName = "BRADELIN";
		public const string ReportParameterProvider = "Provider";
		public const string ReportParameterServiceName = "ServiceName";
		public const string ReportParameterCurrencyCode = "CurrencyCode";
		public const string ReportParameterCurrentLanguage = "CurrentLanguage";

		public const string OrderEventForInfoMark = "*";

		public const string FormatStringDate = "dd.MM.yyyy";
		public const string FormatStringDateTime = "dd.MM.yyyy HH:mm";
		public const string FormatStringDateTimeSec = "dd.MM.yyyy HH:mm:ss";
		public const string FormatStringDateTimeShort = "dd.MM.yy HH:mm";
		public const string FormatStringTime = "HH:mm";
		public const string FormatStringTimeSec = "HH:mm:ss";

		public const int DriverOrderCarToStartLinearDistanceMax = 1000; // in metres
		public const int DriverOrderCarToStartDrivingDistanceMax = 1000; // in metres
		public const int DriverOrderWaitingDurationMax = 3 * 60; // in minutes
		public const int DriverOrderCaptureDurationMin = 5; // in minutes
		public const int DriverOrderCapturePriceMax = 500; // in units (grn, rub etc)
		public const int DriverOrderLateDurationMax = 4 * 60; // in minutes
		public const int DriverOrderAllowedLateDurationWithoutPenalty = 60; // in minutes

		public const int AdminRegistrationAccessMaxDays = 30; // in days

		public const int StreetNameMaxLength = 128; // Max length of street names processed by geocoding services

		public const int DBMSDeadlockRetryAttempts = 5; // Just for case

		public const int DBMSDeadlockRetryInterval = 100; // in miliseconds

		/// <summary>
		/// Рассчитываем, что один раз пересчитанного прямоугольника будет достаточно на ближайшие на день
		/// </summary>
		public const int TownRectangleRedefinitionDefinedHours = 60 * 24; // in hours

		/// <summary>
		/// Но если он ранее не смог определиться, то следующую попытку сделаем уже через четыре часа
		/// </summary>
		public const int TownRectangleRedefinitionNotDefinedHours = 4; // in hours

		/// <summary>
		/// Shared mutable instance with ping 10 s, echo 5 s, send 10000 ms. Calling Set on it
		/// changes the values for every reader.
		/// </summary>
		public static readonly MobileClientParams MobileClientParams = new MobileClientParams(MobileClientDefaultPingTimeout, MobileClientDefaultEchoTimeout, MobileClientDefaultServerSendTimeout);
		public static readonly double GeoDataPrecision = System.Math.Pow(10, -GeoDataPrecisionExponent);
		public static readonly double GeoDataPrecisionForTransfer = System.Math.Pow(10, -GeoDataPrecisionForTransferExponent);
		/// <summary>
		/// 10^-3 = 0.001, the rating step matching DriverRatingPrecisionExponent.
		/// </summary>
		public static readonly double DriverRatingPrecision = System.Math.Pow(10, -DriverRatingPrecisionExponent);

		/// <summary>
		/// Portrait 600x800 for every kind except car photos, which are landscape 800x600. All use
		/// 180 dpi at quality 80 of 0..100.
		/// </summary>
		public static readonly PhotoParams PhotoParamsUser = new PhotoParams(600, 800, 180, 80);
		public static readonly PhotoParams PhotoParamsDriverLicense = new PhotoParams(600, 800, 180, 80);
		public static readonly PhotoParams PhotoParamsCar = new PhotoParams(800, 600, 180, 80);
		public static readonly PhotoParams PhotoParamsRegCertificate = new PhotoParams(600, 800, 180, 80);

		/// <summary>
		/// Эти индикаторы свидетельствуют о том, что детальности введенного адреса не достаточно для уверенного распознавания
		/// в системах геокодирования, поэтому нужно продолжать добавлять остальные компоненты адреса (город, индекс и т.д.)
		/// </summary>
		public static readonly string[] StreetCanBeHomelessIndicator = { "пл.", "площа", "мост", "міст", "пансионат", "пансіонат", "бо", "бв", "sq.", "square", "br.", "bridge", "board", "camp" };

		public const string UserLoginValidationRegExp = @"^[a-zA-Zа-яА-Я0-9_+\-\\*\/@\.]*$";
		/// <summary>
		/// The * quantifier lets an empty string match, so emptiness must be checked separately.
		/// </summary>
		public const string DriverLoginValidationRegExp = @"^[a-zA-Zа-яА-Я0-9_@\.]*$";
		/// <summary>
		/// Accepts any string with no digits or whitespace, including the empty string.
		/// </summary>
		public const string PassportSerialValidationRegExp = @"^[^\d\s]*$";

		#region Import from CSV
		/// <summary>
		/// CSV import expects semicolon delimiters, Windows-1251 text and Ukrainian number and date
		/// parsing.
		/// </summary>
		public const string ImportDelimiter = ";";
		public const string ImportEncoding = "windows-1251";
		public const string ImportCulture = "uk-UA";
		#endregion
	}
}
