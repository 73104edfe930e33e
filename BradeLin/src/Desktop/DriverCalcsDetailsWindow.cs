/*
 * Shows a full-screen popup with the details of one driver-balance operation, and allows at most
 * one such window at a time. The window is tracked in a static, lock-guarded instance. Show builds
 * it from the operation. For order and shift operations it also sends a request and shows a
 * loading text. Penalty and other operations are filled in at once from the operation's own
 * fields. A reply passed to OnDetailsData is checked against the stored order id and then posted
 * to the UI thread, where OnData rebuilds the data area. Dismiss clears the static state so the
 * next Show can open a fresh window.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using NorviVik;

namespace BradeLin.Desktop
{
    /// <summary>
    /// Окно с детальным расчетом по выбранному событию из расчетов с водителем
    /// </summary>
    internal sealed class DriverCalcsDetailsWindow : UIPopupWindow
    {
        /// <summary>
        /// Constructor used by the Android runtime to wrap an existing Java object; it sets none of
        /// the readonly fields, which is why Dismiss checks the views for null before
        /// unsubscribing.
        /// </summary>
        public DriverCalcsDetailsWindow(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) :
            base(javaReference, transfer)
        {
            
        }
        
        /// <summary>
        /// Конструктор 
        /// </summary>
        /// <param name="operation">Информация для отображения</param>
        private DriverCalcsDetailsWindow(UIActivity context, DataDriverCalc operation)
            : base(context)
        {
            // Registers this object as the single instance while it is still being built, so
            // IsActive is already true before Show assigns the same reference again.
            lock (_instanceLocker)
                _instance = this;
            
            _operation = operation;
            
            _context = context;

            Width = LinearLayout.LayoutParams.MatchParent;
            Height = LinearLayout.LayoutParams.MatchParent;
            
            SetBackgroundDrawable(UIStyle.WindowMask);

            // The outer layout fills the whole screen over the mask background, so a tap anywhere
            // outside the card dismisses the window.
            _screenView = new UILinearLayout(context, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };
            _screenView.SetGravity(GravityFlags.Center);
            _screenViewClickEventHandler = (s, a) => Dismiss();
            _screenView.Click += _screenViewClickEventHandler;

            int margin = UIConstants.BaseLayoutHorizontalIndentPX;

            // The inner card also dismisses on click, so a tap inside the details closes the
            // window too.
            _contentView = new UILinearLayout(context, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent) { Background = new UIRoundedCorners(UIRoundedCorners.Corners.all) };
            _contentView.SetGravity(GravityFlags.Center);
            _contentViewClickEventHandler = (s, a) => Dismiss();
            _contentView.Click += _contentViewClickEventHandler;

            // The title text is picked from the operation source through the list item's resource
            // mapping, so it matches the row the user tapped.
            var titleTv = new UITextView(context, DriverCalcsListItem.OperationSourceResource(operation.OperSource), false)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Gravity = GravityFlags.Center
            };
            titleTv.SetPadding(margin, margin, margin, margin);
            _contentView.AddView(titleTv);

            // The loading text stays visible until OnData hides it or ShowServerError replaces it
            // with an error.
            _messageTextView = new UITextView(context, Resource.String.State_Loading, false) { Gravity = GravityFlags.Center };

            _dataContainer = new UILinearLayout(context, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
            _dataContainer.AddView(_messageTextView);
            _dataContainer.SetPadding(margin, margin, margin, margin);

            // Stays null for penalty and any other source; those cases fill the data area here,
            // and no server request is sent.
            object request = null;

            switch (operation.OperSource)
            {
                case DriverCalculationSource.Order:
                case DriverCalculationSource.OrderNotConfirmed:
                    // The order request asks for archived data in the current platform language,
                    // keyed by the operation's order id.
                    var orderReq = new DataOrderInfoAcquisition {Archived = true, Lang = NorviVik.Platform.Language, OrderId = operation.OrderId};
                    request = orderReq;
                    break;
                case DriverCalculationSource.DriverShift:
                case DriverCalculationSource.DriverShiftNotConfirmed:
                    var shiftReq = new DataDriverShiftInfoAcquisition{DriverShiftId = operation.DriverShiftId, Lang = NorviVik.Platform.Language};
                    request = shiftReq;
                    break;
                case DriverCalculationSource.Penalty:
                    // Penalty rows come straight from the operation, so the loading text is hidden
                    // at once.
                    _messageTextView.Visibility = ViewStates.Gone;
                    if (_operation.OperDateTime != null)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OperDateTime, _operation.OperDateTime.Value.ToString("dd.MM.yyyy HH:mm"), _context));
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAddition, FormatMoney((int)_operation.BalanceAddition), _context));
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAfter, FormatMoney((int)_operation.BalanceAfter), _context));
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_PenaltyName, _operation.PenaltyName, _context));
                    break;
                default:
                    _messageTextView.Visibility = ViewStates.Gone;
                    if (_operation.OperDateTime != null)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OperDateTime, _operation.OperDateTime.Value.ToString("dd.MM.yyyy HH:mm"), _context));
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAddition, FormatMoney((int)_operation.BalanceAddition), _context));
                    // Amount and fee rows are added only when non-zero; for example, a fee of 0
                    // leaves just the total addition and the balance-after rows.
                    if (_operation.BalanceAdditionAmount != 0)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAdditionAmount, FormatMoney((int)_operation.BalanceAdditionAmount), _context));
                    if (_operation.BalanceAdditionFee != 0)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAdditionFee, FormatMoney((int)_operation.BalanceAdditionFee), _context));
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAfter, FormatMoney((int)_operation.BalanceAfter), _context));
                    break;
            }

            // Description and indices are added below the source-specific rows; OnData adds them
            // again because it clears the container first.
            if (!string.IsNullOrWhiteSpace(operation.Description))
                _dataContainer.AddView(new UITextView(context, operation.Description, false));

            // A null Indices array counts as length 0, so no delimiter or rows are added.
            if ((operation.Indices?.Length ?? 0) > 0)
            {
                _dataContainer.AddView(new UIHorizontalDelimiter(context));
                foreach (var i in operation.Indices)
                    _dataContainer.AddView(new UICalcIndiceRow(i, context));
            }

            _contentView.AddView(new UIHorizontalDelimiter(context));

            _contentView.AddView(_dataContainer);

            // The card sits in a scroll view so a long list of index rows stays reachable on small
            // screens.
            var scrollView = new UIScrollView(context, LinearLayout.LayoutParams.MatchParent);
            scrollView.AddView(_contentView);

            _screenView.AddView(scrollView);

            ContentView = _screenView;

            Focusable = true;

            // The request goes out only after the layout is complete, so a reply always has a
            // window to fill; if Global.I is null nothing is sent and the loading text remains.
            if (request != null)
                Global.I?.ClientSendMessage(request, MessageClasses.Undefined);
        }

        private static readonly object _instanceLocker = new object();

        /// <summary>
        /// Экземпляр окна
        /// </summary>
        private static DriverCalcsDetailsWindow _instance;

        /// <summary>
        /// True from the moment the constructor registers the window until Dismiss clears it.
        /// </summary>
        public static bool IsActive => _instance != null;

        /// <summary>
        /// Ids of the operation being shown, copied in Show; replies carrying another order id are
        /// ignored. Dismiss resets both to 0.
        /// </summary>
        private static int _runningOrderId;
        private static int _runningDriverShiftId;

        private readonly UILinearLayout _screenView;
        private readonly EventHandler _screenViewClickEventHandler;
        private readonly UILinearLayout _contentView;
        private readonly EventHandler _contentViewClickEventHandler;
        private readonly UILinearLayout _dataContainer;
        private readonly UITextView _messageTextView;
        
        private readonly DataDriverCalc _operation;
        
        /// <summary>
        /// Acts as a toggle: when a window is already open, the call dismisses it and opens
        /// nothing, so a second call on any operation closes the current popup.
        /// </summary>
        public static void Show(UIActivity context, DataDriverCalc operation)
        {
            lock(_instanceLocker) 
            { 
                if (_instance == null) 
                {
                    _runningOrderId = operation.OrderId;
                    _runningDriverShiftId = operation.DriverShiftId;

                    // No window is created when the activity has no container to anchor it.
                    if (context.Container != null)
                    {
                        _instance = new DriverCalcsDetailsWindow(context, operation);
                        _instance.ShowAtLocation(context.Container);
                    }
                } 
                else
                    _instance.Dismiss();
            }
        }
        
        /// <summary>
        /// The first null check skips the lock in the common case. The second check under the lock
        /// guards against a dismiss that happens in between. Dismiss is then posted to the UI
        /// thread.
        /// </summary>
        public static void Close()
        {
            if (_instance == null)
                return;
            
            lock(_instanceLocker) 
            {
                 if (_instance != null)
                     Global.RunOnUiThread(_instance.Dismiss);
            }
        }

        /// <summary>
        /// Returns true when the reply is accepted for the open window, which includes a null reply
        /// that becomes a server error. It returns false when no window is open or an order reply
        /// has a different order id. Shift replies pass here and are matched by id inside OnData.
        /// </summary>
        public static bool OnDetailsData(object queryData)
        {
            if (_instance == null)
                return false;
            
            lock(_instanceLocker) 
            {
                if (_instance == null)
                    return false;

                if (queryData is DataOrderInfoAcquisitionResult orderResponse && orderResponse.OrderId != _runningOrderId)
                    return false;
                
                // The UI work runs later on the UI thread; by then the window may already be
                // dismissed, so _instance is null-checked again.
                Global.RunOnUiThread(() =>
                {
                    if (queryData != null)
                        _instance?.OnData(queryData);
                    else
                        _instance?.ShowServerError();
                });

                return true;
            }
        }

        /// <summary>
        /// Handles only order and shift replies; any other source or mismatched reply type returns
        /// without touching the views. An accepted reply replaces everything in the data area,
        /// including the loading text view.
        /// </summary>
        private void OnData(object data) 
        {
            switch (_operation.OperSource)
            {
                case DriverCalculationSource.Order:
                case DriverCalculationSource.OrderNotConfirmed:
                    
                    // Rechecks the type and id on the UI thread, so a reply for an earlier order
                    // cannot overwrite the current one.
                    if (!(data is DataOrderInfoAcquisitionResult orderResponse) || orderResponse.OrderId != _runningOrderId)
                        return;
                    
                    if (_dataContainer.ChildCount > 0)
                        _dataContainer.RemoveAllViews();

                    _messageTextView.Visibility = ViewStates.Gone;

                    var addressString = OrderListViewItem.GetFullAddressString(orderResponse.From, orderResponse, true);

                    if (_operation.OperDateTime != null)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OperDateTime,
                            _operation.OperDateTime.Value.ToString("dd.MM.yyyy HH:mm"), _context));

                    // The destination label has an empty value and works as a heading for the
                    // route view added right after it.
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.Field_Destination, "", _context));
                    _dataContainer.AddView(new UIOrderRoute(orderResponse, _context));

                    // Route length is shown only when the service setting allows it; a missing
                    // settings object counts as false.
                    if (ServiceSettings.I?.OfferCalculatedDistanceToDriver ?? false)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OrderRouteLength, FormatDistance(orderResponse.FactDistance), _context));

                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OrderDuration, FormatTime(orderResponse.FactDuration), _context));
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OrderPayment, FormatPayment(orderResponse.FactPayment), _context));
                    // The agent fee row is formatted without the currency code and skipped when it
                    // is zero.
                    if (orderResponse.AgentFeeFactAmount != 0)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OrderAgentFeeFactAmount, FormatPayment(orderResponse.AgentFeeFactAmount, false), _context));
                    if (orderResponse.FactCompleted != null)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OrderFactCompleted, orderResponse.FactCompleted.Value.ToString("dd.MM.yyyy HH:mm"), _context));
                    // Balance rows come from the operation, not from the reply, so they match the
                    // list the user came from.
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_OrderStatus, orderResponse.StatusText(), _context));
                    
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAddition, FormatMoney((int)_operation.BalanceAddition), _context));
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAfter, FormatMoney((int)_operation.BalanceAfter), _context));

                    break;
                
                case DriverCalculationSource.DriverShift:
                case DriverCalculationSource.DriverShiftNotConfirmed:
                    
                    if (!(data is DataDriverShiftInfoAcquisitionResult shiftResponse) || shiftResponse.DriverShiftId != _runningDriverShiftId)
                        return;
                    
                    if (_dataContainer.ChildCount > 0)
                        _dataContainer.RemoveAllViews();

                    _messageTextView.Visibility = ViewStates.Gone;

                    if (shiftResponse.StartDt != null)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_ShiftStartDt, shiftResponse.StartDt.Value.ToString("dd.MM.yyyy HH:mm"), _context));

                    if (shiftResponse.EndDt != null)
                        _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_ShiftEndDt, shiftResponse.EndDt.Value.ToString("dd.MM.yyyy HH:mm"), _context));

                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAddition, FormatMoney((int)_operation.BalanceAddition), _context));
                    _dataContainer.AddView(new UIDetailsNameValue(Resource.String.CalcsDetails_BalanceAfter, FormatMoney((int)_operation.BalanceAfter), _context));

                    break;
            }

            // Re-adds the description and index rows that RemoveAllViews cleared, keeping the same
            // layout as the constructor.
            if (!string.IsNullOrWhiteSpace(_operation.Description))
                _dataContainer.AddView(new UITextView(_context, _operation.Description, false));
            
            if ((_operation.Indices?.Length ?? 0) > 0)
            {
                _dataContainer.AddView(new UIHorizontalDelimiter(_context));
                foreach (var i in _operation.Indices)
                    _dataContainer.AddView(new UICalcIndiceRow(i, _context));
            }
        }

        /// <summary>
        /// Reuses the loading text view to show the server error instead of the loading text.
        /// </summary>
        private void ShowServerError()
        {
            _messageTextView.Visibility = ViewStates.Visible;
            _messageTextView.SetText(Resource.String.Error_ServerError);
        }
        
        /// <summary>
        /// The first null check is a fast path without the lock. Clearing _instance first under the
        /// lock makes any repeated call return early. Click handlers are removed and the running
        /// ids reset before the base popup is closed.
        /// </summary>
        public override void Dismiss()
        {
            if (_instance == null) 
                return;

            lock (_instanceLocker) 
            {
                if (_instance == null) 
                    return;
                _instance = null;
                
                
                if (_screenView != null)
                    _screenView.Click -= _screenViewClickEventHandler;
                
                if( _contentView != null )
                    _contentView.Click -= _contentViewClickEventHandler;

                _runningOrderId = 0;
                _runningDriverShiftId = 0;
                    
                base.Dismiss();
            }
        }
        
        
        /// <summary>
        /// Converts meters to kilometers with one decimal, for example 12345 becomes 12.3 followed
        /// by the localized kilometer word.
        /// </summary>
        private static string FormatDistance(int meters)
        {
            double km = Math.Round(meters / 1000.0, 1);
            return km.ToString("0.0", CultureInfo.InvariantCulture) + " " + GlobalResources.I?.StringKilometers;
        }

        /// <summary>
        /// Converts seconds to whole minutes; Math.Round rounds a midpoint to the even value by
        /// default, so 150 seconds (2.5) gives "2" and 90 seconds (1.5) gives "2".
        /// </summary>
        private static string FormatTime(int seconds)
        {
            double km = Math.Round(seconds / 60.0, 0);
            return km.ToString("0", CultureInfo.InvariantCulture) + " " + GlobalResources.I?.StringMinutes;
        }

        /// <summary>
        /// Amounts are in hundredths; 12345 becomes "123.45" plus the currency code, and -500
        /// becomes "-5.00". The invariant culture always gives a dot as separator.
        /// </summary>
        private static string FormatMoney(int kop)
        {
            return Math.Round(kop / 100.0, 2).ToString("0.00", CultureInfo.InvariantCulture) + " " + ServiceSettings.I?.CurrencyCode;
        }

        /// <summary>
        /// Uses the service payment format when settings exist, else "0.00". With addCurrency
        /// false, null is appended, which adds nothing, so no currency code or trailing space
        /// appears.
        /// </summary>
        private static string FormatPayment(int kop, bool addCurrency = true)
        {
            double rub = Math.Round(kop / 100.0, 2);
            return rub.ToString(ServiceSettings.I?.PaymentFormat ?? "0.00", CultureInfo.InvariantCulture) + (addCurrency ? " " + ServiceSettings.I?.CurrencyCode : null);
        }

        /// <summary>
        /// Same hundredths conversion as FormatMoney but with no currency, for index rows.
        /// </summary>
        private static string FormatIndice(int kop)
        {
            return Math.Round(kop / 100.0, 2).ToString("0.00", CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// One index row: a name/value line with the formatted pay sum, followed by the note only
        /// when the note has visible text.
        /// </summary>
        private sealed class UICalcIndiceRow : UILinearLayout
        {
            public UICalcIndiceRow(DataDriverCalcIndice data, Context context) : base(context, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent)
            {
                AddView(new UIDetailsNameValue(data.Name, FormatIndice((int)data.PaySum), context));
                if (!string.IsNullOrWhiteSpace(data.Note))
                    AddView(new UITextView(context, data.Note, false));
            }
        }
    }
}
