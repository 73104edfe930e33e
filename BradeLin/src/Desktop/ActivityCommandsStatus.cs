/*
 * Shows the driver's command screen: a grid of buttons for shift control, status, contacting,
 * stops, orders, SOS, settings, own orders and exit. SetupView builds the popup menus and the
 * CommandButton list, and each button gets a CanActivate predicate. SetupButtons lays the buttons
 * out in rows, and ActivateButtons sets IsActive on every button again after a menu is dismissed
 * or the exchange client changes status. The static Running flag is set in OnCreate and cleared in
 * OnDestroy, so a second instance opened while one is live cancels itself. Menu selections and
 * most terminal actions close the activity with Result.Ok.
 */
using Android.App;
using Android.Content.Res;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using static Android.Views.ViewGroup;
using BradeLin.UI;
using SolvoTia;
using BradeLin.Common;
using System.Collections.Generic;
using System;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using System.Threading;
using System.Linq;
using BradeLin.Common.Registers;
using BradeLin.Platform;
using BradeLin.SolvoTia.RegisterMessages;
using BradeLin.Taximeter.Calculations;

namespace BradeLin.Desktop
{
	[Activity]
	public class ActivityCommandsStatus : UIActivity
	{
		/// <summary>
		/// Lets SelectCarClass hand the chosen class back to OwnOrderCreation, either directly or
		/// from a popup item.
		/// </summary>
		private delegate void CarClassSelection(CarClasses carClass);

		public static bool Running { get; private set; }

