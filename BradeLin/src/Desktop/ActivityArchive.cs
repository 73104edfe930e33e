/*
 * An Android activity that lists archived orders for a period the user chooses. On the first
 * resume it opens a period popup after a short delay. Picking an entry sets SelectedPeriod, which
 * clears the list, shows a wait text and sends a DataOrderArchiveAcquisition message through
 * Global.I without waiting. Results come back through the Orders setter, which on the UI thread
 * replaces the list and refreshes the empty-state text and the success and failure totals. Until a
 * period is picked, dismissing the popup closes the activity. ArchiveListItem draws each order as
 * a UIOrderDetailView and reuses recycled views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex;
using WelviRex.App.Enums;
using WelviRex.Exceptions;
using WelviRex.Xchg;
using NorviVik;

namespace BradeLin.Desktop
{
    [Activity]
    public class ActivityArchive : UIActivity
    {
        #region Поля

        /// <summary>
        /// Kept so that OnDestroy can detach the same delegate it attached.
        /// </summary>
        private EventHandler _clickEventHandler;

        /// <summary>
        /// Makes the popup open on its own only once per activity instance, not on every resume.
        /// </summary>
        private bool _firstTimeMenuShown;
        private UIBlankSpace _hdBlankSpace;
        private UIHorizontalDelimiter _hdDelimiter;
        private UINameValue _lbSuccessfully;
        private UINameValue _lbUnsuccessfully;
        private UIListView _lstOrders;
        private UIPopupMenu _menuPeriod;
        /// <summary>
        /// Null until the first Orders assignment, and ShowNoItems and SetupTotals treat null as
        /// "nothing to show".
        /// </summary>
        private List<DataOrder> _orders;
        private DateTime _selectedPeriod;
        private UITextView _txtNoItemsAndWait;
        private UILinearLayout _view;

        #endregion

        #region Свойства

        public DataOrder[] Orders
        {
            // Returns a copy, so callers cannot change the list behind the view.
            get { return _orders.ToArray(); }
            set
            {
                // Runs on the UI thread; _orders is assigned only when the list view exists, but
                // the text and totals are refreshed either way.
                RunOnUiThread(() =>
                    {
                        if (_lstOrders != null)
                            _lstOrders.Items = _orders = value.ToList();
                        ShowNoItems();
                        SetupTotals();
                    });
            }
        }

        /// <summary>
        /// Setting it starts a new archive request for the range from the chosen time up to
        /// tomorrow.
        /// </summary>
        private DateTime SelectedPeriod
        {
            get { return _selectedPeriod; }
            set
            {
                _selectedPeriod = value;
                UpdateList();
                // Cleared after the first choice, so closing the popup later no longer finishes
                // the activity.
                _menuPeriod.DismissAction = null;
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Both branches call base.OnCreate; without Global.I the activity then finishes at once.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            if (Global.I == null)
            {
                base.OnCreate(bundle);
                Finish();
                return;
            }
            // ReSharper disable once RedundantBaseQualifier
            base.OnCreate(bundle);
        }


        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                // Guards against a resume after the global state is gone, since the code below
                // uses the menu and view.
                if (Global.I == null)
                {
                    Finish();
                    return;
                }
                if (!_firstTimeMenuShown)
                {
                    _firstTimeMenuShown = true;
                    // Both are null when SetupView returned early, and then the popup is skipped.
                    if (_menuPeriod != null
                        && _view != null)
                    {
                        // Waits 500 ms on a pool thread, then opens the popup on the UI thread
                        // anchored to _view; if the pool refuses the work item, InternalError is
                        // thrown and caught below.
                        if (!ThreadPool.QueueUserWorkItem(o =>
                            {
                                Thread.Sleep(500);
                                RunOnUiThread(() => _menuPeriod.Run(_view));
                            }))
                            throw new InternalError("Cannot start thread");

                    }
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                // Any exception while resuming closes the activity.
                Finish();
            }
        }


        protected override void OnDestroy()
        {
            if (_view != null)
                _view.Click -= _clickEventHandler;
            base.OnDestroy();
        }

        /// <summary>
        /// Returns without building anything when Global.I is missing or an exit was requested,
        /// which leaves the fields OnResume checks null.
        /// </summary>
        protected override void SetupView()
        {
            if (Global.I == null || Global.I.ExitRequested)
                return;
            // Items starts from _orders, which is still null before the first load.
            _lstOrders = new UIListView(this)
            {
                ItemView = new ArchiveListItem(this),
                Items = _orders,
                // В девайсе получаются разные ширины линеек
                // подравняем по одной ширине
                DividerHeight = UIConstants.BaseLayoutHorizontalIndentPX/2
            };
            _view = new UILinearLayout(this);
            var pageHeader = new UIViewPagerPageHeader(this, Resource.Drawable.map_menu_top_archive);
            pageHeader.SetPadding(0,
                UIConstants.PagerNativeTitleSizePX,
                0,
                UIConstants.PagerNativeTitleSizePX);
            // Hidden at first; UpdateList shows it with the wait text, and ShowNoItems later swaps
            // in the no-data text.
            _txtNoItemsAndWait = new UITextView(this, Resource.String.WaitPleaseDotDotDot)
            {
                LayoutParameters = new LinearLayout.LayoutParams(UIConstants.MatchParent,
                    UIConstants.WrapContent),
                Visibility = ViewStates.Gone,
                Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical
            };
            // Информация о заказах
            // Выполнено заказов
            _lbSuccessfully = new UINameValue(Resource.Style.FieldNameStyle,
                null,
                this)
            {
                LayoutParameters = new ViewGroup.LayoutParams(UIConstants.MatchParent,
                    UIConstants.WrapContent),
                Visibility = ViewStates.Gone
            };
            // Не выполнено заказов
            _lbUnsuccessfully = new UINameValue(Resource.Style.FieldNameStyle,
                null,
                this)
            {
                LayoutParameters = new ViewGroup.LayoutParams(UIConstants.MatchParent,
                    UIConstants.WrapContent),
                Visibility = ViewStates.Gone
            };
            // The delimiter and blank space stay hidden until at least one order is shown, along
            // with the totals.
            _hdDelimiter = new UIHorizontalDelimiter(this, UIConstants.SilverDelimiterPX)
            {
                ResourceId = Resource.Color.BrightDelimiter,
                Visibility = ViewStates.Gone
            };
            _hdBlankSpace = new UIBlankSpace(this, UIConstants.GroupDelimiterSizePX)
            {
                Visibility = ViewStates.Gone
            };
            {
                // The period entries set SelectedPeriod to now minus 24 hours, 7 days or one
                // month, and the last entry closes the activity.
                _menuPeriod = new UIPopupMenu(this, Resource.Drawable.map_menu_top_archive, new List<IUIPopupMenuItem>
                        {
                            new MenuItem(Resource.Drawable.new_list_mapmenu_item_period,
                                Resource.String.LastDay, () => SelectedPeriod = DateTime.Now.AddHours(-24), null),
                            new MenuItem(Resource.Drawable.new_list_mapmenu_item_period,
                                Resource.String.LastWeek, () => SelectedPeriod = DateTime.Now.AddDays(-7), null),
                            new MenuItem(Resource.Drawable.new_list_mapmenu_item_period,
                                Resource.String.LastMonth, () => SelectedPeriod = DateTime.Now.AddMonths(-1), null),
                            new MenuItem(Resource.Drawable.new_list_mapmenu_item_exit,
                                Resource.String.Close, Finish, null)
                        }
                    )
                {
                    // Until a period is chosen, dismissing the popup ends the activity.
                    DismissAction = Finish
                };
                _view.AddView(pageHeader);
                _view.AddView(_txtNoItemsAndWait);
                _view.AddView(_lbSuccessfully);
                _view.AddView(_lbUnsuccessfully);
                _view.AddView(_hdDelimiter);
                _view.AddView(_hdBlankSpace);
                _view.AddView(_lstOrders);
                // Tapping the layout opens the period popup again.
                _clickEventHandler = (s, a) => _menuPeriod.Run(_view);
                _view.Click += _clickEventHandler;
                SetupView(_view, false);
            }
        }

        /// <summary>
        /// Shows the no-data text only when a list has arrived and is empty; a null list keeps it
        /// hidden.
        /// </summary>
        private void ShowNoItems()
        {
            _txtNoItemsAndWait.ResourceId = Resource.String.NoDataAtThisTime;
            _txtNoItemsAndWait.Visibility = (_orders != null) && (_orders.Count <= 0) ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Orders in any other status are counted in neither total; for example, 3 Successfully, 1
        /// Unsuccessfully and 2 others give "3" and "1".
        /// </summary>
        private void SetupTotals()
        {
            int successfully =
                _orders == null ? 0 : _orders.Count(x => x.Stt == OrderStt.Successfully);

            int unsuccessfully = _orders == null ? 0 : _orders.Count(x => x.Stt == OrderStt.Unsuccessfully);

            _lbSuccessfully.LabelValueText = successfully.ToString();
            _lbUnsuccessfully.LabelValueText = unsuccessfully.ToString();

            // Both totals share one visibility rule: visible only when at least one order is
            // present.
            _lbSuccessfully.Visibility =
                _lbUnsuccessfully.Visibility =
                    _orders != null && _orders.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
            _hdDelimiter.Visibility = _hdBlankSpace.Visibility =
                _orders != null && _orders.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Empties the list view and shows the wait text while the request is pending, but _orders
        /// keeps its previous value until Orders is set.
        /// </summary>
        private void UpdateList()
        {
            _lstOrders.Items = new List<DataOrder>();

            _txtNoItemsAndWait.ResourceId = Resource.String.WaitPleaseDotDotDot;
            _txtNoItemsAndWait.Visibility = ViewStates.Visible;

            // The upper bound is one day past now; for example, with a one-week period the request
            // spans eight days.
            DateTime to = DateTime.Now.AddDays(1);

            // SpecifyKind marks both times as Unspecified without changing their clock values.
            var order = new DataOrderArchiveAcquisition
            {
                Lang = NorviVik.Platform.Language,
                From = DateTime.SpecifyKind(SelectedPeriod, DateTimeKind.Unspecified),
                To = DateTime.SpecifyKind(to, DateTimeKind.Unspecified)
            };
            // Fire and forget: the reply is expected to arrive later through the Orders setter.
            Global.I.ClientSendMessage(order);
        }

        #endregion
    }

    /// <summary>
    /// Adapter piece that draws one archived order per row.
    /// </summary>
    internal sealed class ArchiveListItem : IUIListItemView
    {
        private readonly Context _context;

        public ArchiveListItem(Context context)
        {
            _context = context;
        }

        View IUIListItemView.GetView(IEnumerable<object> items, int position, View convertView, ViewGroup parent)
        {
            // The cast requires the items to be a List<DataOrder>, which the activity always
            // assigns.
            var src = (List<DataOrder>) items;
            var item = src[position];

            UIOrderDetailView result;

            // A recycled view is reused only if it already holds an order; otherwise a new view is
            // built with its status shown.
            if (convertView != null && ((UIOrderDetailView) convertView).Order != null)
            {
                result = (UIOrderDetailView) convertView;
                result.SetupData(item, _context);
            }
            else
            {
                result = new UIOrderDetailView(item, _context, false);
                result.ShowOrderStatus(true);
            }

            // Layout parameters and vertical padding are set again on every call, for both new and
            // reused views.
            result.LayoutParameters = new AbsListView.LayoutParams(UIConstants.MatchParent,
                UIConstants.WrapContent);
            result.SetPadding(0, UIConstants.BaseLayoutHorizontalIndentPX, 0,
                UIConstants.BaseLayoutHorizontalIndentPX);

            return result;
        }
    }
}
