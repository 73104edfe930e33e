/*
 * On a processing confirmation for a transport message, deletes the confirmed message id from the
 * delivery queue on a thread-pool thread, so Run returns at once.
 */
using BradeLin.SolvoTia.DeliveryQueue;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    // получено подтверждение обработки сообщения транспортного уровня
    public class ConfirmationProceededProcessor : CommonProcessor<DataConfirmationProceeded, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);
            global::System.Threading.ThreadPool.QueueUserWorkItem(new global::System.Threading.WaitCallback(o => Process()));
            return null;
        }

        private void Process()
        {
            // Any exception from the delete is swallowed and never reaches the caller.
            try { ManageDeliveryQueue.Delete(_queryData.MessageId); } catch { }
        }
    }
}
