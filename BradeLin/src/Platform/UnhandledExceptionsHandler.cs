/*
 * Routes unhandled errors from three sources through the same filter: the .NET app domain, the
 * Android environment raiser and Java's default thread handler. An IOException whose message
 * contains "Full" shows the memory-full message through Global.I and stops there. A
 * RuntimeException whose text matches a StopStrings group is dropped silently. Anything else is
 * logged. Setup needs to run early, and only the Java path forwards logged errors to the handler
 * that was installed before it.
 */
using BradeLin.Platform;
using EvbeBexConfig;
using Android.Runtime;
using Java.Lang;
using System;
using System.IO;
using System.Linq;
using Exception = System.Exception;

namespace BradeLin.Platform
{
    public static class UnhandledExceptionsHandler
    {
        #region Members

        private static bool _installed;

        private static Thread.IUncaughtExceptionHandler _previousHandler;

        #endregion Members

        #region Methods

        public static void Setup()
        {
            // Repeated calls do nothing, so the handlers are not attached twice.
            if (_installed)
                return;

            // mark as installed
            _installed = true;

            // .NET Exceptions
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                // Exception objects that are not an Exception are neither shown nor logged.
                if (e.ExceptionObject is Exception exception)
                {
                    if (exception is IOException ioException && ioException.Message.Contains("Full", StringComparison.OrdinalIgnoreCase))
                    {
                        Global.I?.SetStatusAndShowMessage(Resource.String.ErrorMemoryIsFull, true);
                        return;
                    }

                    if (exception is RuntimeException runtimeException)
                    {
                        string exS = exception.ToString();
                        if (StopStrings.Any(x => x.All(y => exS.Contains(y, StringComparison.OrdinalIgnoreCase))))
                            return;
                    }

                    // put in Log
                    EvbeBexConfig.Logger.UnhandledException(exception, e.IsTerminating);
                }
            };

            // Android Exceptions
            AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
            {
                // The second logger argument here is e.Handled as it arrives; this handler never
                // changes it.
                Exception exception = e.Exception;

                if (exception is IOException ioException && ioException.Message.Contains("Full", StringComparison.OrdinalIgnoreCase))
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ErrorMemoryIsFull, true);
                    return;
                }

                if (exception is RuntimeException runtimeException)
                {
                    string exS = exception.ToString();
                    if (StopStrings.Any(x => x.All(y => exS.Contains(y, StringComparison.OrdinalIgnoreCase))))
                        return;
                }

                // put in Log
                EvbeBexConfig.Logger.UnhandledException(exception, e.Handled);
            };

            // Java Exceptions
            _previousHandler = Thread.DefaultUncaughtExceptionHandler;
            // This must come after _previousHandler is captured. In the other order, the saved
            // handler would be this same one and forwarding would call itself.
            Thread.DefaultUncaughtExceptionHandler = new CustomExceptionHandler();
        }

        #endregion Methods

        /// <summary>
        /// A group matches only when every string in it appears in the exception text, ignoring
        /// case. For example, "not attached to window manager" alone is not enough without the
        /// dismissDialog frame.
        /// </summary>
        private static readonly string[][] StopStrings = { new[] { "Unable to add window" }, new[] { "Adding window failed" }, new[] { "DeadSystemException" }, new[] { "not attached to window manager", "android.app.Dialog.dismissDialog" } };

        public class CustomExceptionHandler : Java.Lang.Object, Thread.IUncaughtExceptionHandler
        {
            /// <summary>
            /// Memory-full errors and StopStrings matches end here without reaching the previous
            /// handler; only logged exceptions are passed on.
            /// </summary>
            public void UncaughtException(Thread t, Java.Lang.Throwable e)
            {
                var exception = Throwable.ToException(e);

                if (exception is IOException ioException && ioException.Message.Contains("Full", StringComparison.OrdinalIgnoreCase))
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ErrorMemoryIsFull, true);
                }
                else
                {
                    if (exception is RuntimeException)
                    {
                        string exS = exception.ToString();
                        if (StopStrings.Any(x => x.All(y => exS.Contains(y, StringComparison.OrdinalIgnoreCase))))
                            return;
                    }

                    EvbeBexConfig.Logger.UnhandledException(exception, false);
                    _previousHandler?.UncaughtException(t, e);
                }
            }
        }
    }
}
