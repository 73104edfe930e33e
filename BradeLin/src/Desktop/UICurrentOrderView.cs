/*
 * Displays the session's current order as a detail view. When a new order id first appears, it
 * also drives taximeter setup according to the order's status. The Order setter rebuilds the
 * content only when the order's hash changes, and it raises the static OnOrderDataChanged on each
 * change and on each clear. Click and long click both open the order commands activity. These
 * handlers and a SessionData change handler are attached when the view enters a window and removed
 * when it leaves. When session dictionaries change, ApplyStyle is called, which forces a rebuild
 * by clearing and reassigning the order.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using BradeLin.Common;
using BradeLin.Taximeter;
using BradeLin.Taximeter.Calculations;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;
using WelviRex.App;
using WelviRex.App.Enums;
using WelviRex.Xchg;
// ReSharper disable UnusedMember.Local

namespace BradeLin.Desktop
{
	/// <summary> Элемент интерфейса, который показывает текущий заказ. </summary>
	internal sealed class UICurrentOrderView : UILinearLayout, IStylized
	{
		/// <summary>
		/// Null means nothing is displayed. A new order with the same hash skips the whole update,
		/// including the taximeter steps.
		/// </summary>
		private int?	_displayedOrderHash;
		#region Construction

		public UICurrentOrderView(UIActivity context) : base(context, -2, -1)
		{
			_context = context;

			_clickEventHandler = (s, a) =>
			{
				if (!_context.IsRunning) return;
				if (_currentOrder == null) return;
				// This prevents a second copy of the commands activity from starting.
				if (ActivityCommandsOrder.Running) return;
				_context.StartActivityForResult(typeof (ActivityCommandsOrder), 0);
			};
			_longClickEventHandler = (s, a) =>
			{
				_clickEventHandler(s, a);
			};
			// Only dictionary changes matter here, because they require a restyle. The restyle
			// rebuilds views, so it is posted to the UI thread.
			_sessionDataChangedEventHandler = dictionariesChanged =>
			{
				if (!dictionariesChanged) return;
				if (!_context.IsRunning) return;
				if (_currentOrder == null) return;
				_context.RunOnUiThread(ApplyStyle);
			};
		}
		#endregion

		private readonly EventHandler _clickEventHandler;
		private readonly UIActivity	_context;
		private readonly EventHandler<LongClickEventArgs> _longClickEventHandler;
		private readonly SessionData.SessionDataChangedEventHandler	_sessionDataChangedEventHandler;

		/// <summary> Order. </summary>
		public DataOrder Order
		{
			set
			{
				lock (this)
				{
					// The field takes the newest object before the hash check, so it is current
					// even when the rebuild is skipped.
					_currentOrder = value;
					if (_currentOrder != null)
					{
						var newHash = _currentOrder.GetHashCode();
						if (_displayedOrderHash == newHash) return;
						_displayedOrderHash = newHash;
						RaiseOnOrderDataChanged();
						RemoveAllViews();
						_detailView = new UIOrderDetailView(_currentOrder, Context, true, false, true, false, false);
						_detailView.SetPadding(0, UIConstants.BaseLayoutHorizontalIndentPX, 0, UIConstants.BaseLayoutHorizontalIndentPX);
						_detailView.ShowOrderStatus();
						AddView(_detailView);
						// Taximeter steps run once per order id, not on every data change.
						if (_currentOrderId != _currentOrder.OrderId)
						{
							_currentOrderId = _currentOrder.OrderId;
							// For an order that is on place, stored calculations that came with
							// the order are loaded when none are held locally. If there is still
							// no local data, the store is requested from the server; otherwise the
							// taximeter activity is opened from a pool thread.
							if (_currentOrder.Stt == OrderStt.KcExecute && _currentOrder.SubStt == OrderSubStt.KcExecuteOnPlace)
							{
								if (!string.IsNullOrWhiteSpace(_currentOrder.TaximeterCalculations) &&
									!ManageTaximeterCalcStore.OrderDataPresent(_currentOrder.OrderId))
									ManageTaximeterCalcStore.I?.UpdateFromServer(_currentOrder);
								if (!ManageTaximeterCalcStore.OrderDataPresent(_currentOrder.OrderId))
									SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.CommonRequestStore, _currentOrder.OrderId, 0, 0);
								else if (_currentOrder.UsingTaximeter && TaximeterCalculate.Available)
									System.Threading.ThreadPool.QueueUserWorkItem(o => _context.StartActivity(typeof(ActivityTaximeter)));
							}
							else
							{
								// For an accepted, started or car-entered order that has local
								// data and uses an available taximeter, the taximeter is started
								// and its activity opened. For other orders at execute status or
								// later, calculations from the order are loaded when there is no
								// local copy.
								if ((_currentOrder.Stt == OrderStt.KcAccepted || _currentOrder.Stt == OrderStt.KcStarted || 
									(_currentOrder.Stt == OrderStt.KcExecute && _currentOrder.SubStt == OrderSubStt.KcExecuteCarEntered))
									&& ManageTaximeterCalcStore.OrderDataPresent(_currentOrder.OrderId) && _currentOrder.UsingTaximeter && TaximeterCalculate.Available)
								{
									SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterStart, _currentOrder.OrderId, 0, 0, MessageClasses.Taximeter);
									System.Threading.ThreadPool.QueueUserWorkItem(o => _context.StartActivity(typeof(ActivityTaximeter)));
								}
								else if (_currentOrder.Stt >= OrderStt.KcExecute && !string.IsNullOrWhiteSpace(_currentOrder.TaximeterCalculations) &&
									!ManageTaximeterCalcStore.OrderDataPresent(_currentOrder.OrderId))
									ManageTaximeterCalcStore.I?.UpdateFromServer(_currentOrder);
							}
							// This runs for every new order id, whatever branch was taken.
							TaximeterCalculate.I?.StartInBackgroundWhenAvailable();
						}
					}
					else
					{
						// Repeated clears do nothing and raise no event.
						if (_displayedOrderHash == null) return;
						_displayedOrderHash = null;
						_currentOrderId = 0;
						RaiseOnOrderDataChanged();
						RemoveAllViews();
					}
				}
			}
		}

		/// <summary> Применить новые стили. </summary>
		public void ApplyStyle()
		{
			lock (this)
			{
				// Clearing resets the hash so that the next assignment rebuilds the view.
				// Restoring the id stops the taximeter steps from repeating. The lock is
				// re-entrant with the setter's own lock. When no order is set, both assignments
				// return at once.
				var cOrderId	= _currentOrderId;
				var order		= _currentOrder;
				Order = null;
				_currentOrderId = cOrderId;
				Order = order;
			}
		}

		protected override void OnAttachedToWindow()
		{
			// The flag keeps repeated attaches from subscribing the handlers twice.
			if (!_attached)
			{
				_attached = true;
				Click += _clickEventHandler;
				LongClick += _longClickEventHandler;
				if (SessionData.I != null) SessionData.I.OnDataChanged += _sessionDataChangedEventHandler;
			}
			base.OnAttachedToWindow();
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();
			Click -= _clickEventHandler;
			LongClick -= _longClickEventHandler;
			if (SessionData.I != null) SessionData.I.OnDataChanged -= _sessionDataChangedEventHandler;
			// Resetting the flag lets a later attach subscribe again.
			_attached = false;
		}

		/// <summary> Raised when OnOrderDataChanged. </summary>
		public static event OrderDataChangedEventHandler OnOrderDataChanged;
		/// <summary> Order data changed event handler. </summary>
		public delegate void OrderDataChangedEventHandler();
		/// <summary>
		/// The event is static, so a change in any instance of this view notifies every subscriber.
		/// </summary>
		private static void RaiseOnOrderDataChanged()
		{
			OnOrderDataChanged?.Invoke();
		}

		private bool _attached;
		private DataOrder _currentOrder;
		private int _currentOrderId;
		private UIOrderDetailView _detailView;
 	}
}
