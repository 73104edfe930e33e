/*
 * Shows a driver's archived orders for a period they pick from a popup menu. SetupView builds the
 * page: a header, a shared wait or no-orders text, a totals table, a delimiter and the order list.
 * On the first resume the period menu opens by itself, and tapping the page opens it again.
 * Picking a period sets SelectedPeriod, which rebuilds the list and sends an archive request
 * through Global.I.ClientSendMessage. Assigning Orders, which may happen off the UI thread, runs
 * on the UI thread to fill the list, switch the no-orders text and refresh the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using BradeLin.UI;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using NorviVik;

namespace BradeLin.Desktop
{
    [Activity]
    public class ActivityDriverOrders : UIActivity
    {
        #region Variables

        /// <summary>
        /// Both list instances, the one from SetupView and each one from UpdateList, use this
        /// transparent divider and spacing, so every rebuilt list looks the same.
        /// </summary>
        private readonly ColorDrawable _divider = new ColorDrawable(Color.Transparent);
        private readonly int _dividerHeight = UIConstants.BaseLayoutHorizontalIndentPX / 2;
        
        /// <summary>
        /// The delegate is kept so that OnDestroy can remove the same instance that SetupView
        /// attached.
        /// </summary>
        private EventHandler _clickEventHandler;
        /// <summary>
        /// Keeps the period menu from opening by itself more than once per activity instance; later
        /// resumes skip it.
        /// </summary>
        private bool _firstTimeMenuShown;
        private UIBlankSpace _hdBlankSpace;
        private UIHorizontalDelimiter _hdDelimiter;
        private UINameValue _lbSuccessfully;
        private UINameValue _lbUnsuccessfully;
        private UILinearLayout _leftTableCell;
        private UIListView _lstOrders;
        private UIPopupMenu _menuPeriod;
        /// <summary>
        /// Stays null until the first assignment to Orders. ShowNoItems and SetupTotals treat null
        /// the same as an empty array.
        /// </summary>
        private DataOrder[] _orders;
        private UILinearLayout _rightTableCell;
        private DateTime _selectedPeriod;
        private TableRow _tableRow;
        private UITableLayout _tableView;
        private UITextView _txtNoItemsAndWait;
        private UILinearLayout _view;
        
        #endregion

        #region Properties

        public DataOrder[] Orders
        {
            get => _orders;
            set => RunOnUiThread(() =>
            {
                // The value is stored only when the list exists, so an assignment made before
                // SetupView leaves _orders unchanged.
                if (_lstOrders != null)
                {
                    _lstOrders.Items = _orders = value;
                }
                
                ShowNoItems();
                SetupTotals();
            });
        }

        private DateTime SelectedPeriod
        {
            get => _selectedPeriod;
            set
            {
                // This must be set before UpdateList runs, because UpdateList reads SelectedPeriod
                // as the start of the request.
                _selectedPeriod = value;
                UpdateList();
                // Until a period is chosen, closing the menu finishes the activity. Once a period
                // has been chosen, closing it only leaves the current list on screen.
                _menuPeriod.DismissAction = null;
            }
        }
        #endregion

        #region Methods

        protected override void OnCreate(Bundle bundle)
        {
            // base.OnCreate is still called before Finish, because Android requires the base call
            // even when the activity closes at once.
            if (Global.I == null)
            {
                base.OnCreate(bundle);
                Finish();
                return;
            }
            
            base.OnCreate(bundle);
        }
        
        protected override void OnResume()
        {
            base.OnResume();
            // When IsRunning is false, only the exit check runs, and the automatic menu is not
            // scheduled.
            if (!IsRunning)
            {
                if (Global.I == null || Global.I.ExitRequested)
                {
                    Finish();
                }
                
                return;
            }
            
            try
            {
                if (Global.I == null || Global.I.ExitRequested)
                {
                    Finish();
                    return;
                }
                
                if (!_firstTimeMenuShown)
                {
                    _firstTimeMenuShown = true;
                    // The menu opens on the UI thread about 500 ms later, anchored to the page
                    // view. Both must exist, so a skipped SetupView also skips the menu.
                    if (_menuPeriod != null && _view != null) 
                        ThreadPool.QueueUserWorkItem(
                            state =>
                            {
                                Thread.Sleep(500);
                                RunOnUiThread(
                                    () =>
                                    {
                                        _menuPeriod.Run(_view);
                                    });
                            });
                }
            }
            catch
            {
                // Any exception while resuming closes the activity.
                Finish();
            }
        }

        protected override void OnDestroy()
        {
            if (_view != null)
            {
                // Removes the tap handler added in SetupView, pairing each += with a -=.
                _view.Click -= _clickEventHandler;
            }
            
            base.OnDestroy();
        }

        protected override void SetupView()
        {
            if (Global.I == null || Global.I.ExitRequested)
            {
                return;
            }

            _tableView = new UITableLayout(this);
            _tableRow = new TableRow(this);
            _leftTableCell = new UILinearLayout(this, ViewGroup.LayoutParams.WrapContent);

            // In portrait one full-width cell holds both totals stacked. In landscape two
            // half-width cells hold one total each, and the left cell gets 20 px right padding as
            // a gap.
            if (CurrentOrientation == Android.Content.Res.Orientation.Portrait)
            {
                _leftTableCell.LayoutParameters = new TableRow.LayoutParams(WorkWidthPX, ViewGroup.LayoutParams.WrapContent);
            }
            else
            {
                _leftTableCell.LayoutParameters = new TableRow.LayoutParams(WorkWidthPX / 2, ViewGroup.LayoutParams.WrapContent);
                _leftTableCell.SetPadding(0, 0, 20, 0);
                _rightTableCell = new UILinearLayout(this, ViewGroup.LayoutParams.WrapContent)
                {
                    LayoutParameters = new TableRow.LayoutParams(WorkWidthPX / 2, ViewGroup.LayoutParams.WrapContent)
                };
            }

            _lstOrders = new UIListView(this)
            {
                ItemView = new ArchiveOrdersListItem(this),
                Divider = _divider,
                DividerHeight = _dividerHeight
            };
            
            _view = new UILinearLayout(this);
            var viewPageHeader = new UIViewPagerPageHeader(this, Resource.String.ARCHIVE_ORDERS_TITLE);
            viewPageHeader.SetPadding(0, UIConstants.PagerNativeTitleSizePX, 0, UIConstants.PagerNativeTitleSizePX);

            // One text view serves two messages. UpdateList switches it to the wait text and makes
            // it visible, and ShowNoItems switches it to no-orders and shows it only when there
            // are no orders.
            _txtNoItemsAndWait = new UITextView(this, Resource.String.LBL_ARCHIVE_ORDERS_WAIT, false)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Visibility = ViewStates.Gone,
                Gravity = GravityFlags.Center
            };
            
            _lbSuccessfully = new UINameValue(Resource.String.LBL_ORDERS_TOTAL_SUCCESSFUL, null, this);
            _lbUnsuccessfully = new UINameValue(Resource.String.LBL_ORDERS_TOTAL_UNSUCCESSFUL, null, this);
            _hdDelimiter = new UIHorizontalDelimiter(this);
            _hdBlankSpace = new UIBlankSpace(this, UIConstants.GroupDelimiterSizePX);
            // Each period is measured back from the current time at the moment it is picked. For
            // example, choosing one week at 10:00 gives a start of 10:00 seven days earlier. The
            // cancel item finishes the activity.
            _menuPeriod = new UIPopupMenu(this, Resource.String.MENU_TITLE_ARCHIVE_ORDERS_PERIOD,
                new List<IUIPopupMenuItem>
                {
                    new MenuItem(Resource.Drawable.ic_calendar_mode, Resource.String.MENU_LBL_ARCHIVE_ORDERS_PERIOD_1D, () => SelectedPeriod = DateTime.Now.AddHours(-24)),
                    new MenuItem(Resource.Drawable.ic_calendar_mode, Resource.String.MENU_LBL_ARCHIVE_ORDERS_PERIOD_1W, () => SelectedPeriod = DateTime.Now.AddDays(-7)),
                    new MenuItem(Resource.Drawable.ic_calendar_mode, Resource.String.MENU_LBL_ARCHIVE_ORDERS_PERIOD_1M, () => SelectedPeriod = DateTime.Now.AddMonths(-1)),
                    new MenuItem(
                        Resource.Drawable.ic_back, 
                        Resource.String.LBL_CANCEL, 
                        Finish)
                })
            {
                DismissAction = Finish
            };

            _view.AddView(viewPageHeader);
            _view.AddView(_txtNoItemsAndWait);
            _leftTableCell.AddView(_lbSuccessfully);
            
            if (CurrentOrientation == Android.Content.Res.Orientation.Portrait)
            {
                _leftTableCell.AddView(_lbUnsuccessfully);
            }
            else
            {
                // In landscape the right cell was created above, which is why the null-forgiving
                // operator holds here.
                _rightTableCell!.AddView(_lbUnsuccessfully);
            }

            _tableRow.AddView(_leftTableCell);
            if (_rightTableCell != null)
            {
                _tableRow.AddView(_rightTableCell);
            }
            
            _tableView.AddView(_tableRow);
            _view.AddView(_tableView);
            _view.AddView(_hdDelimiter);
            _view.AddView(_hdBlankSpace);
            _view.AddView(_lstOrders);

            _clickEventHandler = (s, a) => _menuPeriod.Run(_view);
            _view.Click += _clickEventHandler;

            SetupView(_view, false);
        }

        private void ShowNoItems()
        {
            _txtNoItemsAndWait.ResourceId = Resource.String.LBL_ARCHIVE_ORDERS_NO_ORDERS;
            // A null _orders makes the comparison false. For example, _orders null or of length 0
            // shows "no orders", while length 3 hides it.
            _txtNoItemsAndWait.Visibility = _orders?.Length > 0 
                ? ViewStates.Gone 
                : ViewStates.Visible;
        }
        
        private void SetupTotals()
        {
            // Only two statuses are counted. For example, five orders with three successful, one
            // unsuccessful and one in another state show 3 and 1.
            var foSuccessfull = _orders?.Count(x => x.Stt == OrderStt.FinishedSuccessfully) ?? 0;
            var foUnsuccessfull = _orders?.Count(x => x.Stt == OrderStt.FinishedUnsuccessfully) ?? 0;
            
            _lbSuccessfully.LabelValueText = foSuccessfull.ToString();
            _lbUnsuccessfully.LabelValueText = foUnsuccessfull.ToString();

            // The totals, delimiter and blank space appear only when at least one order is
            // present, and all four use the same test.
            _lbSuccessfully.Visibility =
                _orders?.Length > 0
                    ? ViewStates.Visible
                    : ViewStates.Gone;

            _lbUnsuccessfully.Visibility =
                _orders?.Length > 0
                    ? ViewStates.Visible
                    : ViewStates.Gone;

            _hdDelimiter.Visibility =
                _orders?.Length > 0
                    ? ViewStates.Visible
                    : ViewStates.Gone;

            _hdBlankSpace.Visibility =
                _orders?.Length > 0
                    ? ViewStates.Visible
                    : ViewStates.Gone;
        }
        
        private void UpdateList()
        {
            // The old list is replaced by a new, empty one instead of having its items cleared, so
            // earlier results disappear at once. The new list is appended as the last child of the
            // page, and a later assignment to Orders fills it.
            _view.RemoveView(_lstOrders);
            _lstOrders = new UIListView(this)
            {
                ItemView = new ArchiveOrdersListItem(this),
                Divider = _divider,
                DividerHeight = _dividerHeight
            };
            
            _view.AddView(_lstOrders);
            
            _txtNoItemsAndWait.ResourceId = Resource.String.LBL_ARCHIVE_ORDERS_WAIT;
            _txtNoItemsAndWait.Visibility = ViewStates.Visible;
            
            // The request ends one day after now. For example, a request made at 10:00 asks for
            // orders up to 10:00 tomorrow.
            var to = DateTime.Now.AddDays(1);
            
            var request = new DataOrderArchiveAcquisition
            {
                Lang = NorviVik.Platform.Language,
                From = SelectedPeriod,
                To = to
            };
            
            // When Global.I is null no request is sent, and the wait text stays visible.
            Global.I?.ClientSendMessage(request);
        }
        
        #endregion
    }
}
