/*
 * Hands the received register data to RegistersData.AcquisitionProcess, then raises the session
 * data-changed event with true. Nothing happens unless both the global and the session singletons
 * exist.
 */
using BradeLin.Common;
using BradeLin.Common.Registers;
using WelviRex.Xchg;

namespace BradeLin.SolvoTia.Processors
{
    /// <summary>
    /// получить справочные данные по именам
    /// </summary>
    public class RegistersDataProcessor : CommonProcessor<DataRegistersData, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);
            if (Global.I == null || SessionData.I == null) return null;
            RegistersData.AcquisitionProcess(_queryData);
            SessionData.I?.RaiseOnDataChanged(true);
            return null;
        }
    }
}
