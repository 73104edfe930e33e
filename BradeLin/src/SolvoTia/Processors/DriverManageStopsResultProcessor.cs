/*
 * Turns the server's result for a stop request or an auto-stop switch into status text and
 * message-log entries, and for some results asks the server again for shift info. Run lets the
 * base class run first, then branches on the Result in _queryData. Each case either jumps to the
 * shared Exit label, which raises the session's data-changed event, or returns early without it.
 * All work goes through the Global, SessionData and ManageMessages singletons with
 * null-conditional calls. Run returns null on every path.
 */
using System.Reflection;

using BradeLin.Common;
using BradeLin.SolvoTia.RegisterMessages;

using WelviRex.App.Enums;
using WelviRex.Xchg;

using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    /// <summary>
    /// Handles the server's reply to a stop request or an auto-stop switch.
    /// </summary>
    public class DriverManageStopsResultProcessor : CommonProcessor<DataDriverManageStopsResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            // Must stay first, since every later step reads _queryData and this class never
            // assigns it itself.
            base.Run(message);

            // Without both singletons the reply is dropped before any message is stored and before
            // the refresh at Exit.
            if (Global.I == null || SessionData.I == null) return null; //-->>

            switch (_queryData.Result)
            {
                case DriverManageStopsResult.OK: //==>
                    {
                        // A successful operation is stored as outgoing text; operations without a
                        // case store nothing.
                        switch (_queryData.Operation)
                        {
                            case DriverManageStopsOperations.SetAutoStopOn:

                                ManageMessages.I?.StoreOutput(
                                    Resource.String.driver_001, _queryData.Tag, true);
                                break;

                            case DriverManageStopsOperations.SetAutoStopOff:

                                ManageMessages.I?.StoreOutput(
                                    Resource.String.driver_002, _queryData.Tag, true);
                                break;

                            case DriverManageStopsOperations.RequestStop:

                                ManageMessages.I?.StoreOutput(
                                    Resource.String.menu_stop_stop, _queryData.Tag, true);
                                break;
                        }
                    }
                    // A plain break would fall through to the FORBIDEND fallback below the switch;
                    // jumping to Exit skips it for a handled result.
                    goto Exit;

                case DriverManageStopsResult.ChangedBySystem: //==>

                    // StopIsNotPossible and DriverIsAlreadyOnTheStopOrder make the same shift-info
                    // request before their message.
                    SessionData.I?.SendDriverManageShiftsOperations(
                        DriverManageShiftsOperations.ReceiveInfo);

                    Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_5, true);

                    ManageMessages.I?.StoreInput(Resource.String.driver_cmd_5, _queryData.Tag, true);
                    goto Exit;

                // This case and the next three return directly and skip the RaiseOnDataChanged
                // call at Exit.
                case DriverManageStopsResult.StopIsNotPossible: //==>

                    SessionData.I?.SendDriverManageShiftsOperations(
                        DriverManageShiftsOperations.ReceiveInfo);

                    Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_4, true);

                    ManageMessages.I?.StoreInput(Resource.String.driver_cmd_4, _queryData.Tag, true);
                    return null; //-->>

                case DriverManageStopsResult.DriverIsAlreadyOnTheStopOrder: //==>

                    SessionData.I?.SendDriverManageShiftsOperations(
                        DriverManageShiftsOperations.ReceiveInfo);

                    Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_9, true);

                    ManageMessages.I?.StoreInput(Resource.String.driver_cmd_9, _queryData.Tag, true);
                    return null; //-->>

                case DriverManageStopsResult.BalanceIsTooLowToStop: //==>
                    // Unlike the three cases above, this result sends no shift-info request.
                    Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_6, true);

                    ManageMessages.I?.StoreInput(Resource.String.driver_cmd_6, _queryData.Tag, true);
                    return null; //-->>

                case DriverManageStopsResult.DriverCanNotPerform: //==>

                    // The text is built from the server's Reason, so the status line and the log
                    // entry hold the same string.
                    string reason =
                        MessageBuilder.DriverCanNotPerformOperationString(_queryData.Reason);

                    Global.I?.SetStatusAndShowMessage(reason, true);

                    ManageMessages.I?.StoreInput(reason, _queryData.Tag, true);
                    return null; //-->>
            }

            // For unhandled results, a set FORBIDEND on the profile shows the banned message
            // instead of a generic error.
            if (SessionData.I?.Profile?.FORBIDEND != null)
            {
                // Asks the server again for driver info, with false as the argument, before
                // showing the banned text.
                SessionData.I?.SendDriverInfoAcquisition(false);

                string text = MessageBuilder.DriverBannedString();

                Global.I?.SetStatusAndShowMessage(text, true);

                ManageMessages.I?.StoreInput(text, _queryData.Tag, true);
            }
            else
            {
                // Logs the full type name, the method name and the unhandled value, for example
                // "BradeLin.SolvoTia.Processors.DriverManageStopsResultProcessor.Run: " followed
                // by the Result.
                Logger.Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");

                Global.I?.SetStatusAndShowMessage(Resource.String.GenericError, true);

                ManageMessages.I?.StoreInput(
                    Resource.String.GenericError, _queryData.Tag, true);
            }

        // Reached after OK, ChangedBySystem and the fallback, so the views refresh for those.
        Exit:

            SessionData.I?.RaiseOnDataChanged(false);

            // Nothing is sent back through the returned transport; all output goes through the
            // singletons above.
            return null;
        }
    }
}
