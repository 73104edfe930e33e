using System;
using System.Reflection;
using System.Threading;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.Platform;
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using EvbeBexConfig;
using NorviVik;

namespace BradeLin.SolvoTia.Processors
{
    /// <summary>
    /// Handles the server's answer to a shift request. On success it replaces the session's shift
    /// data and reports what changed. On any other result it reports the reason and returns early.
    /// </summary>
    public class DriverManageShiftsResultProcessor : CommonProcessor<DataDriverManageShiftsResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            // Nothing is shown or stored until a session has been loaded. No answer is sent back
            // in either case.
            if (Global.I == null || !(SessionData.I?.Loaded ?? false))
                return null;

            string s; 

            switch (_queryData.Result)
            {
                case DriverManageShiftsResult.Ok:
				// OkWithoutSignature is handled exactly like Ok.
				case DriverManageShiftsResult.OkWithoutSignature:
                    switch (_queryData.Operation)
                    {
                        case DriverManageShiftsOperations.Finish:
                            ManageMessages.I?.StoreOutput(Resource.String.txtDriverOverShift, _queryData.Tag);
                            break;
                        case DriverManageShiftsOperations.PutOnStop:
                            ManageMessages.I?.StoreOutput(Resource.String.txtDriverPutOnStop, _queryData.Tag);
                            break;
                        case DriverManageShiftsOperations.ToWork:
                            ManageMessages.I?.StoreOutput(Resource.String.txtDriverToWorkSet, _queryData.Tag, false);
                            break;
                    }

                    // Snapshot of the shift before it is overwritten. Every change message below
                    // compares it with the new shift. A shift not yet loaded counts as no previous
                    // shift, so the first reply reads as the start of a shift.
                    var prevShift = SessionData.I != null && SessionData.I.ShiftLoaded ? SessionData.I.Shift : null;

                    if (SessionData.I != null)
                    {
                        SessionData.I.Shift = _queryData.Shift;
                        SessionData.I.ShiftCarClasses = _queryData.ShiftCarClasses;
                        SessionData.I.OwnOrderCarClasses = _queryData.OwnOrderCarClasses;
                        SessionData.I.ShiftLoaded = true;
                    }

                    // Stand occupancy is requested again after every successful reply. When no
                    // settings are loaded, -1 is sent as the town.
                    ManageRegistersStore.SendRegisterAcquireData(RegisterTypes.CarsOnStops, ServiceSettings.I?.Town ?? -1, ServiceSettings.I?.TownName);

					// Automatic placement on a stand only happens on the step from no shift to a
					// shift, and only when settings allow it and GPS is on.
					if (prevShift == null && _queryData.Shift != null)
					{
						if (ServiceSettings.I?.DriverCanSetToStop == true)
						{
							if (Global.I?.Location?.GPSIsOn == true)
							{
								// Runs off the calling thread because it may sleep for about 30
								// seconds while waiting for a location fix.
								ThreadPool.QueueUserWorkItem(o =>
								{
									bool imessage = false;
									// Tries once a second, at most 30 times. It stops early once
									// the session's shift is no longer this one, leaves NotWork or
									// gets a stand (STOPID != 0). The status message is shown only
									// on the first pass.
									for (var i = 0; SessionData.I?.Shift?.RID == _queryData.Shift.RID && SessionData.I?.Shift?.STT == DriverShiftStt.NotWork && SessionData.I?.Shift?.STOPID == 0 && i < 30; i++)
									{
										if (Global.I?.Location?.CurrentLocationAvailable == true)
										{
											DesktopStopsView.PutOnAutoStop(PutAutoStopSource.BeginShift);
											return;
										}
										if (!imessage)
										{
											Global.I?.SetStatusAndShowMessage(Resource.String.txtTryingToPutOnStop, false);
											imessage = true;
										}
										Thread.Sleep(1000);
									}
								});
							}
						}
					}

                    if (SessionData.I?.IsOnShift == true)
                    {
                        if (prevShift == null)
                        {
                            Global.I?.ShowMessage(Resource.String.txtDriverShiftToBegin, false);
                            ManageMessages.I?.StoreInput(Resource.String.txtDriverShiftToBegin, _queryData.Tag);
                        }

                        // The shift status text is shown and stored when a shift begins or when
                        // STT differs from the previous shift.
                        if (prevShift == null || prevShift.STT != SessionData.I?.Shift?.STT)
                        {
                            if (NorviVik.Constants.TestingMode && NorviVik.Constants.DebugGPSEmulation)
                                if (SessionData.I?.Shift?.STT == DriverShiftStt.Work &&
                                    SessionData.I?.CurrentOrder?.Stt >= OrderStt.Done &&
                                    SessionData.I?.CurrentOrder?.Stt < OrderStt.Blocked)
                                {
                                    Global.I?.Location?.EmulationSwitch(true);
                                }

                            Global.I?.ShowMessage(SessionData.I?.DriverShiftStatusTextResource ?? 0, false);

                            s = Global.ResourceGetString(Resource.String.txtDriverShift) + " " +
                                Global.ResourceGetString(SessionData.I?.DriverShiftStatusTextResource ?? 0);
                            ManageMessages.I?.StoreInput(s, _queryData.Tag);
                        }

                        // A stand change is reported only against a previous shift. STOPID 0 means
                        // the driver is off any stand.
                        if (prevShift != null && prevShift.STOPID != SessionData.I?.Shift?.STOPID)
                        {
                            if (SessionData.I?.Shift?.STOPID == 0)
                            {
                                Global.I?.ShowMessage(Resource.String.txtDriverPutOffStop, false);
                                ManageMessages.I?.StoreInput(Resource.String.txtDriverPutOffStop, _queryData.Tag, false);
                            }
                            else
                            {
                                s = MessageBuilder.StayOnStopString();

                                Global.I?.ShowMessage(s, false);
                                ManageMessages.I?.StoreInput(s, _queryData.Tag, false);
                            }
                        }

                        // PutOnStop plays when the driver is first in the queue (STOPORDER <= 1)
                        // on a real stand. Any other change of STOPORDER plays PutOnAnyStop.
                        if (prevShift != null && prevShift.STOPORDER != SessionData.I?.Shift?.STOPORDER)
                            AudioPlayer.I?.Play(SessionData.I?.Shift?.STOPORDER <= 1 && SessionData.I?.Shift?.STOPID > 0 ? Songs.PutOnStop : Songs.PutOnAnyStop, false, false);
                    }
                    else if (prevShift != null)
                    {
                        // The session was on shift before but is not now, so the end of the shift
                        // is reported.
                        Global.I?.ShowMessage(Resource.String.txtDriverShiftToOver, false);
                        ManageMessages.I?.StoreInput(Resource.String.txtDriverShiftToOver, _queryData.Tag);
                    }

                    break;

				case DriverManageShiftsResult.Banned:
					// A ban with FORBIDEND set shows the ban text and refreshes driver info.
					// Without FORBIDEND the session is treated as not authenticated.
					if (SessionData.I?.Profile?.FORBIDEND != null)
					{
						SessionData.I?.SendDriverInfoAcquisition();
						s = MessageBuilder.DriverBannedString();
						Global.I?.SetStatusAndShowMessage(s, true);
						ManageMessages.I?.StoreInput(s, _queryData.Tag);
					}
					else
					{
                        Global.I?.ProcessNotAuthenticated();
                    }
                    // The error branches return here, before RaiseOnDataChanged. Only Ok results
                    // and the default branch raise it.
                    return null;

				case DriverManageShiftsResult.NotCorrectParams:
                    Global.I?.SetStatusAndShowMessage(Resource.String.txtDriverNotCorrectError);
                    ManageMessages.I?.StoreInput(Resource.String.txtDriverNotCorrectError, _queryData.Tag);
                    return null;

                case DriverManageShiftsResult.DriverBlocked:
                    SessionData.I?.SendDriverInfoAcquisition();
                    Global.I?.SetStatusAndShowMessage(Resource.String.txtDriverBlocked);
                    ManageMessages.I?.StoreInput(Resource.String.txtDriverBlocked, _queryData.Tag);
                    return null;

                case DriverManageShiftsResult.ClientSideError:
                    SessionData.I?.SendDriverInfoAcquisition();
                    Global.I?.SetStatusAndShowMessage(Resource.String.txtDriverOperationClientError);
                    ManageMessages.I?.StoreInput(Resource.String.txtDriverOperationClientError, _queryData.Tag);
                    return null;

                case DriverManageShiftsResult.ServerSideError:
                    Global.I?.SetStatusAndShowMessage(Resource.String.txtDriverOperationServerError);
                    ManageMessages.I?.StoreInput(Resource.String.txtDriverOperationServerError, _queryData.Tag);
                    return null;

                case DriverManageShiftsResult.WithoutBlackBox:
                    Global.I?.SetStatusAndShowMessage(Resource.String.txtDriverWithoutBlackboxError);
                    ManageMessages.I?.StoreInput(Resource.String.txtDriverWithoutBlackboxError, _queryData.Tag);
                    return null;

                case DriverManageShiftsResult.HasUnfinishedOrder:
                    SessionData.I?.SendDriverInfoAcquisition();
                    Global.I?.SetStatusAndShowMessage(Resource.String.txtDriverUnfinishedOrderError);
                    ManageMessages.I?.StoreInput(Resource.String.txtDriverUnfinishedOrderError, _queryData.Tag);
                    return null;

                case DriverManageShiftsResult.NoActiveShift:
                    SessionData.I?.SendDriverInfoAcquisition();
                    Global.I?.SetStatusAndShowMessage(Resource.String.txtDriverNoActiveShift);
                    ManageMessages.I?.StoreInput(Resource.String.txtDriverNoActiveShift, _queryData.Tag);
                    return null;

                case DriverManageShiftsResult.CanNotPerformOperation:
                    SessionData.I?.SendDriverInfoAcquisition();
                    s = MessageBuilder.DriverCanNotPerformOperationString(_queryData.Reason);
                    Global.I?.SetStatusAndShowMessage(s, true);
                    ManageMessages.I?.StoreInput(s, _queryData.Tag);
                    return null;

                default:
					// An unrecognised result gets the same ban check. Otherwise it is logged and
					// reported as driver not found.
					if (SessionData.I?.Profile?.FORBIDEND != null)
					{
						SessionData.I?.SendDriverInfoAcquisition();
						s = MessageBuilder.DriverBannedString();
						Global.I?.SetStatusAndShowMessage(s, true);
						ManageMessages.I?.StoreInput(s, _queryData.Tag);
					}
					else
					{
                        Logger.Add($@"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        
                        Global.I?.SetStatusAndShowMessage(Resource.String.txtDriverNotFound);
                        ManageMessages.I?.StoreInput(Resource.String.txtDriverNotFound, _queryData.Tag);
                    }
                    break;
            }

            SessionData.I?.RaiseOnDataChanged();

            return null;
        }
    }
}
