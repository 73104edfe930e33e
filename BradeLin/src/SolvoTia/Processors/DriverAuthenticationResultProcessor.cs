/*
 * Applies the server's driver authentication result to the session. On a success with
 * InitialLogin, it copies provider parameters, the profile and lists into SessionData, loads
 * stored user parameters, sets network timeouts and sets the logger phone. Every success then
 * actualizes orders and resends the delivery queue. A rejection shows a dialog whose click or
 * dismiss exits the app. Listed denial codes and unknown codes go to ProcessNotAuthenticated.
 * Transient codes only show a no-network status. Only the success and rejection paths reach
 * RaiseOnDataChanged.
 */
using System;
using System.Reflection;
using System.Threading;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.SolvoTia.DeliveryQueue;
using WelviRex.Xchg;
using EvbeBexConfig;
using NorviVik;
using Android.Content;
using GarvoNo;

namespace BradeLin.SolvoTia.Processors
{
    // получение результата аутентификации водителя
    public class DriverAuthenticationResultProcessor : CommonProcessor<DataDriverAuthenticationResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);
            // Nothing is applied unless both the global and the session singletons exist.
            if (Global.I == null || SessionData.I == null) return null;
            switch (_queryData.Result)
            {
                // авторизация пройдена успешно, приложению разрешен доступ
                case DriverAuthenticationResult.AuthenticationSucceeded:
                    // A later success with InitialLogin false skips all setup and only refreshes
                    // orders and resends the queue.
                    if (_queryData.InitialLogin)
                    {
                        Global.I?.SetupProviderParameters(_queryData);
                        if (SessionData.I != null)
                        {
                            if (_queryData.Profile != null)
                            {
                                // A missing profile keeps the current one, unlike the lists below,
                                // which are always overwritten.
                                SessionData.I.Profile = _queryData.Profile;
                            }
                            // A missing or empty array sets the list to null rather than to an
                            // empty collection. For example, Length 0 gives null, and Length 3
                            // gives a new collection built from those 3 items.
                            SessionData.I.OrderTypes = _queryData.OrderTypes?.Length > 0 ? new (_queryData.OrderTypes) : null;
                            SessionData.I.Homes = _queryData.Homes?.Length > 0 ? new (_queryData.Homes) : null;
                            SessionData.I.Cars = _queryData.Cars?.Length > 0 ? new (_queryData.Cars) : null;
                            SessionData.I.RateTotal = _queryData.RateTotal;
                        }
                        ManageChats.I?.SetupChatPostingDisabledNotification();  // сообщение о запрете водителю передачи диспетчеру
                                                                                // сохраняем полученные параметры
                        StoredUserDataManager.LoadFromCentralStorage(_queryData.Parameters);
                        // In debug-network mode, the currently configured timeouts are reapplied
                        // and the server's values are ignored.
                        if (NorviVik.Constants.DebugNetwork)
                        {   // в тесте интервалы увеличить
                            Config.MobileClientParams.Set(
                                Config.MobileClientParams.PingTimeout,
                                Config.MobileClientParams.EchoTimeout,
                                Config.MobileClientParams.ServerSendTimeout);
                        }
                        else
                        {   // параметры, которые назначил сервер
                            var p = _queryData.MobileClientParams;
                            if (p != null)
                            {
                                // The server's ping timeout is doubled, so 30 becomes 60. Echo and
                                // send timeouts are used as given. If the server sent no
                                // parameters, the config is left unchanged.
                                Config.MobileClientParams.Set(p.PingTimeout * 2, p.EchoTimeout, p.ServerSendTimeout);
                            }
                        }
                        // A missing profile clears the logger phone.
                        Logger.Phone = _queryData.Profile?.WORKPHONE;
                    }
                    // актуализация ранее полученных заказов, запрос, если нужно: маршрута и порядка охвата
                    SessionData.I?.Orders?.Actualize(true);
                    // The resend runs on a thread-pool thread, so Run does not wait for the queue.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(o => ManageDeliveryQueue.ResendQueue()));  // отправить неотправленные
                    break;
                // Действий никаких больше не производить, приложение закончить работу
                case DriverAuthenticationResult.AuthenticationRejected:
                    // проиграть в диалоге сообщение: "Нет доступа в приложение, обратитесь к диспетчеру"
                    Global.I?.ShowMessageDialog(Resource.String.api_access_has_been_taken_away,
                        Songs.AccessApiBlocked,
                        false,
                        new EventHandler<DialogClickEventArgs>(delegate (object s, DialogClickEventArgs e) { Global.I?.ExitApplication(); }),
                        new EventHandler(delegate (object s, EventArgs e) { Global.I?.ExitApplication(); }));
                    // закончить приложение    
                    break;
                case DriverAuthenticationResult.AuthenticationFailed:
                case DriverAuthenticationResult.ProfileNumberIsNotExists:
                case DriverAuthenticationResult.ProfileAccessCodeIsNotCorrect:
                case DriverAuthenticationResult.ProviderToServiceAccessDenied:
                case DriverAuthenticationResult.ProviderToExternalServiceAccessDenied:
                case DriverAuthenticationResult.ProviderFunctionNotAllowed:
                case DriverAuthenticationResult.ProviderDeviceCountExceeded:
                case DriverAuthenticationResult.DriverTerminalIsNotAllowed:
                case DriverAuthenticationResult.TerminalHasClosed:
                case DriverAuthenticationResult.TerminalIsNotOpen:
                case DriverAuthenticationResult.TerminalIsNotActive:
                case DriverAuthenticationResult.ProviderContractNotAllowed:
                    // Returns before RaiseOnDataChanged, leaving session data as it was.
                    Global.I?.ProcessNotAuthenticated();
                    // закончить приложение    
                    return null;
                // These codes show a no-network status and return without touching the session or
                // ending the app.
                case DriverAuthenticationResult.NetworkOperationTimeOut:
                case DriverAuthenticationResult.TerminalCannotBeOpenedNow:
                case DriverAuthenticationResult.MobileServiceError:
                case DriverAuthenticationResult.TariffIsNotActual:
                    Global.I?.SetStatusAndShowMessage(Resource.String.no_network_in_smena);
                    return null;
                default:
                    // An unknown code is logged with the class name, method name and code, then
                    // handled the same as a denial.
                    Logger.Add(string.Format("{0}.{1}: {2}",
                        GetType().FullName, MethodBase.GetCurrentMethod().Name, _queryData.Result));
                    Global.I?.ProcessNotAuthenticated();
                    // закончить приложение    
                    return null;
            }
            // Reached only after a success or a rejection.
            SessionData.I?.RaiseOnDataChanged();
            return null;
        }
    }
}
