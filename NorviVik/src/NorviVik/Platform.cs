/*
 * Abstracts the host platform. IPlatform declares device facts, app folders, and file, directory,
 * path and sleep operations, and the static Platform class forwards each member to a single
 * IPlatform instance stored by Setup. Setup must be called with a real implementation before any
 * forwarding member is used, because every one of them dereferences _Instance directly.
 * Initialized reports whether that has happened. Calling Setup again replaces the instance for all
 * later calls.
 */
using System;
using WelviRex;

namespace NorviVik
{
	public enum PlatformType
	{
		Android,
		iOS,
		WindowsPhone,
	}

	public interface IPlatform
	{
		PlatformType				PlatformTp					{ get; }
		string						AppPackageName				{ get; }
		string						AppVersion					{ get; }
		DateTime					AppLastUpdate				{ get; }
		string						AppDataFolder				{ get; }
		string						AppLogsFolder				{ get; }
		string						AppUpdaterFolder			{ get; }
		string						AppImagesFolder				{ get; }

		string						MyPhoneNumber				{ get; }
		string						OSVersion					{ get; }
		string						Device						{ get; }
		string						DeviceId					{ get; }
		string						Serial						{ get; }
		bool						CanDoPhoneCall				{ get; }
		bool						CanTakePicture				{ get; }
		bool						CanAcquireGPS				{ get; }
		int							ProcessorsCount				{ get; }
		int							TotalMemory					{ get; }
		int							AvailableMemory				{ get; }
		/// <summary>
		/// Implementations report a SysLangs value, which LanguageHelpers.ToCulture can turn into a
		/// culture name such as "en-US".
		/// </summary>
		SysLangs					Language					{ get; }
		string						StackTrace					{ get; }

		byte[]						FileReadAllBytes			(string path);
		void						FileWriteAllBytes			(string path, byte[] bytes);
		string						FileReadAllText				(string path);
		void						FileWriteAllText			(string path, string contents);
		void						FileAppendAllText			(string path, string contents);
		bool						FileExists					(string path);
		void						FileDelete					(string path);

		void						DirectoryCreateDirectory	(string path);
		string[]					DirectoryGetFiles			(string path);
		/// <summary>
		/// The overload without a pattern and the one with a pattern are separate members, so an
		/// implementation must supply both.
		/// </summary>
		string[]					DirectoryGetFiles			(string path, string searchPattern);

		string						PathCombine					(params string[] paths);
		void						ThreadSleep					(long time);
		void						SetupDeviceData				();
	}

	public static class Platform
	{
		public static readonly object	KeeperHook					= new object();

		/// <summary>
		/// Stays null until Setup runs, and while it is null every forwarding member below throws
		/// NullReferenceException rather than returning a default.
		/// </summary>
		private	static IPlatform	_Instance;
		public	static bool			Initialized					{ get { return _Instance != null; } }
		/// <summary>
		/// Stores the argument without any check. Passing null sets Initialized back to false, and
		/// a later call silently replaces the earlier instance.
		/// </summary>
		public	static void			Setup						(IPlatform instance) { _Instance = instance; }

		public	static PlatformType PlatformTp					{ get { return _Instance.PlatformTp; } }
		public static string		AppPackageName				{ get { return _Instance.AppPackageName; } }
		public static string		AppVersion					{ get { return _Instance.AppVersion; } }
		public static DateTime		AppLastUpdate				{ get { return _Instance.AppLastUpdate; } }
		public static string		AppDataFolder				{ get { return _Instance.AppDataFolder; } }
		/// <summary>
		/// The facade property is named AppLogFolder, while the interface member it reads is
		/// AppLogsFolder.
		/// </summary>
		public static string		AppLogFolder				{ get { return _Instance.AppLogsFolder; } }
		public static string		AppUpdaterFolder			{ get { return _Instance.AppUpdaterFolder; } }
		public static string		AppImagesFolder				{ get { return _Instance.AppImagesFolder; } }

		public	static string		MyPhoneNumber				{ get { return _Instance.MyPhoneNumber; } }
		public	static string		OSVersion					{ get { return _Instance.OSVersion; } }
		public	static string		Device						{ get { return _Instance.Device; } }
		public	static string		DeviceId					{ get { return _Instance.DeviceId; } }
		public	static string		Serial						{ get { return _Instance.Serial; } }
		public static bool			CanDoPhoneCall				{ get { return _Instance.CanDoPhoneCall; } }
		public static bool			CanTakePicture				{ get { return _Instance.CanTakePicture; } }
		public static bool			CanAcquireGPS				{ get { return _Instance.CanAcquireGPS; } }
		public static int			ProcessorsCount				{ get { return _Instance.ProcessorsCount; } }
		public static int			TotalMemory					{ get { return _Instance.TotalMemory; } }
		public static int			AvailableMemory				{ get { return _Instance.AvailableMemory; } }
		public static SysLangs		Language					{ get { return _Instance.Language; } }
		public static string		StackTrace					{ get { return _Instance.StackTrace; } }

		public	static byte[]		FileReadAllBytes			(string path) { return _Instance.FileReadAllBytes(path); }
		public	static void			FileWriteAllBytes			(string path, byte[] bytes) { _Instance.FileWriteAllBytes(path, bytes); }
		public	static string		FileReadAllText				(string path) { return _Instance.FileReadAllText(path); }
		public	static void			FileWriteAllText			(string path, string contents) { _Instance.FileWriteAllText(path, contents); }
		public	static void			FileAppendAllText			(string path, string contents) { _Instance.FileAppendAllText(path, contents); }
		public	static bool			FileExists					(string path) { return _Instance.FileExists(path); }
		public	static void			FileDelete					(string path) { _Instance.FileDelete(path); }

		public	static void			DirectoryCreateDirectory	(string path) { _Instance.DirectoryCreateDirectory(path); }
		public	static string[]		DirectoryGetFiles			(string path) { return _Instance.DirectoryGetFiles(path); }
		public	static string[]		DirectoryGetFiles			(string path, string searchPattern) { return _Instance.DirectoryGetFiles(path, searchPattern); }

		/// <summary>
		/// The caller's params array is passed straight on as the same array, so the implementation
		/// receives the segments in the order given.
		/// </summary>
		public	static string		PathCombine					(params string[] paths) { return _Instance.PathCombine(paths); }
		public	static void			ThreadSleep					(long time) { _Instance.ThreadSleep(time); }
		public	static void			SetupDeviceData				() { _Instance.SetupDeviceData(); }
	}
}
