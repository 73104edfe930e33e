/*
 * Builds and refills one row of a driver's order list, showing the start time, price, distances,
 * car class, client counts, provisions and the from/to addresses of an order. The private
 * constructor lays out the view tree once, in a layout that depends on orientation and screen
 * width. The static Create method either reuses a recycled row or builds a new one, then writes
 * one order's data into it. The click handlers are made once and look the order up by OrderId when
 * they fire, so a reused row always acts on the order it currently shows. Window attach and detach
 * subscribe and unsubscribe those handlers and the style listener.
 */
using System.Linq;
using System.Globalization;
using System.Text;
using Android.Widget;
using Android.Views;
using Android.Util;
using Orientation = Android.Widget.Orientation;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using BradeLin.UI;
using BradeLin.Common;
using WelviRex.Xchg;
using WelviRex.App.Enums;
using BradeLin.Common.Registers;
using System;
namespace BradeLin.Desktop
{
    public sealed class OrderListViewItem : BaseListViewLinearLayout, UIStyle.IStylized
    {
        /// <summary>
        /// Opens the selection confirm dialog for the order this row shows; it is created in the
        /// constructor and only subscribed while the row is attached.
        /// </summary>
        private readonly EventHandler _clickEventHandler;
        private readonly UIImageView _icoCallClient;
        private readonly UIImageView _icoClose;
        /// <summary>
        /// Removes the shown order from the session list and raises a data-change notification; it
        /// is subscribed in OnAttachedToWindow.
        /// </summary>
        private readonly EventHandler _icoCloseClickEventHandler;
        private readonly ProvisionIcon _icoProvision1;
        private readonly ProvisionIcon _icoProvision2;
        private readonly ProvisionIcon _icoProvision3;
        private readonly UILinearLayout _leftTableCell;
        private readonly UILinearLayout _rightTableCell;
        private readonly UITextViewHidebound _txtAddress;
        private readonly UITextViewHidebound _txtCalculatedDistance;
        private readonly UITextViewHidebound _txtCarClass;
        private readonly UITextViewHidebound _txtClientInfo;
        private readonly UITextViewHidebound _txtDistance;
        private readonly UITextViewHidebound _txtPrice;
        private readonly UITextViewHidebound _txtProvision1;
        private readonly UITextViewHidebound _txtProvision2;
        private readonly UITextViewHidebound _txtProvision3;
        private readonly UITextViewHidebound _txtTimeGo;
        private readonly UITextViewHidebound _txtXchgNote;
        /// <summary>
        /// Chooses whether distance, calculated distance, car class and client info sit on their
        /// own line (true) or follow the price on the price line (false); Create also reads it to
        /// decide whether the price text ends in " / ".
        /// </summary>
        private readonly bool _useLayDistance;
        /// <summary>
        /// Guards against subscribing the handlers twice and lets ApplyStyle skip rows that are not
        /// in a window.
        /// </summary>
        private bool _attached;
        /// <summary>
        /// Relation values copied from the order in Create and read by ApplyStyle to colour the
        /// address text.
        /// </summary>
        private DriverClientRelations? _clientDriverRelation;
        private DriverClientRelations? _driverClientRelation;

