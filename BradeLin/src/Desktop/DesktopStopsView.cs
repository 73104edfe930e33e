/*
 * Shows busy stops as a grid, with the driver queue of the current stop above it and a message
 * when there are no stops. It also holds the static logic for putting the driver on an automatic
 * stop. The view refreshes the grid, the queue and the message on data changes and page selection,
 * and it follows style changes only while its page is selected. PutOnAutoStop with a source runs
 * its guards, then waits on a background thread for a GPS fix and sends a nearest-stop query.
 * PutOnAutoStop with a stop reads the source recorded by the first overload to decide whether to
 * ask before sending the stop operation.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using System.Threading;
using BradeLin.Common;
using BradeLin.Common.Registers;
using BradeLin.UI;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    public class DesktopStopsView : DesktopInnerView
    {
        #region Fields
        readonly UIGridView _lstStops;
        readonly ActivityDesktop _mainView;
        readonly StopQueueItem _stopQueue;
        readonly UITextView _txtNoItems;
        readonly UILinearLayout _view;
        #endregion

        #region Init

        // Конструктор.
        public DesktopStopsView(ActivityDesktop mainView)
        {
            _mainView = mainView;

            // Three columns in portrait orientation and four in any other.
            _lstStops = new UIGridView(mainView, mainView.CurrentOrientation == Android.Content.Res.Orientation.Portrait ? 3 : 4, -1)
            {
                ItemView = new StopListItems(mainView),
                Items = SessionData.I?.StopsToShow,
                LayoutParameters = new ViewGroup.LayoutParams(-1, -1),
                Background = new UIRoundedCorners(UIStyle.AlternativeActivityBackgroundColor, UIStyle.AlternativeActivityBackgroundColor, 0, UIRoundedCorners.Corners.none),
            };
            _lstStops.SetHorizontalSpacing(UIConstants.BaseLayoutHorizontalIndentPX);
            _lstStops.SetVerticalSpacing(UIConstants.BaseLayoutHorizontalIndentPX);

            _txtNoItems = new UITextView(mainView, Resource.String.msg_no_items_to_be_shown, false)
            {
                LayoutParameters = new LinearLayout.LayoutParams(-1, -2),
                Visibility = ViewStates.Gone,
                Gravity = GravityFlags.Center
            };

            _view = new UILinearLayout(mainView, -2, -1);
            _view.SetGravity(GravityFlags.Top);
            // Update also sets the queue's visibility, so the queue is hidden or shown correctly
            // from the start.
            _stopQueue = new StopQueueItem(mainView);
            _stopQueue.Update();

            _view.AddView(_txtNoItems);
            _view.AddView(_stopQueue);
            _view.AddView(_lstStops);
        }
        #endregion

        #region Overrides Properties

        public override View View { get { return _view; } }

        public override string Title
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(SessionData.I?.CurrentStopText))
                    return SessionData.I?.CurrentStopText;
                // Without current stop text, the stop count is appended when the auto stop
                // register is loaded, for example " (4)"; a null register appends null, which
                // leaves the title unchanged.
                return Global.ResourceGetString(Resource.String.title_helper_busy_stops) + (RegistersData.AutoStops != null ? " (" + RegistersData.AutoStops.Length.ToString() + ")" : null);
            }
        }
        #endregion

        #region Methods

        // Изменились данные.
        public override void OnDataChanged()
        {
            lock (this)
            {
                base.OnDataChanged();
                _lstStops.Items = SessionData.I?.StopsToShow;
                _stopQueue.Update();
                ShowNoItems();
            }
        }

        public virtual void ApplyStyle()
        {
            // The old background is disposed only after the new one is assigned, so the grid never
            // holds a disposed drawable.
            Drawable oldBackground = _lstStops?.Background;
            if (_lstStops != null)
            {
                _lstStops.Background = new UIRoundedCorners(UIStyle.AlternativeActivityBackgroundColor,
                    UIStyle.AlternativeActivityBackgroundColor, 0, UIRoundedCorners.Corners.none);
            }

            oldBackground?.Dispose();
        }

        public override void PageSelected()
        {
            lock (this)
            {
                base.PageSelected();

                ApplyStyle();
                // Subscribed here and removed in OtherPageSelected, so style changes reach the
                // grid only while its page is selected.
                UIStyle.OnStyleChanged += ApplyStyle;

                _lstStops.Items = SessionData.I?.StopsToShow;
                ShowNoItems();
            }
        }

        public override void OtherPageSelected()
        {
            base.OtherPageSelected();

            UIStyle.OnStyleChanged -= ApplyStyle;

            if (_lstStops != null)
                _lstStops.Items = null;
        }

        void ShowNoItems()
        {
            if (!(_mainView?.IsRunning == true))
                return;

            // The message and the grid toggle in opposite directions: a null or empty item list
            // shows the message and hides the grid.
            _txtNoItems.Visibility = _lstStops.Items == null || !_lstStops.Items.Any() ? ViewStates.Visible : ViewStates.Gone;
            _lstStops.Visibility = _lstStops.Items == null || !_lstStops.Items.Any() ? ViewStates.Gone : ViewStates.Visible;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Shared by both PutOnAutoStop overloads: the source overload records where the request
        /// came from, and the stop overload reads it to choose the ask preference.
        /// </summary>
        static PutAutoStopSource _putAutoStopSource;

        public static void PutOnAutoStop(PutAutoStopSource mode)
        {
            if (!(ServiceSettings.I?.DriverCanSetToStop == true))
                return;

            if (Global.I?.Location?.GPSIsOn != true)
                return;

            if (SessionData.I?.IsOnShift != true)
                return;

            // After an order finish, nothing happens if the driver is already on a stop or still
            // has an order at WasAssigned status or later; the orders are scanned under their
            // SyncRoot lock.
            if (mode == PutAutoStopSource.OrderFinish)
            {
                if (SessionData.I?.Shift?.STOPID > 0)
                    return;

                var orders = SessionData.I?.Orders;
                if (orders?.SyncRoot != null)
                {
                    lock (orders.SyncRoot)
                    {
                        if (orders.Any(o => o.Stt >= WelviRex.App.Enums.OrderStt.WasAssigned && o.DriverId == SessionData.I?.Profile?.RID))
                            return;
                    }
                }
            }
            else
            {
                // For other sources, a driver who is on an order also needs the separate on-order
                // permission.
                if (SessionData.I?.IsOnOrder == true)
                {
                    if (!(ServiceSettings.I?.DriverOnOrderCanSetToStop == true))
                        return;
                }
            }

            // A Never preference cancels only for its matching source; sources other than
            // OrderFinish and BeginShift skip this check.
            if (mode == PutAutoStopSource.OrderFinish)
            {
                if (Global.I?.UserData?.PutOnAutoStopAfterOrderFinish == EvbeBexConfig.PutOnAutoStopTypes.Never)
                    return;
            }
            else
            {
                if (mode == PutAutoStopSource.BeginShift)
                {
                    if (Global.I?.UserData?.PutOnAutoStopAfterShift == EvbeBexConfig.PutOnAutoStopTypes.Never)
                        return;
                }
            }
            _putAutoStopSource = mode;
            new Thread(() =>
            {
                int waitGPSnCnt = 0;
                if (!(Global.I?.Location?.CurrentLocationAvailable == true))
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.msg_wait_gps_for_auto_stop, false);
                    // Polls about once a second, at most 30 times, so the wait lasts about 30
                    // seconds; it ends silently if the shift ends or, after an order finish, the
                    // driver is put on a stop in the meantime.
                    while ((!(Global.I?.Location?.CurrentLocationAvailable == true)) && (waitGPSnCnt < 30))
                    {
                        Thread.Sleep(1000);
                        if (SessionData.I?.IsOnShift != true)
                            return;
                        if ((mode == PutAutoStopSource.OrderFinish) && (SessionData.I?.Shift?.STOPID > 0))
                            return;
                        waitGPSnCnt++;
                    }
                }
                // The same checks are repeated after the wait, because the state may have changed
                // during the sleeps or the fix may never have come.
                if (SessionData.I?.IsOnShift != true)
                    return;
                if ((mode == PutAutoStopSource.OrderFinish) && (SessionData.I?.Shift?.STOPID > 0))
                    return;
                if (!(Global.I?.Location?.CurrentLocationAvailable == true))
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.msg_err_gps_for_auto_stop, true);
                    return;
                }

                // Asks the server for the stop nearest the current location; the thread only sends
                // the query and does not wait for an answer.
                var request = new DataUtilitiesQuery
                {
                    Requested = UtilityTypes.NearestStop,
                    Lang = NorviVik.Platform.Language,
                    Location = Global.I?.Location?.CurrentLocation?.Clone,
                    TownName = Global.TownName
                };
                Global.I?.ClientSendMessage(request);
            }).Start();
        }

        public static void PutOnAutoStop(ManageRegisters.AutoStop stop)
        {
            if (!(Global.I?.ClientOnline == true))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.msg_err_client_offline_driver_operation_canceled, false);
                return;
            }

            // Nothing is sent when the driver is already on this same stop.
            if ((SessionData.I?.IsOnShift == true) && (SessionData.I?.Shift?.STOPID == stop.RID))
                return;

            // ask stays false for any source other than OrderFinish and BeginShift, so those
            // sources send at once.
            bool ask = false;
            if (_putAutoStopSource == PutAutoStopSource.OrderFinish)
            {
                ask = Global.I?.UserData?.PutOnAutoStopAfterOrderFinish == EvbeBexConfig.PutOnAutoStopTypes.Ask;
            }
            else
            {
                if (_putAutoStopSource == PutAutoStopSource.BeginShift)
                    ask = Global.I?.UserData?.PutOnAutoStopAfterShift == EvbeBexConfig.PutOnAutoStopTypes.Ask;
            }

            if (!ask)
            {
                SessionData.I?.SendDriverManageStopsOperation(DriverManageStopsOperations.PutOnAutoStop, stop.RID);
                return;
            }

            // The dialog text is built from the stop, and its callback sends the same operation as
            // the direct path.
            UIDialogYesNo.Show(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.AutoStayOnStopString(stop),
                (s, a) => { SessionData.I?.SendDriverManageStopsOperation(DriverManageStopsOperations.PutOnAutoStop, stop.RID); });
        }
        #endregion
    }
}
