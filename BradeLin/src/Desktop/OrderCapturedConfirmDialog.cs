/*
 * Shows a full-screen popup announcing an order assigned to the driver, plays a sound for it, and
 * offers one button that closes the popup and switches the desktop to its status page. The static
 * Show method is the entry point. It keeps at most one popup, tracked in _instance under
 * _instanceLocker, and builds it on the UI thread of the current activity. When no suitable
 * activity is running, it retries from a pool thread. ShowAtLocation subscribes to order-data
 * changes, and Dismiss clears _instance, stops the sound and unsubscribes. The popup closes itself
 * once the current order no longer matches the shown one or its activity is gone.
 */
using System.Threading;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.Platform;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;
using EvbeBexConfig;
using WelviRex.App;
using WelviRex.Xchg;
using Object = Java.Lang.Object;
using Thread = System.Threading.Thread;

namespace BradeLin.Desktop
{
    /// <summary>
    /// Всплывающее окно, сообщающее о назначенном водителю заказе.
    /// </summary>
    internal sealed class OrderCapturedConfirmDialog : UIPopupWindow
	{
		private static readonly object _instanceLocker = new object();
		/// <summary>
		/// Non-null while a popup is shown; Running reads it and Show refuses to create a second
		/// popup while it is set.
		/// </summary>
		private static OrderCapturedConfirmDialog _instance;

		private readonly DataOrder _order;
        /// <summary>
        /// Set once so that only one Dismiss is posted to the UI thread, however many change events
        /// arrive.
        /// </summary>
        private volatile bool _finishing;
        /// <summary>
        /// Kept in a field so Dismiss can unsubscribe exactly the delegate that ShowAtLocation
        /// added.
        /// </summary>
        private UICurrentOrderView.OrderDataChangedEventHandler	_orderDataChangedEventHandler;

		public OrderCapturedConfirmDialog(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer){}

        /// <summary> Конструктор. </summary>
		private OrderCapturedConfirmDialog(UIActivity context, DataOrder order, bool appointment) : base(context)
		{
			lock (_instanceLocker) _instance = this;
			_context = context;
			_order	= order;
			// Full-size window with the mask background dims the whole screen; the rounded panel
			// is centred inside it.
			Width	= ViewGroup.LayoutParams.MatchParent;
			Height	= ViewGroup.LayoutParams.MatchParent;
			SetBackgroundDrawable(UIStyle.WindowMask);

			var root = new UILinearLayout(context, -2, -1) {LayoutParameters = new ViewGroup.LayoutParams(-1, -1) };
			root.SetGravity(GravityFlags.Center);
			var popupLayout = new UILinearLayout(context, -2, -1)
				{Background = new UIRoundedCorners(UIStyle.OrderAssignmentColor(appointment), UIRoundedCorners.Corners.all)};
			popupLayout.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, 
				UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX);

			var selectedText = new UITextView(context, appointment ? Resource.String.label_order_selected_appointment  : Resource.String.label_order_selected)
				{LayoutParameters = new ViewGroup.LayoutParams(-1, -2), Gravity = GravityFlags.Center };
			var orderView = new UIOrderDetailView(order, context, true, false, false, true);
			orderView.SetPadding(0, UIConstants.BaseLayoutHorizontalIndentPX, 0, UIConstants.BaseLayoutHorizontalIndentPX);
			var btRun = new UIButton(context, Resource.String.label_order_check, (s, a) =>
			{
				Dismiss();
				// The button only switches pages when the current activity is the desktop;
				// otherwise it just closes the popup.
				if (!(Global.I?.CurrentActivity is ActivityDesktop activityDesktop)) return;
				activityDesktop.SetPage(ActivityDesktop.PageNumbers.Status);
			}, false, false, ButtonType.Standard);

