/*
 * Shows a full-screen popup with an order's details and buttons to take it with a waiting
 * duration, open a menu of further durations, enter a custom duration, or decline. Static fields
 * guarded by _instanceLocker track the confirm dialog, the duration menu and the entry dialog,
 * each with its order id, so that Show refuses to open while any of them is up and Close(orderId)
 * can dismiss whichever belongs to an order. Show posts construction to the UI thread after
 * looking the order up again in SessionData.Orders. If no activity is running yet, it polls from
 * the thread pool. Choosing a duration calls SendOrderAssignmentToDriver and switches the desktop
 * activity to its Status page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.Platform;
using BradeLin.UI;
using BradeLin.SolvoTia;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.Desktop
{
	internal sealed class OrderSelectionConfirmDialog : UIPopupWindow
	{
		/// <summary>
		/// Asks for a waiting duration as a whole number; the send and cancel handlers are built
		/// once in the constructor, attached in ShowAtLocation and detached in Dismiss.
		/// </summary>
		public sealed class OrderAssignmentEnterTimeDialog : UIPopupWindow
		{
			private readonly UIButton _btnCancel;

			private readonly UIButton _btnSend;

			private readonly EventHandler _cancelClick;

			private readonly UINumberEditBox _edtAmount;

			private readonly EventHandler _sendClick;

			public OrderAssignmentEnterTimeDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) :
				base(javaReference, transfer)
			{
				// empty
			}

			public OrderAssignmentEnterTimeDialog(UIActivity context, DataOrder order) : base(context)
			{
				// -1 and -2 are Android's MATCH_PARENT and WRAP_CONTENT.
				Width = -1;
				Height = -2;
				SetBackgroundDrawable(UIStyle.WindowMask);
				var contentView = new UILinearLayout(context, -2, -1)
					{ Background = new UIRoundedCorners(UIConstants.BorderSizePX) };
				contentView.SetPadding(UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX,
					UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX);
				contentView.AddView(new UIViewPagerPageHeader(context, Resource.String.ptxtOrderTakingTime));
				var txt = Global.ResourceGetString(Resource.String.ptxtOrderTakingEnterTimeText);
				contentView.AddView(new UILabelField(context, txt));
				_edtAmount = new UINumberEditBox(context, 0);
				_edtAmount.EditorAction += UIHelpers.TextViewActionHideKeyboard;
				contentView.AddView(_edtAmount);
				_btnSend = new UIButton(context, Resource.String.ptxtReserveOrderSubmit);
				_btnCancel = new UIButton(context, Resource.String.ptxtReserveOrderCancel);
				// Each button gets half the work width minus an indent so both fit in one row.
				var width = UIActivity.WorkWidthPX / 2;
				var sendButtonParams = new RelativeLayout.LayoutParams(width - UIConstants.MenuVerticalIndentPX, -2);
				sendButtonParams.AddRule(LayoutRules.AlignParentLeft);
				var cancelButtonParams = new RelativeLayout.LayoutParams(width - UIConstants.MenuVerticalIndentPX, -2);
				cancelButtonParams.AddRule(LayoutRules.AlignParentRight);
				var layout = new UIRelativeLayout(context);
				layout.SetPadding(layout.PaddingLeft, UIConstants.GroupDelimiterSizePX, layout.PaddingRight,
					layout.PaddingBottom);
				layout.AddView(_btnSend, sendButtonParams);
				layout.AddView(_btnCancel, cancelButtonParams);
				contentView.AddView(layout);
				ContentView = contentView;
				Focusable = true;
				// Handlers are kept in fields so Dismiss can remove the same delegate instances.
				_cancelClick = (_, _) => { Dismiss(); };
				_sendClick = (_, _) =>
				{
					ActivityDesktop activity;
					// The shared static lock keeps the send from interleaving with Close or with
					// the outer dialog's actions.
					lock (_instanceLocker)
					{
						// Only 1 to 9999 is accepted; 0 or 10000 shows an error and leaves the
						// dialog open for correction.
						if (_edtAmount.ValueInt32 <= 0 || _edtAmount.ValueInt32 >= 10000)
						{
							Global.I?.SetStatusAndShowMessage(Resource.String.ntfOrderTakingIncorrectAmount, true);
							return;
						}

						if (order == null)
						{
							return;
						}

						var waitingDuration = _edtAmount.ValueInt32;
						if (SessionData.I != null)
						{
							SessionData.I.CapturedOrderId = 0;
							SessionData.I.SendOrderAssignmentToDriver(order.OrderId, waitingDuration);
						}
					}

					// Navigation and Dismiss run after the lock is released.
					activity = Global.I?.CurrentActivity as ActivityDesktop;
					activity?.SetPage(ActivityDesktop.PageNumbers.Status);
					Dismiss();
				};
			}

			public override void ShowAtLocation(View parent)
			{
				// Without a parent nothing is shown, and the static tracking is cleared so Show is
				// not blocked by a dialog that never appeared.
				if (parent == null)
				{
					_enterTime = null;
					_enterTimeOrderId = 0;
					return;
				}

				_btnCancel.Click += _cancelClick;
				_btnSend.Click += _sendClick;
				base.ShowAtLocation(parent);
			}

			public override void Dismiss()
			{
				if (_edtAmount != null)
				{
					_edtAmount.EditorAction -= UIHelpers.TextViewActionHideKeyboard;
				}

				if (_btnCancel != null)
				{
					_btnCancel.Click -= _cancelClick;
				}

				if (_btnSend != null)
				{
					_btnSend.Click -= _sendClick;
				}

				// Show refuses while _enterTime is set, so clearing it here lets a new confirm
				// dialog open.
				_enterTime = null;
				_enterTimeOrderId = 0;
				base.Dismiss();
			}
		}

		/// <summary>
		/// Draws a horizontal separator along the top edge in the activity background colour, inset
		/// one border width on each side and centred half a border down.
		/// </summary>
		public class ConfirmDialogButtonsLayout : UIRelativeLayout
		{
			private readonly Paint _paint = new();

			public ConfirmDialogButtonsLayout(Context context, int height = -1) : base(context, height)
			{
				_paint.Color = UIStyle.ActivityBackgroundColor;
				_paint.StrokeWidth = UIConstants.BorderSizePX * 2;
				_paint.SetStyle(Paint.Style.Stroke);
			}

			protected override void OnDraw(Canvas canvas)
			{
				base.OnDraw(canvas);
				canvas.DrawLine(UIConstants.BorderSizePX, UIConstants.BorderSizePX / 2f,
					canvas.ClipBounds.Right - UIConstants.BorderSizePX,
					UIConstants.BorderSizePX / 2f, _paint);
			}
		}

		/// <summary>
		/// Returns a horizontal rule followed by a vertical rule; CreateApplyButton reads exactly
		/// location[0] and location[1].
		/// </summary>
		private delegate LayoutRules[] LayoutRulesDelegate();

		/// <summary>
		/// Only one confirm dialog, one duration menu and one entry dialog are tracked at a time;
		/// the order ids let Close match them.
		/// </summary>
		private static OrderSelectionConfirmDialog _instance;

		private static UIPopupMenu _selectTime;

		private static int _selectTimeOrderId;

		private static OrderAssignmentEnterTimeDialog _enterTime;

		private static int _enterTimeOrderId;

		private static readonly object _instanceLocker = new();

		private readonly UILinearLayout _contentView;

		private readonly EventHandler _contentViewClickEventHandler;

		private readonly DataOrder _order;

		/// <summary>
		/// Filled by CreateTakeTimeLists: these values become direct buttons, while
		/// _takeTimeMenuItems feeds the menu in SelectTime, where -2 opens the entry dialog.
		/// </summary>
		private readonly List<int> _takeTimeButtons;

		private readonly List<int> _takeTimeMenuItems;

		/// <summary>
		/// Makes only the first button click on this dialog take effect; Dismiss resets it.
		/// </summary>
		private volatile bool _clickEventFired;

		public OrderSelectionConfirmDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
			javaReference, transfer)
		{
			// empty
		}

		/// <summary>
		/// The instance registers itself as _instance at once, so Running and Show's checks see it
		/// before it is shown.
		/// </summary>
		private OrderSelectionConfirmDialog(UIActivity context, DataOrder order, bool captured) : base(context)
		{
			lock (_instanceLocker)
			{
				_instance = this;
			}

			// RouteDistance is called only when CalculatedDistance is not positive; its return
			// value is discarded.
			if (order.CalculatedDistance <= 0)
			{
				var _ = order.RouteDistance();
			}

			_context = context;
			_order = order;
			Width = -1;
			Height = -1;
			SetBackgroundDrawable(UIStyle.WindowMask);
			_contentView = new UILinearLayout(context, -2, -1) { LayoutParameters = new ViewGroup.LayoutParams(-1, -1) };
			// A captured order cannot be dismissed by tapping the background; one of the buttons
			// must be used.
			_contentViewClickEventHandler = (_, _) =>
			{
				if (!captured)
				{
					Dismiss();
				}
			};
			var toplayer = new UILinearLayout(context, -2, -1) { LayoutParameters = new ViewGroup.LayoutParams(-1, -1) };
			toplayer.SetGravity(GravityFlags.Center);
			var layout = new UIRelativeLayout(context, UIActivity.WorkHeightPX / 2);
			layout.SetGravity(GravityFlags.Bottom);
			var width = -1;
			UITextView txtCaptured = null;
			var hCaptured = 0;
			// The title is measured with unspecified specs so its height can pad the top of the
			// detail view, because both sit in the same relative layout and the title overlays it.
			if (captured)
			{
				txtCaptured = new UITextView(context, Resource.String.ptxtOrderTakingTitle, false);
				txtCaptured.LayoutParameters = new ViewGroup.LayoutParams(-1, -2);
				txtCaptured.Gravity = GravityFlags.Center;
				txtCaptured.Measure(0, 0);
				hCaptured = txtCaptured.MeasuredHeight;
			}

			var v = new UIOrderDetailView(order, context, true);
			v.SetPadding(0, UIConstants.BaseLayoutHorizontalIndentPX + (captured ? hCaptured : 0), 0,
				UIConstants.BaseLayoutHorizontalIndentPX);
			var p1 = new RelativeLayout.LayoutParams(width, -2);
			// The negative bottom margin overlaps the detail view and the button row by two border
			// widths.
			p1.SetMargins(0, 0, 0, -UIConstants.BorderSizePX * 2);
			layout.AddView(v, p1);
			if (captured)
			{
				layout.AddView(txtCaptured);
			}

			// The height fits two rows of buttons plus padding.
			var layoutRow = new ConfirmDialogButtonsLayout(context,
				UIConstants.OrderDialogButtonsHeightPX * 2 + UIConstants.BaseLayoutHorizontalIndentPX * 6)
			{ Background = new UIRoundedCorners(UIRoundedCorners.Corners.bottom) };
			layoutRow.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX * 2,
				UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX * 2);

			// A preliminary order gets just two buttons: take now (-1) and decline (-100).
			if (order.Preorder && order.Stt == OrderStt.Preliminary)
			{
				// A single row replaces the two-row height.
				layoutRow.LayoutParameters = new RelativeLayout.LayoutParams(-1,
					UIConstants.OrderDialogButtonsHeightPX + UIConstants.BaseLayoutHorizontalIndentPX * 4);
				layoutRow.AddView(CreateApplyButton(
					new[] { LayoutRules.AlignParentLeft, LayoutRules.AlignParentTop }, -1,
					Global.ResourceGetString(Resource.String.ptxtOrderTakingNow)));
				layoutRow.AddView(CreateApplyButton(
					new[] { LayoutRules.AlignParentRight, LayoutRules.AlignParentTop }, -100,
					Global.ResourceGetString(Resource.String.ptxtOrderTakingCancel)));
			}
			else
			{
				var colCount = context.CurrentOrientation == Android.Content.Res.Orientation.Landscape ? 5 : 3;
				ServiceSettings.I?.CreateTakeTimeLists(colCount, out _takeTimeButtons, out _takeTimeMenuItems);
				var i = 0;
				// Positions follow the captured counter i: in portrait i 0 to 3 gives left-top,
				// right-top, left-bottom, right-bottom; in landscape i mod 3 picks left, centre or
				// right, and i of 3 or more goes to the bottom, so i 4 lands centre-bottom.
				LayoutRulesDelegate getLocation = () =>
				{
					if (context.CurrentOrientation != Android.Content.Res.Orientation.Landscape)
					{
						return new[]
						{
							i % 2 == 1 ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft,
							i >= 2 ? LayoutRules.AlignParentBottom : LayoutRules.AlignParentTop
						};
					}

					return new[]
					{
						i % 3 == 2
							? LayoutRules.AlignParentRight
							: i % 3 == 1
								? LayoutRules.CenterHorizontal
								: LayoutRules.AlignParentLeft,
						i >= 3 ? LayoutRules.AlignParentBottom : LayoutRules.AlignParentTop
					};
				};
				if (_takeTimeButtons?.Count > 0)
				{
					foreach (var item in _takeTimeButtons)
					{
						layoutRow.AddView(CreateApplyButton(getLocation(), item,
							SolvoTia.RegisterMessages.MessageBuilder.OrderTakingString(item)));
						++i;
					}
				}

				if (_takeTimeMenuItems?.Count > 0)
				{
					// This button passes -1 only to choose its style; its own handler replaces the
					// default one and opens the duration menu on the UI thread.
					layoutRow.AddView(CreateApplyButton(getLocation(), -1,
						Global.ResourceGetString(Resource.String.ptxtOrderTakingEnterTime), (_, _) =>
						{
							// The unlocked check avoids taking the lock on repeat taps; the locked
							// check stops two near-simultaneous taps from both passing.
							if (_clickEventFired)
							{
								return;
							}

							lock (this)
							{
								if (_clickEventFired)
								{
									return;
								}

								_clickEventFired = true;
							}

							Global.RunOnUiThread(SelectTime);
						}));
					++i;
				}

				// The decline button takes the next free slot, e.g. in portrait with two duration
				// buttons and the menu button it is i 3, right-bottom.
				layoutRow.AddView(CreateApplyButton(getLocation(), -100,
					Global.ResourceGetString(Resource.String.ptxtOrderTakingCancel)));
			}

			toplayer.AddView(layout);
			toplayer.AddView(layoutRow);
			var scroll = new UIScrollView(context, -1);
			scroll.AddView(toplayer);
			_contentView.AddView(scroll);
			ContentView = _contentView;
			Focusable = true;
			OutsideTouchable = false;
			if (captured)
			{
				// The sound started for a captured order is stopped in Dismiss.
				AudioPlayer.I?.Play(Songs.Speaker, true, false);
			}
		}

		public static bool Running => _instance != null;

		public override void ShowAtLocation(View parent)
		{
			if (parent == null)
			{
				return;
			}

			// If no context was stored, the parent view's context is used.
			_context = _context ?? parent.Context as UIActivity;
			lock (_instanceLocker)
			{
				// Showing the confirm dialog drops tracking of any duration menu or entry dialog
				// without dismissing them.
				_selectTime = null;
				_selectTimeOrderId = 0;
				_enterTime = null;
				_enterTimeOrderId = 0;
				// If Dismiss or Close cleared _instance between construction and showing, nothing
				// is shown.
				if (_instance == null)
				{
					return;
				}

				_contentView.Click += _contentViewClickEventHandler;
				Global.I?.DialogsClose();
				base.ShowAtLocation(parent);
			}
		}

		/// <summary>
		/// Dismiss always resets the click guard and calls the base Dismiss; only the path that
		/// finds _instance set stops audio and detaches the background handler. It clears the
		/// shared _instance whichever instance it is called on.
		/// </summary>
		public override void Dismiss()
		{
			if (_instance == null)
			{
				_clickEventFired = false;
				base.Dismiss();
				return;
			}

			lock (_instanceLocker)
			{
				if (_instance == null)
				{
					_clickEventFired = false;
					base.Dismiss();
					return;
				}

				_instance = null;
				AudioPlayer.I?.Stop(true, null);
				if (_contentView != null)
				{
					_contentView.Click -= _contentViewClickEventHandler;
				}

				_clickEventFired = false;
				base.Dismiss();
			}
		}

		/// <summary>
		/// Closes the confirm dialog and replaces it with a menu of durations from
		/// _takeTimeMenuItems; nothing opens while a menu or entry dialog already exists.
		/// </summary>
		private void SelectTime()
		{
			// Context and parent are read into locals before Dismiss runs, and the menu actions
			// use these locals.
			var context = _context;
			var container = _context?.Container;
			var parent = _parent;
			if (container == null)
			{
				return;
			}

			lock (_instanceLocker)
			{
				Dismiss();
				if (_selectTime != null || _enterTime != null)
				{
					return;
				}

				var mnuitems = new List<IUIPopupMenuItem>();
				if (_takeTimeMenuItems?.Count > 0)
				{
					foreach (var item in _takeTimeMenuItems)
					{
						// Item -2 opens the entry dialog for this order; any other value is sent
						// directly as the waiting duration.
						mnuitems.Add(new MenuItem(
							Resource.Drawable.history_settings_short, -1,
							item == -2
								? new UIPopupMenuAction(() =>
								{
									lock (_instanceLocker)
									{
										if (_order == null)
										{
											return;
										}

										if (_enterTime != null)
										{
											return;
										}

										_enterTimeOrderId = _order.OrderId;
										_enterTime = new OrderAssignmentEnterTimeDialog(context, _order);
										_enterTime?.ShowAtLocation(parent);
									}
								})
								: new UIPopupMenuAction(() =>
								{
									lock (_instanceLocker)
									{
										if (_order == null)
										{
											return;
										}

										if (SessionData.I != null)
										{
											SessionData.I.CapturedOrderId = 0;
											SessionData.I.SendOrderAssignmentToDriver(_order.OrderId, item);
										}
									}

									var activity = Global.I?.CurrentActivity as ActivityDesktop;
									activity?.SetPage(ActivityDesktop.PageNumbers.Status);
								})) { Text = SolvoTia.RegisterMessages.MessageBuilder.OrderTakingString(item) });
					}
				}

				// Both the selected and dismissed actions clear the menu tracking so Show can open
				// a dialog again.
				_selectTime = new UIPopupMenu(_context, Resource.String.ptxtOrderTakingNow, mnuitems)
				{
					SelectedAction = new UIPopupMenuAction(() =>
					{
						_selectTime = null;
						_selectTimeOrderId = 0;
					}),
					DismissAction = new UIPopupMenuAction(() =>
					{
						_selectTime = null;
						_selectTimeOrderId = 0;
					})
				};
				_selectTimeOrderId = _order.OrderId;
				_selectTime.Run(container);
			}
		}

		/// <summary>
		/// In the default handler waitingDuration selects the outcome: -1 or above sends the
		/// assignment and opens the Status page; -2 opens the entry dialog; lower values such as
		/// -100 send nothing. Each default click then dismisses the dialog.
		/// </summary>
		private UIButton CreateApplyButton(IReadOnlyList<LayoutRules> location, int waitingDuration, string text,
			EventHandler eventHandler = null)
		{
			if (eventHandler == null)
			{
				eventHandler = (_, _) =>
				{
					var activity = _context;
					if (activity == null)
					{
						return;
					}

					if (_clickEventFired)
					{
						return;
					}

					lock (this)
					{
						if (_clickEventFired)
						{
							return;
						}

						_clickEventFired = true;
					}

					ActivityDesktop res;
					lock (_instanceLocker)
					{
						if (_order == null)
						{
							return;
						}

						if (waitingDuration >= -1)
						{
							if (SessionData.I != null)
							{
								SessionData.I.CapturedOrderId = 0;
								SessionData.I.SendOrderAssignmentToDriver(_order.OrderId, waitingDuration);
							}

							res = Global.I?.CurrentActivity as ActivityDesktop;
							res?.SetPage(ActivityDesktop.PageNumbers.Status);
						}
						else if (waitingDuration >= -2)
						{
							_enterTimeOrderId = _order.OrderId;
							_enterTime = new OrderAssignmentEnterTimeDialog(activity, _order);
							_enterTime?.ShowAtLocation(_parent);
						}
					}

					// Dismiss is posted to the UI thread after the lock is released.
					Global.RunOnUiThread(Dismiss);
				};
			}

			// -100 gets the WaitingTime style and every larger value gets ActiveTaxi.
			var btn = new UIButton(_context, -1, eventHandler, true, false,
				waitingDuration > -100 ? ButtonType.ActiveTaxi : ButtonType.WaitingTime) { Text = text };
			// The width is the work width over 2 columns in portrait or 3 in landscape, minus one
			// indent.
			var cols = _context.CurrentOrientation == Android.Content.Res.Orientation.Landscape ? 3 : 2;
			var p1 = new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX / cols - UIConstants.BaseLayoutHorizontalIndentPX,
				-2);
			p1.AddRule(location[0]);
			p1.AddRule(location[1]);
			btn.LayoutParameters = p1;
			return btn;
		}

		/// <summary>
		/// Dismisses whichever tracked dialogs belong to orderId; the duration menu and entry
		/// dialog references are cleared at once, while _instance is cleared by Dismiss when it
		/// runs on the UI thread.
		/// </summary>
		public static void Close(int orderId)
		{
			lock (_instanceLocker)
			{
				if (orderId == _instance?._order?.OrderId)
				{
					Global.RunOnUiThread(() => { _instance?.Dismiss(); });
				}

				if (orderId == _selectTimeOrderId)
				{
					// The local copy lets the posted lambda dismiss the tracked menu after the
					// field has been cleared.
					var inst = _selectTime;
					Global.RunOnUiThread(() => { inst?.Dismiss(); });
					_selectTime = null;
					_selectTimeOrderId = 0;
				}

				if (orderId != _enterTimeOrderId)
				{
					return;
				}

				{
					var inst = _enterTime;
					Global.RunOnUiThread(() => { inst?.Dismiss(); });
				}
				_enterTime = null;
				_enterTimeOrderId = 0;
			}
		}

		public static void Show(DataOrder order, bool captured = false)
		{
			if (order == null)
			{
				return;
			}

			// This unlocked check is repeated on the UI thread under the lock before anything is
			// built.
			if (_instance != null || _selectTime != null || _enterTime != null)
			{
				return;
			}

			Global.I?.ResumeApplication();
			var activity = Global.I?.CurrentActivity;
			if (activity is { IsRunning: true } && activity is not ActivityLogin)
			{
				activity.RunOnUiThread(() =>
				{
					if (_instance == null && _selectTime == null && _enterTime == null)
					{
						lock (_instanceLocker)
						{
							if (_instance == null && _selectTime == null && _enterTime == null)
							{
								// The order is looked up again by id under the list's SyncRoot,
								// and the dialog is built from that entry; if it is not in the
								// list, nothing is shown.
								var orders = SessionData.I?.Orders;
								DataOrder curorder = null;
								if (orders?.SyncRoot != null)
								{
									lock (orders.SyncRoot)
									{
										curorder = orders.FirstOrDefault(x => x.OrderId == order.OrderId);
									}
								}

								if (curorder != null)
								{
									var inst = new OrderSelectionConfirmDialog(activity, curorder, captured);
									inst.ShowAtLocation(activity.Container);
								}
							}
						}
					}
				});
				return;
			}

			// Polls every 100 ms up to 150 times, about 15 seconds, and calls Show again once the
			// current activity is running; if that activity is the login one, Show queues another
			// poll, and after 150 tries it gives up without showing.
			ThreadPool.QueueUserWorkItem(o =>
			{
				for (var i = 0; i < 150; i++)
				{
					System.Threading.Thread.Sleep(100);
					var res = Global.I?.CurrentActivity?.IsRunning;
					if (res == true)
					{
						Show(order, captured);
						break;
					}
				}
			});
		}
	}
}
