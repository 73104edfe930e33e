/*
 * Payload carrying a Command for OrderId, Fact* figures as ints, a nullable Acquired time,
 * taximeter calculations, a NewOrder, a UsePhoneAux flag and WaitingDuration; serializing stamps
 * Tag with OrderDriverCommand.
 */
using System;
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderDriverCommand : DataTag
    {
        /// <summary>
        /// Nullable, so it may hold no time at all.
        /// </summary>
        public DateTime? Acquired;
        public OrderDriverCommands Command;
        public int FactDistance;
        public int FactDuration;
        public int FactPayment;
        public int FactWait;
        public NewOrder NewOrder;
        public int OrderId;
        public OrderCalculations.OrderTaximeterCalculations TaximeterCalculations;
        public bool UsePhoneAux;
        public int WaitingDuration;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.OrderDriverCommand.ToString();
        }
    }
}
