using Android.App;
using Android.OS;
using Android.Views;
using BradeLin.UI;
using SolvoTia;
using BradeLin.Common;
using System.Collections.Generic;
using System.Linq;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using BradeLin.SolvoTia.RegisterMessages;
using BradeLin.Taximeter;
using BradeLin.Taximeter.Calculations;

namespace BradeLin.Desktop
{
	/// <summary>
	/// Command tiles for the current order, opened from the order card on the Status page. The
	/// screen closes when the order disappears or is replaced by another one.
	/// </summary>
	[Activity]
	public class ActivityCommandsOrder : UIActivity
	{
		public static bool Running { get; private set; }

		List<CommandButton> _buttons;
		int _orderId;
		UILinearLayout _view;
		XchgClientStatusChangedEventHandler _xchgClientStatusChangedEventHandler;
		UICurrentOrderView.OrderDataChangedEventHandler _orderDataChangedEventHandler;

		/// <summary>
		/// The current order while it is still the one this screen was opened for; null otherwise.
		/// </summary>
		DataOrder Order
		{
			get
			{
				var order = SessionData.I?.CurrentOrder;
				return order != null && order.OrderId == _orderId ? order : null;
			}
		}

		protected override void OnCreate(Bundle bundle)
		{
			if (Global.I == null)
			{
				base.OnCreate(bundle);
				SetResult(Result.Canceled);
				Finish();
				return;
			}
			base.OnCreate(bundle);

			// Only one instance may run at a time, as with the status commands screen.
			if (Running)
			{
				SetResult(Result.Canceled);
				Finish();
				return;
			}
			Running = true;
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (Global.I == null || Global.I.ExitRequested || Order == null)
			{
				SetResult(Result.Canceled);
				Finish();
			}
		}

		protected override void OnDestroy()
		{
			if (Global.I?.Client != null)
			{
				Global.I.Client.XchgClientStatusChangedEvent -= _xchgClientStatusChangedEventHandler;
			}
			UICurrentOrderView.OnOrderDataChanged -= _orderDataChangedEventHandler;
			Running = false;
			base.OnDestroy();
		}

		protected override void SetupView()
		{
			if (Global.I == null || SessionData.I == null || Global.I.ExitRequested)
				return;

			var order = SessionData.I.CurrentOrder;
			if (order == null)
			{
				SetResult(Result.Canceled);
				Finish();
				return;
			}
			_orderId = order.OrderId;

			_view = new UILinearLayout(this, -2, -1);
			_view.SetGravity(GravityFlags.Top);
			var header = new UIViewPagerPageHeader(this, Resource.String.commands);
			header.SetPadding(0, UIConstants.PagerNativeTitleSizePX, 0, UIConstants.PagerNativeTitleSizePX);

			// "I am late" items: one per minute value the service offers, plus the item without a
			// time when allowed. The minutes go as the waiting duration, as in the assignment
			// dialog's time menu.
			List<IUIPopupMenuItem> lateMenuItems = new List<IUIPopupMenuItem>();
			if (ServiceSettings.I?.DriverOrderLateTimeMenu != null)
				lateMenuItems.AddRange(ServiceSettings.I.DriverOrderLateTimeMenu.Select(minutes => new MenuItem(Resource.Drawable.aaa038_table, -1, () =>
				{
					SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.DriverIsLate, _orderId, minutes, 0);
				}, null){ Text = MessageBuilder.OrderLateString(minutes) }));
			if (ServiceSettings.I?.DriverOrderLateWithoutTime == true)
				lateMenuItems.Add(new MenuItem(Resource.Drawable.aaa038_table, -1, () =>
				{
					SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.DriverIsLate, _orderId, 0, 0);
				}, null){ Text = MessageBuilder.OrderLateString(0) });
			UIPopupMenu menuLate = new UIPopupMenu(this, Resource.String.OrderCountDownLatingMessage, lateMenuItems)
			{
				DismissAction = new UIPopupMenuAction(ActivateButtons),
				SelectedAction = new UIPopupMenuAction(() =>
				{
					SetResult(Result.Ok);
					Finish();
				})
			};

			ContactingMenu menuContacting = new ContactingMenu(this, order)
			{
				DismissAction = new UIPopupMenuAction(ActivateButtons)
			};

