/*
 * Shows the driver's own shift orders as a list inside a desktop page, with a centred message when
 * there is nothing to show. OnDataChanged builds a new list view only when the last order id or
 * the item count has changed. It then moves the list to the top or bottom end, according to the
 * user's setting. PageSelected loads orders from session data and OtherPageSelected drops them,
 * and each tells Global whether the order view is current.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    public class DesktopOwnOrdersView : DesktopInnerView
    {
        #region Fields

        readonly UITextView _txtNoItems;
        ActivityDesktop _mainView;
        readonly UILinearLayout _view;
        /// <summary>
        /// Reused by every list view the class creates, so a rebuilt list keeps the same divider.
        /// </summary>
        readonly ColorDrawable _divider = new ColorDrawable(Color.Transparent);
        readonly int _dividerHeight = UIConstants.BaseLayoutHorizontalIndentPX / 2;
        UIListView _lstOrders;

        /// <summary>
        /// Последний номер заказа.
        /// </summary>
        int _lastOrderId;

        #endregion

        #region Init

        // Конструктор.
        public DesktopOwnOrdersView(ActivityDesktop mainView)
        {
            _mainView = mainView;

            _txtNoItems = new UITextView(mainView, -1, false)
            {
                LayoutParameters = new LinearLayout.LayoutParams(-1, -2),
                Visibility = ViewStates.Gone,
                Gravity = GravityFlags.Center
            };
            _view = new UILinearLayout(mainView, -2, -1);
            _view.SetGravity(GravityFlags.Top);

            _view.AddView(_txtNoItems);

            _lstOrders = new UIListView(mainView, -1)
            {
                ItemView = new OwnOrdersListItem(mainView),
                Divider = _divider,
                DividerHeight = _dividerHeight
            };

            NoItemsResource = Resource.String.msg_no_orders_to_be_shown;

            _view.AddView(_lstOrders);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Ресурс со строкой текста, когда нет ни одного элемента списка.
        /// </summary>
        protected int NoItemsResource { set { _txtNoItems.SetText(value); } }

        #endregion

        #region Overrides Properties

        public override View View { get { return _view; } }

        public override string Title
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(SessionData.I?.CurrentStopText))
                    return SessionData.I?.CurrentStopText;

                // Without current stop text, the title ends with the shown order count, for
                // example " (3)", or " (0)" when the list has no items.
                return Global.ResourceGetString(Resource.String.title_helper_own_orders_on_shift) + " (" + (_lstOrders?.Items?.Count() ?? 0).ToString() + ")";
            }
        }

        #endregion

        #region Overrides

        public override void OnDataChanged()
        {
            lock (this)
            {
                base.OnDataChanged();

                // Read from the current list view before it is replaced, because the scroll
                // decision below depends on what the user was looking at.
                int lastVisibleItemPos = _lstOrders.LastVisiblePosition;
                int firstVisibleItemPos = _lstOrders.FirstVisiblePosition;
                int visiableItemPosLimit = _lstOrders.Count;

                var list = SessionData.I?.OwnOrdersToShow;

                var lastOrder = list?.LastOrDefault(x => x != null);

                int listCnt = list?.Count ?? 0;
                int? angCnt = lastOrder?.OrderId;
                int lastCnt = _lastOrderId;

                // Returns only when the shown count equals the list count and either the last
                // order id is unchanged or the list is empty. Example: five orders ending with id
                // 57, a stored id of 57 and five shown items return here; a new order 58, or a
                // removal that leaves four, leads to a rebuild.
                if ((angCnt == lastCnt) || (listCnt == 0))
                {
                    if (listCnt == visiableItemPosLimit)
                        return;
                }

                _lastOrderId = lastOrder != null ? lastOrder.OrderId : 0;

                _view.RemoveView(_lstOrders);
                _lstOrders = new UIListView(_mainView, -1)
                {
                    ItemView = new OwnOrdersListItem(_mainView),
                    Items = list,
                    Divider = _divider,
                    DividerHeight = _dividerHeight
                };
                _view.AddView(_lstOrders);

                // Jumps only if the user was already at that end: with five items before and last
                // visible position 4, the new list goes to the bottom; if the user had scrolled
                // up, no jump is made.
                if (Global.I?.UserData?.OrdersListLastOnBottom == true)
                {
                    if (lastVisibleItemPos >= (visiableItemPosLimit - 1))
                        _lstOrders.ToBottom();
                }
                else
                {
                    if (firstVisibleItemPos <= 0)
                        _lstOrders.ToTop();
                }

                ShowNoItems();
            }
        }

        protected void ShowNoItems()
        {
            if (!(_mainView?.IsRunning == true))
                return;

            // Checking that both ends are null covers a null list, an empty list and a list whose
            // first and last entries are null.
            _txtNoItems.Visibility = (_lstOrders?.Items?.FirstOrDefault() == null) && (_lstOrders?.Items?.LastOrDefault() == null) ? ViewStates.Visible : ViewStates.Gone;
        }

        public override void PageSelected()
        {
            lock (this)
            {
                base.PageSelected();

                var list = SessionData.I?.OwnOrdersToShow;

                _lstOrders.Items = list;

                var lastOrder = list?.LastOrDefault(x => x != null);
                // When the last order id equals the stored one, the stored id becomes 0, so the
                // next OnDataChanged sees a change and rebuilds the list.
                _lastOrderId = lastOrder != null && (lastOrder.OrderId != _lastOrderId) ? lastOrder.OrderId : 0;

                if (Global.I?.UserData.OrdersListLastOnBottom == true) _lstOrders.ToBottom(); else _lstOrders.ToTop();

                ShowNoItems();

                Global.I?.SetCurrentViewIsOrderView(true);
            }
        }

        public override void OtherPageSelected()
        {
            base.OtherPageSelected();

            if (_lstOrders?.Items != null)
                _lstOrders.Items = null;

            Global.I?.SetCurrentViewIsOrderView(false);
        }

        #endregion
    }
}
