/*
 * Builds one Android implementation of IPlatform and hands it to the shared NorviVik.Platform
 * through Setup. The constructor does all the work once, in order: it reads package details,
 * creates the data and Logs folders, fills device details through SetupDeviceData, then raises the
 * thread pool minimum. The device properties are written only by SetupDeviceData. The updater and
 * images folder properties are worked out again on every read. The file, directory and path
 * helpers pass calls straight to System.IO, so their exceptions reach the caller.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WelviRex;
using NorviVik;
using Runtime = Java.Lang.Runtime;
using Thread = Java.Lang.Thread;

namespace BradeLin.Platform
{
    /// <summary>
    /// Builds device and app details once at startup and offers file and threading helpers.
    /// </summary>
    internal class Platform : IPlatform
    {
        #region Construction

        /// <summary>
        /// Private, so Setup is the only place in this file that creates an instance.
        /// </summary>
        private Platform()
        {
            Context context = Application.Context;
            global::Android.Content.PM.PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            AppPackageName = packageInfo.PackageName;
            AppVersion = packageInfo.VersionName;
            // LastUpdateTime is in Unix milliseconds; multiplying by 10000 turns it into ticks
            // added to the 1970 epoch.
            AppLastUpdate = new DateTime(UnixEpoch + packageInfo.LastUpdateTime * 10000);
            // AppDataFolder must be assigned before the Logs path is combined from it;
            // CreateDirectory does nothing when the folder already exists.
            AppDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            DirectoryCreateDirectory(AppDataFolder);
            AppLogsFolder = Path.Combine(AppDataFolder,"Logs");
            DirectoryCreateDirectory(AppLogsFolder);
            // Device data is read after the folders exist, and ConfigureSystem runs last because
            // it changes settings for the whole process.
            SetupDeviceData();
            ConfigureSystem();
        }

        #endregion Construction

        #region Static Methods

        /// <summary>
        /// Each call builds a new instance and reads all package and device data again, so it
        /// belongs once at startup.
        /// </summary>
        public static void Setup()
        {
            global::NorviVik.Platform.Setup(new Platform());
        }

        /// <summary>
        /// Raises the pool minimum to 100 worker threads so many blocking waits, such as request
        /// timeouts, do not stall new work.
        /// </summary>
        private static void ConfigureSystem()
        {
            // Example: a reported minimum of 4 worker threads becomes 100; a minimum already at
            // 100 or above is left alone, and the completion-port minimum is kept.
            int minWorkItemThreads = 100;
            ThreadPool.GetMinThreads(out int workerThreads, out int completionPortThreads);
            if (workerThreads < minWorkItemThreads)
                ThreadPool.SetMinThreads(minWorkItemThreads, completionPortThreads);
        }

        #endregion Static Methods

        #region IPlatform

        public PlatformType PlatformTp => PlatformType.Android;

        /// <summary>
        /// These get-only values are set once in the constructor and never change after that.
        /// </summary>
        public string AppPackageName { get; }

        public string AppVersion { get; }

        public DateTime AppLastUpdate { get; }

        public string AppDataFolder { get; }

        public string AppLogsFolder { get; }
        /// <summary>
        /// Prefers the external Downloads folder and falls back to internal storage if that throws;
        /// returns null when no folder can be made.
        /// </summary>
        public string AppUpdaterFolder
        {
            get
            {
                // Nothing is cached, so every read may create the folder again.
                try
                {
                    using (Java.IO.File folder = Application.Context.GetExternalFilesDir(global::Android.OS.Environment.DirectoryDownloads))
                    {
                        // GetExternalFilesDir returns null when external storage is not available;
                        // Exists then throws, and the catch below switches to internal storage.
                        if (folder.Exists())
                            return folder.Path;

                        // Mkdirs can return false when another caller created the folder first, so
                        // IsDirectory is checked as well.
                        return folder.Mkdirs() || folder.IsDirectory ? folder.Path : null;
                    }
                }
                catch
                {
                    try
                    {
                        // The fallback puts a Downloads folder under the app's internal FilesDir.
                        using (Java.IO.File folder = new Java.IO.File(Application.Context.FilesDir, global::Android.OS.Environment.DirectoryDownloads))
                        {
                            if (folder.Exists())
                                return folder.Path;

                            return folder.Mkdirs() || folder.IsDirectory ? folder.Path : null;
                        }
                    }
                    catch
                    {
                        // Callers must handle null when neither location can be used.
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// Same fallback order as AppUpdaterFolder, for Pictures.
        /// </summary>
        public string AppImagesFolder
        {
            get
            {
                try
                {
                    using (Java.IO.File folder = Application.Context.GetExternalFilesDir(global::Android.OS.Environment.DirectoryPictures))
                    {
                        if (folder.Exists())
                            return folder.Path;

                        return folder.Mkdirs() || folder.IsDirectory ? folder.Path : null;
                    }
                }
                catch
                {
                    try
                    {
                        using (Java.IO.File folder = new Java.IO.File(Application.Context.FilesDir, global::Android.OS.Environment.DirectoryPictures))
                        {
                            if (folder.Exists())
                                return folder.Path;

                            return folder.Mkdirs() || folder.IsDirectory ? folder.Path : null;
                        }
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Written only by SetupDeviceData; a value whose read fails keeps its default, null for
        /// strings and false for flags.
        /// </summary>
        public string MyPhoneNumber { get; private set; }

        public string OSVersion { get; private set; }

        public string Device { get; private set; }

        public string DeviceId { get; private set; }

        public string Serial { get; private set; }

        public bool CanDoPhoneCall { get; private set; }

        public bool CanTakePicture { get; private set; }

        public bool CanAcquireGPS { get; private set; }

        public int ProcessorsCount { get; private set; }

        public int TotalMemory { get; private set; }

        public int AvailableMemory { get; private set; }

        public SysLangs Language { get; private set; }

        /// <summary>
        /// Passing true asks for file and line details where they exist; the trace also includes
        /// this getter's own frame.
        /// </summary>
        public string StackTrace
        {
            get
            {
                StackTrace stackTrace = new StackTrace(true);
                return stackTrace.ToString();
            }
        }

        /// <summary>
        /// None of the file helpers catch exceptions.
        /// </summary>
        public byte[] FileReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public void FileWriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        public string FileReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public void FileWriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public void FileAppendAllText(string path, string contents)
        {
            File.AppendAllText(path, contents);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public void FileDelete(string path)
        {
            File.Delete(path);
        }

        public void DirectoryCreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public string[] DirectoryGetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public string[] DirectoryGetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        /// <summary>
        /// A rooted later segment discards the earlier ones, so ("a", "/b") gives "/b".
        /// </summary>
        public string PathCombine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>
        /// The time is in milliseconds and blocks the calling thread.
        /// </summary>
        public void ThreadSleep(long time)
        {
            Thread.Sleep(time);
        }

        /// <summary>
        /// This can be called again to refresh values, but when no TelephonyManager is returned,
        /// the telephony values from an earlier call stay as they were.
        /// </summary>
        public void SetupDeviceData()
        {
            Context context = Application.Context;

            // Each telephony read is wrapped on its own, so a missing permission leaves only that
            // value unset.
            using (TelephonyManager tm = context.GetSystemService(Context.TelephonyService).JavaCast<TelephonyManager>())
                if (tm != null)
                {
                    try
                    {
                        // A missing number stays null, but an empty line number gives an empty
                        // string.
                        MyPhoneNumber = tm.Line1Number?.Trim();
                    }
                    catch
                    {
                        // ignored
                    }
                    try
                    {
                        // PhoneType.None means the device reports no telephony radio.
                        CanDoPhoneCall = tm.PhoneType != PhoneType.None;
                    }
                    catch
                    {
                        // ignored
                    }
                    try
                    {
                        // From API level 26 the IMEI is used, falling back to MEID; older levels
                        // use DeviceId.
                        DeviceId = Build.VERSION.SdkInt >= BuildVersionCodes.O ? (tm.Imei ?? tm.Meid) : tm.DeviceId;
                    }
                    catch
                    {
                        // ignored
                    }
                }

            OSVersion = Build.VERSION.Release;
            // Brand and model are joined by a single space.
            Device = Build.Brand + " " + Build.Model;
            try
            {
                // GetSerial throws without the needed permission; the catch stores null.
                Serial = Build.VERSION.SdkInt >= BuildVersionCodes.O ? Build.GetSerial() : Build.Serial;
            }
            catch
            {
                Serial = null;
            }
            // Checks only that some app can handle an image capture, not that a camera works.
            CanTakePicture = IsThereAnAppToTakePictures(context);
            CanAcquireGPS = IsGPSPresent(context);

            using (Runtime runtime = Runtime.GetRuntime())
            {
                ProcessorsCount = runtime.AvailableProcessors();
                // Both memory values are in kilobytes; available is the maximum heap minus the
                // heap already allocated.
                TotalMemory = (int)(runtime.MaxMemory() / 1024);
                // Example: a maximum heap of 262144 KB with 65536 KB allocated gives TotalMemory
                // 262144 and AvailableMemory 196608; free space inside the allocated heap is not
                // counted.
                AvailableMemory = TotalMemory - (int)(runtime.TotalMemory() / 1024);
            }

            // ISO3Language is a three-letter code, matching the ISO 639-2 lookup.
            try
            {
                // Falls back to UnknownLanguage if the ISO code cannot be mapped.
                Language = LanguageHelpers.FromISO639_2(Locale.Default.ISO3Language);
            }
            catch
            {
                Language = SysLangs.UnknownLanguage;
            }
        }

        #endregion IPlatform

        #region Help

        /// <summary>
        /// Ticks of 1970-01-01 UTC, used for converting Unix milliseconds.
        /// </summary>
        private static readonly long UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;

        private static bool IsThereAnAppToTakePictures(Context context)
        {
            using (global::Android.Content.Intent intent = new global::Android.Content.Intent(global::Android.Provider.MediaStore.ActionImageCapture))
            {
                // MatchDefaultOnly keeps only activities that accept the default category, which
                // are the ones a plain start of the intent could reach.
                IList<global::Android.Content.PM.ResolveInfo> availableActivities = context.PackageManager.QueryIntentActivities(intent, global::Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                // A null list makes the lifted comparison false.
                return availableActivities?.Count > 0;
            }
        }

        private static bool IsGPSPresent(Context context)
        {
            // This reports whether the device declares GPS hardware, not whether location is
            // turned on.
            return context.PackageManager.HasSystemFeature(global::Android.Content.PM.PackageManager.FeatureLocationGps);
        }

        #endregion Help
    }
}
