/*
 * Builds the desktop pages that list current orders and preliminary orders. Each list sits under a
 * balance warning, an empty-list notice and a row showing how long no GPS position has been
 * received. The base view owns those header rows. While its page is selected, it subscribes to
 * location and GPS status events and runs a background loop that re-checks the GPS row every few
 * seconds; leaving the page stops the loop and unsubscribes. The two derived views rebuild their
 * list only when the last order, the count or the filter settings change, and otherwise just
 * redraw rows whose distance was recalculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.Platform;
using BradeLin.UI;
using WelviRex;
using WelviRex.Xchg;
using static GarvoNo.StoredUserData;
using Object = Java.Lang.Object;

namespace BradeLin.Desktop
{
    /// <summary>
    /// Base page for order lists that holds the header rows and the GPS monitoring. Derived
    /// constructors create _lstOrders and append it below the header rows; derived OnDataChanged
    /// overrides call this base afterwards so the notices reflect the current list.
    /// </summary>
    public class DesktopOrdersBaseView : DesktopInnerView
    {
		//false - показывать все заказы независимо о активного фильтра
		public static bool FilterParametersChanged = false;	//в момент нажатия Ок в фильтре

		#region Поля класса
		/// <summary>
		/// Filter and auto-capture settings the on-air list was last built with; they are compared
		/// with the stored user data to decide whether the list must be rebuilt.
		/// </summary>
		protected bool _isFilterEnabled = false;    //true - фильтр включен
        protected bool _isAutoCaptureEnabled = false;   //true - включена автосяватка
        /// <summary>
        /// Id of the last non-null order when the list was last built; 0 means there was none, or
        /// that the next data change should rebuild the list.
        /// </summary>
        protected int _lastOrderId = 0;

        /// <summary>
        /// Root container whose children are, in order, the balance warning, the empty notice, the
        /// GPS row, and then the list added by a derived constructor.
        /// </summary>
        protected readonly UILinearLayout _view;
        protected readonly ActivityDesktop _mainView;
        protected readonly UILinearLayout _balanceTooLowView;
        /// <summary>
        /// Kept in fields so that the exact delegates added in PageSelected can be removed again in
        /// OtherPageSelected.
        /// </summary>
        private readonly GPSStatusChangeNotifier _gpsStatusChangeEvent;
        private readonly LocationChangeNotifier _locationChangeEvent;
        protected readonly UITextView _txtBalanceTooLow;
        protected readonly UITextView _txtNoItems;
        protected readonly UILinearLayout _lNoGPS;
        private readonly UINameValue _nvNoGPS;
        /// <summary>
        /// Not readonly because the on-air and preliminary views replace it with a fresh list view
        /// on each rebuild.
        /// </summary>
        protected UIListView _lstOrders;
        #endregion

        public DesktopOrdersBaseView(ActivityDesktop mainView) : base()
        {
            _mainView = mainView;

            //Показываем, что недостаточно средств на балансе
            _balanceTooLowView = new UILinearLayout(mainView, -2, -1)
            {
                Visibility = ViewStates.Gone
            };
            // LayoutParams(-1, -2) are Android's match-parent width and wrap-content height.
            _txtBalanceTooLow = new UITextView(mainView, -1)
            {
                LayoutParameters = new LinearLayout.LayoutParams(-1, -2),
                Gravity = GravityFlags.Center
            };
			UIHorizontalDelimiter delimiter = new UIHorizontalDelimiter(mainView, 1);
			UIBlankSpace blank = new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX);
			_balanceTooLowView.AddView(_txtBalanceTooLow);
			_balanceTooLowView.AddView(delimiter);
			_balanceTooLowView.AddView(blank);

			//Показываем, что список ордеров пуст
			_txtNoItems = new UITextView(mainView, -1)
            {
                LayoutParameters = new LinearLayout.LayoutParams(-1, -2),
                Visibility = ViewStates.Gone,
                Gravity = GravityFlags.Center
            };

            //Показываем состояние GPS
            _lNoGPS = new UILinearLayout(mainView, -2, -1)
            {
                Visibility = ViewStates.Gone
            };
            // The value starts empty and is filled with the elapsed time by SetupGPSState.
            _nvNoGPS = new UINameValue(Resource.String.OrdersGPSState, "", mainView);
			_lNoGPS.AddView(_nvNoGPS);
			_lNoGPS.AddView(new UIHorizontalDelimiter(mainView, 1));

			_view = new UILinearLayout(mainView, -2, -1);
            _view.SetGravity(GravityFlags.Top);
            _view.AddView(_balanceTooLowView);
            _view.AddView(_txtNoItems);
            _view.AddView(_lNoGPS);

            _gpsStatusChangeEvent = new GPSStatusChangeNotifier(SetupGPSState);
            // Any location update counts as proof that GPS works, so the row is recomputed as if
            // the status were On.
            _locationChangeEvent = new LocationChangeNotifier(currentLocation =>
            {
                SetupGPSState(GPSStatus.On);
            });
        }
        /// <summary>
        /// Takes a string resource id, so each derived view can set its own empty-list message.
        /// </summary>
        protected int NoItemsResource { set => _txtNoItems.SetText(value); }
        public override View View => _view;
        public override string Title => Global.ResourceGetString(Resource.String.CDOrders);

        /// <summary>
        /// Decides whether the no-GPS row is shown and what elapsed time it displays. It can be
        /// called from any thread because all view changes are posted to the UI thread.
        /// </summary>
        private void SetupGPSState(GPSStatus status) 
        {
            if (!(_mainView?.IsRunning ?? false))
            {
                return;
            }
            if (_lNoGPS == null || _nvNoGPS == null)
            {
                return;
            }

            // The activity can stop between posting and running the callback, so the same checks
            // are repeated inside it.
            Global.RunOnUiThread(() =>
            {
                if (!(_mainView?.IsRunning ?? false))
                {
                    return;
                }

                if (_lNoGPS == null || _nvNoGPS == null)
                {
                    return;
                }
                // When the driver is off shift, the row is always hidden.
                if (!(SessionData.I?.IsOnShift ?? false))
                {
                    _lNoGPS.Visibility = ViewStates.Gone;
                    return;
                }
                DateTime lastLocationAcquisition = Global.I?.Location?.LastLocationAcquisition ?? DateTime.MinValue;
                DateTime lastKnownLocationAcquisition = Global.I?.Location?.LastKnownLocationAcquisition ?? Global.I?.Location?.LocationAcquisitionStartTime ?? DateTime.MinValue;
                // Takes the later of the last fix and the last known fix (or the acquisition
                // start), so the newest evidence of a position is the one that counts.
                lastLocationAcquisition = new DateTime(Math.Max(lastLocationAcquisition.Ticks, lastKnownLocationAcquisition.Ticks));
                bool? currentLocationAvailable = Global.I?.Location?.CurrentLocationAvailable;
                // The row appears when no current location is available, or when the status is not
                // On and the newest fix is at least 30 seconds old. A status of On with an
                // available location hides the row even if the fix is old.
                if (!currentLocationAvailable.GetValueOrDefault() 
                    || (status != GPSStatus.On && (DateTime.Now - lastLocationAcquisition).TotalSeconds >= 30))
                {
                    long tmp = lastLocationAcquisition.Ticks;
                    DateTime shiftStart = SessionData.I?.Shift?.STARTDT ?? SessionData.I ?.StartTime ?? DateTime.MinValue;
                    // Elapsed time is never counted from before the shift start. With a last fix
                    // at 10:00:00, a shift start at 10:05:00 and now 10:06:00, the row shows 60
                    // seconds, formatted by OrderHelpers.FormatTime.
                    lastLocationAcquisition = new DateTime(Math.Max(tmp, shiftStart.Ticks));
                    _nvNoGPS.LabelValueText = OrderHelpers.FormatTime((int)(DateTime.Now - lastLocationAcquisition).TotalSeconds);
                    _lNoGPS.Visibility = ViewStates.Visible;
                    return;
                }
                _lNoGPS.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Refreshes the empty notice, the balance warning and the GPS row. It then clears the
        /// static FilterParametersChanged, which is shared by every order view.
        /// </summary>
        public override void OnDataChanged()
        {
            lock (this)
            {
                base.OnDataChanged();
                ShowNoItems();
                ShowBalanceTooLow();
                SetupGPSState(Global.I?.Location?.Status ?? default(GPSStatus));
                FilterParametersChanged = false;
            }
        }
        /// <summary>
        /// Clearing the id makes the next data change rebuild the list whenever a non-null last
        /// order exists, because its id no longer matches.
        /// </summary>
        public void Refresh()
        {
            _lastOrderId = 0;
        }

        protected void ShowNoItems()
        {
            if (!(_mainView?.IsRunning ?? false))
            {
                return;
            }
            // The notice is shown when the list is missing or empty, or when it both starts and
            // ends with null entries.
            _txtNoItems.Visibility = _lstOrders?.Items?.FirstOrDefault() == null 
                && _lstOrders?.Items?.LastOrDefault() == null ?
                ViewStates.Visible : ViewStates.Gone;
        }

        private void ShowBalanceTooLow()
        { 
            // When the driver may not see the balance, the method returns without changing the
            // warning's current visibility.
            if (!(ServiceSettings.I?.DriverCanSeeBalance ?? false))
            {
                return;
            }
            if (!(_mainView?.IsRunning ?? false))
            {
                return;
            }
            long? balance = SessionData.I?.Profile?.BALANCE;
            long? balanceLimit = ServiceSettings.I?.BalanceLimit;
            // This is a lifted comparison, so if either value is null the result is false and the
            // warning is hidden. A balance of 50 with a limit of 100 shows the warning.
            if ((balance < balanceLimit))
            {
                _txtBalanceTooLow.Text = SolvoTia.RegisterMessages.MessageBuilder.BalanceTooLowString();
                _balanceTooLowView.Visibility = ViewStates.Visible;
                return;
            }
            _balanceTooLowView.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// Virtual so derived pages can add styling; while the page is selected, it is subscribed
        /// to UIStyle.OnStyleChanged.
        /// </summary>
        public virtual void ApplyStyle()
        {
			_txtBalanceTooLow?.SetTextColor(UIStyle.RedColor);
		}
        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            switch (requestCode)
            {
                // Only an Ok result for request code 0 calls
                // SessionData.RaiseOnDataChanged(false); other codes and results get only the base
                // handling.
                case 0:     //с формуляра заявки
                    if(resultCode == Result.Ok)
                    {
                        SessionData.I?.RaiseOnDataChanged(false);
                    }
                    break;
            }
        }
        /// <summary>
        /// The subscriptions made here are undone by OtherPageSelected. The lock keeps this method
        /// from interleaving with OnDataChanged on the same view.
        /// </summary>
        public override void PageSelected()
        {
            lock (this)
            {
                base.PageSelected();
                SetupGPSState(Global.I?.Location?.Status ?? default(GPSStatus));
                ApplyStyle();
                if (Global.I?.Location != null)
                {
                    Global.I.Location.LocationChangeEvent += _locationChangeEvent;
                    Global.I.Location.GPSStatusChangeEvent += _gpsStatusChangeEvent;
                }
                UIStyle.OnStyleChanged += ApplyStyle;

                //Обновим состояния слишком долгого отсутствия положения
                _stopSetupGPSState = false;
                // A new loop thread starts on each selection. It re-evaluates the GPS row so the
                // elapsed time keeps growing even when no events arrive, and it exits once
                // OtherPageSelected sets the stop flag.
                new Thread(new ParameterizedThreadStart(obj => {
                    Random random = new Random();
                    while (!_stopSetupGPSState)
                    {
                        SetupGPSState(Global.I?.Location?.Status ?? default(GPSStatus));
                        // random.Next(-5, 0) returns a value from -5 to -1, so the pause between
                        // checks is 5 to 9 seconds.
                        int randomTime = 10 + random.Next(-5, 0);
                        // The loop sleeps in 100 ms steps so that a stop request ends the wait
                        // within about one step instead of after the full pause.
                        for (int i = 0; !_stopSetupGPSState && i < randomTime * 1000; i += sleepStep)
                        {
                            Thread.Sleep(sleepStep);
                        }                            
                    }
                })).Start();
            }
        }
        private bool _stopSetupGPSState;
        private const int sleepStep = 100;

        /// <summary>
        /// Pairs with PageSelected: it stops the loop and removes the handlers so they no longer
        /// update this page while another page is shown.
        /// </summary>
        public override void OtherPageSelected()
        {
            base.OtherPageSelected();
            _stopSetupGPSState = true;
            if (Global.I?.Location != null)
            {
                Global.I.Location.LocationChangeEvent -= _locationChangeEvent;
                Global.I.Location.GPSStatusChangeEvent -= _gpsStatusChangeEvent;
            }
            UIStyle.OnStyleChanged -= ApplyStyle;
        }
    }

    #region Представления ордеров и предварительных ордеров
    /// <summary>
    /// Page for current orders; its list may contain a null entry, which is rendered as the filter
    /// button.
    /// </summary>
    public class DesktopOrdersOnAirView : DesktopOrdersBaseView
    {
        public DesktopOrdersOnAirView(ActivityDesktop mainView) : base(mainView)
        {
            _lstOrders = new UIListView(mainView, -1)
            {
                ItemView = new OrdersListItem(mainView)
            };
            NoItemsResource = Resource.String.OrdersNoItems;
            _view.AddView(_lstOrders);
        }

        /// <summary>
        /// When a current stop text exists, it replaces the title. Otherwise the count leaves out
        /// the null filter-button entry, so five entries including one null show "(4)".
        /// </summary>
        public override string Title => 
            !string.IsNullOrWhiteSpace(SessionData.I?.CurrentStopText)
            ? SessionData.I?.CurrentStopText
            : Global.ResourceGetString(Resource.String.CDOrders) +
                $" ({(((_lstOrders?.Items?.Count() ?? 0) - ((_lstOrders?.Items?.Any(x => x == null) == true) ? 1 : 0)).ToString())})";

        /// <summary>
        /// Chooses between a cheap refresh and a full rebuild of the list view. It captures the old
        /// list's scroll positions and count first so the scroll can be restored after a rebuild.
        /// </summary>
        public override void OnDataChanged()
        {
            lock (this)
            {
                int currentLastVisiblePosition = _lstOrders.LastVisiblePosition;
                int currentFirstVisiblePosition = _lstOrders.FirstVisiblePosition;
                int currentCount = _lstOrders.Count;
                List<DataOrder> ordersToShow = SessionData.I?.OrdersToShow;
                var lastOrder = ordersToShow?.LastOrDefault(x => x != null);
                int countOrdersToShow = ordersToShow?.Count ?? 0;
                var storedData = Global.I?.UserData;
                // The fast paths apply only when the filter and auto-capture settings match those
                // the list was built with and no filter change was confirmed since.
                if (_isFilterEnabled == (storedData?.IsFilterEnabled ?? false) &&
                    _isAutoCaptureEnabled == (storedData?.IsAutoCaptureEnabled ?? false) && !FilterParametersChanged)
                {
                    // A single null entry with no orders means only the filter button is shown,
                    // and the old list already holds exactly that.
                    if (lastOrder == null && countOrdersToShow == 1 && countOrdersToShow == currentCount)	//только заголовок
                    {
                        base.OnDataChanged();
                        return;
                    }
                    // If the last order is the same (or there are no orders) and the count is
                    // unchanged, the content is kept. Only rows whose distance was recalculated
                    // are redrawn, and their flags are cleared so they are not redrawn again.
                    if (lastOrder?.OrderId == _lastOrderId || countOrdersToShow == 0)
                    {
                        if (countOrdersToShow == currentCount)
                        {
                            bool needRefresh = false;
                            ordersToShow?.ForEach(x =>
                            {
                                if (x != null && x.DistanceCalculationCompletionNeedProcess)	//изменилась дистанция без изменения OnDataChanged, так как скорее всего данные для расчета просто обновились
                                {
	                                needRefresh = true;
	                                x.DistanceCalculationCompletionNeedProcess = false;
								}
							});
							if (needRefresh)
                            {
								_lstOrders.Items = ordersToShow;    //перерисовка внтутренностей кнопок
							}
                            base.OnDataChanged();
                            return;
                        }
                    }
                }

                //определим pisition lastOrder до обновления элеменов интерфейса
                _lastOrderId = lastOrder?.OrderId ?? 0;
                _isFilterEnabled = (storedData?.IsFilterEnabled ?? false);
                _isAutoCaptureEnabled = storedData?.IsAutoCaptureEnabled ?? false;
                // Rebuild path: after recording the new last order and settings, the old list view
                // is replaced with a new one bound to the current orders.
                _view.RemoveView(_lstOrders);
                _lstOrders = new UIListView(_mainView, -1)
                {
                    ItemView = new OrdersListItem(_mainView),
                    Items = ordersToShow
                };
                _view.AddView(_lstOrders);

                // Restores the end the user was watching. With last-on-bottom, the new list
                // scrolls down only if the old last row was visible; otherwise it scrolls up only
                // if the first row was visible. For example, an old count of 10 with last visible
                // position 9 scrolls to the bottom, while position 6 does not scroll.
                if (Global.I?.UserData?.OrdersListLastOnBottom ?? false)
                {
                    if (currentLastVisiblePosition >= (currentCount - 1))   //последний элемент был виден
                    {
                        _lstOrders.ToBottom();
                    }
                }
                else
                {
                    if (currentFirstVisiblePosition <= 0)  //первый элемент был виден
                    {
                        _lstOrders.ToTop();
                    }
                }
                base.OnDataChanged();
            }
        }

        /// <summary>
        /// Rebinds the list to the current orders and scrolls to the configured end on every
        /// selection.
        /// </summary>
        public override void PageSelected()
        {
            lock (this)
            {
                base.PageSelected();
                var ordersToShow = SessionData.I?.OrdersToShow;
                _lstOrders.Items = ordersToShow;
                //определим pisition lastOrder до обновления элеменов интерфейса
                var lastOrder = ordersToShow?.LastOrDefault(x => x != null);
                // Stores the last order id when it differs from the saved one, and resets it to 0
                // when it matches. Saved 0 and last 42 gives 42; saved 42 and last 42 gives 0, so
                // the next data change with that order rebuilds the list.
                _lastOrderId = (lastOrder?.OrderId ?? 0) != _lastOrderId ? lastOrder?.OrderId ?? 0 : 0;
                _isFilterEnabled = Global.I?.UserData?.IsFilterEnabled ?? false;
                _isAutoCaptureEnabled = Global.I?.UserData?.IsAutoCaptureEnabled ?? false;
                if (Global.I?.UserData?.OrdersListLastOnBottom == true)
                {
                    _lstOrders.ToBottom();
                }
                else
                {
                    _lstOrders.ToTop();
                }
                ShowNoItems();
                Global.I?.SetCurrentViewIsOrderView(true);
            }
        }
        /// <summary>
        /// Clearing the items makes the list rebind when the page is shown again, so row selection
        /// is redrawn.
        /// </summary>
        public override void OtherPageSelected()
        {
            base.OtherPageSelected();
            //требуется обновлять список когда переключаемся на другой список - обновть выделение эллементов
            if (_lstOrders?.Items != null)
            {
                _lstOrders.Items = null;
            }
            Global.I?.SetCurrentViewIsOrderView(false);
        }
    }

    /// <summary>
    /// Page for preliminary orders. It uses the same update scheme as the on-air view, but without
    /// the filter checks and with its own last-on-bottom setting.
    /// </summary>
    public class DesktopOrdersPreliminaryView : DesktopOrdersBaseView
    {
        public DesktopOrdersPreliminaryView(ActivityDesktop mainView) : base(mainView)
        {
            _lstOrders = new UIListView(mainView, -1)
            {
                ItemView = new OrdersListItem(mainView)
            };
            NoItemsResource = Resource.String.PreliminaryOrdersNoItems;
            _view.AddView(_lstOrders);
        }

        /// <summary>
        /// Counts every entry, including null ones.
        /// </summary>
        public override string Title => 
            !string.IsNullOrWhiteSpace(SessionData.I?.CurrentStopText)
            ? SessionData.I?.CurrentStopText            
            : Global.ResourceGetString(Resource.String.CDPreliminaryOrders) + 
                $" ({(_lstOrders?.Items?.Count() ?? 0).ToString()})";

        /// <summary>
        /// Makes the same decision as the on-air view. An unchanged last order (or an empty list)
        /// with the same count only redraws recalculated rows; anything else rebuilds the list view
        /// and restores the scroll end.
        /// </summary>
        public override void OnDataChanged()
        {
            lock (this)
            {
                int currentLastVisiblePosition = _lstOrders.LastVisiblePosition;
                int currentFirstVisiblePosition = _lstOrders.FirstVisiblePosition;
                int currentCount = _lstOrders.Count;

                var preliminaryOrdersToShow = SessionData.I?.PreliminaryOrdersToShow;
                var lastOrder = preliminaryOrdersToShow?.LastOrDefault(x => x != null);
                int countPreliminaryOrdersToShow = preliminaryOrdersToShow?.Count ?? 0;
                if (lastOrder?.OrderId == _lastOrderId || countPreliminaryOrdersToShow == 0)
                {
                    if (countPreliminaryOrdersToShow == currentCount)
                    {
                        bool needRefresh = false;
                        preliminaryOrdersToShow?.ForEach(x =>
                        {
                            if (x != null && x.DistanceCalculationCompletionNeedProcess)	//изменилась дистанция без изменения OnDataChanged, так как скорее всего данные для расчета просто обновились
                            {
                                needRefresh = true;
                                x.DistanceCalculationCompletionNeedProcess = false;
                            }
                        });
                        if (needRefresh)
                        {
                            _lstOrders.Items = preliminaryOrdersToShow;    //перерисовка внтутренностей кнопок
                        }
                        base.OnDataChanged();
                        return;
                    }
                }

                _lastOrderId = lastOrder?.OrderId ?? 0;
                _view.RemoveView(_lstOrders);
                _lstOrders = new UIListView(_mainView, -1)
                {
                    ItemView = new OrdersListItem(_mainView),
                    Items = preliminaryOrdersToShow
                };
                _view.AddView(_lstOrders);
                if (Global.I?.UserData?.PreliminaryOrdersListLastOnBottom ?? false)
                {
                    if (currentLastVisiblePosition >= (currentCount - 1))   //последний элемент был виден
                    {
                        _lstOrders.ToBottom();
                    }
                }
                else
                {
                    if (currentFirstVisiblePosition <= 0)  //первый элемент был виден
                    {
                        _lstOrders.ToTop();
                    }
                }
                base.OnDataChanged();
            }
        }

        public override void PageSelected()
        {
            lock (this)
            {
                base.PageSelected();
                var preliminaryOrdersToShow = SessionData.I?.PreliminaryOrdersToShow;
                _lstOrders.Items = preliminaryOrdersToShow;
                var lastOrder = preliminaryOrdersToShow?.LastOrDefault(x => x != null);
                // Same toggle as the on-air view: a matching id is reset to 0 so that the next
                // data change rebuilds the list.
                _lastOrderId = (lastOrder?.OrderId ?? 0) != _lastOrderId ? lastOrder?.OrderId ?? 0 : 0;
                if (Global.I?.UserData?.PreliminaryOrdersListLastOnBottom ?? false)
                {
                    _lstOrders.ToBottom();
                }
                else
                {
                    _lstOrders.ToTop();
                }
                ShowNoItems();
                Global.I?.SetCurrentViewIsOrderView(true);
            }
        }
        /// <summary>
        /// Clearing the items forces a rebind when the page is shown again.
        /// </summary>
        public override void OtherPageSelected()
        {
            base.OtherPageSelected();
            //требуется обновлять список когда переключаемся на другой список - обновть выделение эллементов
            if (_lstOrders?.Items != null)
            {
                _lstOrders.Items = null;
            }
            Global.I?.SetCurrentViewIsOrderView(false);
        }
    }
    #endregion

    #region Цикл строк в oredersListView события
    /// <summary>
    /// Row factory used by both pages. It caches one filter button per factory instance and reuses
    /// it for null entries.
    /// </summary>
    internal sealed class OrdersListItem : IUIListItemView
    {
        private readonly UIActivity _context;
        private UIOrdersFilterButton _filterButton;

        public OrdersListItem(UIActivity context)
        {
            _context = context;
            _filterButton = null;
        }
        View IUIListItemView.GetView(IEnumerable<object> items, int position, View convertView, ViewGroup parent)
        {
            // A null item list or an out-of-range position returns null instead of throwing.
            if (items == null || position < 0 || position >= items.Count())
            {
                return null;
            }
            // The items must be a List<DataOrder>; any other collection type makes this cast
            // throw.
            var ordersItems = (List<DataOrder>)items;
            var order = ordersItems[position];
            if (order == null)
            {
                // A recycled filter button is refreshed with Setup and reused. Otherwise the
                // cached button is refreshed, and a new one is created only when none has been
                // cached yet.
                if (convertView is UIOrdersFilterButton)
                {
                    UIOrdersFilterButton uiOrdersFilterButton = convertView as UIOrdersFilterButton;
                    uiOrdersFilterButton.Setup();
                    return uiOrdersFilterButton;
                }
                if (_filterButton != null)
                {
                    _filterButton.Setup();
                    return _filterButton;
                }
                _filterButton = new UIOrdersFilterButton(_context);
                return _filterButton;
            }
            // A recycled filter button is never reused as an order row, so Create receives null
            // and builds a new row.
            return OrderListViewItem.Create(convertView is UIOrdersFilterButton ? null : 
                (OrderListViewItem)convertView, order, _context);
        }
    }
    #endregion
}
