/*
 * Shows an order's extra services in one horizontal row, as icons or, when the user setting
 * UseStringProvisions is on, as short text labels. Each view is created once per key and cached in
 * one of four dictionaries, keyed by order type or resource id. SetValue first hides every cached
 * view and then makes visible only those that apply to the given order, so it can be called
 * repeatedly on the same row. Present records whether anything was shown, and the row is hidden
 * when nothing was.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using BradeLin.Common;
using BradeLin.UI;

using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    /// <summary>
    ///     Строка "Предоставления" для UIMainLine.
    /// </summary>
    [Register(nameof(UIProvisionsRow))]
    internal sealed class UIProvisionsRow : UILinearLayout
    {
        #region Constructor and fields

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="context"></param>
        public UIProvisionsRow(DataOrder order, Context context)
            : base(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
        {
            Orientation = Android.Widget.Orientation.Horizontal;

            Present = false;

            // The dictionaries must exist before SetValue, which hides their cached views and adds
            // new ones to them.
            _provisionIconList = new Dictionary<OrderTypes, ProvisionIcon>();
            _provisionResourceIconList = new Dictionary<int, ProvisionIcon>();

            _provisionStringList = new Dictionary<OrderTypes, UITextView>();
            _provisionResourceStringList = new Dictionary<int, UITextView>();

            SetValue(order);

            // Row height is fixed to the provision icon size; text labels are given the same
            // height.
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                                                          UIConstants.ProvisionIconSizePX);
            SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
        }

        /// <summary>
        ///     Указывает, что есть услги агентства - дополнительные сервисы.
        /// </summary>
        public bool Present { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        ///     Установка информации в представление из данных.
        /// </summary>
        /// <param name="order"></param>
        public void SetValue(DataOrder order)
        {
            // Hiding first is what makes repeated calls work: views from a previous order stay in
            // the layout but collapse until an Add method shows them again.
            HideProvisions();

            // A null Provisions leaves this null, and the ForEach calls below are then skipped.
            var provisions = order.Provisions?.ToList();

            if (Global.I?.UserData?.UseStringProvisions ?? false)
            {
                if (order.ToHome)
                    AddProvisionString(Resource.String.To_Home);
                // The taximeter mark appears only when the setting TaximeterAlways is off.
                if (order.UsingTaximeter && !(ServiceSettings.I?.TaximeterAlways ?? false))
                    AddProvisionString(Resource.String.Taximeter);

                // The cashless label exists only in text mode. It is shown for the current
                // driver's order from ClientPickUpping on, or whenever non-cash highlighting is
                // enabled, and it covers both NonCash and Card payments.
                if (((SessionData.I?.Loaded ?? false) && order.DriverId == SessionData.I?.Profile?.RID &&
                     order.Stt >= OrderStt.ClientPickUpping) ||
                    (ServiceSettings.I?.DriverHighlightNonCashOrders ?? false))
                {
                    if (order.PayType == PayTypes.NonCash || order.PayType == PayTypes.Card)
                        AddProvisionString(Resource.String.CashlessPaymentLabel);
                }

                provisions?.ForEach(AddProvisionString);
            }
            else
            {
                // Icon mode has no cashless marker; the home and taximeter options use fixed
                // drawables keyed by resource id.
                if (order.ToHome)
                    AddProvision(Resource.Drawable.option_home_blue);
                if (order.UsingTaximeter && !(ServiceSettings.I?.TaximeterAlways ?? false))
                    AddProvision(Resource.Drawable.option_tm_blue);

                provisions?.ForEach(AddProvision);
            }

            Visibility = Present ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        ///     Скрытие всех услуг.
        /// </summary>
        void HideProvisions()
        {
            Present = false;

            foreach (var item in _provisionIconList)
                item.Value.Visibility = ViewStates.Gone;
            foreach (var item in _provisionResourceIconList)
                item.Value.Visibility = ViewStates.Gone;

            foreach (var item in _provisionStringList)
                item.Value.Visibility = ViewStates.Gone;
            foreach (var item in _provisionResourceStringList)
                item.Value.Visibility = ViewStates.Gone;
        }

        /// <summary>
        ///     Добавление услуги в представление.
        /// </summary>
        /// <param name="orderType"></param>
        void AddProvision(OrderTypes orderType)
        {
            // Lookup or create: a second call with the same order type reuses the cached icon
            // instead of adding another child view.
            if (!_provisionIconList.TryGetValue(orderType, out var icon))
            {
                icon = new ProvisionIcon(Context, GlobalResources.OrderTypeIcon(orderType));
                AddView(icon);
                _provisionIconList.Add(orderType, icon);
            }

            icon.Visibility = ViewStates.Visible;

            // Set on every call, so one shown item is enough to make the row visible.
            Present = true;
        }

        /// <summary>
        ///     Добавление услуги в представление.
        /// </summary>
        /// <param name="resourceId"></param>
        void AddProvision(int resourceId)
        {
            // Same caching as the order-type overload, but keyed by drawable resource id in a
            // separate dictionary.
            if (!_provisionResourceIconList.TryGetValue(resourceId, out var icon))
            {
                icon = new ProvisionIcon(Context, resourceId);
                AddView(icon);
                _provisionResourceIconList.Add(resourceId, icon);
            }

            icon.Visibility = ViewStates.Visible;

            Present = true;
        }

        /// <summary>
        ///     Добавление услуги в представление в виде строки.
        /// </summary>
        /// <param name="orderType"></param>
        void AddProvisionString(OrderTypes orderType)
        {
            if (!_provisionStringList.TryGetValue(orderType, out var label))
            {
                // Text labels get half the horizontal indent as right padding, which separates
                // adjacent labels, and take the icon height.
                label = new UITextView(Context, GlobalResources.OrderTypeString(orderType));
                label.SetPadding(0, 0, UIConstants.BaseLayoutHorizontalIndentPX / 2, 0);
                label.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                                                                    UIConstants.ProvisionIconSizePX);
                AddView(label);
                _provisionStringList.Add(orderType, label);
            }

            label.Visibility = ViewStates.Visible;

            Present = true;
        }

        /// <summary>
        ///     Добавление услуги в представление в виде строки.
        /// </summary>
        /// <param name="resourceId"></param>
        void AddProvisionString(int resourceId)
        {
            // Same caching as the order-type overload, keyed by string resource id in its own
            // dictionary.
            if (!_provisionResourceStringList.TryGetValue(resourceId, out var label))
            {
                label = new UITextView(Context, resourceId);
                label.SetPadding(0, 0, UIConstants.BaseLayoutHorizontalIndentPX / 2, 0);
                label.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                                                                    UIConstants.ProvisionIconSizePX);
                AddView(label);
                _provisionResourceStringList.Add(resourceId, label);
            }

            // Only non-negative resource ids make the label visible.
            if (resourceId >= 0)
                label.Visibility = ViewStates.Visible;

            Present = true;
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Список иконок.
        /// </summary>
        readonly Dictionary<OrderTypes, ProvisionIcon> _provisionIconList;

        /// <summary>
        ///     Список иконок (по ид. ресурса).
        /// </summary>
        readonly Dictionary<int, ProvisionIcon> _provisionResourceIconList;

        /// <summary>
        ///     Список строк.
        /// </summary>
        readonly Dictionary<OrderTypes, UITextView> _provisionStringList;

        /// <summary>
        ///     Список строк (по ид. ресурса).
        /// </summary>
        readonly Dictionary<int, UITextView> _provisionResourceStringList;

        #endregion
    }
}
