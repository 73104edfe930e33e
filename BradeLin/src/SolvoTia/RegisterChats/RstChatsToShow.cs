/*
 * Wraps a chat record for display. For SOS messages the stored text is parsed as JSON into an SOS
 * block, whose call request or message text replaces the raw text and whose coordinates are kept.
 * An Unread flag is also carried for the view.
 */
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex.App.Enums;
using Newtonsoft.Json;
using WelviRex;

namespace BradeLin.SolvoTia.RegisterChats
{
    public class RstChatsToShow : RstChats
    {
        public RstChatsToShow(RstChats data) : base(data)
        {
            if (MSGTYPE == MessageType.SOS)
            {
                try
                {
                    // A parse failure is swallowed, leaving the raw text and Coordinates unset. A
                    // call request takes priority over any message text, and a blank text becomes
                    // the default passenger message.
                    WelviRex.Xchg.SOSDataBlock sos = JsonConvert.DeserializeObject<WelviRex.Xchg.SOSDataBlock>(MSGTEXT);
                    if (sos != null)
                    {
                        MSGTEXT = sos.RequestCall ? Global.ResourceGetString(BradeLin.Resource.String.SOSmessageText) :
                            string.IsNullOrWhiteSpace(sos.MessageText) ? Global.ResourceGetString(BradeLin.Resource.String.defaultPassengerMessage) : sos.MessageText;
                        Coordinates = sos.Coordinates;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        public bool Unread { get; set; }

        public Point Coordinates { get; set; }
    }
}
