/*
 * Registers a handler that ends the session data when the current AppDomain unloads, and ignores
 * repeated Setup calls so it is attached once.
 */
using BradeLin.Common;

namespace BradeLin.Platform
{
    public static class AppDomainEventsHandler
    {
        #region Declarations
        static bool _installed;
        #endregion Declarations

        #region Operations
        public static void Setup() {

            // A second call returns here without adding a handler.
            if (_installed)
                return;

            _installed = true;

            System.AppDomain.CurrentDomain.DomainUnload +=
            (s, e) => {
                SessionData.EndSession();
            };
        }
        #endregion Operations
    }
}
