/*
 * Shows live taximeter figures for one order: a fixed caption, an optional price, and the distance
 * driven. While attached to a window, the row listens to the taximeter's DataChangeEvent and
 * rereads the current calculated segment on each change. It does so only when the taximeter is
 * working on this row's order. Values are written inside Global.RunOnUiThread, so the handler may
 * be raised from any thread. Hide collapses the price and distance labels and leaves the caption.
 */
using System;
using System.Globalization;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using BradeLin.Common;
using BradeLin.Taximeter.Calculations;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;

using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    /// <summary>
    ///     Строка "Расчет по стоимости с таксометра" для UIMainLine.
    /// </summary>
    [Register(nameof(UIPriceByTaximeterRow))]
    internal sealed class UIPriceByTaximeterRow : UILinearLayout, IStylized
    {
        #region Constructor and fields

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="order"></param>
        public UIPriceByTaximeterRow(Context context, DataOrder order)
            : base(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
        {
            Orientation = Android.Widget.Orientation.Horizontal;

            // The price label is created only when this setting allows it or the order is closed.
            // Otherwise _priceLabel stays null, and every later use of it is guarded.
            var showPrice = (ServiceSettings.I?.TaximeterBackgroundShowPaySum ?? false) || order.Closed();

            _taximeterLabel = new UILabelField(context, Resource.String.TaximeterLabel);
            _taximeterLabel.SetPadding(0, 0, UIConstants.BaseLayoutHorizontalIndentPX, 0);

            // Null here means the price is never displayed for the life of this row.
            _priceLabel = showPrice ? new UILabelValue(context) : null;

            _distanceLabel = new UILabelField(context);

            _orderId = order.OrderId;

            ApplyStyle();

            // Children are added in display order: caption, price, distance.
            AddView(_taximeterLabel);
            if (_priceLabel != null)
                AddView(_priceLabel);
            AddView(_distanceLabel);

            SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);

            // Runs after the labels exist, because the Price and Distance setters write into them.
            SetupData();
        }

        /// <summary>
        ///     Цена.
        /// </summary>
        double Price
        {
            set
            {
                // Amounts are in hundredths: 12345 becomes "123.45" with the default "0.00"
                // format, followed by a space and the currency code.
                if (_priceLabel != null)
                    _priceLabel.Text = Math.Round(value / 100d, 2)
                                           .ToString(ServiceSettings.I?.PaymentFormat ?? "0.00", CultureInfo.InvariantCulture) + " " +
                                       ServiceSettings.I?.CurrencyCode;
            }
        }

        /// <summary>
        ///     Пробег (в метрах).
        /// </summary>
        int Distance
        {
            // Metres become kilometres with one decimal. A " / " separator is prepended only when
            // the price label has text, so a shown price and 2500 m give " / 2.5 km". Zero or less
            // clears the text.
            set => _distanceLabel.PureText = value > 0
                                                 ? (!string.IsNullOrWhiteSpace(_priceLabel?.Text) ? " / " : "") +
                                                   Math.Round(value / 1000d, 1).ToString("0.0",
                                                                                         CultureInfo.InvariantCulture) + " " +
                                                   GlobalResources.I?.StringKilometers
                                                 : null;
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Строка расстояния.
        /// </summary>
        readonly UILabelField _distanceLabel;

        /// <summary>
        ///     Ид. заказа для проверки необходимости выполнения обработки.
        /// </summary>
        readonly int _orderId;

        /// <summary>
        ///     Строка цены с Таксометра.
        /// </summary>
        readonly UILabelValue _priceLabel;

        /// <summary>
        ///     Строка "По Таксометру".
        /// </summary>
        readonly UILabelField _taximeterLabel;

        /// <summary>
        ///     Признак подключения обработчиков событий.
        /// </summary>
        bool _attached;

        #endregion

        #region Public methods

        /// <summary>
        ///     Применение стиля представления.
        /// </summary>
        public void ApplyStyle()
        {
            _taximeterLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _distanceLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _priceLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
        }

        /// <summary>
        ///     Установка данных с обработкой информации из таксометра.
        /// </summary>
        [Obsolete("Вызывается без обработки ошибок", false)]
        // ReSharper disable once UnusedParameter.Local
        void SetupData(bool orderChanged = false)
        {
            // Change events for another order are ignored; the comparison uses the id captured in
            // the constructor.
            if (TaximeterCalculate.OrderId != _orderId)
                return;

            Global.RunOnUiThread(() =>
            {
                var calc = TaximeterCalculate.CurrentCalculatedSegment;

                // With no current segment both values reset: the price shows 0 in the payment
                // format and the distance is cleared.
                if (calc != null)
                {
                    Price = calc.TotalCostToCalc;
                    // Distance is set after Price because its separator depends on whether the
                    // price label already has text.
                    Distance = calc.TotalDistance;
                }
                else
                {
                    Price = 0;
                    Distance = 0;
                }
            });
        }

        /// <summary>
        ///     Скрытие нижних составных элементов.
        /// </summary>
        public void Hide()
        {
            _distanceLabel.Visibility = ViewStates.Gone;
            if (_priceLabel != null)
                _priceLabel.Visibility = ViewStates.Gone;
        }

        #endregion

        #region System overrides

        /// <summary>
        ///     Установка обработчиков событий при подключении к графической промежуточной таблице окна.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            // _attached keeps the handler from being added twice. The immediate SetupData call
            // fills the labels without waiting for the next event.
            if (!_attached)
            {
                _attached = true;
                var taximeter = TaximeterCalculate.I;
                if (taximeter != null)
                {
                    taximeter.DataChangeEvent += SetupData;
                    SetupData();
                }
            }

            base.OnAttachedToWindow();
        }

        /// <summary>
        ///     Установка обработчиков событий при отключении от графической промежуточной таблицы окна.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            // Unsubscribing stops the taximeter's event from holding a reference to this view.
            // Clearing _attached lets a later attach subscribe again.
            base.OnDetachedFromWindow();
            var taximeter = TaximeterCalculate.I;
            if (taximeter != null)
                taximeter.DataChangeEvent -= SetupData;
            _attached = false;
        }

        #endregion
    }
}
