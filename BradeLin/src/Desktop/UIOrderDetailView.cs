/*
 * Builds a card that shows one order's time, price, distance, car class, provisions, route, client
 * info and status. In portrait it stacks them in one column; in landscape it splits them across
 * two cells of a table row. The constructor decides once, from orientation, screen width, whether
 * the order's time is today and the taximeter's state for this order, which rows exist and where
 * they sit. SetupData later refreshes those same rows for a new or updated order without moving
 * them. Styling and click handlers are wired only while the view is attached to a window, tracked
 * by _attached. UIPriceRow strings the price, distance, calculated distance, car class and paid
 * labels into one horizontal strip, and ProvisionIcon is a 9:5 image that hides itself for a
 * negative resource.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;


#pragma warning disable CA1416


namespace BradeLin.Desktop
{
    /// <summary>
    /// детали по заказу для машины
    /// </summary>
    internal class UIOrderDetailView : UILinearLayout, UIStyle.IStylized
    {
        /// <summary>
        /// заказ
        /// </summary>
        public WelviRex.Xchg.DataOrder Order { get; private set; }

        /// <summary>
        /// контрол номера заказа
        /// </summary>
        private readonly UITextView _txtOrderId;
        /// <summary>
        /// Two slots for the same time text; at most one is visible. _txtTimeGo1 is its own line
        /// under the order id, and _txtTimeGo2 is inserted at the front of the price row.
        /// </summary>
        private readonly UITextView _txtTimeGo1;
        private readonly UITextView _txtTimeGo2;
        /// <summary>
        /// контрол цены
        /// </summary>
        private readonly UIPriceRow _priceRow;
        /// <summary>
        /// контрол комиссии агентства
        /// </summary>
        private readonly UIAgentsFeeRow _agentsFeeRow;
        /// <summary>
        /// левая ячейка таблицы
        /// </summary>
        private readonly UILinearLayout _leftTableCell;
        /// <summary>
        /// правая ячейка таблицы
        /// </summary>
        private readonly UILinearLayout _rightTableCell;
        /// <summary>
        /// контрол дистанции
        /// </summary>
        private readonly UIDistanceRow _distanceRow;
        /// <summary>
        /// контрол класса авто
        /// </summary>
        private readonly UICarClassRow _carclassRow;
        /// <summary>
        /// трансфер / провизии
        /// </summary>
        private readonly UIProvisionsRow _provisionsRow;
        /// <summary>
        /// маршрут 
        /// </summary>
        private readonly UIOrderRoute _route;
        /// <summary>
        /// информация по клиенту
        /// </summary>
        private readonly UIClientInfoRow _clientInfo;
        /// <summary>
        /// статус заказа
        /// </summary>
        private readonly UIOrderStatusRow _orderStatusRow;
        /// <summary>
        /// контрол цены согласно таксометру
        /// </summary>
        private readonly UIPriceByTaximeterRow _priceByTaximeterRow;
        /// <summary>
        /// ряд с километражом
        /// </summary>
        private readonly UILinearLayout _layDistance;
        /// <summary>
        /// при true - отобразить дистанцию по таксометру
        /// </summary>
        private readonly bool _forTaximeter;
        /// <summary>
        /// обработчик обычного клика по строке
        /// </summary>
        private readonly EventHandler _clickEventHandler;
        /// <summary>
        /// обработчик длинного клика по строке
        /// </summary>
        private readonly EventHandler<View.LongClickEventArgs> _longClickEventHandler;
        /// <summary>
        /// при true граф-объект построен
        /// </summary>
        private bool _attached;


        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="order">заказ</param>
        /// <param name="context">контекст</param>
        /// <param name="calculateDistance">при true - дистанция вычисляется специальным сервисом расчета маршрута</param>
        /// <param name="showOrderId">при true - показать номер заказа</param>
        /// <param name="enableTaximeterRow">при true - позволять работать вьюхе с дистанцией по таксометру</param>
        /// <param name="limitRoute">при true - маршрут будет схлопываться в одну строку при наличии заказа у машины</param>
        /// <param name="forTaximeter">отображать стоимость и скорректированную дистанцию согласно таксометру</param>
        /// <param name="onClick">опциональный обработчик клика</param>
        public UIOrderDetailView(WelviRex.Xchg.DataOrder order, Context context, bool calculateDistance = false, bool showOrderId = false, bool enableTaximeterRow = false, bool limitRoute = false, bool forTaximeter = false, OrderClickDelegate onClick = null) : base(context, -2, -1)
        {
            // Every later step dereferences order, so a null order is rejected before any field is
            // assigned.
            if (order == null) throw new ArgumentNullException(nameof(order));

#pragma warning disable CA1416
            _forTaximeter = forTaximeter;
            // A view built for taximeter display never also gets the separate taximeter price row.
            enableTaximeterRow = enableTaximeterRow && !forTaximeter;
            // The taximeter row needs all of these: the row is enabled, the taximeter can run, it
            // is bound to this order's id, and it is either informational, forbidden or has a
            // current segment. This is decided once, and _priceByTaximeterRow exists only when it
            // is true.
            var showTaximeterRow = enableTaximeterRow && Taximeter.Calculations.TaximeterCalculate.State != Taximeter.Calculations.TaximeterState.CannotRunning && Taximeter.Calculations.TaximeterCalculate.OrderId == order.OrderId && (Taximeter.Calculations.TaximeterCalculate.ForInformation || Taximeter.Calculations.TaximeterCalculate.Forbidden || Taximeter.Calculations.TaximeterCalculate.CurrentCalculatedSegment != null);

            Order = order;
            var factCompleted = order.FactCompleted;
            // Without a completion time the planned begin is preferred, falling back to the fact
            // begin; once completed, the fact begin wins. For example, a completed order planned
            // for 10:00 that began at 10:05 shows 10:05.
            var planned = factCompleted == null ? order.PlannedBegin ?? order.FactBegin : order.FactBegin ?? order.PlannedBegin;
            // True when there is no time, the time is not today, the total width is under 1600 px,
            // or the device is landscape. Distance and car class then move to the separate
            // _layDistance row, and the price row omits them.
            var useLayDistance = planned == null || planned.Value.Date != DateTime.Today || UIActivity.TotalWidthPX < 1600 || ((UIActivity)context).CurrentOrientation == Android.Content.Res.Orientation.Landscape;

            #region дистанция

            // The asynchronous route distance is requested only when prices are visible, which is
            // the same condition the price row uses further down.
            if (!_forTaximeter || order.PaymentDone)
                DataOrderExtended.RouteDistance(order, o =>
                {
                    // The reference comparison with Order drops results for an order object that
                    // SetupData has since replaced, as well as results whose calculation has not
                    // finished.
                    if (o == null || o != Order || !o.DistanceCalculationComplete)
                        return;

                    o.DistanceCalculationCompletionNeedProcess = false;

                    // The null-conditional calls are needed because the request is made before
                    // _priceRow is created. _distanceRow exists only when useLayDistance and
                    // calculateDistance are both true.
                    Global.RunOnUiThread(() =>
                    {
                        // Fact distance is used when it is positive or the taximeter row is shown;
                        // otherwise planned distance is used. For example, FactDistance 0 and
                        // PlannedDistance 8200 show 8200. The order is passed for the calculated
                        // distance only when calculateDistance is set and useLayDistance is not.
                        _priceRow?.SetDistance(o.FactDistance > 0 | showTaximeterRow ? o.FactDistance : o.PlannedDistance, !calculateDistance || useLayDistance ? null : o);
                        _distanceRow?.SetDistance(o);
                    });

                });

            #endregion

            // One table with a single row; every child added through this view's AddView lands in
            // the row's left cell.
            var table = new UITableLayout(context, -1);
            var row = new TableRow(context);
            _leftTableCell = new UILinearLayout(context, -2); // с -1 почему-то виндовс в конструкторе дает размер 414 
            _provisionsRow = new UIProvisionsRow(order, context);
            // In taximeter mode an unpaid order gets price 0, which hides the price label. Car
            // class goes into the price row only when the separate distance row is not used.
            _priceRow = new UIPriceRow(context)
            {
                CallClient = !DataOrderExtended.Closed(order) && order.DriverCanCallClient && (ServiceSettings.I?.DriverCanCallClient ?? false), // без проверки на телефон! клиент может не быть нажат
                Price = !_forTaximeter || order.PaymentDone ? order.FactPayment : 0,
                CarClass = useLayDistance ? null : order,
                Paid = order.PaymentDone
            };
            // Mirrors the condition at the asynchronous request, so the initial and updated
            // distances follow the same rule.
            if (!_forTaximeter || order.PaymentDone)
                _priceRow.SetDistance(order.FactDistance > 0 | showTaximeterRow ? order.FactDistance : order.PlannedDistance, !calculateDistance || useLayDistance ? null : order);
            else
                _priceRow.SetDistance(0, null);

            // Measuring with zero specs (unspecified) gives the row's natural width before any
            // layout pass has run.
            _priceRow.Measure(0, 0);
            // The width is the larger of the natural width and a quarter of the work width. With a
            // work width of 1200, a natural width of 250 becomes 300, while 340 stays 340.
            var priceRowWidth = _priceRow.MeasuredWidth > (int)(UIActivity.WorkWidthPX * 0.25f) ? _priceRow.MeasuredWidth : (int)(UIActivity.WorkWidthPX * 0.25f);

            // In portrait _rightTableCell is never created and stays null, so every later use of
            // it sits behind the same landscape check.
            if (((UIActivity)context).CurrentOrientation == Android.Content.Res.Orientation.Portrait)
                _leftTableCell.LayoutParameters = new TableRow.LayoutParams(UIActivity.WorkWidthPX, -2);
            else
            {
                // The left cell fits the price width and the right cell takes the rest; with 1200
                // and 300, the right cell gets 900.
                _leftTableCell.LayoutParameters = new TableRow.LayoutParams(priceRowWidth, -2); // аккурат под цену (-2х нету - гряной флекстейбл)
                _rightTableCell = new UILinearLayout(context, -2) // -2 почему то от висы пропихивает
                {
                    LayoutParameters = new TableRow.LayoutParams(UIActivity.WorkWidthPX - priceRowWidth, -2),
                };
            }

            _agentsFeeRow = new UIAgentsFeeRow(context, order);
            // Created only when the taximeter row is shown; otherwise it stays null, hence the
            // null-conditional calls elsewhere.
            if (showTaximeterRow)
                _priceByTaximeterRow = new UIPriceByTaximeterRow(context, order);

            _route = new UIOrderRoute(order, context, limitRoute);

            // The id view is always added, even when hidden, so SetupData can toggle it later.
            _txtOrderId = new UITextView(context);
            _txtOrderId.SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
            if (showOrderId || DataOrderExtended.Complete(order))
                _txtOrderId.Text = order.OrderId.ToString();
            else _txtOrderId.Visibility = ViewStates.Gone;
            AddView(_txtOrderId);

            _txtTimeGo1 = new UITextView(context);
            _txtTimeGo1.SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);

            _txtTimeGo2 = new UITextView(context);
            _txtTimeGo2.SetPadding(0, 0,  UIConstants.BaseLayoutHorizontalIndentPX, 0);


            // The text is "planned" or "planned - completed". If either date is not today, or the
            // device is landscape, it goes on its own line; otherwise it joins the price row. For
            // example, today's 09:30 - 10:15 in portrait sits in the price row.
            if (planned != null)
            {
                var dt = OrderHelpers.GetDateTimeAsString(planned.Value);
                if (factCompleted != null)
                    dt += " - " + OrderHelpers.GetDateTimeAsString(factCompleted.Value);
                if (planned.Value.Date != DateTime.Today || (factCompleted != null && factCompleted.Value.Date != DateTime.Today || ((UIActivity)context).CurrentOrientation == Android.Content.Res.Orientation.Landscape))
                {
                    _txtTimeGo1.Text = dt;
                    _txtTimeGo2.Visibility = ViewStates.Gone;
                }
                else
                {
                    _txtTimeGo2.Text = dt;
                    _txtTimeGo1.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                _txtTimeGo1.Visibility = ViewStates.Gone;
                _txtTimeGo2.Visibility = ViewStates.Gone;
            }
            AddView(_txtTimeGo1);
            // Index 0 places the time before the call icon and price label.
            _priceRow.AddView(_txtTimeGo2, 0);

            if (((UIActivity)context).CurrentOrientation == Android.Content.Res.Orientation.Portrait)
                AddView(_priceRow);
            else _rightTableCell.AddView(_priceRow);

            // True while the taximeter is actively computing this order, meaning it is bound to
            // this order and is neither informational nor forbidden.
            var calculatingNow = Taximeter.Calculations.TaximeterCalculate.OrderId == order.OrderId && !Taximeter.Calculations.TaximeterCalculate.ForInformation && !Taximeter.Calculations.TaximeterCalculate.Forbidden;
            // The fee row is added exactly once. Normally it follows the price row, but while the
            // taximeter row is shown and actively calculating, it moves below that row.
            if (!calculatingNow || !showTaximeterRow)
                AddView(_agentsFeeRow);

            if (showTaximeterRow)
            {
                AddView(_priceByTaximeterRow);
                if (calculatingNow)
                    AddView(_agentsFeeRow); // комиссия сдвигается под строку с таксу - когда попадем в статус => "заказ выполняется"
            }

            _layDistance = new UILinearLayout(context, -2)
            {
                Orientation = Orientation.Horizontal
            };
            if (useLayDistance)
            {
                _layDistance.Visibility = ViewStates.Visible;

                // _distanceRow exists only here, so it stays null when calculateDistance is false
                // or the distance row is unused.
                if (calculateDistance)
                {
                    _distanceRow = new UIDistanceRow(order, context);
                    _distanceRow.SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
                    _layDistance.AddView(_distanceRow);
                }
                _carclassRow = new UICarClassRow(order, context);
                _carclassRow.SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
                _layDistance.AddView(_carclassRow);
            }
            else
                _layDistance.Visibility = ViewStates.Gone;

            if (((UIActivity)context).CurrentOrientation == Android.Content.Res.Orientation.Portrait)
                AddView(_layDistance);
            else
                _rightTableCell.AddView(_layDistance);

            // Goes to the left cell in both orientations via the overridden AddView.
            AddView(_provisionsRow);

            if (((UIActivity)context).CurrentOrientation == Android.Content.Res.Orientation.Portrait)
                AddView(_route);
            else
                _rightTableCell.AddView(_route);

            // Orders that fail IsOfferOrderRoute hide both prices. Otherwise, while the taximeter
            // row is calculating, only the plain price is hidden so the taximeter price stands
            // alone. Hide leaves car class, paid mark and time visible.
            if (!DataOrderExtended.IsOfferOrderRoute(order))
            { 
                _priceRow.Hide();
                _priceByTaximeterRow?.Hide();
            }
            else if (showTaximeterRow && calculatingNow)
                _priceRow.Hide();

            _clientInfo = new UIClientInfoRow(order, context);
            AddView(_clientInfo);

            // Added hidden; ShowOrderStatus is what reveals it.
            _orderStatusRow = new UIOrderStatusRow(order, context, true);
            AddView(_orderStatusRow);
            _orderStatusRow.Visibility = ViewStates.Gone;

            row.AddView(_leftTableCell);
            // Only landscape has the divider and the right cell, matching where _rightTableCell
            // was created.
            if (((UIActivity)context).CurrentOrientation == Android.Content.Res.Orientation.Landscape)
            {
                row.AddView(new UIVerticalLine(context, 1, -1, 5));
                row.AddView(_rightTableCell);
            }
            table.AddView(row);

            // base.AddView bypasses the override, which would otherwise put the table inside its
            // own left cell.
            base.AddView(table);
#pragma warning restore CA1416

            // The handlers are built here but subscribed only on attach. They read Order at click
            // time, so after SetupData the callback receives the newer order. A long click runs
            // the same callback.
            if (onClick != null)
            {
                _clickEventHandler = (s, e) =>
                {
                    onClick(Order);
                };
                _longClickEventHandler = (s, e) =>
                {
                    _clickEventHandler(s, e);
                };
            }
            else
            {
                _clickEventHandler = null;
                _longClickEventHandler = null;
            }

            // During construction _attached is false, so this returns at once; the real styling
            // happens in OnAttachedToWindow.
            ApplyStyle();
        }

        /// <summary>
        /// применение стиля к вьюхам
        /// </summary>
        public void ApplyStyle()
        {
            // Detached views skip styling; attaching always calls this again.
            if (!_attached)
                return;

            _txtOrderId?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _txtTimeGo1?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _txtTimeGo2?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);

            // The highlighted border needs a card or wallet pay type, plus either the setting
            // DriverHighlightNonCashOrders or a loaded session whose profile RID matches the
            // order's driver on an order at Complete status or later. Any other case gets plain
            // rounded corners.
            Background = ((SessionData.I?.Loaded ?? false) && Order.DriverId == SessionData.I?.Profile?.RID && Order.Stt >= WelviRex.App.Enums.OrderStt.Complete || (ServiceSettings.I?.DriverHighlightNonCashOrders ?? false)) && (Order.PayType == WelviRex.App.Enums.PayTypes.Card || Order.PayType == WelviRex.App.Enums.PayTypes.ServiceWallet)
                ? new UIRoundedCorners(UIStyle.OrderPayTypeBackColor(Order), UIStyle.BorderColor, UIConstants.BorderSizePX, UIRoundedCorners.Corners.all, UIConstants.BorderRadiusPX)
                : new UIRoundedCorners(UIRoundedCorners.Corners.all);

            // Null-conditional calls cover rows that exist only in some configurations.
            _priceRow?.ApplyStyle();
            _agentsFeeRow?.ApplyStyle();
            _priceByTaximeterRow?.ApplyStyle();
            _distanceRow?.ApplyStyle();
            _carclassRow?.ApplyStyle();
            _clientInfo?.ApplyStyle();
            _orderStatusRow?.ApplyStyle();
        }

        /// <summary>
        /// добавление спец карточки
        /// </summary>
        /// <param name="child"></param>
        public override void AddView(View child)
        {
            // Children added to this view go into the left column, not the base layout.
            // _leftTableCell must already be assigned, which the constructor does before its first
            // AddView.
            _leftTableCell.AddView(child);
        }

        /// <summary>
        /// обновление данных по заказу
        /// </summary>
        /// <param name="order"></param>
        /// <param name="context"></param>
        /// <param name="calculateDistance">при true - дистанция вычисляется специальным сервисом расчета маршрута</param>
        /// <param name="showOrderId">при true - показать номер заказа</param>
        public void SetupData(WelviRex.Xchg.DataOrder order, Context context, bool calculateDistance = false, bool showOrderId = false)
        {
            // Only values change here. Which rows exist and which cell holds them stay as the
            // constructor chose.
            Order = order ?? throw new ArgumentNullException(nameof(order));
            _provisionsRow.SetValue(order);
            _clientInfo.SetValue(order);

#pragma warning disable CA1416
            // Price is set before the distance and car class, because their " / " separator
            // depends on whether price text exists.
            _priceRow.Price = !_forTaximeter || order.PaymentDone ? order.FactPayment : 0;
            _priceRow.CarClass = order;
            _priceRow.Paid = order.PaymentDone;
            var factCompleted = order.FactCompleted;
            var planned = factCompleted == null ? order.PlannedBegin ?? order.FactBegin : order.FactBegin ?? order.PlannedBegin;

            // With large text and a time that is not today, the calculated distance is left out of
            // the price row.
            var bigText = UIStyle.TextIsLarge && (planned == null || planned.Value.Date != DateTime.Today);
            if (!_forTaximeter || order.PaymentDone)
                _priceRow.SetDistance(order.FactDistance > 0 || _priceByTaximeterRow != null ? order.FactDistance : order.PlannedDistance, !calculateDistance || bigText ? null : order);
            else
                _priceRow.SetDistance(0, null);

            _route.SetValue(order, context);
            _agentsFeeRow.SetValue(order);

            // Visibility is set in both directions, because the previous order may have left the
            // id hidden or shown.
            if ((showOrderId || DataOrderExtended.Complete(order)))
            {
                _txtOrderId.Text = order.OrderId.ToString();
                _txtOrderId.Visibility = ViewStates.Visible;
            }
            else _txtOrderId.Visibility = ViewStates.Gone;

            if (planned != null)
            {
                var dt = OrderHelpers.GetDateTimeAsString(planned.Value);
                if (factCompleted != null)
                    dt += " - " + OrderHelpers.GetDateTimeAsString(factCompleted.Value);
                // Same placement rule as in the constructor, but it also sets Visible explicitly
                // to undo the previous order's choice.
                if (planned.Value.Date != DateTime.Today || (factCompleted != null && factCompleted.Value.Date != DateTime.Today || ((UIActivity)context).CurrentOrientation == Android.Content.Res.Orientation.Landscape))
                {
                    _txtTimeGo1.Text = dt;
                    _txtTimeGo1.Visibility = ViewStates.Visible;
                    _txtTimeGo2.Visibility = ViewStates.Gone;
                }
                else
                {
                    _txtTimeGo2.Text = dt;
                    _txtTimeGo1.Visibility = ViewStates.Gone;
                    _txtTimeGo2.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                _txtTimeGo1.Visibility = ViewStates.Gone;
                _txtTimeGo2.Visibility = ViewStates.Gone;
            }

            // Recomputed from the taximeter's current state, not the state at construction.
            var calculatingNow = Taximeter.Calculations.TaximeterCalculate.OrderId == order.OrderId && !Taximeter.Calculations.TaximeterCalculate.ForInformation && !Taximeter.Calculations.TaximeterCalculate.Forbidden;
            // Price and SetDistance above already reset visibility from the new values, so labels
            // hidden for a previous order reappear unless hidden again here.
            if (!DataOrderExtended.IsOfferOrderRoute(order))
            {
                _priceRow.Hide();
                _priceByTaximeterRow?.Hide();
            }
            else if (_priceByTaximeterRow != null && calculatingNow)
                _priceRow.Hide();

            // The separate distance row is always hidden after a refresh, whatever the constructor
            // chose.
            _layDistance.Visibility = ViewStates.Gone; // удалено из хэдера - будет связано с выдачей: _priceRow
            _orderStatusRow.SetValue(order);
#pragma warning restore CA1416
            ApplyStyle();
        }

        /// <summary>
        /// отображение информации о статусе заказа
        /// </summary>
        /// <param name="delimiter">при true - нужен разделитель контрола</param>
        public void ShowOrderStatus(bool delimiter = true)
        {
            // SetupData never changes this row's visibility, so once shown it stays shown across
            // refreshes.
            _orderStatusRow.ShowDelimiter = delimiter;
            _orderStatusRow.Visibility = ViewStates.Visible;
        }

        protected override void OnAttachedToWindow()
        {
            // The flag stops a second attach without a detach from subscribing the handlers twice.
            if (!_attached)
            {
                _attached = true;

                UIStyle.OnStyleChanged += ApplyStyle;
                if (_clickEventHandler != null)
                    Click += _clickEventHandler;
                if (_longClickEventHandler != null)
                    LongClick += _longClickEventHandler;
            }
            // Styling runs on every attach because the style may have changed while the view was
            // detached and unsubscribed.
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            // Everything subscribed on attach is removed and the flag is cleared, so the next
            // attach subscribes again.
            base.OnDetachedFromWindow();
            UIStyle.OnStyleChanged -= ApplyStyle;
            if (_clickEventHandler != null)
                Click -= _clickEventHandler;
            if (_longClickEventHandler != null)
                LongClick -= _longClickEventHandler;
            _attached = false;
        }
    }


    /// <summary>
    /// элемент для отображения данных по стоимости заказа
    /// </summary>
    internal sealed class UIPriceRow : UILinearLayout, UIStyle.IStylized
    {
        #region values

        /// <summary>
        /// иконка звонка клиенту
        /// </summary>
        private readonly UIImageView _icoCallClient;
        /// <summary>
        /// лейбл - цена поездки
        /// </summary>
        private readonly UILabelValue _priceLabel;
        /// <summary>
        /// лейбл - километры
        /// </summary>
        private readonly UILabelField _distanceLabel;
        /// <summary>
        /// лейбл для информации о стоимости вычисленной с применением мультипликации водителя
        /// </summary>
        private readonly UILabelField _calculatedDistanceLabel;
        /// <summary>
        /// лейбл - марка авто
        /// </summary>
        private readonly UILabelField _carClassLabel;
        /// <summary>
        /// лейбл - оплачено
        /// </summary>
        private readonly UILabelField _paidLabel;

        #endregion

        /// <summary>
        /// Children are added in a fixed left-to-right order: call icon, price, distance,
        /// calculated distance, car class, paid mark.
        /// </summary>
        public UIPriceRow(Context context) : base(context, -2, -1)
        {
#pragma warning disable CA1416

            Orientation = Orientation.Horizontal;

            _priceLabel = new UILabelValue(context, null, false);
            _distanceLabel = new UILabelField(context, -1, false);
            _calculatedDistanceLabel = new UILabelField(context, -1, false);
            _carClassLabel = new UILabelField(context, -1, false);
            _paidLabel = new UILabelField(context, -1, false) { PureText = Global.ResourceGetString(Resource.String.fld_paid) };
            _paidLabel.SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);

            // The price label is measured before it has any text, and its height sizes the call
            // icon as a square.
            _priceLabel.Measure(0, 0);
            _icoCallClient = new UIImageView(context, -1, -1, false, false, new LinearLayout.LayoutParams(_priceLabel.MeasuredHeight, _priceLabel.MeasuredHeight)); // сделает высоту по уже устанновленной ширине
            _icoCallClient.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX / 2, 0, 0, 0);
            _icoCallClient.SetImageResource(Resource.Drawable.call_client);


            ApplyStyle();

            AddView(_icoCallClient); //нужно проставить ширину и высоту в меньшую сторону
            AddView(_priceLabel);
            AddView(_distanceLabel);
            AddView(_calculatedDistanceLabel);
            AddView(_carClassLabel);
            AddView(_paidLabel);
            SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0); // а то чота смещается все
#pragma warning restore CA1416
        }

        /// <summary>
        /// иконка звонка клиенту при true
        /// </summary>
        public bool CallClient { set { _icoCallClient.Visibility = value ? ViewStates.Visible : ViewStates.Gone; } }

        /// <summary>
        /// цена
        /// </summary>
        public double Price
        {
            set
            {
                // The value is in hundredths. For example, 12345 gives 123.45 in PaymentFormat
                // (default "0.00") followed by the currency code. A zero or negative value gives
                // no text and hides the label.
                _priceLabel.Text = value > 0 ? Math.Round(value / 100, 2).ToString(ServiceSettings.I?.PaymentFormat ?? "0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + ServiceSettings.I?.CurrencyCode : null;
                _priceLabel.Visibility = string.IsNullOrWhiteSpace(_priceLabel.Text) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// дистанция
        /// </summary>
        private int Distance
        { 
            set
            { 
                // Shown only when OfferCalculatedDistanceToDriver is enabled and the value is
                // positive. The value is divided by 1000 and rounded to one decimal, so 12340
                // gives "12.3". It is prefixed with " / " when price text is present.
                _distanceLabel.PureText = (ServiceSettings.I?.OfferCalculatedDistanceToDriver ?? false) && value > 0 ? (string.IsNullOrWhiteSpace(_priceLabel?.Text) ? "" : " / ") + Math.Round((double)value / 1000, 1).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) : null; 
                _distanceLabel.Visibility = string.IsNullOrWhiteSpace(_distanceLabel.PureText)  ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// добавление информации о вычисленном расстоянии с учетом мультипликации водителя
        /// </summary>
        private WelviRex.Xchg.DataOrder CalculatedDistance
        {
            set
            {
                // The order's CalculatedDistance becomes " + x.x" plus the kilometers string; for
                // example, 3460 gives " + 3.5". It is italic until the order's distance
                // calculation is complete, and it is hidden for a null order or a result that
                // rounds to zero.
                var calcDist = value != null ? Math.Round((double)value.CalculatedDistance / 1000, 1) : 0d;
                if (calcDist > 0)
                {
                    _calculatedDistanceLabel.SetTypeface(null, value != null && value.DistanceCalculationComplete ? Android.Graphics.TypefaceStyle.Normal : Android.Graphics.TypefaceStyle.Italic);
                    _calculatedDistanceLabel.PureText = " + " + calcDist.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " " + GlobalResources.I?.StringKilometers;
                    _calculatedDistanceLabel.Visibility = ViewStates.Visible;
                }
                else
                {
                    _calculatedDistanceLabel.PureText = null;
                    _calculatedDistanceLabel.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// установка-инициализация класса авто
        /// </summary>
        public WelviRex.Xchg.DataOrder CarClass
        {
            set
            {
                // The lookup runs only for a defined, known class and a loaded register. The label
                // shows only when the found entry's NM is not blank.
                var cc = value != null && value.CarClass != WelviRex.App.Enums.CarClasses.Undefined && value.CarClass != WelviRex.App.Enums.CarClasses.Unknown && Common.Registers.RegistersData.CarClasses != null ? Common.Registers.RegistersData.Find(Common.Registers.RegistersData.CarClasses, value.CarClass) : null;
                if (!string.IsNullOrWhiteSpace(cc?.NM))
                {
                    _carClassLabel.PureText = (string.IsNullOrWhiteSpace(_priceLabel.Text) ? "" : " / ") + cc.NM;
                    _carClassLabel.Visibility = ViewStates.Visible;
                }
                else
                {
                    _carClassLabel.PureText = null;
                    _carClassLabel.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// при true - отобразить отметку "оплачено"
        /// </summary>
        public bool Paid { set { _paidLabel.Visibility = value ? ViewStates.Visible : ViewStates.Gone; } }

        /// <summary>
        /// применение стиля
        /// </summary>
        public void ApplyStyle()
        {
            _distanceLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _calculatedDistanceLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _carClassLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _priceLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _paidLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
        }

        /// <summary>
        /// установка данных по дистанции
        /// </summary>
        /// <param name="distance">дистанция</param>
        /// <param name="order"></param>
        public void SetDistance(int distance, WelviRex.Xchg.DataOrder order = null)
        {
            // The kilometers suffix is appended after the Distance setter, and only to non-empty
            // text. With price shown, 12340 becomes " / 12.3" followed by the kilometers string.
            Distance = distance;
            CalculatedDistance = order;
            if (!string.IsNullOrWhiteSpace(_distanceLabel.PureText))
                _distanceLabel.PureText += " " + GlobalResources.I?.StringKilometers;
        }

        /// <summary>
        /// скрыть информацию о стоимости поездки
        /// </summary>
        public void Hide()
        {
            // Only the price and main distance labels are hidden. The calculated distance, car
            // class, paid mark and call icon keep their state.
            _distanceLabel.Visibility = _priceLabel.Visibility = ViewStates.Gone;
        }
    }

    /// <summary>
    /// иконка - для отображения на виде, обеспечивает размещение в макете с соблюдением соотношения сторон
    /// </summary>
    internal sealed class ProvisionIcon : UIImageView
    {
        /// <summary>
        /// Integer math gives a 9:5 box; for example, a size of 40 gives 72 by 40 px.
        /// </summary>
        public ProvisionIcon(Context context, int imageResource = -1) : base(context, -1, imageResource, layoutParams: new LinearLayout.LayoutParams(UIConstants.ProvisionIconSizePX*9/5, UIConstants.ProvisionIconSizePX))
        {
        }

        public void SetImage(int imageResource)
        {
            // Any negative resource, including the default -1, hides the icon. Visibility is
            // written only when it actually changes.
            if (imageResource < 0)
            {
                if (Visibility == ViewStates.Visible)
                    Visibility = ViewStates.Gone;

                return;
            }

            SetImageResource(imageResource);
            if (Visibility != ViewStates.Visible)
                Visibility = ViewStates.Visible;
        }
    }
}