        private OrderListViewItem(UIActivity context)
            : base(context, -1)
        {
            // True unless string provisions are turned on and the total width is below 800 px;
            // when true the provision views sit in the price line and are right-aligned, otherwise
            // they get a line of their own.
            var useLayProvisions = Global.I?.UserData?.UseStringProvisions != true || UIActivity.TotalWidthPX >= 800;
            // True when provisions share the price line, when the total width is below 1600 px, or
            // in landscape.
            _useLayDistance = useLayProvisions || UIActivity.TotalWidthPX < 1600 || context.CurrentOrientation == Android.Content.Res.Orientation.Landscape;

            // The table holds one row: in portrait only the left cell, which stacks every line; in
            // landscape the left cell, a vertical line and the right cell.
            var tableLayout = new UITableLayout(context, ViewGroup.LayoutParams.MatchParent);
            tableLayout.SetPadding(0, 10, 0, 10);

            var tableRow = new TableRow(context);

            // Must be assigned before the first AddView call, because the overridden AddView puts
            // children into this cell.
            _leftTableCell = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

            var layoutPrice = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            {
                Orientation = Orientation.Horizontal
            };
            // A relative layout that pins the note and address block to the bottom left and the
            // remove icon to the bottom right.
            var layoutClose = new UIRelativeLayout(context, ViewGroup.LayoutParams.MatchParent);
            var layoutClosePrice = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            {
                Orientation = Orientation.Horizontal
            };
            // Right gravity applies only when the provisions share the price line, so they line up
            // at the end of that line.
            if (useLayProvisions)
                layoutClosePrice.SetGravity(GravityFlags.Right);
            var layoutProvision = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            // Uses two rules, so the sentinel default in LayoutView does not apply here.
            LayoutView(layoutProvision, LayoutRules.AlignParentLeft, LayoutRules.AlignParentBottom);
            var layoutIcoClose = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            LayoutView(layoutIcoClose, LayoutRules.AlignParentRight, LayoutRules.AlignParentBottom);

            // Provision icons and texts start hidden; ClearProvisions and Create show only the
            // ones an order fills.
            _icoProvision1 = new ProvisionIcon(context, ViewGroup.LayoutParams.MatchParent) {Visibility = ViewStates.Gone};
            _icoProvision2 = new ProvisionIcon(context, ViewGroup.LayoutParams.MatchParent) {Visibility = ViewStates.Gone};
            _icoProvision3 = new ProvisionIcon(context, ViewGroup.LayoutParams.MatchParent) {Visibility = ViewStates.Gone};
            _icoClose = new UIImageView(context, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, false, false, new LinearLayout.LayoutParams(UIConstants.OrderRemoveIconSizePX, UIConstants.OrderRemoveIconSizePX));
            _icoClose.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, 0, 0);
            _icoClose.SetImageResource(Resource.Drawable.Remove);
            _icoCloseClickEventHandler = (s, a) =>
            {
                // The order is looked up again by OrderId under the list's SyncRoot lock, so
                // another thread's changes to the list do not overlap the search.
                var orderList = SessionData.I?.Orders;
                DataOrder dbOrder = null;

                if (orderList?.SyncRoot != null)
                    lock (orderList.SyncRoot) dbOrder = orderList.FirstOrDefault(order => order.OrderId == OrderId);

                // Nothing happens if the order has already left the list.
                if (dbOrder == null) return;

                SessionData.I?.Orders?.Remove(dbOrder, true);
                SessionData.I?.RaiseOnDataChanged();
            };

