/*
 * Holds app-wide client settings: fixed timeouts and the server address, driver details set at
 * runtime, and screen metrics read from an IConfig that the host passes to Setup. Logger appends
 * timestamped entries to one text file per day under the app log folder. It stamps each entry with
 * the client id that Config pulls through GetClientIdInvoker. A day's file starts with a device
 * and driver summary that reads the screen size from Config, so if Setup has not run, that summary
 * throws inside the write's try block and the entry is dropped.
 */
using System;
using NorviVik;

namespace EvbeBexConfig
{
	/// <summary>
	/// Supplies the client id on demand, and Config.ClientId calls it on every read.
	/// </summary>
	public delegate string GetClientIdDelegate ();

	public static class Config
	{
		private const string WorkingServerCenterURL = "http://master.taxi-center.example:8000/BradeLinCenter";

		public const string TaxiServicesResource = "BradeLinServices";

		/// <summary>
		/// Server address
		/// </summary>
		public const string ServerCenterURL = WorkingServerCenterURL;

		/// <summary>
		/// Heartbeat Timeout
		/// </summary>
		public const int HeartbeatTimeout = 15; // in seconds
		/// <summary>
		/// Registration data send Timeout
		/// </summary>
		public const int RegistrationDataSendTimeout = 300000; // in miliseconds

		/// <summary>
		/// Network timeout
		/// </summary>
		public const int NetworkTimeout = 10000; // in miliseconds

		/// <summary>
		/// Network timeout for taximeter calculation
		/// </summary>
		public const int NetworkTimeoutTaximeterCalculation = NetworkTimeout*1; // in miliseconds

		/// <summary>
		/// Minimum thread pool size
		/// </summary>
		public const int MinThreads = 100;

		public static readonly object KeeperHook = new object();

		/// <summary>
		/// True once Setup has received a non-null IConfig; the pixel, density and date-format
		/// properties below dereference that instance, so reading them before then throws.
		/// </summary>
		public static bool Initialized {
			get {
				return (_Instance != null);
			}
		}

		public static string RegionName { get; set; }

		public static string ServiceName { get; set; }

		public static string DriverSignAndName { get; set; }

		/// <summary>
		/// Yields null while no invoker is assigned; otherwise the delegate runs on each read, so
		/// the id can differ between log entries.
		/// </summary>
		public static string ClientId {
			get {
				return GetClientIdInvoker?.Invoke();
			}
		}

		/// <summary>
		/// Resets the three driver fields, so a log header built afterwards shows "Undefined" for
		/// each until they are set again.
		/// </summary>
		public static void DriverParametersClean()
		{
			RegionName = null;
			ServiceName = null;
			DriverSignAndName = null;
		}

		public static int StatusBarHeightPX {
			get {
				return _Instance.StatusBarHeightPX;
			}
		}

		public static int TotalWidthPX {
			get {
				return _Instance.TotalWidthPX;
			}
		}

		public static int TotalHeightPX {
			get {
				return _Instance.TotalHeightPX;
			}
		}

		public static float Density {
			get {
				return _Instance.Density;
			}
		}

		public static string DateFormat {
			get {
				return _Instance.DateFormat;
			}
		}

		/// <summary>
		/// Startup config initializer
		/// </summary>
		public static void Setup(IConfig instance)
		{
			// Replaces any earlier instance; passing null makes Initialized false again.
			_Instance = instance;
		}

		/// <summary>
		/// Scales by Density and truncates toward zero: 10 dp at density 1.5 gives 15 px, while 1.3
		/// dp gives 1.95 and so 1 px.
		/// </summary>
		public static int DP2PX(float dp)
		{
			return (int)(dp * Density);
		}

		public static float PX2DP(int px)
		{
			// A zero density returns px unchanged instead of dividing, which for float would give
			// infinity; otherwise 30 px at density 1.5 gives 20 dp.
			if (Density == 0.0f)
				return px;
			else
				return px / Density;
		}

		#region Implementations

		private static IConfig _Instance;
		/// <summary>
		/// Assigned by the host; while it is null, ClientId is null and string.Format leaves the
		/// Client Id field of each log entry empty.
		/// </summary>
		public static GetClientIdDelegate GetClientIdInvoker;

		/// <summary>
		/// When DebugNetwork is set, the shared defaults of 10, 5 and 10000 become 2000, 500 and
		/// 4000000; otherwise only the ping timeout is doubled, giving 20, 5 and 10000.
		/// </summary>
		public static readonly WelviRex.MobileClientParams MobileClientParams =
			Constants.DebugNetwork ? new WelviRex.MobileClientParams(WelviRex.Constants.MobileClientParams.PingTimeout * 200, WelviRex.Constants.MobileClientParams.EchoTimeout * 100, WelviRex.Constants.MobileClientParams.ServerSendTimeout * 400) :
				new WelviRex.MobileClientParams(WelviRex.Constants.MobileClientParams.PingTimeout * 2, WelviRex.Constants.MobileClientParams.EchoTimeout, WelviRex.Constants.MobileClientParams.ServerSendTimeout);

		#endregion
	}
	
	public static class Logger
	{
		/// <summary>
		/// Write-only from outside; SystemInfo prefers it, then Platform.MyPhoneNumber, then
		/// "Undefined".
		/// </summary>
		public static string Phone { private get; set;}

		private const string FormatStringDateTime = "yyyy-MM-dd HH:mm:ss";
		private const string FormatStringDate = "yyyy-MM-dd";

