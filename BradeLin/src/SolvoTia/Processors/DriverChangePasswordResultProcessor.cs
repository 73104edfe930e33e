/*
 * Handles the server's reply to a driver password change by switching on the result code in
 * _queryData. On success it stores the new credentials and shows a message; on error or an unknown
 * driver it shows an error message. Either way it then raises the session data-changed event with
 * false and returns null.
 */
using BradeLin.Common;
using WelviRex.Xchg;
using static EvbeBexConfig.Logger;
using System.Reflection;

namespace BradeLin.SolvoTia.Processors
{
    public class DriverChangePasswordResultProcessor : CommonProcessor<DataDriverChangePasswordResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            // Runs first, because the switch below reads _queryData, which comes from the base
            // class.
            base.Run(message);

            // Without both instances the reply is dropped: nothing is shown and no data-changed
            // event is raised.
            if (Global.I == null || SessionData.I == null) return null;

            switch (_queryData.Result)
            {
                case DriverChangePasswordResult.Success:
                    // сохранить новый пароль в параметрах доступа на сервер
                    Global.I.SetCredentials(Global.I.Login, BradeLin.Settings.SettingsPasswordDialog.SentPassword ?? Global.I.Password, Global.I.KeepPassword);
                    Global.I.PasswordCheckRes = WelviRex.App.Enums.PasswordCheckResult.ok;
                    Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.driverPasswordChangeSuccess);
                    ManageMessages.I?.StoreInput(BradeLin.Resource.String.driverPasswordChangeSuccess, _queryData.Tag, true);
                    break;
                case DriverChangePasswordResult.Error:
                    {
                        // Only Error is logged. Any result value with no matching case falls
                        // through and shows nothing.
                        Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);
                        break;
                    }
                case DriverChangePasswordResult.NoSuchDriver:
                    {
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.driverPasswordChangeNoDriver, true);
                        break;
                    }
            }

            // Avoids unnecessary questioning of the server by all driver's parameters.
            // If it is necessary -- will be overrided by, e.g, orders acquirung etc.
            SessionData.I?.RaiseOnDataChanged(false);

            return null;
        }
    }
}
