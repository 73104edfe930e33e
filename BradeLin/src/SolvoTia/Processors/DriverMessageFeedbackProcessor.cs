/*
 * Turns the server's acknowledgement of a driver message into feedback for the driver. The message
 * type, and for order and provider changes the embedded command, selects a localized description.
 * Combinations that are not listed leave it null, and then nothing happens. A found description is
 * stored in the message log under the reply's tag and placed into a wrapper text. That text is
 * shown as a dialog with a delivery sound while the app is in the foreground; otherwise the sound
 * is played and the text is set as the status.
 */
using System;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.SolvoTia.RegisterChats;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    public class DriverMessageFeedbackProcessor : CommonProcessor<DataDriverMessageFeedback, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null;

            // Stays null for any type or command not matched below, which later suppresses both
            // the log entry and the alert.
            string typeString = null;
            switch (_queryData.MessageType)
            {
                // An order rejection is described with the default passenger message text rather
                // than a dedicated string.
                case DriverMessageType.OrderReject:
                    typeString = Global.ResourceGetString(BradeLin.Resource.String.defaultPassengerMessage);
                    break;
                case DriverMessageType.ServiceChange:
                    typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackServiceSettingsChanged);
                    break;
                case DriverMessageType.OrderChange:
                    // A missing order command skips the inner switch, and an unlisted command
                    // matches nothing; in both cases the description stays null.
                    if (_queryData.OrderCommand != null)
                        switch (_queryData.OrderCommand)
                        {
                            case OrderDriverCommands.StopAccept:
                                typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackOrderStopAccepted);
                                break;
                            case OrderDriverCommands.StopReject:
                                typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackOrderStopRejected);
                                break;
                            case OrderDriverCommands.Missed:
                                typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackMissed);
                                break;
                            case OrderDriverCommands.Cancelled:
                                typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackCancelled);
                                break;
                            case OrderDriverCommands.LateForOrder:
                                typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackLate);
                                break;
                            case OrderDriverCommands.DriverSPathReject:
                                typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackRejectSearchPath);
                                break;
                        }
                    break;
                case DriverMessageType.ProviderChange:
                    // The same applies here: a null or unlisted driver command leaves the
                    // description null, so only Logout and SendLocation produce feedback.
                    if (_queryData.Command != null) 
                        switch (_queryData.Command)
                        {
                            case DriverCommands.Logout:
                                typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackLogout);
                                break;
                            case DriverCommands.SendLocation:
                                typeString = Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedbackSendLocation);
                                break;
                        }
                    break;
            }

            // Raise alert only if willful cause of logout needs to be announced
            if (!string.IsNullOrWhiteSpace(typeString))
            {
                // The description is placed into the wrapper resource through string.Format, which
                // fills the wrapper's {0} slot. The log below keeps the bare description, while
                // the alert shows this wrapped text.
                string messageText = string.Format(Global.ResourceGetString(BradeLin.Resource.String.driverMessageFeedback), typeString);

                // Store message
                ManageMessages.I?.StoreInput(typeString, _queryData.Tag, false); // cause we send from client so to retrieve it asynchronously later

                // Show alert
                if (BradeLinLifecycleHandler.AppInForeground)
                    Global.I?.ShowMessageDialog(messageText,
                        Songs.receivedMessageIsDelivered);
                else
                {
                    // In the background no dialog is opened. The sound is played directly and the
                    // wrapped text goes to the status instead.
                    Platform.AudioPlayer.I?.Play(Songs.receivedMessageIsDelivered);
                    Global.I?.SetStatusAndShowMessage(messageText);
                }
            }

            return null;
        }
    }
}