		/// <summary>
		/// Builds the header block written at the top of each new day's log file; the driver fields
		/// fall back to "Undefined" when blank.
		/// </summary>
		public static string SystemInfo {
			get {
				return string.Format(@"
==========
Application:		{0}
Version:			{1}
OS:					{2} {3}
Device:				{4}
IMEI:				{5}
Screen:				{6}x{7}
Processors:			{8}
Total Memory:		{9} Kb
Available Memory:	{10} Kb
Phone:				{11}
Region:				{12}
Service:			{13}
Driver:				{14}",
					"BradeLin", Platform.AppVersion,
					Platform.PlatformTp, Platform.OSVersion, Platform.Device, Platform.DeviceId,
					Config.TotalHeightPX, Config.TotalWidthPX,
					Platform.ProcessorsCount,
					Platform.TotalMemory, Platform.AvailableMemory,
					string.IsNullOrWhiteSpace(Phone) ? (string.IsNullOrWhiteSpace(Platform.MyPhoneNumber) ? "Undefined" : Platform.MyPhoneNumber) : Phone,
					string.IsNullOrWhiteSpace(Config.RegionName) ? "Undefined" : Config.RegionName,
					string.IsNullOrWhiteSpace(Config.ServiceName) ? "Undefined" : Config.ServiceName,
					string.IsNullOrWhiteSpace(Config.DriverSignAndName) ? "Undefined" : Config.DriverSignAndName
				);
			}
		}

		public static void Error(string s)
		{
			// The name is "Log_" plus today's date in yyyy-MM-dd form, so all entries from one day
			// share a file.
			string logFileName = Platform.PathCombine(Platform.AppLogFolder,
				"Log_" + DateTime.Today.ToString(FormatStringDate) + ".txt");

			string str = string.Format(
				"----------\r\nTimestamp:\t{0}\r\nClient Id:\t{1}\r\nError:\t{2}\r\nStack trace:\t{3}\r\n\r\n",
				DateTime.Now.ToString(FormatStringDateTime),
				Config.ClientId,
				s,
				Platform.StackTrace
			);

			// The file gets its header only if it is missing, then the entry is appended; any
			// failure here is swallowed, so these writes never throw to the caller.
			try
			{
				CreateLog(logFileName);
				Platform.FileAppendAllText(logFileName, str);
			}
			catch { }
		}

		public static void Exception(Exception ex)
		{
			string logFileName = Platform.PathCombine(Platform.AppLogFolder,
				"Log_" + DateTime.Today.ToString(FormatStringDate) + ".txt");

			string str = string.Format(
				"----------\r\nTimestamp:\t{0}\r\nClient Id:\t{1}\r\nException:\t{2}\r\nStack trace:\t{3}\r\n\r\n",
				DateTime.Now.ToString(FormatStringDateTime),
				Config.ClientId,
				ex,
				Platform.StackTrace
			);

			try
			{
				CreateLog(logFileName);
				Platform.FileAppendAllText(logFileName, str);
			}
			catch { }
		}

		/// <summary>
		/// A null, empty or whitespace header falls back to the one-argument overload; here a null
		/// exception is written as the word null.
		/// </summary>
		public static void Exception(Exception ex, string header)
		{
			if (string.IsNullOrWhiteSpace(header))
			{
				Exception(ex);
				return;
			}

			string logFileName = Platform.PathCombine(Platform.AppLogFolder,
				"Log_" + DateTime.Today.ToString(FormatStringDate) + ".txt");

			string str = string.Format(
				"----------\r\nTimestamp:\t{0}\r\nClient Id:\t{1}\r\nDescription:\t{2}\r\nException:\t{3}\r\nStack trace:\t{4}\r\n\r\n",
				DateTime.Now.ToString(FormatStringDateTime),
				Config.ClientId,
				header,
				ex?.ToString() ?? "null",
				Platform.StackTrace
			);

			try
			{
				CreateLog(logFileName);
				Platform.FileAppendAllText(logFileName, str);
			}
			catch { }
		}

		/// <summary>
		/// Ends the entry with Yes or No for whether the runtime is terminating.
		/// </summary>
		public static void UnhandledException(Exception ex, bool isTerminating)
		{
			string logFileName = Platform.PathCombine(Platform.AppLogFolder,
				"Log_" + DateTime.Today.ToString(FormatStringDate) + ".txt");

			string str = string.Format(
				"----------\r\nTimestamp:\t{0}\r\nClient Id:\t{1}\r\nUnhandled Exception:\t{2}\r\n\r\nStack trace:\t{3}\r\n\r\nTerminating:\t{4}\r\n\r\n",
				DateTime.Now.ToString(FormatStringDateTime),
				Config.ClientId,
				ex?.ToString() ?? "null",
				Platform.StackTrace,
				isTerminating ? "Yes" : "No"
			);

			try
			{
				CreateLog(logFileName);
				Platform.FileAppendAllText(logFileName, str);
			}
			catch { }
		}

		/// <summary>
		/// Uses the same daily file and layout as the error entries, but with no stack trace.
		/// </summary>
		public static void Add(string text)
		{
			string logFileName = Platform.PathCombine(Platform.AppLogFolder,
				"Log_" + DateTime.Today.ToString(FormatStringDate) + ".txt");

			string str = string.Format(
				"----------\r\nTimestamp:\t{0}\r\nClient Id:\t{1}\r\nEvent:\t{2}\r\n\r\n",
				DateTime.Now.ToString(FormatStringDateTime),
				Config.ClientId,
				text
			);

			try
			{
				CreateLog(logFileName);
				Platform.FileAppendAllText(logFileName, str);
			}
			catch { }
		}

		/// <summary>
		/// An existing file is left untouched, so the header appears once per day's file; a new
		/// file is written whole rather than appended.
		/// </summary>
		private static void CreateLog(string path)
		{
			if (Platform.FileExists(path))
				return;

			string s = SystemInfo + "\r\n\r\n";
			Platform.FileWriteAllText(path, s);
		}
	}
}
