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
    ///     Строка "Cтоимость услуг агентства" для UIMainLine.
    /// </summary>
    [Register(nameof(UIAgentsFeeRow))]
    internal sealed class UIAgentsFeeRow : UILinearLayout, IStylized
    {
        #region Constructor and fields

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="order"></param>
        public UIAgentsFeeRow(Context context, DataOrder order)
            : base(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
        {
            // Lays out the fee caption and the amount side by side in one row.
            Orientation = Android.Widget.Orientation.Horizontal;

            _agentsFeeLabel = new UILabelField(context, Resource.String.AgentsFeeLabel);
            _agentsFeeLabel.SetPadding(0, 0, UIConstants.BaseLayoutHorizontalIndentPX, 0);

            _amountLabel = new UILabelValue(context);

            // The order id is kept so taximeter updates for any other order are ignored.
            _orderId = order.OrderId;

            // SetValue runs before AddView, so the row's visibility is already decided when it is
            // first laid out.
            SetValue(order);

            ApplyStyle();

            AddView(_agentsFeeLabel);
            AddView(_amountLabel);

            SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
        }

        /// <summary>
        ///     Стоимость услуг агентства.
        /// </summary>
        double Amount
        {
            // Amount is held in hundredths, so 12345 is shown as "123.45" with the default format.
            // The invariant culture keeps the point as the decimal separator whatever the device
            // locale.
            set => _amountLabel.Text = Math.Round(value / 100d, 2)
                .ToString(ServiceSettings.I?.PaymentFormat ?? "0.00", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Строка "Cтоимость услуг агентства".
        /// </summary>
        UILabelField _agentsFeeLabel;

        /// <summary>
        ///     Метка суммы.
        /// </summary>
        UILabelValue _amountLabel;

        /// <summary>
        ///     Ид. заказа для проверки необходимости выполнения обработки.
        /// </summary>
        int _orderId;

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
            _agentsFeeLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
            _amountLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
        }

        /// <summary>
        ///     Установка информации в представление из данных.
        /// </summary>
        /// <param name="order"></param>
        public void SetValue(DataOrder order)
        {
            // The fee is shown only when the order has an agent and IsOfferOrderRoute holds.
            // Otherwise the text is cleared and the row takes no space.
            if (order.AgentPresent && order.IsOfferOrderRoute())
            {
                Amount = order.AgentFeeFactAmount;
                Visibility = ViewStates.Visible;
                return;
            }

            _amountLabel.Text = null;
            Visibility = ViewStates.Gone;
        }

        #endregion

        #region Taximeter helpers

        /// <summary>
        ///     Установка данных с обработкой информации из таксометра.
        /// </summary>
        [Obsolete("Вызывается без обработки ошибок", false)]
        // ReSharper disable once UnusedParameter.Local
        void SetupDataByTaximeter(bool orderChanged = false)
        {
            // Updates are skipped when the taximeter is counting another order, or when
            // ForInformation or Forbidden is set, so the fee from the order stays shown.
            if ((TaximeterCalculate.OrderId != _orderId) || TaximeterCalculate.ForInformation || TaximeterCalculate.Forbidden)
                return;

            // DataChangeEvent may be raised off the UI thread, and views may only be touched on
            // it.
            Global.RunOnUiThread(() =>
            {
                // The current segment is read first, then the last finished one. With neither, or
                // no accrual, the amount shows as zero.
                var fee = TaximeterCalculate.CurrentCalculatedSegment?.AgentFeeAccrual ??
                          TaximeterCalculate.LastCalculatedSegment?.AgentFeeAccrual;
                Amount = fee?.Cost ?? 0;
            });
        }

        #endregion

        #region System overrides

        /// <summary>
        ///     Установка обработчиков событий при подключении к графической промежуточной таблице окна.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            // The flag keeps a repeated attach from subscribing the handler twice.
            if (!_attached)
            {
                _attached = true;
                var taximeter = TaximeterCalculate.I;
                if (taximeter != null)
                {
                    taximeter.DataChangeEvent += SetupDataByTaximeter;
                    // The row is filled straight away so it does not wait for the next taximeter
                    // change.
                    SetupDataByTaximeter();
                }
            }

            base.OnAttachedToWindow();
        }

        /// <summary>
        ///     Установка обработчиков событий при отключении от графической промежуточной таблицы окна.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            // The handler is removed on detach so the taximeter does not keep a detached view
            // alive or update it.
            base.OnDetachedFromWindow();
            var taximeter = TaximeterCalculate.I;
            if (taximeter != null)
                taximeter.DataChangeEvent -= SetupDataByTaximeter;
            _attached = false;
        }

        #endregion
    }
}
