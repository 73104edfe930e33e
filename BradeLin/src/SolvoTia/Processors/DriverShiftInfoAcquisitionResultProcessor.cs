/*
 * Holds two processors for the driver's accounting screens. The shift info processor passes a
 * successful reply to the details window's static handler. For every other result it logs the
 * code, shows the generic server error and calls that handler with null. The calcs processor logs
 * and reports any result other than success. On success it sets the operations list on the current
 * activity only when that is a live calcs activity. Both need only Global and return null.
 */
using BradeLin.Common;
using static EvbeBexConfig.Logger;
using WelviRex.Xchg;
using System.Reflection;

namespace BradeLin.SolvoTia.Processors
{
    public class DriverShiftInfoAcquisitionResultProcessor : CommonProcessor<DataDriverShiftInfoAcquisitionResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null) return null;

            switch (_queryData.Result)
            {
                case DriverShiftInfoAcquisitionResult.Success:
                    {
                        Desktop.DriverCalcsDetailsWindow.OnDetailsData(_queryData);
                        break;
                    }
                // Error, NoData and any unknown code are handled alike, so an empty result is also
                // reported as a server error.
                case DriverShiftInfoAcquisitionResult.Error:
                case DriverShiftInfoAcquisitionResult.NoData:
                default:
                    {
                        Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);

                        // Passing null still notifies the details window, so the window gets a
                        // call for failures as well as for data.
                        Desktop.DriverCalcsDetailsWindow.OnDetailsData(null);
                        break;
                    }
            }

            return null;
        }
    }

    public class DriverCalcsAcquisitionResultProcessor : CommonProcessor<DataDriverCalcsAcquisitionResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null) return null;

            switch (_queryData.Result)
            {
                // Placing default before Success does not affect matching: Success still goes to
                // its own case below.
                case DriverCalcsAcquisitionResult.Error:
                default:
                    {
                        Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);
                        break;
                    }
                case DriverCalcsAcquisitionResult.Success:
                    {
                        // Add retrieved operations on screen
                        var activity = Global.I?.CurrentActivity as Desktop.ActivityDriverCalcs;
                        // If another screen is in front, or this one is closing, the operations
                        // are discarded and not kept anywhere else.
                        if(activity!= null && activity.IsRunning && !activity.IsFinishing && !activity.IsDestroyed) activity.Operations = _queryData.Operations;
                        break;
                    }
            }

            return null;
        }
    }
}