		public static List<IUIPopupMenuItem> MenuSetStatusItems
		{
			get
			{
				// Built fresh on every get, so availability and home names reflect the session at
				// the moment the menu is opened. The order is Free, one item per home, working
				// break, then break time.
				List<IUIPopupMenuItem> menu = new List<IUIPopupMenuItem>()
				{
					new MenuItem(Resource.Drawable.icon_yes, Resource.String.free, () =>
					{
						// Free is refused while an order is executing. It is offered unless the
						// driver is already Free with no home. For example, STT Free with
						// DRVHOMEID 0 makes it unavailable, while STT Free with DRVHOMEID 5 leaves
						// it available.
						if (SessionData.I?.IsOnExecutingOrder == true)
						{
							Global.I?.SetStatusAndShowMessage(Resource.String.cannot_be_free_when_has_executing_order, true);
							return;
						}
						// Sends 0 in the home position; the per-home items below send the home's
						// HID there instead.
						SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.Set, DriverShiftStt.Free, 0, 0);
					}, IsMenuSetStatusItemAvailable(() =>
					SessionData.I?.Shift?.STT != DriverShiftStt.Free || SessionData.I?.Shift?.DRVHOMEID > 0 ))
				};
				
				// Null Homes makes the comparison false, so home items are added only for a
				// non-empty list.
				if( SessionData.I?.Homes?.Count > 0 )
				{
					// Each home item's label is this resource string, then ": ", then the home's
					// NM.
					var shiftHomePrefix = Global.ResourceGetString( Resource.String.taking )+": ";

					// homeId is captured per item, so each lambda sends its own home. An item is
					// unavailable only when the driver is already Free at that same home.
					menu.AddRange( SessionData.I.Homes.Select( item => new { item, homeId = item.HID } ).Select
					(
						a => new MenuItem
						(
							Resource.Drawable.icon_home,
							-1,
							() =>
							{
								if( SessionData.I?.IsOnExecutingOrder == true )
								{
									Global.I?.SetStatusAndShowMessage( Resource.String.cannot_be_free_when_has_executing_order, true );
									
									return;
								}

								SessionData.I?.SendDriverManageShiftsOperations( DriverManageShiftsOperations.Set, DriverShiftStt.Free, 0, a.homeId );
							},
							IsMenuSetStatusItemAvailable( () =>
							SessionData.I?.Shift?.STT != DriverShiftStt.Free || SessionData.I?.Shift?.DRVHOMEID != a.homeId
							)
						)
						{ Text = shiftHomePrefix + a.item.NM }
					) );
				}

				// Unlike the other status items, this does not check for an executing order. It is
				// offered only when DriverCanSetShiftStateOnOrder is true and the status is not
				// already WorkingBreak. A null Shift counts as Undefined, so the item stays
				// available in that case.
				menu.Add
				(
					new MenuItem(Resource.Drawable.icon_break, Resource.String.working_break, () =>
					SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.Set, DriverShiftStt.WorkingBreak, 0, 0), IsMenuSetStatusItemAvailable(() =>
					(SessionData.I?.Shift?.STT ?? DriverShiftStt.Undefined) != DriverShiftStt.WorkingBreak && (ServiceSettings.I?.DriverCanSetShiftStateOnOrder ?? false))
					)
				);
				// Break time is refused during an executing order, like Free.
				menu.Add(new MenuItem(Resource.Drawable.icon_break2, Resource.String.break_time, () =>
				{
					if (SessionData.I?.IsOnExecutingOrder == true)
					{
						Global.I?.SetStatusAndShowMessage(Resource.String.cannot_be_free_when_has_executing_order, true);
						return;
					}
					SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.Set, DriverShiftStt.BreakTime, 0, 0);
				}, IsMenuSetStatusItemAvailable(() =>
				(SessionData.I?.Shift?.STT ?? DriverShiftStt.Undefined) != DriverShiftStt.BreakTime))
				);
				return menu;
			}
		}

		/// <summary>
		/// Returns a deferred predicate, so the checks run each time availability is asked, not
		/// when the menu is built. It yields false while the client is not started or has an error,
		/// or while the session is not loaded or not on a shift. Otherwise the result comes from
		/// the item's own predicate.
		/// </summary>
		public static UIPopupMenuItemIsAvailable IsMenuSetStatusItemAvailable(UIPopupMenuItemIsAvailable predicate)
		{
			return () =>
			{
				if( Global.I?.ClientStarted != true || Global.I?.ClientError == true )
					return false;

				if( SessionData.I?.Loaded != true || SessionData.I?.IsOnShift != true )
					return false;

				return predicate.Invoke();
			};
		}

		/// <summary>
		/// Null until SetupView reaches the button list; ActivateButtons tolerates that.
		/// </summary>
		List<CommandButton> _buttons;
		/// <summary>
		/// True during the 3-second window after the first SOS press; a second press inside that
		/// window actually sends the SOS.
		/// </summary>
		bool _sosPressedDelay;
		UILinearLayout _view;
		/// <summary>
		/// Kept in a field so OnDestroy can unsubscribe the same delegate instance it subscribed.
		/// </summary>
		XchgClientStatusChangedEventHandler _xchgClientStatusChangedEventHandler;

        protected override void OnCreate(Bundle bundle)
		{
			// base.OnCreate is still called before Finish, as Android requires, even though the
			// activity cancels at once.
			if (Global.I == null)
			{
                base.OnCreate(bundle);
				SetResult(Result.Canceled);
				Finish();
				return;
			}
			base.OnCreate(bundle);

			// Only one instance may run; a duplicate closes with Canceled and leaves Running
			// unchanged for the live one.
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
			// Closes the screen when returning to it after an exit request.
			if (Global.I == null || Global.I.ExitRequested)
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
			// Cleared here so the next OnCreate is not rejected as a duplicate.
			Running = false;
			base.OnDestroy();
        }

        protected override void SetupView()
		{
			// An early return leaves _buttons and the status handler unset; later methods check
			// for this.
			if (Global.I == null|| SessionData.I == null || Global.I.ExitRequested)
				return;

			_view = new UILinearLayout(this, -2, -1);
			_view.SetGravity(GravityFlags.Top);
			var header = new UIViewPagerPageHeader( this, Resource.String.commands );
			header.SetPadding( 0, UIConstants.PagerNativeTitleSizePX, 0, UIConstants.PagerNativeTitleSizePX );

			// Each popup menu reactivates the buttons when dismissed and closes the activity with
			// Ok when an item is selected.
			UIPopupMenu menuSetStatus = new UIPopupMenu(this, Resource.String.set_status, MenuSetStatusItems)
			{
				DismissAction = new UIPopupMenuAction(ActivateButtons),
				SelectedAction = new UIPopupMenuAction(() =>
				{
					SetResult(Result.Ok);
					Finish();
				})
			};

			// Holds an optional dispatcher call request, one call item per dispatch phone, and a
			// review entry that is always added.
			List<IUIPopupMenuItem> contactingMenuItems = new List<IUIPopupMenuItem>();
			if (ServiceSettings.I?.DriverCanRequestDispatcherCall == true)
			{
				contactingMenuItems.Add(new MenuItem(Resource.Drawable.icon_chat, Resource.String.write_message_to_dispatcher, () =>
				{
					ManageChats.I?.RequestCall();
				}, null));
			}
			// Each phone item dials the number and closes the activity itself, on top of the
			// menu's SelectedAction.
			if (ServiceSettings.I?.DispatchPhones != null)
				contactingMenuItems.AddRange(ServiceSettings.I?.DispatchPhones?.Select(phone => new MenuItem(Resource.Drawable.icon_chat, Resource.String.call_, () =>
				{
					Global.I?.PhoneCall(phone);
					SetResult(Result.Ok);
					Finish();
				}, null){Text = phone}));
			contactingMenuItems.Add(new MenuItem(Resource.Drawable.icon_help, Resource.String.review2, () =>
			{
				StartActivity(typeof(ActivityReview));
			}, null));
			UIPopupMenu menuContacting = new UIPopupMenu(this, Resource.String.contacting, contactingMenuItems)
			{
				DismissAction = new UIPopupMenuAction(ActivateButtons),
				SelectedAction = new UIPopupMenuAction(() =>
				{
					SetResult(Result.Ok);
					Finish();
				})
			};

			UIPopupMenu menuEnd = new UIPopupMenu(this, Resource.String.end, new List<IUIPopupMenuItem>()
			{
				new MenuItem(Resource.Drawable.button_exit, Resource.String.minimize_application, () =>
				{
					Global.I?.MinimizeApplication();
				}, null),
				new MenuItem(Resource.Drawable.button_exit, Resource.String.end, () =>
				{
                    // Chooses one of three exit confirmations. On a shift with an order whose
                    // OrderId > 0, it warns about exiting on an order. If online, on a shift, not
                    // on an order and allowed to end shifts, "yes" ends the shift and exits, while
                    // "no" exits without ending it. Otherwise it shows a plain confirmation. An
                    // order with OrderId 0 falls through to the plain case.
                    if ((SessionData.I?.IsOnShift ?? false) && (SessionData.I?.IsOnOrder ?? false))
                        if (SessionData.I?.CurrentOrder?.OrderId > 0)
                        {
                            UIDialogYesNo.Show(Resource.String.confirmation_of_exit_when_is_on_order, (s, a) =>
                            {
                                // Runs off the UI thread: the session is ended, there is a
                                // one-second pause, then the app exits.
                                ThreadPool.QueueUserWorkItem(o =>
                                {
                                    SessionData.ProcessEndSession(false);
                                    Java.Lang.Thread.Sleep(1000);
                                    Global.I?.ExitApplication();
                                });
                            });
                            return;
                        }
                    if(Global.I?.ClientOnline == true && (SessionData.I?.IsOnShift ?? false) && (SessionData.I?.IsOnOrder ?? false) == false && ServiceSettings.I?.DriverCanEndShift == true)
                    {
                        UIDialogYesNo.Show(Resource.String.confirmation_set_end_shifts_and_exit, (s, a) =>
                        {
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                // The End shift operation is sent before the session is processed,
                                // so it goes out while the session still exists.
                                SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.End, DriverShiftStt.Free, 0, 0);
                                SessionData.ProcessEndSession(false);
                                Java.Lang.Thread.Sleep(1000);
                                Global.I?.ExitApplication();
                            });
                        },
                        (s, a) =>
                        {
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                SessionData.ProcessEndSession(false);
                                Java.Lang.Thread.Sleep(1000);
                                Global.I?.ExitApplication();
                            });
                        });
                        return;
                    }
                    UIDialogYesNo.Show(Resource.String.confirmation_of_exit, (s, a) =>
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            SessionData.ProcessEndSession(false);
                            Java.Lang.Thread.Sleep(1000);
                            Global.I?.ExitApplication();
                        });
                    });
				}, null)
			})
			{
				DismissAction = new UIPopupMenuAction(ActivateButtons),
				SelectedAction = new UIPopupMenuAction(() =>
				{
					SetResult(Result.Ok);
					Finish();
				})
			};

			// "My orders" is always present; the income entry is appended only when
			// DriverCanSeeBalance is true.
			UIPopupMenu menuOrders = new UIPopupMenu(this, Resource.String.orders, new List<IUIPopupMenuItem>()
			{
				new MenuItem(Resource.Drawable.button_command_orders, Resource.String.my_orders, () =>
				{
					StartActivity(typeof(ActivityDriverOrders));
				}, null)
			}.Concat(
			(ServiceSettings.I?.DriverCanSeeBalance == true) ? new[] { new MenuItem(Resource.Drawable.icon_yes3, Resource.String.my_income, () =>
			{
				StartActivity(typeof(ActivityDriverCalcs));
			}, null) } : new MenuItem[] {}
			).ToList())
			{
				DismissAction = new UIPopupMenuAction(ActivateButtons),
				SelectedAction = new UIPopupMenuAction(() =>
				{
					SetResult(Result.Ok);
					Finish();
				})
			};

			// Position in this list decides the button's place in the grid. There are 12 buttons,
			// which give 3 rows of 4 in landscape or 4 rows of 3 in portrait.
			this._buttons = new List<CommandButton>()
			{
				new CommandButton(this, Resource.String.take_a_shift, Resource.Drawable.button_command_take,
					s =>
					{
						// Sends a Set with status None straight away when car selection is not
						// allowed or SelectCarDialog.Show returns false.
						if (ServiceSettings.I?.DriverCanSelectCarForShift != true || !SelectCarDialog.Show(Global.I?.CurrentActivity))
							SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.Set, DriverShiftStt.None, 0, 0);
					}
				)
				{
					CanActivate = s => SessionData.I?.Loaded == true && SessionData.I?.IsOnShift != true
					&& ServiceSettings.I?.DriverCanBeginShift == true
				},
				new CommandButton( this, Resource.String.end_a_shift, Resource.Drawable.button_command_end, s =>
				{
					SessionData.I?.SendDriverManageShiftsOperations( DriverManageShiftsOperations.End, DriverShiftStt.Free, 0, 0 );
				} )
				{
					CanActivate = s => SessionData.I?.IsOnShift == true
					&& SessionData.I?.IsOnOrder != true
					&& ServiceSettings.I?.DriverCanEndShift == true
				},

				new CommandButton(this, Resource.String.set_status, Resource.Drawable.button_command_status, s =>
				{
					// Blocked with a message when the service does not allow status changes; the
					// menu opens anchored to the pressed button.
					if (ServiceSettings.I?.DriverCanSetShiftState != true)
					{
						Global.I?.SetStatusAndShowMessage(Resource.String.not_allowed_to_set_shift_status, false);
						return;
					}
					menuSetStatus.Run(s);
				}, false )
				{
					CanActivate = s => SessionData.I?.IsOnShift == true
				},
				new CommandButton(this, Resource.String.contacting, Resource.Drawable.button_command_contacting, menuContacting.Run, false)
				{
					ActiveWhenLinkIsDown = true,
					CanActivate = s => menuContacting.Items?.Any() == true
				},
				new CommandButton( this, Resource.String.command_run_on_stop, Resource.Drawable.button_command_oneself, s =>
					{
						// Enabled only while GPS is on and the driver is on a shift. While on an
						// order, it also needs DriverOnOrderCanSetToStop.
						DesktopStopsView.PutOnAutoStop( PutAutoStopSource.ByGPS );
					} )
				{
					CanActivate = s => ServiceSettings.I?.DriverCanSetToStop == true
					&& SessionData.I?.IsOnShift == true
					&& ( SessionData.I?.IsOnOrder != true
						|| ServiceSettings.I?.DriverOnOrderCanSetToStop == true )
					&& Global.I?.Location?.GPSIsOn == true
				},
				new CommandButton(this, Resource.String.driver_orders, Resource.Drawable.button_command_orders, menuOrders.Run, false)
				{
					CanActivate = s => SessionData.I?.Loaded == true
				},
				new CommandButton( this, Resource.String.sos, Resource.Drawable.button_command_sos, s =>
					{
						// SOS takes two presses. The first shows a warning, keeps the button
						// active and starts a 3-second timer that clears the flag. A second press
						// inside that window sends the SOS and closes the screen. For example,
						// presses at 0 s and 2 s send it, but presses at 0 s and 4 s only show the
						// warning again.
						if (Global.I?.ClientOnline != true )
						{
							Global.I?.SetStatusAndShowMessage( Resource.String.not_available_when_is_link_down, false );
							return;
						}
						if (!_sosPressedDelay)
						{
							_sosPressedDelay = true;
							Global.I?.ShowMessage( Resource.String.sos_before_send, false );
							// Keeps the button pressable so the confirming second press can
							// happen.
							s.IsActive = true;
							ThreadPool.QueueUserWorkItem( o =>
							{
								Java.Lang.Thread.Sleep( 3000 );
								_sosPressedDelay = false;
							} );
							return;
						}
						_sosPressedDelay = false;

						ManageChats.I?.SOS();
						SetResult(Result.Ok);
						Finish();
					}, false )
				{
					CanActivate = s => SessionData.I?.IsOnShift == true
				},
				new CommandButton( this, Resource.String.settings, Resource.Drawable.button_command_settings, s =>
				{
					// Opened for a result with request code 0.
					StartActivityForResult( typeof( ActivitySettings ), 0 );
				} )
				{
					CanActivate = s => SessionData.I?.Loaded == true
				},
				new CommandButton(this, Resource.String.command_billing, Resource.Drawable.button_command_driver_order, s =>
				{
                    OwnOrderCommandRun();
				}, false )
				{
					// Creating an own order needs loaded car classes, at least one own-order
					// class, permission, and a shift. While on an order, it is also allowed if
					// assigning on order is permitted, the taximeter is not running, the order is
					// Executing, and the driver is not yet with the client.
					CanActivate = s => Common.Registers.RegistersData.CarClasses != null
					&& SessionData.I?.IsOnShift == true
					&& ( SessionData.I?.OwnOrderCarClasses?.Length ?? 0 ) > 0
					&& ServiceSettings.I?.DriverCanCreateOrder == true
					&& ( SessionData.I?.IsOnOrder != true
						|| ( ServiceSettings.I?.DriverCanAssignOrderWhenIsOnOrder == true
						&& TaximeterCalculate.InProgress != true
						&& SessionData.I?.CurrentOrder?.Stt == OrderStt.Executing
						&& SessionData.I?.CurrentOrder?.SubStt != OrderSubStt.DrvWithClient ) )
				},
				new CommandButton(this, Resource.String.command_run, Resource.Drawable.button_command_status2, s =>
				{
					// Leaves the current stop. It is offered only when the last entry in the stop
					// queue belongs to this driver's profile RID and the driver is not on an
					// order.
					SessionData.I?.SendDriverManageStopsOperation(DriverManageStopsOperations.Remove, SessionData.I?.Shift?.STOPID ?? 0);
				} )
				{
					CanActivate = s => SessionData.I?.IsOnShift == true
					&& SessionData.I?.IsOnOrder != true
					&& SessionData.I?.Shift?.STOPID > 0
					&& SessionData.I?.Shift?.StopQueue?.Length > 0
					&& SessionData.I?.Shift?.StopQueue?.Last()?.DRVID == SessionData.I?.Profile?.RID
				},
				new CommandButton( this, Resource.String.confirm, Resource.Drawable.button_command_oneself, s =>
				{
					// Shows the current location in the navigator; enabled only when a location is
					// available.
					Navigator.I?.ShowPoint( Global.I?.Location?.CurrentLocation?.Clone );
				} )
				{
					CanActivate = s => SessionData.I?.IsOnShift == true
					&& Global.I?.Location?.CurrentLocationAvailable == true,
				},

				new CommandButton(this, Resource.String.end, Resource.Drawable.button_exit, menuEnd.Run, false)
				{
					AlwaysActive = true
				}
			};

			// Data transfer statuses are ignored, so buttons are reset only on other client status
			// changes, not on every send or receive.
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

			// The header goes in before the rows so it stays on top; the whole column is then
			// wrapped in a scroll view.
			_view.AddView( header );
			SetupButtons();

			var scrollView = new UIScrollView( this, -1 );
			scrollView.AddView( _view );
			
			base.SetupView( scrollView, false );
		}

		private void ActivateButtons()
		{
			// Skips the reset when the activity's IsActive is false, the buttons are not built, or
			// Global is gone.
			if (!IsActive)
				return;
			if (this._buttons == null)
				return;
			if (Global.I == null)
				return;
			// Marshalled to the UI thread because it is also called from the client status event.
			this.RunOnUiThread(() =>
			{
				_buttons?.ForEach(x => x.IsActive = true);
			});
		}

		private void SetupButtons()
		{
			// Rows are filled by index steps of 4 in landscape or 3 in portrait. Missing trailing
			// slots are passed as null, and CreateRow skips them.
			if (CurrentOrientation == Android.Content.Res.Orientation.Landscape)
			{
				for (var i = 0; i < this._buttons.Count; i += 4)
				{
					var b1 = this._buttons[i];
					var b2 = ((i + 1) < this._buttons.Count) ? this._buttons[i + 1] : null;
					var b3 = ((i + 2) < this._buttons.Count) ? this._buttons[i + 2] : null;
					var b4 = ((i + 3) < this._buttons.Count) ? this._buttons[i + 3] : null;
					this._view.AddView(this.CreateRow(b1, b2, b3, b4));
				}
			}
			else
			{
				for (var i = 0; i < this._buttons.Count; i += 3)
				{
					var b1 = this._buttons[i];
					var b2 = ((i + 1) < this._buttons.Count) ? this._buttons[i + 1] : null;
					var b3 = ((i + 2) < this._buttons.Count) ? this._buttons[i + 2] : null;
					this._view.AddView(this.CreateRow(b1, b2, b3));
				}
			}
			ActivateButtons();
		}

		/// <summary>
		/// Builds one horizontal row, clearing each button's padding and skipping null slots.
		/// </summary>
		private View CreateRow(CommandButton b1 = null, CommandButton b2 = null, CommandButton b3 = null, CommandButton b4 = null)
		{
			var page = new UILinearLayout(this, -2, -1)
			{
				Orientation = Android.Widget.Orientation.Horizontal
			};
			if (b1 != null)
			{
				b1.SetPadding(0, 0, 0, 0);
				page.AddView(b1);
			}
			if (b2 != null)
			{
				b2.SetPadding(0, 0, 0, 0);
				page.AddView(b2);
			}
			if (b3 != null)
			{
				b3.SetPadding(0, 0, 0, 0);
				page.AddView(b3);
			}
			if (b4 != null)
			{
				b4.SetPadding(0, 0, 0, 0);
				page.AddView(b4);
			}
			return page;
		}

		private void SelectCarClass( CarClassSelection action )
		{
			// With exactly one class it calls the action directly without a menu.
			if( SessionData.I?.OwnOrderCarClasses?.Length == 1 )
			{
				action.Invoke( SessionData.I.OwnOrderCarClasses.First() );

				return;
			}

			// Only classes found in the car class registry are listed, each labelled with the
			// registry NM.
			var menu = new UIPopupMenu( this, Resource.String.select_car_class, SessionData.I?.OwnOrderCarClasses?.Where( x => Common.Registers.RegistersData.CarClasses?.Any( y => y.CD == x ) == true )
				.Select
				(
					carClass =>
					{
						var carClassReg = Common.Registers.RegistersData.CarClasses?.Find( carClass );

						return (IUIPopupMenuItem) new MenuItem( Resource.Drawable.icon_carclass, -1, () => action.Invoke( carClass ), null )
						{
							Text = carClassReg?.NM
						};
					}
				).ToList()
			)
			{
				DismissAction = new UIPopupMenuAction( ActivateButtons )
			};

			// Anchored to the main view; dismissing it reactivates the buttons.
			menu.Run( this._view );
		}

		private void OwnOrderCommandRun()
		{
			// Own orders are refused while the vehicle is moving, unless location emulation is
			// enabled.
			if (Global.I?.Location?.IsInMotion == true && Global.I?.Location?.EmulationEnabled != true)
			{
				Global.I?.SetStatusAndShowMessage(MessageBuilder.StopFirstString(), true);
				return;
			}

			// More than one class needs a choice. Otherwise the single class is used, or
			// default(CarClasses) when there is none.
			if( SessionData.I?.OwnOrderCarClasses?.Length > 1 )
			{
				SelectCarClass( OwnOrderCreation );

				return;
			}

			OwnOrderCreation( SessionData.I?.OwnOrderCarClasses?.First() ?? default( CarClasses ) );
		}
		void OwnOrderCreation( CarClasses carClass )
		{
			// Opens the taximeter dialog when the taximeter is enabled and usable, and the billing
			// dialog otherwise.
			if( ServiceSettings.I?.UseTaximeter == true && TaximeterCalculate.CanBeUsed == true )
			{
				new OwnOrderDialog( this, carClass ).ShowAtLocation( Container );
				
				return;
			}

			new OwnOrderBillingDialog( this, carClass ).ShowAtLocation( Container );
		}
	}
}
