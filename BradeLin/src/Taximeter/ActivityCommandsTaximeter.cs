using Android.App;
using Android.OS;
using Android.Views;
using BradeLin.UI;
using SolvoTia;
using BradeLin.Common;
using BradeLin.Desktop;
using System.Collections.Generic;
using System.Linq;
using BradeLin.Taximeter.Calculations;

namespace BradeLin.Taximeter
{
	/// <summary>
	/// Command tiles for the taximeter run of the current order, opened from the order card of
	/// ActivityTaximeter. Start and stop go back to ActivityTaximeter, which runs them; the other
	/// commands act on the calculator directly. The screen closes when the order changes or the
	/// taximeter becomes unavailable, as ActivityTaximeter does.
	/// </summary>
	[Activity]
	public class ActivityCommandsTaximeter : UIActivity
	{
		public static bool Running { get; private set; }

		List<CommandButton> _buttons;
		int _orderId;
		UILinearLayout _view;
		XchgClientStatusChangedEventHandler _xchgClientStatusChangedEventHandler;
		UICurrentOrderView.OrderDataChangedEventHandler _orderDataChangedEventHandler;
		SessionData.SessionDataChangedEventHandler _sessionDataChangedEventHandler;
		TaximeterDataChangeNotifier _taximeterDataChangeEventHandler;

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
			if (Global.I == null || Global.I.ExitRequested || !OrderIsCurrent)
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
			if (SessionData.I is SessionData sd)
				sd.OnDataChanged -= _sessionDataChangedEventHandler;
			if (TaximeterCalculate.I is TaximeterCalculate tc)
				tc.DataChangeEvent -= _taximeterDataChangeEventHandler;
			Running = false;
			base.OnDestroy();
		}

		/// <summary>
		/// True while the order this screen was opened for is still current and the taximeter is
		/// available.
		/// </summary>
		bool OrderIsCurrent
		{
			get
			{
				var order = SessionData.I?.CurrentOrder;
				return order != null && order.OrderId == _orderId && TaximeterCalculate.Available;
			}
		}

		protected override void SetupView()
		{
			if (Global.I == null || SessionData.I == null || Global.I.ExitRequested)
				return;

			var order = SessionData.I.CurrentOrder;
			if (order == null || TaximeterCalculate.I == null || !TaximeterCalculate.Available)
			{
				SetResult(Result.Canceled);
				Finish();
				return;
			}
			_orderId = order.OrderId;

			_view = new UILinearLayout(this, -2, -1);
			_view.SetGravity(GravityFlags.Top);
			var header = new UIViewPagerPageHeader(this, Resource.String.taximeter_title);
			header.SetPadding(0, UIConstants.PagerNativeTitleSizePX, 0, UIConstants.PagerNativeTitleSizePX);

			// The same two pause kinds as the pause button of ActivityTaximeter.
			UIPopupMenu menuPause = new UIPopupMenu(this, Resource.String.TaximeterBtnPause, new List<IUIPopupMenuItem>()
			{
				new MenuItem(Resource.Drawable.pause_for_payment, Resource.String.TaximeterPauseMenuNonPaid, () => TaximeterCalculate.I?.Pause(true)),
				new MenuItem(Resource.Drawable.pause_about, Resource.String.TaximeterPauseMenuOther, () => TaximeterCalculate.I?.Pause(false), () => ServiceSettings.I?.TaximeterAllowNonPaidPause??false),
			})
			{
				DismissAction = new UIPopupMenuAction(ActivateButtons),
				SelectedAction = new UIPopupMenuAction(() =>
				{
					SetResult(Result.Ok);
					Finish();
				})
			};

			this._buttons = new List<CommandButton>()
			{
				new CommandButton(this, Resource.String.TaximeterBtnStart, Resource.Drawable.option_tm_blue, s =>
				{
					// ActivityTaximeter starts the meter when it resumes with this flag set, with
					// its own tariff choice.
					if (Global.I != null)
						Global.I.NeedStartTaximeterWhenOpenForm = true;
					SetResult(Result.Ok);
					Finish();
				}, false)
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => TaximeterCalculate.State == TaximeterState.NotRunning
				},
				new CommandButton(this, Resource.String.TaximeterBtnPause, Resource.Drawable.pause_for_payment, menuPause.Run, false)
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => TaximeterCalculate.State == TaximeterState.Running
					&& (TaximeterCalculate.I?.TariffParameters?.PauseAllowed ?? false)
				},
				new CommandButton(this, Resource.String.TaximeterBtnContinue, Resource.Drawable.state_prg, s =>
				{
					TaximeterCalculate.I?.Continue();
				})
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => TaximeterCalculate.State == TaximeterState.Paused
				},
				new CommandButton(this, Resource.String.TaximeterBtnStop, Resource.Drawable.state_finished, s =>
				{
					// Runs after this screen has closed, on ActivityTaximeter: the moving check,
					// the short-stop dialog or the stop confirmation are its own.
					(Global.I?.CurrentActivity as ActivityTaximeter)?.StopTaximeter();
				})
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => TaximeterCalculate.State == TaximeterState.Running
					|| TaximeterCalculate.State == TaximeterState.Paused
				},
				new CommandButton(this, Resource.String.TaximeterRule, Resource.Drawable.aaa038_table, s =>
				{
					// The dialog finishes this screen before the choice is applied; null is the
					// automatic choice.
					SelectTariffDialog.Show(this, null, tariffId =>
					{
						if (TaximeterCalculate.I is TaximeterCalculate tc)
							tc.TariffId = tariffId;
					});
				}, false)
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => TaximeterCalculate.Modifiable
				},
				new CommandButton(this, Resource.String.Provisions, Resource.Drawable.button_command_driver_order, s =>
				{
					// The dialog finishes this screen before the chosen provisions are applied.
					SelectProvisionsDialog.Show(this, TaximeterCalculate.I?.ProvisionsForSelection, provisions =>
					{
						if (TaximeterCalculate.I is TaximeterCalculate tc)
							tc.ProvisionsForSelection = provisions;
					});
				}, false)
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => TaximeterCalculate.Modifiable
					&& (TaximeterCalculate.CurrentTariff as OrderCalculations.OrderTaximeterTariff)?.Parameters?.Provisions?.Any(x => x.Value.DriverCanSwitch) == true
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

			// A missing or different order, or an unavailable taximeter, closes the screen; other
			// changes (including a dismissed tariff or provisions dialog) refresh the tiles.
			_orderDataChangedEventHandler = () =>
			{
				if (!IsRunning)
					return;
				if (!OrderIsCurrent)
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
			_sessionDataChangedEventHandler = dictionariesChanged => _orderDataChangedEventHandler?.Invoke();
			SessionData.I.OnDataChanged += _sessionDataChangedEventHandler;
			_taximeterDataChangeEventHandler = orderChanged => ActivateButtons();
			TaximeterCalculate.I.DataChangeEvent += _taximeterDataChangeEventHandler;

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
