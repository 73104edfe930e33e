/*
 * Runs the on-screen taximeter for the session's current order: it builds the fare, distance, time
 * and extra-charge rows and the start, pause, continue and stop buttons, then keeps them in step
 * with the shared TaximeterCalculate instance. OnCreate hooks order, session, location, GPS and
 * taximeter events into stored delegates, and OnDestroy removes those same delegates. Each change
 * notification lands in SetupData or SetupGPSState, which post their UI work to the UI thread. If
 * the order disappears, its id changes, or the taximeter becomes unavailable, the activity
 * interrupts the taximeter and finishes. Start and stop go through checks on tariff choice,
 * vehicle motion and trip length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using WelviRex.Xchg;
using WelviRex.App;
using WelviRex.App.Enums;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.Platform;
using BradeLin.Taximeter.Calculations;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterMessages;

namespace BradeLin.Taximeter
{
    /// <summary>
    /// An Android activity registered through the attribute; it derives from UIActivity, whose
    /// SetupView override builds the whole screen.
    /// </summary>
    [Activity]
    public class ActivityTaximeter : UIActivity
    {
        #region Constants

        /// <summary>
        /// Placeholder shown in every value row and label until real data arrives, and restored
        /// when there is no calculated segment or no tariff.
        /// </summary>
        const string Dash = "--";

        #endregion

        #region Class objects

        /// <summary>
        /// Set once by Finish under a lock; volatile so the unlocked first check sees a value
        /// written on another thread.
        /// </summary>
        volatile bool _finishing;

        DataOrder _order;

        /// <summary>
        /// Captured from TaximeterCalculate.I in OnCreate; SetupView finishes the activity if it is
        /// null.
        /// </summary>
        TaximeterCalculate _taximeter;

        UILinearLayout _view;

        TableRow _tableRow;

        UITableLayout _tableView;

        UILinearLayout _leftTableCell;

        UILinearLayout _rightTableCell;

        UINameValue _nvTariff;

        /// <summary>
        /// Delegates are kept in fields so OnDestroy and the order-view rebuild in SetupData can
        /// detach the exact instances that were attached.
        /// </summary>
        EventHandler _nvTariffClick;

        UINameValue _nvTariffSelection;

        UINameValue _nvSupplyDistance;

        UINameValue _nvSupplyCost;

        UINameValue _nvLate;

        UINameValue _nvPenalty;

        UINameValue _nvDiscount;

        UINameValue _nvBonusesToPay;

        UIBlankSpace _bsAdditionalCostData;

        UINameValue _nvTime;

        UINameValue _nvWait;

        UINameValue _nvNoGPS;

        UITextView _lbPrice;

        UITextView _lbDistance;

        UIButton _btnStart;

        UIButton _btnPause;

        UIButton _btnStop;

        UIButton _btnContinue;

        UIRelativeLayout _layButtons;

        UILinearLayout _currentOrder;

        UIOrderDetailView _orderView;

        EventHandler _orderViewClick;

        EventHandler<View.LongClickEventArgs> _orderViewLongClick;

        /// <summary>
        /// These handler fields hold the delegates subscribed in OnCreate so OnDestroy can
        /// unsubscribe the same objects from static and long-lived sources.
        /// </summary>
        GPSStatusChangeNotifier _gpsStatusChangeEvent;

        SessionData.SessionDataChangedEventHandler _sessionDataChangedEventHandler;

        UICurrentOrderView.OrderDataChangedEventHandler _orderDataChangedEventHandler;

        LocationChangeNotifier _locationChangeEvent;

        /// <summary>
        /// Builds a fresh detail view each time it is read, so every read makes a new view that
        /// must be attached and hooked up by the caller.
        /// </summary>
        UIOrderDetailView OrderView
        {
            get
            {
                var order = SessionData.I?.CurrentOrder;
                // Takes the session's current order only when no order is cached yet or it has the
                // same id; an order with another id leaves the cached one in place.
                if ((order != null) && ((_order == null) || (_order.OrderId == order.OrderId)))
                    _order = order;
                // Copies the taximeter's currently selected provisions into the order so the
                // detail view shows them; a null selection gives null.
                _order.Provisions = TaximeterCalculate.CurrentSelectedProvisions?.ToArray();
                var v = new UIOrderDetailView(_order, this, true, false, false, false, true){ Background = new UIRoundedCorners(UIRoundedCorners.Corners.all) };
                v.SetPadding(0, UIConstants.BaseLayoutHorizontalIndentPX, 0, UIConstants.BaseLayoutHorizontalIndentPX);
                v.ShowOrderStatus(true);
                return v;
            }
        }
        #endregion

        #region Overrided activity methods
        /// <summary>
        /// Early exit still calls base.OnCreate before Finish, because Android requires the base
        /// call even for an activity that closes at once.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            if ((Global.I == null) || (SessionData.I == null) || Global.I.ExitRequested)
            {
                base.OnCreate(bundle);
                Finish();
                return;
            }

            // _order and _taximeter are captured before base.OnCreate; SetupView later finishes
            // the activity when either is missing.
            _order = SessionData.I?.CurrentOrder;
            _taximeter = TaximeterCalculate.I;

            base.OnCreate(bundle);

            // The order-data event is static on UICurrentOrderView, so leaving it attached after
            // destroy would keep this activity reachable.
            _orderDataChangedEventHandler = CurrentOrderDataChanged;
            UICurrentOrderView.OnOrderDataChanged += _orderDataChangedEventHandler;

            _locationChangeEvent = CurrentLocationChanged;
            _gpsStatusChangeEvent = SetupGPSState;

            // Location and GPS events are attached only when a location service exists; OnDestroy
            // checks again before detaching.
            if (Global.I?.Location != null)
            {
                Global.I.Location.LocationChangeEvent += _locationChangeEvent;
                Global.I.Location.GPSStatusChangeEvent += _gpsStatusChangeEvent;
            }

            _sessionDataChangedEventHandler = SessionDataChanged;
            if (SessionData.I is SessionData sd)
                sd.OnDataChanged += _sessionDataChangedEventHandler;

            // Method groups are passed here; OnDestroy removes equal delegates built from the same
            // methods.
            if (_taximeter is TaximeterCalculate tc)
            {
                tc.DataChangeEvent += SetupData;
                tc.TariffSelectionEvent += TariffSelection;
            }
        }

        /// <summary>
        /// Called on order changes and, through SessionDataChanged, on any session data change, so
        /// it may run off the UI thread.
        /// </summary>
        void CurrentOrderDataChanged()
        {
            if (!IsRunning)
                return;

            var order = SessionData.I?.CurrentOrder;
            // The activity is tied to one order id: a cleared order, an order with another id, or
            // an unavailable taximeter interrupts the calculation and closes the screen.
            if ((order == null) || (order.OrderId != _order.OrderId) || !TaximeterCalculate.Available)
            {
                TaximeterCalculate.I?.Interrupt();
                RunOnUiThread(Finish);
            }
            // A missing location service gives status 0, which sends the GPS row through its
            // no-signal checks.
            var loc = Global.I?.Location?.Status;
            SetupGPSState(loc ?? 0);
        }

        /// <summary>
        /// Any location fix is treated as the GPS being on, which hides the no-GPS row if a current
        /// location is available.
        /// </summary>
        void CurrentLocationChanged(ManageLocation.CurrentLocation currentLocation)
        {
            SetupGPSState(GPSStatus.On);
        }

        /// <summary>
        /// The dictionariesChanged flag is ignored; every session change re-runs the order check.
        /// </summary>
        void SessionDataChanged(bool dictionariesChanged)
        {
            _orderDataChangedEventHandler?.Invoke();
        }

        /// <summary>
        /// Repeats the order and availability checks on each resume, because the order may have
        /// changed while the activity was in the background.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // When IsRunning is false, the only action taken is closing the activity if an exit
            // was requested.
            if (!IsRunning)
            {
                if ((Global.I == null) || Global.I.ExitRequested)
                    Finish();
                return;
            }
            try
            {
                if ((Global.I == null) || Global.I.ExitRequested)
                {
                    Finish();
                    return;
                }
                var order = SessionData.I?.CurrentOrder;
                // Same rule as CurrentOrderDataChanged, with an extra guard for a null cached
                // order.
                if (_order== null || (order == null) || (order.OrderId != _order.OrderId) || !TaximeterCalculate.Available)
                {
                    Finish();
                    return;
                }
                NotificationArea.Set(typeof (ActivityTaximeter));
                // One-shot request: the flag is cleared before the start is queued, so a later
                // resume does not start the taximeter again.
                if (Global.I?.NeedStartTaximeterWhenOpenForm??false)
                {
                    Global.I.NeedStartTaximeterWhenOpenForm = false;
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        // A pool thread waits 100 ms, then StartTaximeter runs on the UI thread,
                        // after the resume has finished.
                        Java.Lang.Thread.Sleep(100);
                        RunOnUiThread(StartTaximeter);
                    });
                }
            }
            catch
            {
                Finish();
            }
        }

        /// <summary>
        /// Detaches every handler attached in OnCreate and SetupView; null checks cover a SetupView
        /// that finished before building the views.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_orderView is UIOrderDetailView ov)
            {
                ov.Click -= _orderViewClick;
                ov.LongClick -= _orderViewLongClick;
            }
            if (_nvTariff is UINameValue nv)
            {
                nv.Click -= _nvTariffClick;
            }

            UICurrentOrderView.OnOrderDataChanged -= _orderDataChangedEventHandler;

            if (SessionData.I is SessionData sd)
                sd.OnDataChanged -= _sessionDataChangedEventHandler;

            if (Global.I is Global global)
            {
                if (global.Location is LocationServices ls)
                {
                    ls.LocationChangeEvent -= _locationChangeEvent;
                    ls.GPSStatusChangeEvent -= _gpsStatusChangeEvent;
                }
            }
            if (_taximeter is TaximeterCalculate tc)
            {
                tc.DataChangeEvent -= SetupData;
                tc.TariffSelectionEvent -= TariffSelection;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Idempotent: Back key, order checks and failed setup may all call Finish, and only the
        /// first call reaches base.Finish.
        /// </summary>
        public override void Finish()
        {
            if (_finishing)
                return;
            // Double-checked under a lock so two threads racing past the unlocked check cannot
            // both set the flag and finish.
            lock (this)
            {
                if (_finishing)
                    return;
                _finishing = true;
            }

            base.Finish();
        }

        /// <summary>
        /// Rechecks global state and the captured order and taximeter before building anything,
        /// because every later step depends on them.
        /// </summary>
        protected override void SetupView()
        {
            if ((Global.I == null) || (SessionData.I == null) || Global.I.ExitRequested)
            {
                Finish();
                return;
            }
            if ((_order == null) || (_taximeter == null) || !TaximeterCalculate.Available)
            {
                Finish();
                return;
            }

            _tableView = new UITableLayout(this, -1);
            _tableRow = new TableRow(this);
            _leftTableCell = new UILinearLayout(this, -2, -1);

            // Portrait puts everything in one full-width cell; landscape splits the width into two
            // cells, for example 1081 px gives 540 and 541.
            if (CurrentOrientation == Android.Content.Res.Orientation.Portrait)
            {
                _leftTableCell.LayoutParameters = new TableRow.LayoutParams(WorkWidthPX, -2);
            }
            else
            {
                var halfWorkWidth = WorkWidthPX / 2;
                var otherHalfWorkWidth = WorkWidthPX - halfWorkWidth;
                _leftTableCell.LayoutParameters = new TableRow.LayoutParams(halfWorkWidth, -2);
                _leftTableCell.SetPadding(0, 0, 20, 0);

                _rightTableCell = new UILinearLayout(this, -2, -1){ LayoutParameters = new TableRow.LayoutParams(otherHalfWorkWidth, -2)};
                _rightTableCell.SetPadding(20, 0, 0, 0);
                _rightTableCell.SetGravity(GravityFlags.Right);
            }

            // Prepare failing for any reason closes the screen instead of showing a half-built
            // taximeter.
            try
            {
                _taximeter.Prepare();
            }
            catch
            {
                Finish();
                return;
            }

            var calcSegment = TaximeterCalculate.CurrentCalculatedSegment;
            
            // Pause and continue buttons are built when pausing is allowed or the current segment
            // is already a standby one; otherwise only Stop is built.
            bool pauseVisible = TaximeterCalculate.PauseAllowed || (calcSegment != null && calcSegment.Type == OrderCalculations.SegmentType.Standby);

            _view = new UILinearLayout(this, -2, -1);
            _view.SetGravity(GravityFlags.Top);

            var title = new UITaximeterTitle(this);

            _nvTariff = new UINameValue(Resource.String.TaximeterRule, Dash, this, title.LeftViewWidth);
            _nvTariffSelection = new UINameValue(Resource.String.TaximeterRuleSel, Dash, this, title.LeftViewWidth);

            _nvSupplyDistance = new UINameValue(Resource.String.TaximeterDSupply, Dash, this) { Visibility = ViewStates.Gone };
            _nvSupplyCost = new UINameValue(Resource.String.TaximeterCSupply, Dash, this) { Visibility = ViewStates.Gone };
            _nvLate = new UINameValue(Resource.String.TaximeterLate, Dash, this) { Visibility = ViewStates.Gone };
            _nvPenalty = new UINameValue(Resource.String.TaximeterCLate, Dash, this) { Visibility = ViewStates.Gone };
            _nvDiscount = new UINameValue(Resource.String.TaximeterDiscount, Dash, this) { Visibility = ViewStates.Gone };
            _nvBonusesToPay = new UINameValue(Resource.String.TaximeterBonus, Dash, this) { Visibility = ViewStates.Gone };
            _bsAdditionalCostData = new UIBlankSpace(this, UIConstants.GroupDelimiterSizePX) { Visibility = ViewStates.Gone };

            _nvTime = new UINameValue(Resource.String.TaximeterTimeTravel, Dash, this);
            _nvWait = new UINameValue(Resource.String.TaximeterTimeStandingOrdered, Dash, this);
            _nvNoGPS = new UINameValue(Resource.String.TaximeterTimeNoGPS, Dash, this) { Visibility = ViewStates.Gone };

            _lbPrice = new UITextView(this, Dash, false);
            // Price text uses a fixed pixel size while distance uses scaled sp units, so only the
            // distance follows the user's font scale.
            _lbPrice.SetTextSize(Android.Util.ComplexUnitType.Px, 75.0F);
            _lbDistance = new UITextView(this, Dash, false);
            _lbDistance.SetTextSize(Android.Util.ComplexUnitType.Sp, 40.0F);

            // Reads the property, which builds a new detail view from the current order and
            // selected provisions.
            _orderView = OrderView;

            // The first menu item calls Pause(true) and the second Pause(false); the second also
            // takes a condition that reads TaximeterAllowNonPaidPause, with false when settings
            // are absent.
            var menuPause = new UIPopupMenu(this, Resource.String.TaximeterBtnPause, new System.Collections.Generic.List<IUIPopupMenuItem>()
            {
                new MenuItem(Resource.Drawable.pause_for_payment, Resource.String.TaximeterPauseMenuNonPaid, () => _taximeter.Pause(true)),
                new MenuItem(Resource.Drawable.pause_about, Resource.String.TaximeterPauseMenuOther, () => _taximeter.Pause(false), () => ServiceSettings.I?.TaximeterAllowNonPaidPause??false),
            });

            _btnStart = new UIButton(this, Resource.String.TaximeterBtnStart, (s, a) => StartTaximeter());
            _btnPause = new UIButton(this, Resource.String.TaximeterBtnPause, (s, a) => menuPause.Run(_btnPause));
            _btnStop = new UIButton(this, Resource.String.TaximeterBtnStop, (s, a) => StopTaximeter());
            _btnContinue = new UIButton(this, Resource.String.TaximeterBtnContinue, (s, a) => _taximeter.Continue());

            // Portrait places tariff rows beside the title and price under it; landscape swaps
            // them so the large price sits in the title.
            if (CurrentOrientation == Android.Content.Res.Orientation.Portrait)
            {
                title.AddLeftView(_nvTariff);
                title.AddLeftView(_nvTariffSelection);
            }
            else
            {
                title.AddLeftView(_lbPrice);
                title.AddLeftView(_lbDistance);
            }
            var content = new UILinearLayout(this, -2, -1);
            content.AddView(title);
            content.AddView(new UIBlankSpace(this, UIConstants.GroupDelimiterSizePX));
            if (CurrentOrientation == Android.Content.Res.Orientation.Portrait)
            {
                _leftTableCell.AddView(_lbPrice);
                _leftTableCell.AddView(_lbDistance);
                _leftTableCell.AddView(new UIBlankSpace(this, UIConstants.GroupDelimiterSizePX));
                _leftTableCell.AddView(_nvSupplyDistance);
                _leftTableCell.AddView(_nvSupplyCost);
                _leftTableCell.AddView(_nvLate);
                _leftTableCell.AddView(_nvPenalty);
                _leftTableCell.AddView(_nvDiscount);
                _leftTableCell.AddView(_nvBonusesToPay);
                _leftTableCell.AddView(_bsAdditionalCostData);
                _leftTableCell.AddView(_nvTime);
                _leftTableCell.AddView(_nvWait);
                _leftTableCell.AddView(_nvNoGPS);
            }
            else
            {
                var layCostData = new LinearLayout(this);
                layCostData.LayoutParameters = new ViewGroup.LayoutParams(WorkWidthPX/3, -2);
                layCostData.Orientation = Orientation.Vertical;

                _leftTableCell.AddView(_nvTariff);
                _leftTableCell.AddView(_nvTariffSelection);
                layCostData.AddView(_nvSupplyDistance);
                layCostData.AddView(_nvSupplyCost);
                layCostData.AddView(_nvLate);
                layCostData.AddView(_nvPenalty);
                layCostData.AddView(_nvDiscount);
                layCostData.AddView(_nvBonusesToPay);
                layCostData.AddView(_bsAdditionalCostData);
                layCostData.AddView(_nvTime);
                layCostData.AddView(_nvWait);
                layCostData.AddView(_nvNoGPS);

                _rightTableCell.AddView(layCostData);
            }
            _tableRow.AddView(_leftTableCell);
            if (_rightTableCell != null)
                _tableRow.AddView(_rightTableCell);
            _tableView.AddView(_tableRow);
            content.AddView(_tableView);
            // Portrait or screens under 800 px get a two-delimiter gap; taller landscape screens
            // get six.
            content.AddView(new UIBlankSpace(this, CurrentOrientation == Android.Content.Res.Orientation.Portrait || TotalHeightPX < 800 ? UIConstants.GroupDelimiterSizePX * 2 : UIConstants.GroupDelimiterSizePX * 6));
            content.AddView(_btnStart);
            // Each button gets half the work width minus the base indent, aligned to the left or
            // right edge of the row.
            if (pauseVisible)
            {
                var buttonWidth = WorkWidthPX / 2;
                var paramsLeft = new RelativeLayout.LayoutParams(buttonWidth - UIConstants.BaseLayoutHorizontalIndentPX, -2);
                paramsLeft.AddRule(LayoutRules.AlignParentLeft);
                var paramsRight = new RelativeLayout.LayoutParams(buttonWidth - UIConstants.BaseLayoutHorizontalIndentPX, -2);
                paramsRight.AddRule(LayoutRules.AlignParentRight);

                _layButtons = new UIRelativeLayout(this, -1);
                _layButtons.AddView(_btnPause, paramsLeft);
                // Pause and Continue share the left slot; SetupState shows only one of them at a
                // time.
                _layButtons.AddView(_btnContinue, paramsLeft);
                _layButtons.AddView(_btnStop, paramsRight);
                content.AddView(_layButtons);
            }
            else
                content.AddView(_btnStop);
            content.AddView(new UIBlankSpace(this, CurrentOrientation == Android.Content.Res.Orientation.Portrait || TotalHeightPX < 800 ? UIConstants.GroupDelimiterSizePX : UIConstants.GroupDelimiterSizePX * 5));

            _currentOrder = new UILinearLayout(this, -2, -1);

            _currentOrder.AddView(_orderView);
            content.AddView(_currentOrder);

            var scrollView = new UIScrollView(this, -1);
            scrollView.AddView(content);
            _view.AddView(scrollView);

            // Opens the commands screen from the order view, skipped while that screen is already
            // running so repeated taps open it once.
            _orderViewClick = (s, a) =>
            {
                if (ActivityCommandsTaximeter.Running)
                    return;
                StartActivityForResult(typeof(ActivityCommandsTaximeter), 0);
            };
            // Long click reuses the click delegate, so both gestures behave the same.
            _orderViewLongClick = (s, a) => _orderViewClick(s, a);

            _orderView.Click += _orderViewClick;
            _orderView.LongClick += _orderViewLongClick;

            // Each tap toggles truncation of the tariff text between end and start, so both ends
            // of a long name can be read.
            _nvTariffClick = (s, a) => _nvTariff.LabelValue.Ellipsize = _nvTariff.LabelValue.Ellipsize == Android.Text.TextUtils.TruncateAt.End ? Android.Text.TextUtils.TruncateAt.Start : Android.Text.TextUtils.TruncateAt.End;

            _nvTariff.Click += _nvTariffClick;

            // Fills values once the views exist; later updates come through the taximeter's
            // DataChangeEvent.
            SetupData();

            SetupView(_view, false);
        }

        /// <summary>
        /// Reached from setup and from DataChangeEvent, possibly on another thread; the order view
        /// is rebuilt only when orderChanged is true.
        /// </summary>
        void SetupData(bool orderChanged = false)
        {
            if (!IsActive)
                return;
            if (_view == null)
                return;
            // The checks are repeated inside the posted action, because the activity may stop or
            // the view may go away between posting and running.
            RunOnUiThread(() =>
            {
                if (!IsActive)
                    return;
                if (_view == null)
                    return;
                if (TaximeterCalculate.CurrentTariff is OrderCalculations.OrderTaximeterTariffAndRule tr)
                {
                    _nvTariff.LabelValueText = tr.Rule ?? tr.Name;
                    _nvTariffSelection.LabelValueText = Global.ResourceGetString(TaximeterCalculate.CurrentTariffSelectedManually ? Resource.String.TaximeterSelTariffMan : Resource.String.TaximeterSelTariffAuto);
                }
                else
                {
                    _nvTariff.LabelValueText = Dash;
                    _nvTariffSelection.LabelValueText = Dash;
                }
                if (TaximeterCalculate.CurrentCalculatedSegment is OrderCalculations.OrderTaximeterCalcSegment seg)
                {
                    // Money values are minor units divided by 100; see FormatMoney.
                    _lbPrice.Text = $"{FormatMoney(seg.TotalCostToCalc)} {ServiceSettings.I?.CurrencyCode}";
                    _lbPrice.Measure(0, 0);
                    // Measure(0, 0) measures with no width limit; if the price with the currency
                    // code is wider than the work width, the code is dropped.
                    if (_lbPrice.MeasuredWidth > WorkWidthPX)
                        _lbPrice.Text = $"{FormatMoney(seg.TotalCostToCalc)}";
                    _lbDistance.Text = $"{FormatDistance(seg.TotalDistance)}";

                    _nvTime.LabelValueText = FormatTime(TaximeterCalculate.TotalDuration);
                    _nvWait.LabelValueText = FormatTime(TaximeterCalculate.TotalDurationStandby);

                    // Supply payment comes from the first calculated segment, or from the last
                    // when the first is missing or has none.
                    var sp = TaximeterCalculate.FirstCalculatedSegment?.SupplyPayment ?? TaximeterCalculate.LastCalculatedSegment?.SupplyPayment;
                    // Driving distance is used when positive, else linear distance, else 0.
                    var distance = (sp?.DrivingDistance > 0 ? sp?.DrivingDistance : sp?.LinearDistance) ?? 0;
                    var cost = sp?.Cost ?? 0.0;
                    // Supply rows appear only for a nonzero cost, whatever the distance.
                    if (System.Math.Abs(cost) > 0.0)
                    {
                        _nvSupplyDistance.LabelValueText = FormatDistance(distance);
                        _nvSupplyDistance.Visibility = ViewStates.Visible;
                        _nvSupplyCost.LabelValueText = $"{FormatMoney(cost)} {ServiceSettings.I?.CurrencyCode}";
                        _nvSupplyCost.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _nvSupplyDistance.Visibility = ViewStates.Gone;
                        _nvSupplyCost.Visibility = ViewStates.Gone;
                    }

                    var lt = TaximeterCalculate.FirstCalculatedSegment?.Late;
                    var duration = lt?.Duration ?? 0;
                    var costLate = lt?.Cost ?? 0.0;
                    if (System.Math.Abs(costLate) > 0.0)
                    {
                        // The sign of the late duration picks the label: positive means late, zero
                        // or negative means earlier, for example -300 s with cost -5000 shows the
                        // earlier labels with 00:05:00 and 50.00.
                        _nvLate.LabelKeyValue = duration > 0.0 ? Resource.String.TaximeterLate : Resource.String.TaximeterEarlier;
                        _nvLate.LabelValueText = FormatTime(System.Math.Abs(duration));
                        _nvLate.Visibility = ViewStates.Visible;

                        _nvPenalty.LabelKeyValue = duration > 0.0 ? Resource.String.TaximeterCLate : Resource.String.TaximeterCEarlier;
                        _nvPenalty.LabelValueText = $"{FormatMoney(System.Math.Abs(costLate))} {ServiceSettings.I?.CurrencyCode}";
                        _nvPenalty.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _nvLate.Visibility = ViewStates.Gone;
                        _nvPenalty.Visibility = ViewStates.Gone;
                    }

                    // The discount row appears for a positive total or for any nonzero loyalty
                    // size or percent, even when the total shown is 0.00.
                    if ((seg.TotalDiscount > 0) || (seg.LoyalDiscountSize != 0) || (seg.LoyalDiscountPercent != 0))
                    {
                        _nvDiscount.LabelValueText = $"{FormatMoney(seg.TotalDiscount)} {ServiceSettings.I?.CurrencyCode}";
                        _nvDiscount.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _nvDiscount.Visibility = ViewStates.Gone;
                    }

                    if (seg.TotalLoyalBonuses > 0)
                    {
                        _nvBonusesToPay.LabelValueText = FormatMoney(seg.TotalLoyalBonuses);
                        _nvBonusesToPay.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _nvBonusesToPay.Visibility = ViewStates.Gone;
                    }

                    // The spacer before the time rows shows only when penalty, discount or bonuses
                    // are visible; the supply rows do not count.
                    _bsAdditionalCostData.Visibility =
                        ( _nvPenalty.Visibility == ViewStates.Visible || _nvDiscount.Visibility == ViewStates.Visible || _nvBonusesToPay.Visibility == ViewStates.Visible) ?
                        ViewStates.Visible : ViewStates.Gone;
                }
                else
                {
                    _lbPrice.Text = Dash;
                    _lbDistance.Text = Dash;
                    _nvTime.LabelValueText = Dash;
                    _nvWait.LabelValueText = Dash;

                    _nvPenalty.Visibility = ViewStates.Gone;
                    _nvDiscount.Visibility = ViewStates.Gone;
                    _nvBonusesToPay.Visibility = ViewStates.Gone;
                    _bsAdditionalCostData.Visibility = ViewStates.Gone;
                }

                // Unhooks and removes the old order view, then adds a newly built one with the
                // same delegates.
                if (orderChanged)
                {
                    if (_orderView is UIOrderDetailView ov)
                    {
                        ov.Click -= _orderViewClick;
                        ov.LongClick -= _orderViewLongClick;
                        _currentOrder.RemoveView(ov);
                    }
                    _orderView = OrderView;
                    _orderView.Click += _orderViewClick;
                    _orderView.LongClick += _orderViewLongClick;
                    _currentOrder.AddView(_orderView);
                }
                // Button state and the GPS row are refreshed on every data change, and location
                // services are checked again.
                SetupState();
                var loc = Global.I?.Location?.Status;
                SetupGPSState(loc ?? 0);
                Global.I?.Location?.CheckLocationServices();

            });
        }

        /// <summary>
        /// Maps the taximeter state to buttons; when only Stop was built (_layButtons null), Stop
        /// alone is toggled.
        /// </summary>
        void SetupState()
        {
            switch (TaximeterCalculate.State)
            {
                case TaximeterState.NotRunning:
                    _btnStart.Visible = true;
                    // Before start only Start shows; CannotRunning and Finished hide every action
                    // button.
                    if (_layButtons != null)
                        _layButtons.Visible = false;
                    else
                        _btnStop.Visible = false;
                    break;
                case TaximeterState.CannotRunning:
                case TaximeterState.Finished:
                    _btnStart.Visible = false;
                    if (_layButtons != null)
                        _layButtons.Visible = false;
                    else
                        _btnStop.Visible = false;
                    break;
                case TaximeterState.Running:
                    _btnStart.Visible = false;
                    if (_layButtons != null)
                    {
                        var pr = _taximeter?.TariffParameters;
                        _layButtons.Visible = true;
                        _btnPause.Visible = true;
                        // Pause is shown while running but enabled only when the current tariff
                        // parameters allow it; missing parameters disable it.
                        _btnPause.Enabled = pr?.PauseAllowed ?? false;
                        _btnContinue.Visible = false;
                    }
                    else
                        _btnStop.Visible = true;
                    break;
                case TaximeterState.Paused:
                    _btnStart.Visible = false;
                    if (_layButtons != null)
                    {
                        _layButtons.Visible = true;
                        _btnPause.Visible = false;
                        _btnPause.Enabled = false;
                        _btnContinue.Visible = true;
                    }
                    else
                        _btnStop.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Shows how long no usable position has been available; it may be called from location
        /// events off the UI thread.
        /// </summary>
        void SetupGPSState(GPSStatus status)
        {
            if (!IsActive)
                return;
            if (_nvNoGPS == null)
                return;
            RunOnUiThread(() =>
            {
                if (!IsActive)
                    return;
                if (_nvNoGPS == null)
                    return;
                // The reference time is the latest of the last fix, the last known fix, or,
                // without one, the time acquisition started.
                var lcnt = Global.I?.Location?.LastLocationAcquisition ?? System.DateTime.MinValue;
                var llt = Global.I?.Location?.LastKnownLocationAcquisition ?? Global.I?.Location?.LocationAcquisitionStartTime ?? System.DateTime.MinValue;
                // Compares ticks so the newer of the two moments wins; DateTime.MinValue stands in
                // for a missing time.
                lcnt = new System.DateTime(System.Math.Max(lcnt.Ticks, llt.Ticks));
                // The row shows when no current location is available, or when the status is not
                // On and the last fix is at least 30 s old.
                if (!(Global.I?.Location?.CurrentLocationAvailable ?? false) || ((status != GPSStatus.On) && ((System.DateTime.Now - lcnt).TotalSeconds >= 30)))
                {
                    // The shown time never starts before the shift or session start: last fix 45 s
                    // ago, shift started 20 s ago gives 00:00:20.
                    var strt = SessionData.I?.Shift?.STARTDT ?? SessionData.I?.StartTime ?? System.DateTime.MinValue;
                    lcnt = new System.DateTime(System.Math.Max(lcnt.Ticks, strt.Ticks));
                    _nvNoGPS.LabelValueText = OrderHelpers.FormatTime((int)(System.DateTime.Now - lcnt).TotalSeconds);
                    _nvNoGPS.Visibility = ViewStates.Visible;
                }
                else
                    _nvNoGPS.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// A blank tariff name becomes the dash; a manual choice shows one of two fixed messages,
        /// depending on whether the taximeter is still not running.
        /// </summary>
        static void TariffSelection(bool manually, OrderCalculations.TariffAndRule id, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = Dash;
            if (manually)
            {
                Global.I?.SetStatusAndShowMessage(TaximeterCalculate.State == TaximeterState.NotRunning ? Resource.String.TaximeterTariffSelectedManually : Resource.String.TaximeterTariffSelectedManuallyCanNotRecalc, false);
            }
            else
            {
                Global.I?.SetStatusAndShowMessage(MessageBuilder.TaximeterTariffSelectedAutomaticallyString(name));
            }
        }

        #endregion

        /// <summary>
        /// Back closes the activity and is still passed to the base handler; the _finishing flag
        /// stops a second real finish.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
                Finish();
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Only acts from NotRunning, so a repeated tap or the delayed start from OnResume cannot
        /// restart a running meter.
        /// </summary>
        void StartTaximeter()
        {
            if (TaximeterCalculate.State != TaximeterState.NotRunning)
                return;
            List<OrderCalculations.TariffAndRule> availableTariffIds = TaximeterCalculate.AvailableTariffIds;
            // With exactly one available tariff and a current tariff already set, the meter starts
            // without choosing.
            if ((availableTariffIds?.Count == 1) && (TaximeterCalculate.CurrentTariff != null))
            {
                _taximeter.Start();
                return;
            }
            // Collects the keys of all tariffs that TariffSelectable accepts; none gives a warning
            // and no start.
            var trs = TaximeterCalculate.Parameters?.Tariffs?.Where(x => TaximeterCalculate.TariffSelectable(x.Value.Parameters)).Select(x => x.Key).ToList();
            if ((trs == null) || trs.Count <= 0)
            {
                Global.I?.ShowMessageDialog(Resource.String.TaximeterWarningTariff);
                return;
            }
            // Keeps selectable tariffs that are also available; a null available list leaves none.
            var l = trs.Where(x => availableTariffIds?.Any(y => y == x) ?? false).ToList();
            // One match starts with that tariff directly; zero or several open the selection
            // dialog.
            if (l.Count == 1)
            {
                _taximeter.Start(l.First());
                return;
            }
            // The driver's pick is a manual choice made before the start; null starts with the
            // automatic choice.
            SelectTariffDialog.Show(this, l, tariffId =>
            {
                _taximeter.TariffId = tariffId;
                _taximeter.Start();
            });
        }

        /// <summary>
        /// Stopping is refused while the vehicle is in motion, unless location emulation is on.
        /// </summary>
        internal void StopTaximeter()
        {
            // Missing location data counts as not moving.
            if (Global.I?.Location?.IsInMotion ?? false)
            {
                if (!(Global.I?.Location?.EmulationEnabled??false))
                {
                    Global.I?.SetStatusAndShowMessage(MessageBuilder.StopFirstString(), true);
                    return;
                }
            }

            var segment = TaximeterCalculate.FirstCalculatedSegment;
            if (segment != null)
            {
                // Trips under 120 s since the first segment started go to the short-stop dialog;
                // longer ones ask for a yes/no confirmation; with no segment the meter stops at
                // once.
                if ((System.DateTime.Now - segment.StartTime).TotalSeconds < 120)
                    new ShortStopDialog(this, _taximeter).ShowAtLocation(_view);
                else
                    UIDialogYesNo.Show(Resource.String.TaximeterConfirmStop, (s1, a1) => _taximeter.Stop(false));
            }
            else
                _taximeter.Stop(false);
        }

        /// <summary>
        /// Meters to kilometers with one decimal and invariant culture: 1260 gives 1.3 followed by
        /// the kilometers string.
        /// </summary>
        static string FormatDistance(int meters)
        {
            return $"{System.Math.Round(meters / 1000.0, 1).ToString("0.0", CultureInfo.InvariantCulture)} {GlobalResources.I?.StringKilometers}";
        }

        /// <summary>
        /// Hours include whole days, so 90061 s gives 25:01:01 instead of wrapping at 24.
        /// </summary>
        static string FormatTime(int seconds)
        {
           return string.Format("{0:00}:{1:00}:{2:00}", TimeSpan.FromSeconds(seconds).Days * 24 + TimeSpan.FromSeconds(seconds).Hours, 
                TimeSpan.FromSeconds(seconds).Minutes, TimeSpan.FromSeconds(seconds).Seconds);
        }

        /// <summary>
        /// Minor units to major units, rounded to two places: 12345 gives 123.45 with the fallback
        /// format.
        /// </summary>
        static string FormatMoney(double kop)
        {
            return System.Math.Round(kop / 100.0, 2).ToString(ServiceSettings.I?.PaymentFormat ?? "0.00", CultureInfo.InvariantCulture);
        }
    }
}