            _txtTimeGo = new UITextViewHidebound(context);
            _txtTimeGo.SetPadding(0, 0, UIConstants.BaseLayoutHorizontalIndentPX*2, 0);
            _txtPrice = new UITextViewHidebound(context);
            _txtPrice.SetTypeface(null, TypefaceStyle.Bold);
            _txtDistance = new UITextViewHidebound(context);
            _txtCalculatedDistance = new UITextViewHidebound(context);
            _txtCarClass = new UITextViewHidebound(context);
            _txtCarClass.SetTypeface(null, TypefaceStyle.Bold);
            _txtClientInfo = new UITextViewHidebound(context);
            _txtClientInfo.SetTypeface(null, TypefaceStyle.Bold);
            _txtXchgNote = new UITextViewHidebound(context);
            _txtXchgNote.SetTypeface(null, TypefaceStyle.Bold);
            _txtAddress = new UITextViewHidebound(context, true);
            _txtProvision1 = new UITextViewHidebound(context) { Visibility = ViewStates.Gone };
            _txtProvision1.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX/2, 0, 0, 0);
            _txtProvision2 = new UITextViewHidebound(context) { Visibility = ViewStates.Gone };
            _txtProvision2.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX/2, 0, 0, 0);
            _txtProvision3 = new UITextViewHidebound(context) { Visibility = ViewStates.Gone };
            // The third provision text gets no left indent when provisions have a line of their
            // own, because it is then the first view on that line.
            _txtProvision3.SetPadding(useLayProvisions ? UIConstants.BaseLayoutHorizontalIndentPX/2 : 0, 0, 0, 0);

            // Only one set goes into the layout, texts or icons. They are added in the order 3, 2,
            // 1, so provision 1 is the rightmost.
            if (Global.I?.UserData?.UseStringProvisions == true)
            {
                layoutClosePrice.AddView(_txtProvision3);
                layoutClosePrice.AddView(_txtProvision2);
                layoutClosePrice.AddView(_txtProvision1);
            }
            else
            {
                layoutClosePrice.AddView(_icoProvision3);
                layoutClosePrice.AddView(_icoProvision2);
                layoutClosePrice.AddView(_icoProvision1);
            }
            layoutIcoClose.AddView(_icoClose);
            // Measuring with unspecified specs gives the price text's natural height, which sets
            // the size of the square call icon so it matches one text line.
            _txtPrice.Measure(0, 0);
            _icoCallClient = new UIImageView(context, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, false, false, new LinearLayout.LayoutParams(_txtPrice.MeasuredHeight, _txtPrice.MeasuredHeight));
            _icoCallClient.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX/2, 0, 0, 0);
            _icoCallClient.SetImageResource(Resource.Drawable.iconCallSmall);
            layoutPrice.AddView(_icoCallClient);
            layoutPrice.AddView(_txtTimeGo);
            layoutPrice.AddView(_txtPrice);
            // In the narrow layout the distance and client details follow the price on the same
            // line.
            if (!_useLayDistance)
            {
                layoutPrice.AddView(_txtDistance);
                layoutPrice.AddView(_txtCalculatedDistance);
                layoutPrice.AddView(_txtCarClass);
                layoutPrice.AddView(_txtClientInfo);
            }
            layoutProvision.AddView(_txtXchgNote);
            layoutProvision.AddView(_txtAddress);
            var delimiter = new UIHorizontalDelimiter(context, 1);
            delimiter.SetPadding(0, UIConstants.OrderListBottomIndentPX, 0, 0);

            // The price line is measured here so its natural width can size the landscape left
            // cell.
            layoutPrice.Measure(0, 0);
            if (context.CurrentOrientation == Android.Content.Res.Orientation.Portrait)
            {
                _leftTableCell.LayoutParameters = new TableRow.LayoutParams(UIActivity.WorkWidthPX, ViewGroup.LayoutParams.WrapContent);
            }
            else
            {
                // The left cell takes a quarter of the work width or the price line's width,
                // whichever is larger. With WorkWidthPX 1000 and a measured width of 300, left is
                // 300 and right is 700; with a measured width of 200, left is 250 and right is
                // 750.
                var width = layoutPrice.MeasuredWidth > (int)(UIActivity.WorkWidthPX*0.25) ? layoutPrice.MeasuredWidth : (int)(UIActivity.WorkWidthPX*0.25);
                _leftTableCell.LayoutParameters = new TableRow.LayoutParams(width, ViewGroup.LayoutParams.WrapContent);
                // The right cell exists only in landscape; every later use of it sits behind a
                // landscape check.
                _rightTableCell = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) {LayoutParameters = new TableRow.LayoutParams(UIActivity.WorkWidthPX - width, ViewGroup.LayoutParams.WrapContent)};
                _rightTableCell.SetPadding(20,0,20,0);
            }

            if (useLayProvisions)
                layoutPrice.AddView(layoutClosePrice);
            else AddView(layoutClosePrice);

            layoutClose.AddView(layoutProvision);
            layoutClose.AddView(layoutIcoClose);

            AddView(layoutPrice);
            
            if (_useLayDistance)
            {
                var layoutDistance = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) { Orientation = Orientation.Horizontal };
                layoutDistance.AddView(_txtDistance);
                layoutDistance.AddView(_txtCalculatedDistance);
                layoutDistance.AddView(_txtCarClass);
                layoutDistance.AddView(_txtClientInfo);
                // In portrait the details line stacks in the left cell below the price; in
                // landscape it heads the right cell.
                if (context.CurrentOrientation == Android.Content.Res.Orientation.Portrait)
                    AddView(layoutDistance);
                else _rightTableCell.AddView(layoutDistance);
            }
            if (context.CurrentOrientation == Android.Content.Res.Orientation.Portrait) 
                AddView(layoutClose);
            else _rightTableCell.AddView(layoutClose);

            tableRow.AddView(_leftTableCell);
            if (context.CurrentOrientation == Android.Content.Res.Orientation.Landscape)
            {
                tableRow.AddView(new UIVerticalLine(context, 1, ViewGroup.LayoutParams.MatchParent, 5));
                tableRow.AddView(_rightTableCell);
            }
            tableLayout.AddView(tableRow);
            // The base AddView is called directly because the override would put the table inside
            // its own left cell; the delimiter goes under the table as the row separator.
            base.AddView(tableLayout);
            base.AddView(delimiter);

            _clickEventHandler = (s, a) =>
            {
                var orderList = SessionData.I?.Orders;
                DataOrder dbOrder = null;

                if (orderList?.SyncRoot != null)
                    lock (orderList.SyncRoot) dbOrder = orderList.FirstOrDefault(order => order.OrderId == OrderId);
                
                if (dbOrder != null)
                    OrderSelectionConfirmDialog.Show(dbOrder);
            };
        }

        public int OrderId { get; set; }

        /// <summary>
        /// Sets every text to the current style size and colours the address: green when the
        /// driver-to-client relation is approved, otherwise blue when the client-to-driver relation
        /// is approved, otherwise the normal text colour. It runs on attach, on every style change
        /// while attached, and does nothing when detached.
        /// </summary>
        public void ApplyStyle()
        {
            if (!_attached) return;
            _txtAddress?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtTimeGo?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtPrice?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtDistance?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtCalculatedDistance?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtCarClass?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtClientInfo?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtXchgNote?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtProvision1?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtProvision2?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);
            _txtProvision3?.SetTextSize(ComplexUnitType.Sp, BradeLin.UI.UIStyle.TextSize);

            _txtAddress?.SetTextColor(_driverClientRelation == DriverClientRelations.APPROVED
                ? BradeLin.UI.UIStyle.GreenColor
                : (_clientDriverRelation == DriverClientRelations.APPROVED ? BradeLin.UI.UIStyle.BlueColor : BradeLin.UI.UIStyle.TextColor));
        }

        /// <summary>
        /// Sends every child added through this class into the left table cell, so the constructor
        /// and outside callers build the left column rather than the outer layout.
        /// </summary>
        public override void AddView(View child)
        {
            _leftTableCell.AddView(child);
        }

        /// <summary>
        /// Handlers are subscribed only on the first attach after a detach, so repeated attach
        /// calls do not stack duplicate subscriptions. The style is applied on every attach to pick
        /// up changes made while the row was detached.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                _icoClose.Click += _icoCloseClickEventHandler;
                Click += _clickEventHandler;
                BradeLin.UI.UIStyle.OnStyleChanged += ApplyStyle;
            }

            ApplyStyle();

            base.OnAttachedToWindow();
        }

        /// <summary>
        /// Undoes every subscription made on attach and clears the flag, so the static style event
        /// keeps no reference to a detached row and the next attach subscribes again.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            if (_icoClose != null)
                _icoClose.Click -= _icoCloseClickEventHandler;
            Click -= _clickEventHandler;
            BradeLin.UI.UIStyle.OnStyleChanged -= ApplyStyle;

            _attached = false;
        }

        /// <summary>
        /// Resets all provision slots to empty and hidden, with -1 as the no-image value, so a
        /// reused row shows nothing from the previous order before Create fills the slots again.
        /// </summary>
        public void ClearProvisions()
        {
            _icoProvision1.SetImage(-1);
            _icoProvision2.SetImage(-1);
            _icoProvision3.SetImage(-1);
            _txtProvision1.SetText(null);
            _txtProvision2.SetText(null);
            _txtProvision3.SetText(null);
            _icoProvision1.Visibility = ViewStates.Gone;
            _icoProvision2.Visibility = ViewStates.Gone;
            _icoProvision3.Visibility = ViewStates.Gone;
            _txtProvision1.Visibility = ViewStates.Gone;
            _txtProvision2.Visibility = ViewStates.Gone;
            _txtProvision3.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Gives a view wrap-content relative-layout parameters with one or two rules; a second
        /// rule equal to -1 means none is added.
        /// </summary>
        private static void LayoutView(View view, LayoutRules rules1, LayoutRules rules2 = (LayoutRules) (-1))
        {
            var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lp.AddRule(rules1);
            if (rules2 != (LayoutRules) (-1))
                lp.AddRule(rules2);
            view.LayoutParameters = lp;
        }

        
        /// <summary>
        /// Returns a row filled with the order's data. It reuses convertView when it is fully built
        /// (its address text exists) and otherwise builds a new row. Every field is written again,
        /// including clearing or hiding the unused ones, because a reused row still holds the
        /// previous order's values. If Global.I is null the row is returned with no data written. A
        /// NullReferenceException makes it try once more with a freshly built row.
        /// </summary>
        public static OrderListViewItem Create(OrderListViewItem convertView, DataOrder order, UIActivity context)
        {
            try
            {
                var view = convertView?._txtAddress != null ? convertView : new OrderListViewItem(context);
                if (Global.I == null)
                    return view;

                // The click handlers read this id when they fire, so it must be set before the row
                // can be clicked.
                view.OrderId = order.OrderId;
                
                // A missing calculated distance triggers a route distance computation for the
                // order before its fields are read.
                if(order.CalculatedDistance <= 0)
                    DataOrderExtended.RouteDistance(order);

                // The call icon is shown only when the order is not closed, the order allows the
                // driver to call the client, and the service setting allows it too.
                view._icoCallClient.Visibility = DataOrderExtended.Closed(order) || !order.DriverCanCallClient || !(ServiceSettings.I?.DriverCanCallClient ?? false)
                                                    ? ViewStates.Gone
                                                    : ViewStates.Visible;

                view._txtTimeGo.SetText(order.PlannedBegin != null ? OrderHelpers.GetDateTimeAsString(order.PlannedBegin.Value) : null);
                view._txtTimeGo.Visibility = order.PlannedBegin != null ? ViewStates.Visible : ViewStates.Gone;
                    
                // The price is stored in hundredths: FactPaymentOwn 12345 becomes 123.45, printed
                // with the service payment format (default "0.00") in invariant culture, then the
                // currency code, then " / " when the details follow on the same line. Price text
                // and visibility both depend on IsOfferOrderRoute.
                view._txtPrice.SetText(DataOrderExtended.IsOfferOrderRoute(order) ? Math.Round(order.FactPaymentOwn / 100d, 2).ToString(ServiceSettings.I?.PaymentFormat ?? "0.00", CultureInfo.InvariantCulture) + " " + (ServiceSettings.I?.CurrencyCode) + (view._useLayDistance ? "" : " / ") : null);
                view._txtPrice.Visibility = DataOrderExtended.IsOfferOrderRoute(order) ? ViewStates.Visible : ViewStates.Gone;

                // The actual distance wins when it is positive; otherwise the planned distance is
                // used. Both are in metres.
                var distance = order.FactDistance > 0 ? order.FactDistance : order.PlannedDistance;
                // The kilometre unit is added only when no calculated distance is shown, because
                // that text carries the unit. With distance 12345 and CalculatedDistance 2500 the
                // texts read "12.3" and " +2.5 km".
                var strDistance = ServiceSettings.I?.OfferCalculatedDistanceToDriver == true && DataOrderExtended.IsOfferOrderRoute(order)
                    ? (order.CalculatedDistance <= 0
                        ? Math.Round(distance / 1000d, 1).ToString("0.0", CultureInfo.InvariantCulture) + " " + GlobalResources.I?.StringKilometers
                        : Math.Round(distance / 1000d, 1).ToString("0.0", CultureInfo.InvariantCulture))
                    : null;
                view._txtDistance.SetText(strDistance);

                view._txtCalculatedDistance.SetText(order.CalculatedDistance <= 0 ? null : " +" + Math.Round(order.CalculatedDistance / 1000d, 1).ToString("0.0", CultureInfo.InvariantCulture) + " " + GlobalResources.I?.StringKilometers);
                // Italic marks a calculated distance whose computation has not yet finished.
                view._txtCalculatedDistance.SetTypeface(null, order.DistanceCalculationComplete ? TypefaceStyle.Normal : TypefaceStyle.Italic);
                view._txtCalculatedDistance.Visibility = order.CalculatedDistance > 0 ? ViewStates.Visible : ViewStates.Gone;

                // The car class name is looked up only for real classes and only when the register
                // is loaded; otherwise the text is cleared.
                var carClass = order.CarClass != CarClasses.B_CARS_WITHOUT_CLASS && order.CarClass != CarClasses.OTHER && RegistersData.CarClasses != null ? 
                                    RegistersData.Find(RegistersData.CarClasses, order.CarClass) 
                                    : null;
                view._txtCarClass.SetText(carClass != null ? (" / " + carClass.NM) : null);

                var strClientInfo = "";
                if (order.ClientPresent)
                {
                    // The first number is orders minus cancellations, floored at zero, and the
                    // second is cancellations, also floored at zero. Ten orders with three
                    // cancellations give " (7/3)"; two orders with five cancellations give "
                    // (0/5)".
                    var cntr = Math.Max(order.ClientOrdersCount - order.ClientOrdersCancelsCount, 0);
                    var cntc = Math.Max(order.ClientOrdersCancelsCount, 0);
                    strClientInfo = " (" + cntr + "/" + cntc + ")";
                }
                view._txtClientInfo.SetText(strClientInfo);
                view._txtXchgNote.SetText(order.XchgNote);

                // Counts the slots already used by the pay-on-client label, so the provisions
                // below shift one slot to the right.
                var cntl = 0;
                view.ClearProvisions();
                // Provision.NonCash
                if (Global.I?.UserData?.UseStringProvisions == true) 
                {
                    // The pay-on-client label appears only in string mode, for pay-on-arrival
                    // orders, when this driver holds the order and it has reached CarOnRoad or
                    // later, or when the service highlights such orders.
                    if (order.DriverId == SessionData.I?.Profile?.RID && order.Stt >= OrderStt.CarOnRoad || (ServiceSettings.I?.DriverHighlightNonCashOrders ?? false))
                    {
                        if (order.PayType == PayTypes.CASH_ON_ARRIVAL || order.PayType == PayTypes.NONCASH_ON_ARRIVAL)
                        {
                            view._txtProvision1.SetResource(Resource.String.StrPayOnClient);
                            view._txtProvision1.Visibility = ViewStates.Visible;
                            cntl++;
                        }
                    }
                }
                // Provisions
                if (order.Provisions != null && order.Provisions.Length > 0)
                {
                    if (Global.I?.UserData?.UseStringProvisions == true)
                    {
                        // With cntl 1 the first slot keeps the pay label, slot 2 shows
                        // Provisions[0] and slot 3 shows Provisions[1]; a third provision has no
                        // slot left and is not shown. With cntl 0 each slot shows the provision of
                        // the same position.
                        if (cntl < 1)
                        {
                            view._txtProvision1.SetText(GlobalResources.OrderTypeString(order.Provisions[0 - cntl]));
                            view._txtProvision1.Visibility = ViewStates.Visible;
                        }
                        if (cntl < 2)
                        {
                            view._txtProvision2.SetText(order.Provisions.Length < 2 - cntl ? null : GlobalResources.OrderTypeString(order.Provisions[1 - cntl]));
                            view._txtProvision2.Visibility = order.Provisions.Length < 2 - cntl ? ViewStates.Gone : ViewStates.Visible;
                        }
                        if (cntl < 3)
                        {
                            view._txtProvision3.SetText(order.Provisions.Length < 3 - cntl ? null : GlobalResources.OrderTypeString(order.Provisions[2 - cntl]));
                            view._txtProvision3.Visibility = order.Provisions.Length < 3 - cntl ? ViewStates.Gone : ViewStates.Visible;
                        }
                    }
                    else
                    {
                        // Icon mode ignores cntl, because the pay label exists only in string
                        // mode, so slots map straight onto the first three provisions.
                        view._icoProvision1.SetImage(GlobalResources.OrderTypeIcon(order.Provisions[0]));
                        view._icoProvision1.Visibility = ViewStates.Visible;
                        view._icoProvision2.SetImage(order.Provisions.Length < 2 ? -1 : GlobalResources.OrderTypeIcon(order.Provisions[1]));
                        view._icoProvision2.Visibility = order.Provisions.Length < 2 ? ViewStates.Gone : ViewStates.Visible;
                        view._icoProvision3.SetImage(order.Provisions.Length < 3 ? -1 : GlobalResources.OrderTypeIcon(order.Provisions[2]));
                        view._icoProvision3.Visibility = order.Provisions.Length < 3 ? ViewStates.Gone : ViewStates.Visible;
                    }
                }

                // Preliminary orders cannot be removed from the list, so their remove icon is
                // hidden.
                view._icoClose.Visibility = DataOrderExtended.IsPreliminary(order) ? ViewStates.Gone : ViewStates.Visible;

                var strText = new StringBuilder();
                // GetFullAddressString fills From.FullAddressString as a side effect and returns
                // whether it is non-blank; the start line begins with ">".
                if (order.From != null && GetFullAddressString(order.From, order))
                {
                    var strStopName = GetStopName(order.From);
                    if (!string.IsNullOrWhiteSpace(strStopName))
                        strStopName += ": ";
                    strText.Append(">" + strStopName + order.From.FullAddressString);

                }
                // The destination line, marked "<" on a new line, is shown only for offer-order
                // routes.
                if (order.To != null && DataOrderExtended.IsOfferOrderRoute(order) && GetFullAddressString(order.To, order))
                {
                    var strStopName = GetStopName(order.To);
                    if (!string.IsNullOrWhiteSpace(strStopName))
                        strStopName += ": ";
                    strText.Append("\r\n<" + strStopName + order.To.FullAddressString);
                }
                view._txtAddress.SetText(strText.ToString());


                // Uses the same conditions as the pay-on-client label, except that here the
                // session must also be loaded. Pay-on-arrival orders get a rounded, bordered
                // background; every other case clears it, so a reused row drops an earlier
                // highlight.
                if ((SessionData.I != null && SessionData.I.Loaded && order.DriverId == SessionData.I?.Profile?.RID && order.Stt >= OrderStt.CarOnRoad) ||
                    (ServiceSettings.I?.DriverHighlightNonCashOrders ?? false))
                {
                    if (order.PayType == PayTypes.CASH_ON_ARRIVAL || order.PayType == PayTypes.NONCASH_ON_ARRIVAL)
                        view.Background = new UIRoundedCorners(UIStyle.OrderPayTypeBackColor(order), UIStyle.BorderColor, 1, UIRoundedCorners.Corners.all);
                    else view.Background = null;
                }
                else view.Background = null;

                // Stored for ApplyStyle, which runs on attach or on a style change and colours the
                // address from these values.
                view._driverClientRelation = order.DriverClientRelation;
                view._clientDriverRelation = order.ClientDriverRelation;

                // The same icon shows a home image for orders headed home and the remove image
                // otherwise; its click handler stays the same.
                view._icoClose.SetImageResource(order.ToHome ? Resource.Drawable.home : Resource.Drawable.Remove);
                return view;
            }
            catch (NullReferenceException)
            {
                return Create(null, order, context);
            }
        }

        /// <summary>
        /// Builds the readable address, stores it in address.FullAddressString and returns whether
        /// it is non-blank. When includeMeet is true and an earlier call marked the address
        /// complete, the cached string is kept and returned. The parts are place, house and street,
        /// joined with ", ", then the town in front when it is not the service's home town, then
        /// porch, apartment and meeting note for start points.
        /// </summary>
        public static bool GetFullAddressString(ObjectPoint address, DataOrder order, bool includeMeet = true)
        {
            if (address == null) return false;
            if (includeMeet && address.FillingComplete && !string.IsNullOrWhiteSpace(address.FullAddressString))
                return true;

            var strAddress = new StringBuilder();
            var town = RegistersData.Find(RegistersData.Towns, address.TownId);
            var street = RegistersData.Find(RegistersData.Streets, address.StreetId, address.TownId, town?.NM);

            var strStreet = !string.IsNullOrWhiteSpace(street?.NM) ? street.NM : address.StreetName;

            // The place is skipped when it equals the street name, ignoring case, so the street is
            // not printed twice.
            if (!string.IsNullOrWhiteSpace(address.PlaceAddress) && !string.Equals(address.PlaceAddress, strStreet, StringComparison.OrdinalIgnoreCase))
            {
                if (strAddress.Length > 0) strAddress.Append(", ");
                strAddress.Append(address.PlaceAddress);
            }

            if (!string.IsNullOrWhiteSpace(address.House))
            {
                if (strAddress.Length > 0) strAddress.Append(", ");
                strAddress.Append(address.House);
            }

            if (!string.IsNullOrWhiteSpace(strStreet))
            {
                if (strAddress.Length > 0) strAddress.Append(", ");
                strAddress.Append(strStreet);
            }

            var strTown = town?.NM;
            // With house "5", street "Main", no place and a town other than the service town, the
            // result is "Town, 5, Main"; in the home town it is "5, Main".
            if (!string.IsNullOrWhiteSpace(strTown) && address.TownId != ServiceSettings.I?.Town)
                strAddress.Insert(0, (strAddress.Length > 0) ? (strTown + ", ") : strTown);

            if (address is ObjectPointFrom from)
            {
                // Porch and apartment are added only once the order has moved past Free or belongs
                // to this driver in a loaded session.
                if (order.Stt > OrderStt.Free || ((SessionData.I?.Loaded ?? false) && order.DriverId == SessionData.I?.Profile?.RID))
                {
                    if (!string.IsNullOrWhiteSpace(from.Porch))
                        strAddress.Append(", " + GlobalResources.I?.ActivityOrdersPorchText + from.Porch);
                    if (!string.IsNullOrWhiteSpace(from.Apart))
                        strAddress.Append(", " + GlobalResources.I?.ActivityOrdersApartText + from.Apart);
                }

                // The meeting note has the same conditions, plus the user option to show comments
                // in the list, and is added only when includeMeet is set.
                if (includeMeet && (order.Stt > OrderStt.Free
                                    || ((SessionData.I?.Loaded ?? false) && order.DriverId == SessionData.I?.Profile?.RID)
                                    || Global.I?.UserData?.ShowCommentsInList == true))
                {
                    if (!string.IsNullOrWhiteSpace(order.Meet))
                        strAddress.Append(", " + order.Meet);
                }
            }

            address.FullAddressString = strAddress.ToString().Trim();
            // The cache is marked complete only when the meeting note was included and both town
            // and street were found in the registers, so a partly resolved address is built again
            // on the next call.
            address.FillingComplete = includeMeet && town != null && street != null;

            return !string.IsNullOrWhiteSpace(address.FullAddressString);
        }

        /// <summary>
        /// Returns the stop's name in upper case, or an empty string when the stop register is not
        /// loaded or the stop or its name is missing.
        /// </summary>
        public static string GetStopName(ObjectPoint address)
        {
            var autoStop = RegistersData.AutoStops != null ? RegistersData.Find(RegistersData.AutoStops, address.StopId) : null;

            return autoStop?.NM?.ToUpper() ?? "";
        }
    }
}
