/*
 * Handles a message pushed by the server, acting only on the driver balance change type. That case
 * builds one notice from the optional values in the message and stores it in the message log under
 * the balance-change tag. It then shows the notice as the status, asks the session to request
 * driver info again, and raises the data-changed event with false.
 */
using System;
using BradeLin.Common;
using WelviRex.Xchg;
using Java.Lang;

namespace BradeLin.SolvoTia.Processors
{
    /// <summary>
    /// Processes request to change driver balance on server
    /// </summary>
    public class ServerMessageProcessor : CommonProcessor<DataServerMessage, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null;

            switch(_queryData.Type)
            {
                case ServerMessageTypes.DriverBalanceChange:
                    DriverBalanceChange();
                    break;
            }

            return null;
        }

        void DriverBalanceChange()
        {

            // StringBuilder resolves to Java.Lang.StringBuilder here, since System.Text is not
            // imported.
            var s = new StringBuilder(Global.ResourceGetString(BradeLin.Resource.String.driverOrderResultBalanceChange));
            bool appended = false;
            // Each value is optional, and appended records whether a part is already written so
            // that a comma goes before the next part. For example, a balance of 100 with details X
            // gives the base text, then " 100 " and the currency code, then ", X".
            if (_queryData.Values.TryGetValue(ServerMessageValues.BalanceChange, out var update))
            {
                s.Append(" " + update);
                s.Append(" " + ServiceSettings.I?.CurrencyCode);
                appended = true;
            }
            // The credit change is followed by the localized outgoing word instead of the currency
            // code.
            if (_queryData.Values.TryGetValue(ServerMessageValues.CreditChange, out var change))
            {
                if(appended) s.Append(",");
                s.Append(" " + change);
                s.Append(" " + Global.ResourceGetString(BradeLin.Resource.String.outgoing));
                appended = true;
            }
            if (_queryData.Values.TryGetValue(ServerMessageValues.Details, out var details))
            {
                if (appended) s.Append(",");
                s.Append(" " + details);
            }
            var text = s.ToString();
            ManageMessages.I?.StoreInput(text, Tags.BalanceChange.ToString(), true);
            Global.I?.SetStatusAndShowMessage(text);
            SessionData.I?.SendDriverInfoAcquisition(false);
            // Avoids unnecessary questioning of the server by all driver's parameters.
            // If it is necessary -- will be overrided by, e.g, orders acquirung etc.
            SessionData.I?.RaiseOnDataChanged(false);
        }
    }
}