			this._buttons = new List<CommandButton>()
			{
				new CommandButton(this, Resource.String.OrderCountDownLatingMessage, Resource.Drawable.aaa038_table, menuLate.Run, false)
				{
					CanActivate = s => Order?.Stt == OrderStt.DriverReady
					&& Order?.CarArrivedSent != true
					&& menuLate.Items?.Any() == true
				},
				new CommandButton(this, Resource.String.DialogConfirmationCarArrived, Resource.Drawable.state_cw, s =>
				{
					// The same step as the arrival hint: marked first so the hint does not ask
					// again, and queued while the link is down.
					var o = Order;
					if (o == null || o.CarArrivedSent)
						return;
					o.CarArrivedSent = true;
					SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.PutCoordinates, o.OrderId, 0, 0, MessageClasses.Current);
				})
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => Order?.Stt == OrderStt.DriverReady
					&& Order?.CarArrivedSent != true
					&& !TaximeterCalculate.IsRunningOrFinished
				},
				new CommandButton(this, Resource.String.ymsg_order_status__client_in_car, Resource.Drawable.state_prg, s =>
				{
					// The same step as the "client in car" hint: with a stopped taximeter the
					// with-client state is set again, otherwise the client is put in the car once;
					// either way the taximeter screen opens to start the meter.
					var o = Order;
					if (o == null)
						return;
					if (o.UsingTaximeter && TaximeterCalculate.Available && TaximeterCalculate.State == TaximeterState.Finished)
						SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.SetWithClientState, o.OrderId, 0, 0, MessageClasses.Current);
					else
					{
						if (o.WithClientSent || TaximeterCalculate.IsRunningOrFinished)
							return;
						o.WithClientSent = true;
						SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.PutInCar, o.OrderId, 0, 0, MessageClasses.Current);
						if (!(o.UsingTaximeter && TaximeterCalculate.Available))
							return;
					}
					var activity = Global.I?.CurrentActivity;
					if (activity != null && !(activity is ActivityTaximeter))
					{
						Global.I.NeedStartTaximeterWhenOpenForm = true;
						activity.StartActivity(typeof(ActivityTaximeter));
					}
				})
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => Order != null
					&& Order.Stt >= OrderStt.ClientMeet
					&& Order.Stt < OrderStt.InProgress
					&& ((Order.UsingTaximeter && TaximeterCalculate.Available && TaximeterCalculate.State == TaximeterState.Finished)
						|| (!Order.WithClientSent && !TaximeterCalculate.IsRunningOrFinished))
				},
				new CommandButton(this, Resource.String.IdlingMinutesLabel, Resource.Drawable.state_wait, s =>
				{
					var o = Order;
					if (o == null)
						return;
					// The dialog finishes this screen itself.
					new IdleDialog(this, o).ShowAtLocation(Container);
				}, false)
				{
					CanActivate = s => Order != null
					&& Order.Stt >= OrderStt.ClientMeet
					&& !DataOrderExtended.Closed(Order)
					&& !TaximeterCalculate.InProgress
				},
				new CommandButton(this, Resource.String.CommandsCloseOrder, Resource.Drawable.state_finished, s =>
				{
					var o = Order;
					if (o == null)
						return;
					// With the amount editable the close dialog asks for it (and finishes this
					// screen itself); otherwise a plain confirmation closes the order as it is.
					if (ServiceSettings.I?.DriverCanChangeAmountOrderDispatcher == true)
					{
						new CloseOrderDialog(this, o).ShowAtLocation(Container);
						return;
					}
					UIDialogYesNo.Show(MessageBuilder.CommandsCloseOrderDialogConfirmationString(), (s1, a1) =>
					{
						SetResult(Result.Ok);
						Finish();
						SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.CloseOrder, o.OrderId, 0, 0);
					}, (s1, a1) => ActivateButtons());
				}, false)
				{
					CanActivate = s => Order != null
					&& Order.Stt >= OrderStt.InProgress
					&& !DataOrderExtended.Closed(Order)
					&& !TaximeterCalculate.InProgress
				},
				new CommandButton(this, Resource.String.CancelDrivingNowCommand, Resource.Drawable.state_failed, s =>
				{
					var o = Order;
					if (o == null)
						return;
					UIDialogYesNo.Show(MessageBuilder.RefuseOrderQuestionString(o), (s1, a1) =>
					{
						Global.I?.SetStatusAndShowMessage(Resource.String.SentPleaseWait, false);
						SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.WeAreNotGoingNow, o.OrderId, 0, 0);
					});
				})
				{
					CanActivate = s => Order != null
					&& Order.Stt < OrderStt.InProgress
					&& !TaximeterCalculate.IsRunningOrFinished
				},
				new CommandButton(this, Resource.String.contacting, Resource.Drawable.button_command_contacting, menuContacting.Run, false)
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => menuContacting.Items?.Any() == true
				}
			};

			_xchgClientStatusChangedEventHandler = (sender, status) =>
			{
				if (status == XchgClientStatus.ReceivingData || status == XchgClientStatus.SendingData)
					return;
				ActivateButtons();
			};
			if (Global.I?.Client != null)
			{
				Global.I.Client.XchgClientStatusChangedEvent += _xchgClientStatusChangedEventHandler;
			}

			// A change of the order refreshes the tiles; a missing or different order closes the
			// screen.
			_orderDataChangedEventHandler = () =>
			{
				if (!IsRunning)
					return;
				if (Order == null)
				{
					RunOnUiThread(() =>
					{
						SetResult(Result.Canceled);
						Finish();
					});
					return;
				}
				ActivateButtons();
			};
			UICurrentOrderView.OnOrderDataChanged += _orderDataChangedEventHandler;

			_view.AddView(header);
			SetupButtons();

			var scrollView = new UIScrollView(this, -1);
			scrollView.AddView(_view);

			base.SetupView(scrollView, false);
		}

		private void ActivateButtons()
		{
			if (!IsActive)
				return;
			if (this._buttons == null)
				return;
			if (Global.I == null)
				return;
			this.RunOnUiThread(() =>
			{
				_buttons?.ForEach(x => x.IsActive = true);
			});
		}

		private void SetupButtons()
		{
			CommandButton.AddRows(this, this._view, this._buttons, CurrentOrientation == Android.Content.Res.Orientation.Landscape);
			ActivateButtons();
		}
	}
}
