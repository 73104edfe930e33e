/*
 * Handles the server's answer to a chat data request. The result code either passes the reply to
 * ManageChats or reports an error, a lost authentication or a read ban. Every path except
 * Unauthorized then raises the session's data-changed event with false. The method returns null in
 * all cases.
 */
using BradeLin.Common;
using BradeLin.SolvoTia.RegisterChats;
using WelviRex.Xchg;
using static EvbeBexConfig.Logger;
using System.Reflection;
using BradeLin.Desktop;

namespace BradeLin.SolvoTia.Processors
{
    /// <summary>
    /// Relay chat messages between driver and passenger
    /// </summary>
    public class DriverChatDataAcquisitionResultProcessor : CommonProcessor<DataDriverChatDataAcquisitionResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null;

            switch (_queryData.Result)
            {
                case DriverChatDataAcquisitionResult.Error:
                    {
                        Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);
                        break;
                    }
                // Unauthorized returns at once, so the data-changed event below is not raised and
                // the handling is left to Global.
                case DriverChatDataAcquisitionResult.Unauthorized:
                    {
                        Global.I?.ProcessNotAuthenticated();
                        return null;
                    }
                case DriverChatDataAcquisitionResult.ForbiddenToRead:
                    {
                        // A read ban also clears the setting that lets the driver write to the
                        // chat. The driver sees the generic server error text, not a dedicated
                        // message.
                        if (ServiceSettings.I != null) ServiceSettings.I.DriverCanWriteToChat = false;
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);
                        break;
                    }
                // Success and any result not listed above both hand the whole reply to
                // ManageChats, so an unknown code is treated as chat data.
                case DriverChatDataAcquisitionResult.Success:
                default:
                    {
                        ManageChats.I?.ProcessData(_queryData);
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
