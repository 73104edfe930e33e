/*
 * Builds a desktop status page: a scrollable column of tappable list items (balance when the
 * settings allow it, driver status, order counts, chats), a commands button, a no-GPS warning row
 * and the current order view. The constructor picks the layout by orientation: portrait stacks the
 * items with delimiters, landscape puts them into a two-row table. ViewData turns SessionData and
 * ServiceSettings into label-resource-to-text pairs, which the constructor and OnDataChanged hand
 * to the items; each item updates only its views whose keys match. PageSelected subscribes to
 * location, GPS status, click and style events and starts a thread that polls the GPS warning.
 * OtherPageSelected stops that thread through a flag and removes the same subscriptions, so the
 * two calls must alternate.
 */
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeLin.UI;
using BradeLin.Common;
using BradeLin.SolvoTia.RegisterChats;
using System.Globalization;
using ManageLocation;
using BradeLin.Platform;
using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
	public class DesktopStatusView: DesktopInnerView
	{
		readonly UILinearLayout _view;

		readonly UIButton _btnCommands;
		/// <summary>
		/// Kept in a field so OtherPageSelected removes the very delegate PageSelected added; a new
		/// lambda would not unsubscribe.
		/// </summary>
		readonly EventHandler _btnCommandsClickEventHandler;

		readonly ActivityDesktop _mainView;
		readonly UICurrentOrderView _currentOrder;
		readonly List<DesktopStatusListItem> _listItems;
		readonly DesktopStatusListItem _driverStatus;

		readonly UILinearLayout _lNoGPS;
		readonly UINameValue _nvNoGPS;
		
		readonly GPSStatusChangeNotifier _gpsStatusChangeEvent;
		readonly LocationChangeNotifier _locationChangeEvent;

		/// <summary>
		/// Read by the polling thread from PageSelected; setting it true ends that loop.
		/// </summary>
		private bool _stopSetupGPSState = false;

		public DesktopStatusView(ActivityDesktop mainView)
		{
			_mainView = mainView;
			_view = new UILinearLayout(mainView, -2, -1);
			_view.SetGravity(GravityFlags.Top);

			// Taken once, so every item starts from the same snapshot of session data.
			var viewData = ViewData;

			_listItems = new List<DesktopStatusListItem>();

			// Adding the balance item only conditionally shifts indices. With balance the items
			// are 0 balance, 1 status, 2 orders, 3 chat; without it they are 0 status, 1 orders, 2
			// chat. The landscape layout below depends on this order.
			if (ServiceSettings.I?.DriverCanSeeBalance ?? false)
				_listItems.Add(new DesktopStatusListItem(mainView, Resource.Drawable.desk_ed_pay,
				new Dictionary<int, string>()
				{
					{Resource.String.desk_lbl_Balance, viewData[Resource.String.desk_lbl_Balance]},
				})
				{
					OnClickHandler = (sender) =>
					{
						new BradeLin.Payments.Payment(mainView, _view).BalanceReplenishment();
					}
				});

			// Kept in _driverStatus so its icon can be swapped later.
			_listItems.Add(_driverStatus = new DesktopStatusListItem(mainView, Resource.Drawable.desk_driver_ed,
			new Dictionary<int, string>()
			{
				{Resource.String.desk_lbl_DrvStatus, viewData[Resource.String.desk_lbl_DrvStatus]},
			})
			{
				OnClickHandler = (sender) =>
				{
					ShowStatusMenu(mainView);
				}
			});

			_listItems.Add(new DesktopStatusListItem(mainView, Resource.Drawable.desk_orders,
				new Dictionary<int, string>()
				{
					{Resource.String.desk_lbl_OrdersYouHave, viewData[Resource.String.desk_lbl_OrdersYouHave] },
					{Resource.String.desk_lbl_Actual, viewData[Resource.String.desk_lbl_Actual] },
					{Resource.String.desk_lbl_PreliminaryCount, viewData[Resource.String.desk_lbl_PreliminaryCount] },
					{Resource.String.desk_lbl_Acquired, viewData[Resource.String.desk_lbl_Acquired] },
				})
			{
				OnClickHandler = (s) =>
				{
					mainView.SetPage(ActivityDesktop.PageNumbers.Orders);
				}
			});

			_listItems.Add(new DesktopStatusListItem(mainView, Resource.Drawable.desk_admin,
				new Dictionary<int, string>()
				{
					{Resource.String.desk_lbl_Chat, viewData[Resource.String.desk_lbl_Chat] },
				})
			{
				OnClickHandler = (s) =>
				{
					_mainView.SetPage(ActivityDesktop.PageNumbers.Chat);
				}
			});

			_currentOrder = new UICurrentOrderView(mainView) { Order = SessionData.I?.CurrentOrder };
			// The registered icon is shown when the shift's DRVHOMEID is above 0, otherwise the
			// driver icon; OnDataChanged repeats this rule.
			_driverStatus?.SetIcon((SessionData.I?.Shift?.DRVHOMEID ?? 0) > 0 ? Resource.Drawable.desk_registered : Resource.Drawable.desk_driver_ed);
			UILinearLayout lMain = new UILinearLayout(mainView, -2, -1);

			if (mainView.CurrentOrientation == Android.Content.Res.Orientation.Portrait)
			{
				foreach (var item in _listItems)
				{
					lMain.AddView(new UIHorizontalDelimiter(mainView));
					lMain.AddView(item);
				}
			}
			else
			{
				UITableLayout twoColumns = new UITableLayout(mainView, -1);

				// Each cell is half the work width minus 11 pixels, e.g. WorkWidthPX 720 gives
				// 349.
				TableRow.LayoutParams rowItemParams = new TableRow.LayoutParams(UIActivity.WorkWidthPX / 2 - 11, -2);

				TableRow row1 = new TableRow(mainView);
				TableRow row2 = new TableRow(mainView);

				foreach (var item in _listItems)
					item.LayoutParameters = rowItemParams;

				// Row 1 takes items 0 and 2 and row 2 takes 1 and 3, so columns read downward.
				// Without balance only three items exist, and row 2 ends after the vertical line.
				row1.AddView(_listItems[0]);
				row1.AddView(new UIVerticalLine(mainView));
				row1.AddView(_listItems[2]);

				row2.AddView(_listItems[1]);
				row2.AddView(new UIVerticalLine(mainView));
				if (_listItems.Count >= 4)
					row2.AddView(_listItems[3]);

				twoColumns.SetPadding(0, 0, 0, 5);
				twoColumns.AddView(row1, 0);
				twoColumns.AddView(row2, 1);

				lMain.AddView(twoColumns);
			}

			_btnCommands = new UIButton(mainView, Resource.String.desk_CommandsMenu);
			_btnCommandsClickEventHandler = (s, a) =>
			{
				// Taps are ignored while the commands activity is already running, so it is not
				// started twice.
				if (ActivityCommandsStatus.Running) return;

				_mainView.StartActivityForResult(typeof(ActivityCommandsStatus), 0);
			};

			// Starts hidden; SetupGPSState shows it only when the location looks stale during a
			// shift.
			_lNoGPS = new UILinearLayout(mainView, -2, -1)
			{
				Visibility = ViewStates.Gone
			};
			_lNoGPS.SetPadding(UIConstants.GroupDelimiterSizePX, 0, UIConstants.GroupDelimiterSizePX, 0);
			_nvNoGPS = new UINameValue(Resource.String.lbl_NoGPS, "", mainView);
			_lNoGPS.AddView(_nvNoGPS);

			lMain.AddView(_btnCommands);
			lMain.AddView(new UIBlankSpace(mainView, UIConstants.BaseLayoutHorizontalIndentPX));
			lMain.AddView(_lNoGPS);
			lMain.AddView(_currentOrder);

			UIScrollView sv = new UIScrollView(mainView);
			sv.AddView(lMain);

			_view.AddView(sv);

			// Any location update is treated as GPS being On.
			_gpsStatusChangeEvent = new GPSStatusChangeNotifier((Platform.GPSStatus status) => { SetupGPSState(status); });
			_locationChangeEvent = new LocationChangeNotifier((CurrentLocation currentLocation) =>
			{
				SetupGPSState(Platform.GPSStatus.On);
			});
		}

		public override View View
		{
			get { return _view; }
		}

		public override string Title
		{
			get
			{
				// The current stop text replaces the page title whenever it is not blank.
				if (!string.IsNullOrWhiteSpace(SessionData.I?.CurrentStopText))
					return SessionData.I?.CurrentStopText;

				return Global.ResourceGetString(Resource.String.desk_Title);
			}
		}

		public Dictionary<int, string> ViewData
		{
			get
			{
				// Status text is the shift-status string, plus the rating in parentheses when
				// ratings are on, e.g. 4.5 gives "(4.5)" with "0.##" formatting. When ratings are
				// off, appending null adds nothing.
				string statusText = _view.Resources.GetString(SessionData.I?.DriverShiftStatusTextResource ?? -1) +
					(ServiceSettings.I?.UseDriverRatings ?? false? " (" + (SessionData.I?.RateTotal ?? 0).ToString("0.##", CultureInfo.InvariantCulture) + ")" : null);

				var chatsToShow = SessionData.I?.ChatsToShow;
				// Chats are counted by their Unread flag: 2 unread out of 5 gives "2/5", while 0
				// unread out of 5 gives just "5".
				int readChats = chatsToShow?.Count(x => x.Unread == false) ?? 0;
				int unreadChats = chatsToShow?.Count(x => x.Unread == true) ?? 0;
				int allChats = readChats + unreadChats;
				string unreadReadChatsCountText = unreadChats > 0 ? unreadChats.ToString(CultureInfo.InvariantCulture) + "/" + allChats.ToString(CultureInfo.InvariantCulture)
					: allChats.ToString(CultureInfo.InvariantCulture);

				int actualOrders = SessionData.I?.OrdersActualCount ?? 0;
				int preliminaryOrders = SessionData.I?.OrdersPreliminaryCount ?? 0;
				int ownOrders = SessionData.I?.OrdersOwnCount ?? 0;
				// The headline count is actual plus preliminary plus own orders, e.g. 2+1+3 gives
				// 6.
				int allOrders = actualOrders + preliminaryOrders + ownOrders;

				Dictionary<int, string> viewData = new Dictionary<int, string>();

				// The balance key follows the same setting as the balance item, so the
				// constructor's lookup of this key only runs when the key exists.
				if (ServiceSettings.I?.DriverCanSeeBalance ?? false)
					viewData.Add(Resource.String.desk_lbl_Balance, SessionData.I?.BalanceText);
				viewData.Add(Resource.String.desk_lbl_DrvStatus, statusText);
				viewData.Add(Resource.String.desk_lbl_OrdersYouHave, allOrders.ToString(CultureInfo.InvariantCulture));
				viewData.Add(Resource.String.desk_lbl_Actual, actualOrders.ToString(CultureInfo.InvariantCulture));
				viewData.Add(Resource.String.desk_lbl_PreliminaryCount, preliminaryOrders.ToString(CultureInfo.InvariantCulture));
				viewData.Add(Resource.String.desk_lbl_Acquired, ownOrders.ToString(CultureInfo.InvariantCulture));
				viewData.Add(Resource.String.desk_lbl_Chat, unreadReadChatsCountText);

				return viewData;
			}
		}


		void ShowStatusMenu(ActivityDesktop mainView)
		{
			// On shift, a status change needs both the permission and a network connection. Off
			// shift but loaded, the driver may begin a shift. Otherwise a tap does nothing.
			if (SessionData.I?.IsOnShift ?? false)
			{
				if (!(ServiceSettings.I?.DriverCanSetShiftState ?? false))
				{
					Global.I?.SetStatusAndShowMessage(Resource.String.err_ChangeStatusNotAllowed, false);
					return;
				}

				if (!(Global.I?.ClientOnline ?? false))
				{
					Global.I?.SetStatusAndShowMessage(Resource.String.err_NoNetwork, false);
					return;
				}

				UIPopupMenu m = new UIPopupMenu(mainView, Resource.String.lbl_SelectNewStatus, ActivityCommandsStatus.MenuSetStatusItems);
				m.Run(_view);
			}
			else if (SessionData.I?.Loaded ?? false)
			{
				if (ServiceSettings.I?.DriverCanBeginShift ?? false)
				{
					// Because of short-circuiting, SelectCarDialog.Show runs only when car
					// selection is allowed. The begin-shift confirmation appears when selection is
					// off or Show returns false.
					if (!(ServiceSettings.I?.DriverCanSelectCarForShift ?? false) ||
						!SelectCarDialog.Show(mainView))
					{
						UIDialogYesNo.Show(Resource.String.msg_AllowSmena,
							(s, a) =>
							{
								SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.BeginShift);
							});
					}
				}
			}
		}

		private void SetupGPSState(GPSStatus status)
		{
			// These checks are repeated inside the UI-thread callback, because the activity can
			// stop between posting and running.
			if (!(_mainView?.IsRunning ?? false)) return;
			if (_lNoGPS == null || _nvNoGPS == null) return;

			Global.RunOnUiThread(() =>
			{
				if (!(_mainView?.IsRunning ?? false)) return;
				if (_lNoGPS == null || _nvNoGPS == null) return;

				// Off shift the warning is always hidden, whatever the GPS state.
				if (!(SessionData.I?.IsOnShift ?? false))
				{
					_lNoGPS.Visibility = ViewStates.Gone;
					return;
				}

				DateTime lastTime = Global.I?.Location?.LastLocationAcquisition ?? DateTime.MinValue;
				// The last known fix falls back to the acquisition start time, and the later of
				// the two times is used.
				DateTime lastKnownTime = Global.I?.Location?.LastKnownLocationAcquisition ??
					Global.I?.Location?.LocationAcquisitionStartTime ?? DateTime.MinValue;
				DateTime lastTimeAvailable = new DateTime(Math.Max(lastTime.Ticks, lastKnownTime.Ticks));
				// Shown when no current location exists, or when GPS is not On and the newest fix
				// is at least 30 seconds old.
				if (!(Global.I?.Location?.CurrentLocationAvailable ?? false) ||
					(status != GPSStatus.On && (DateTime.Now - lastTimeAvailable).TotalSeconds >= 30))
				{
					// Elapsed time is clamped to the shift start. If the fix was 10 minutes before
					// a shift that began 5 minutes ago, 300 seconds is formatted.
					DateTime shiftStart = SessionData.I?.Shift?.STARTDT ?? SessionData.I?.StartTime ?? DateTime.MinValue;
					lastTimeAvailable = new DateTime(Math.Max(lastTimeAvailable.Ticks, shiftStart.Ticks));

					_nvNoGPS.LabelValueText = OrderHelpers.FormatTime((int)(DateTime.Now - lastTimeAvailable).TotalSeconds);
					_lNoGPS.Visibility = ViewStates.Visible;
				}
				else
				{
					_lNoGPS.Visibility = ViewStates.Gone;
				}
			});
		}

		public override void OnDataChanged()
		{
			// Shares the lock with PageSelected so refreshes and subscription setup do not
			// interleave.
			lock (this)
			{
				base.OnDataChanged();

				// Nothing is updated until both singletons exist.
				if ((Global.I == null) || (SessionData.I == null)) return;

				var viewData = ViewData;
				_listItems?.ForEach(x => x.UpdateValues(viewData));

				string statusName;
				// The status label is replaced by CURSIGN only on shift and when it is positive;
				// otherwise null is passed.
				if ((SessionData.I?.IsOnShift ?? false) &&
					(SessionData.I?.Shift?.CURSIGN ?? 0) > 0)
				{
					statusName = SessionData.I?.Shift?.CURSIGN.ToString();
				}
				else
				{
					statusName = null;
				}

				// Every item gets this call, but only views keyed by the status label change.
				_listItems?.ForEach(x => x.UpdateNames(Resource.String.desk_lbl_DrvStatus, statusName));

				if (_currentOrder != null)
					_currentOrder.Order = SessionData.I?.CurrentOrder;

				_driverStatus?.SetIcon((SessionData.I?.Shift?.DRVHOMEID ?? 0) > 0 ? Resource.Drawable.desk_registered : Resource.Drawable.desk_driver_ed);

				SetupGPSState(Global.I?.Location?.Status ?? GPSStatus.Unknown);

				ApplyStyle();
			}
		}

		public virtual void ApplyStyle()
		{
			// The balance turns red when it is visible and below the limit; the lifted comparison
			// is false when either value is null.
			Color c = ((ServiceSettings.I?.DriverCanSeeBalance ?? false) &&
				(SessionData.I?.Profile?.BALANCE <
				ServiceSettings.I?.BalanceLimit)) ? UIStyle.RedColor : UIStyle.TextColor;
			_listItems?.ForEach(x => x.SetColor(Resource.String.desk_lbl_Balance, c));
		}

		public override void PageSelected()
		{
			lock (this)
			{
				base.PageSelected();

				SetupGPSState(Global.I?.Location?.Status ?? default(GPSStatus));
				ApplyStyle();

				if (Global.I?.Location != null)
				{
					// Added here and removed in OtherPageSelected; the two calls must alternate,
					// or handlers accumulate.
					Global.I.Location.LocationChangeEvent += _locationChangeEvent;
					Global.I.Location.GPSStatusChangeEvent += _gpsStatusChangeEvent;
				}
				_btnCommands.Click += _btnCommandsClickEventHandler;
				UIStyle.OnStyleChanged += ApplyStyle;

				// Cleared before the new thread starts, so a stop flag left from an earlier page
				// switch does not end it at once.
				_stopSetupGPSState = false;
				new System.Threading.Thread(() =>
				{
					Random r = new Random();
					while (!_stopSetupGPSState)
					{
						SetupGPSState(Global.I?.Location?.Status ?? default(GPSStatus));

						// r.Next(-5, 0) returns -5 to -1, so refreshes come every 5 to 9 seconds.
						// Sleeping in 100 ms steps lets the stop flag take effect quickly.
						int delay = 10 + r.Next(-5, 0);
						for (int t = 0; (!_stopSetupGPSState) && (t < delay * 1000); t+=100)
						{
							System.Threading.Thread.Sleep(100);
						}
					}
				}).Start();
			}
		}

		public override void OtherPageSelected()
		{
			base.OtherPageSelected();

			// The polling thread notices this within one 100 ms sleep step.
			_stopSetupGPSState = true;

			if (Global.I?.Location != null)
			{
				Global.I.Location.LocationChangeEvent -= _locationChangeEvent;
				Global.I.Location.GPSStatusChangeEvent -= _gpsStatusChangeEvent;
			}
			if (_btnCommands != null)
				_btnCommands.Click -= _btnCommandsClickEventHandler;
			UIStyle.OnStyleChanged -= ApplyStyle;
		}
	}

	/// <summary>
	/// A horizontal row with an icon and one name/value view per dictionary entry, keyed by string
	/// resource ids; a tap calls OnClickHandler.
	/// </summary>
	sealed class DesktopStatusListItem : UILinearLayout
	{
		public delegate void ClickDelegate(DesktopStatusListItem sender);

		/// <summary>
		/// Stops the click handler from being added twice if attach runs again without a detach.
		/// </summary>
		bool _attached;
		readonly EventHandler _clickEventHandler;
		readonly UIImageView _icon;
		readonly List<UINameValue> _updatableViews;

		public ClickDelegate OnClickHandler;

		public DesktopStatusListItem(Android.Content.Context context, int iconResource,
			Dictionary<int, string> viewData) : base(context, -2, -1)
		{
			Orientation = Orientation.Horizontal;
			SetGravity(GravityFlags.CenterVertical | GravityFlags.Left);

			_icon = new UIImageView(context, imageResource: iconResource);

			UILinearLayout valuesFrame = new UILinearLayout(context, -2, -1);
			valuesFrame.SetPadding(UIConstants.GroupDelimiterSizePX, UIConstants.GroupDelimiterSizePX,
				UIConstants.GroupDelimiterSizePX, UIConstants.GroupDelimiterSizePX);

			_updatableViews = new List<UINameValue>(viewData.Count);
			// Views are created in dictionary order, and their keys drive the later updates by
			// key.
			foreach (var item in viewData.Select(item => new UINameValue(item.Key, item.Value, context, -1)))
			{
				_updatableViews.Add(item);
				valuesFrame.AddView(item);
			}

			_clickEventHandler = (s, a) =>
			{
				OnClickHandler?.Invoke(this);
			};

			AddView(_icon, new ViewGroup.LayoutParams(UIConstants.DesktopIconSizePX, UIConstants.DesktopIconSizePX));
			AddView(valuesFrame);
		}

		protected override void OnAttachedToWindow()
		{
			if (!_attached)
			{
				_attached = true;

				Click += _clickEventHandler;
			}

			base.OnAttachedToWindow();
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();

			// Clearing the flag lets the next attach subscribe again.
			Click -= _clickEventHandler;
			_attached = false;
		}

		public void UpdateNames(int key, string text)
		{
			// Only views whose key matches get the new label; a null text is passed through as is.
			foreach (var item in _updatableViews.Where(item => (item.LabelKeyValue == key)))
			{
				item.LabelKeyText = text;
			}
		}

		public void UpdateValues(Dictionary<int, string> viewData)
		{
			// Keys missing from viewData leave the matching views with their previous values.
			foreach (var item in _updatableViews.Where(item => (viewData.ContainsKey(item.LabelKeyValue))))
			{
				item.LabelValueText = viewData[item.LabelKeyValue];
			}
		}

		public void SetColor(int key, Android.Graphics.Color color)
		{
			foreach (var item in _updatableViews.Where(item => (item.LabelKeyValue == key)))
			{
				item.LabelValue.SetTextColor(color);
			}
		}

		public void SetIcon(int iconResource)
		{
			_icon.SetImageResource(iconResource);
		}
	}
}
