/*
 * Turns one incoming DataTransport into the reply produced by the processor matching its tag, or
 * into null. Processor reads the JSON in message.Data as a DataTag and resolves its Tag text to a
 * Tags value. It then runs ConfirmProceededMessage and hands the message to
 * ManageDeliveredQueue.Store. Only after both steps does it pick a processor. Every failure along
 * this path returns null rather than throwing.
 */
using WelviRex.Xchg;

namespace BradeLin.SolvoTia
{
    public static class ProcessData
    {
        /// <summary>
        /// Returns null when the JSON is unreadable, the tag is unknown, Store refuses the message
        /// or no case matches; otherwise returns whatever the chosen processor returns.
        /// </summary>
        public static DataTransport Processor(DataTransport message)
        {
            DataTag tag;
            try
            {
                // A JSON literal "null" deserializes to a null tag; the tag.Tag access below then
                // throws inside that try and also ends in null.
                tag = Newtonsoft.Json.JsonConvert.DeserializeObject<DataTag>(message.Data);
            }
            catch (System.Exception e)
            {
                // Only this failure is logged, with the raw payload added so the bad input can be
                // seen; a failed tag parse below returns silently.
                EvbeBexConfig.Logger.Exception(e);
                EvbeBexConfig.Logger.Add($"Deserialized data:\r\n{message.Data}");
                return null;
            }

            Tags tagName;
            // The match ignores case, so "serverMessage" resolves like "ServerMessage"; Enum.Parse
            // also accepts numeric text such as "999", which yields an undefined value that falls
            // to the default branch.
            try { tagName = (Tags) System.Enum.Parse(typeof(Tags), tag.Tag, true); }
            catch { return null; }

            // Runs for any tag that parsed, before the Store check and the switch, so it still
            // happens when Store returns false or no case handles the tag.
            new Processors.System.ConfirmProceededMessage()
                .Run(message);

            // A false result from Store stops processing before any tag-specific processor runs.
            if (!DeliveryQueue.ManageDeliveredQueue.Store(message)) return null;

            DataTransport result;
            // Each case builds a new processor instance and returns its Run result unchanged, so
            // no processor state survives between messages.
            switch (tagName)
            {
                case Tags.ConfirmationProceeded:
                    result = new Processors.ConfirmationProceededProcessor().Run(message);
                    break;
                case Tags.DriverAuthenticationResult:
                    result = new Processors.DriverAuthenticationResultProcessor().Run(message);
                    break;
                case Tags.DriverManageShiftsResult:
                    result = new Processors.DriverManageShiftsResultProcessor().Run(message);
                    break;
                case Tags.DriverInfoAcquisitionResult:
                    result = new Processors.DriverInfoAcquisitionResultProcessor().Run(message);
                    break;
                case Tags.OrderBroadcastedToDriver:
                    result = new Processors.OrderBroadcastedToDriverProcessor().Run(message);
                    break;
                case Tags.RegistersData:
                    result = new Processors.RegistersDataProcessor().Run(message);
                    break;
                case Tags.OrderInfoAcquisitionResult:
                    result = new Processors.OrderInfoAcquisitionResultProcessor().Run(message);
                    break;
                case Tags.OrderAppointedToDriver:
                    result = new Processors.OrderAppointedToDriverProcessor().Run(message);
                    break;
                case Tags.OrderDisappointedFromDriver:
                    result = new Processors.OrderDisappointedFromDriverProcessor().Run(message);
                    break;
                case Tags.OrderAssignmentToDriverResult:
                    result = new Processors.OrderAssignmentToDriverResultProcessor().Run(message);
                    break;
                case Tags.DriverManageStopsResult:
                    result = new Processors.DriverManageStopsResultProcessor().Run(message);
                    break;
                case Tags.OrderArchiveAcquisitionResult:
                    result = new Processors.OrderArchiveAcquisitionResultProcessor().Run(message);
                    break;
                case Tags.DriverCalcsAcquisitionResult:
                    result = new Processors.DriverCalcsAcquisitionResultProcessor().Run(message);
                    break;
                case Tags.OrderDriverCommandResult:
                    result = new Processors.OrderDriverCommandResultProcessor().Run(message);
                    break;
                case Tags.DriverChangePasswordResult:
                    result = new Processors.DriverChangePasswordResultProcessor().Run(message);
                    break;
                case Tags.UtilitiesResult:
                    result = new Processors.UtilitiesResultProcessor().Run(message);
                    break;
                case Tags.ServerMessage:
                    result = new Processors.ServerMessageProcessor().Run(message);
                    break;
                case Tags.DriverShiftInfoAcquisitionResult:
                    result = new Processors.DriverShiftInfoAcquisitionResultProcessor().Run(message);
                    break;
                case Tags.DriverChatDataAcquisitionResult:
                    result = new Processors.DriverChatDataAcquisitionResultProcessor().Run(message);
                    break;
                case Tags.ParametersBroadcastedToDriver:
                    result = new Processors.ParametersBroadcastedToDriverProcessor().Run(message);
                    break;
                case Tags.DriverPaymentSystemRegistrationResult:
                    result = new Processors.DriverPaymentSystemRegistrationResultProcessor().Run(message);
                    break;
                case Tags.DriverPaymentBalanceReplenishmentResult:
                    result = new Processors.DriverPaymentBalanceReplenishmentResultProcessor().Run(message);
                    break;
                case Tags.DriverCommandResult:
                    result = new Processors.DriverCommandResultProcessor().Run(message);
                    break;
                case Tags.DriverMessageFeedback:
                    result = new Processors.DriverMessageFeedbackProcessor().Run(message);
                    break;
                // Covers Tags values without a case here, including undefined numeric values
                // accepted by the parse.
                default:
                    return null;
            }

            return result;
        }
    }
}