			var confirmLayoutButtonsLayout =
				new OrderSelectionConfirmDialog.ConfirmDialogButtonsLayout(context, UIConstants.OrderDialogButtonsHeightPX + UIConstants.BaseLayoutHorizontalIndentPX * 2);
			confirmLayoutButtonsLayout.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, 
				UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX);
			var btLayoutParams = new RelativeLayout.LayoutParams(BradeLin.UI.UIActivity.WorkWidthPX - UIConstants.BaseLayoutHorizontalIndentPX * 2, 
				ViewGroup.LayoutParams.WrapContent);
			confirmLayoutButtonsLayout.AddView(btRun, btLayoutParams);
			popupLayout.AddView(selectedText);
			popupLayout.AddView(orderView);
			popupLayout.AddView(confirmLayoutButtonsLayout);

			var scroll = new UIScrollView(context, -1);
			scroll.AddView(popupLayout);
			root.AddView(scroll);
			ContentView = root;
			Focusable			= true;
			OutsideTouchable	= false;
			AudioPlayer.I?.Play(appointment ? Songs.Appointment : Songs.OrderAssigned);
		}

		/// <summary> Running. </summary>
		public static bool Running => _instance != null;

		/// <summary> Show At Location. </summary>
		public override void ShowAtLocation(View parent)
		{
			if (parent == null) return;
			// Subscribing here rather than in the constructor ties the handler's lifetime to the
			// shown period, ending in Dismiss.
			_orderDataChangedEventHandler = OrderData_Changed;
            UICurrentOrderView.OnOrderDataChanged += _orderDataChangedEventHandler;
            Global.I?.DialogsClose();
            base.ShowAtLocation(parent);
		}

		/// <summary> Dismiss. </summary>
		public override void Dismiss()
		{
			// The unlocked check lets repeated calls return cheaply; the check under the lock
			// makes sure only one caller unsubscribes and dismisses.
			if (_instance == null) return;
			lock (_instanceLocker)
			{
				if (_instance == null) return;
				_instance = null;
				AudioPlayer.I?.Stop();
                UICurrentOrderView.OnOrderDataChanged -= _orderDataChangedEventHandler;
                base.Dismiss();
			}
		}

		/// <summary> Show. </summary>
		public static void Show(DataOrder order, bool appointment)
		{
			if (order == null) return;
			// Quick unlocked check; the UI-thread callback repeats it under the lock because
			// another Show may run in between.
			if (_instance != null) return;
			Global.I?.ResumeApplication();
			var activity = Global.I?.CurrentActivity;
			// Only a running activity other than the login screen hosts the popup; otherwise the
			// retry loop below is used.
			if (activity != null && activity.IsRunning && !(activity is ActivityLogin))
			{
				activity.RunOnUiThread(() =>
				{
					if (_instance != null) return;
					lock (_instanceLocker)
					{
						if (_instance != null) return;
						if (activity.Container == null) return;
						_instance = new OrderCapturedConfirmDialog(activity, order, appointment);
						_instance.ShowAtLocation(activity.Container);
					}
				});
				return;
			}
			System.Threading.ThreadPool.QueueUserWorkItem(o =>
			{
				// Polls once a second, up to 15 times, and calls Show again as soon as any
				// activity is running; after 15 failures the notice is dropped.
				for (var i = 0; i < 15; i++)
				{
					Thread.Sleep(1000);
					if (Global.I?.CurrentActivity?.IsRunning == true)
					{
						Show(order, appointment);
						break;
					}
				}
			});
		}

		private void OrderData_Changed()
		{
			// The activity does not run, so the popup is not dismissed through it now: a paused one's
			// waits for a change once it runs again; a gone one's is released (Dismiss disposes it).
			if (_context == null || !_context.IsRunning || _context.IsFinishing || _context.IsDestroyed)
			{
				if (_context == null || _context.IsFinishing || _context.IsDestroyed)
					Dismiss();
				return;
			}
			var order = SessionData.I?.CurrentOrder;
			// A missing current order, or one with a different OrderId, means the shown assignment
			// no longer applies.
			if (order == null || order.OrderId != _order.OrderId)
			{
				if (_finishing) return;
				lock (this)
				{
					if (_finishing) return;
					_finishing = true;
				}
				// Dismiss is posted to the UI thread because the change event may be raised on
				// another thread.
				Global.RunOnUiThread(Dismiss);
			}
		}
	}
}
