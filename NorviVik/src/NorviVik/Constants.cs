/*
 * Holds fixed names and numbers shared across the app: data file names, the database file name,
 * timeouts, intervals and debug switches. It also holds three settable static flags that can
 * change at run time.
 */
namespace NorviVik
{
	public static class  Constants
	{
		public const bool DebugTestingMode = true;

		public const bool DebugNetworkMode = false;
		public const bool DebugGPSEmulationMode = true;

		public const string ApplicationName = "BradeLin";
		public const string UserDataFileName = "UserData.xml";
		/// <summary>
		/// Unlike the other file names, this one has no extension, and EmergencyDataFileExt is kept
		/// separate, so any path built from them must append it.
		/// </summary>
		public const string EmergencyDataFileName = "EmergencyData";
		public const string EmergencyDataFileExt = ".xml";
		public const string TaxiServicesFileName = "TaxiServices.xml";
		public const string RegistrationDataFileName = "RegistrationData.xml";
		public const string TemporaryPhotoFileName = "BradeLinPhoto.jpg";

		public const string SQLiteDatabaseFileName = "BradeLin.db3";

		public const int ServerXchgTimeout = 10;
		public const int ServerXchgTimeoutSleep = 2;
		public const int XchgThreadShutdownWaitTimeout = 100;

		public const int ThreadSleep = 100;
		public const int StartupDelay = 2;
		public const int LocationAddressAcquisitionInterval = 2 * 60;
		public const int BeginShiftLocationTimeOut = 30;
		public const int WaitingGPSCoordinatesTimeout = 30;

		public static bool TestingMode { get; set; }
		public static bool DebugNetwork { get; set; }
		public static bool DebugGPSEmulation { get; set; }
	}
}
