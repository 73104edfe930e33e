/*
 * Shows a driver's balance operations for a chosen period. SetupView builds a title, a wait/empty
 * text and a list, plus a period popup menu. The menu opens once by itself on the first running
 * resume and again on each tap of the root view. Picking a period goes through SelectedPeriod,
 * which rebuilds the list and sends an acquisition request. Results arrive through the Operations
 * setter, which fills the list and toggles the empty text on the UI thread. Closing the menu
 * before any period is picked finishes the activity.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Threading;
using BradeLin.UI;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using NorviVik;

namespace BradeLin.Desktop
{
	[Activity]
	public class ActivityDriverCalcs: UIActivity
	{
		/// <summary>
		/// The setter hands its work to the UI thread, so the getter returns the old array until
		/// that callback runs. If the list is not built yet, the value is dropped but the empty
		/// text is still updated.
		/// </summary>
		public DataDriverCalc[] Operations
		{
			get { return _operations; }
			set
			{
				RunOnUiThread(() =>
				{
					if (null != _lstCalcs)
					{
						_lstCalcs.Items = _operations = value;
					}

					ShowNoItems();
				});
			}
		}

		private DateTime SelectedPeriod
		{
			get { return _selectedPeriod; }
			// The dismiss action is cleared after the request goes out, so once a period has been
			// chosen, closing the menu no longer finishes the activity.
			set
			{
				_selectedPeriod = value;
				UpdateList();
				_menuPeriod.DismissAction = null;
			}
		}

		protected override void OnCreate(Bundle bundle)
		{
			// Without the global instance the activity finishes at once, but base.OnCreate is
			// still called on this path, as Android requires of every OnCreate.
			if (null == Global.I)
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

			// When not running, this returns without showing the menu, and finishes only if the
			// global instance is gone or an exit was requested.
			if (false == IsRunning)
			{
				if ((null == Global.I) || Global.I.ExitRequested)
				{
					Finish();
				}

				return;
			}

			try
			{
				if ((null == Global.I) || Global.I.ExitRequested)
				{
					Finish();
					return;
				}

				// The menu opens by itself only on the first running resume: a pool thread waits
				// 500 ms and then opens it on the UI thread.
				if (false == _firstTimeMenuShown)
				{
					_firstTimeMenuShown = true;

					if ((null != _menuPeriod) && (null != _view))
					{
						ThreadPool.QueueUserWorkItem(o =>
						{
							Thread.Sleep(500);

							RunOnUiThread(() =>
							{
								_menuPeriod.Run(_view);
							});
						});
					}
				}
			}
			catch
			{
				// Any exception while resuming finishes the activity.
				Finish();
			}
		}

		protected override void OnDestroy()
		{
			if (null != _view)
			{
				_view.Click -= _clickEventHandler;
			}

			base.OnDestroy();
		}

		protected override void SetupView()
		{
			if ((null == Global.I) || Global.I.ExitRequested)
			{
				return;
			}

			_lstCalcs = new UIListView(this, -1)
			{
				ItemView = new DriverCalcsListItems(this)
			};

			_view = new UILinearLayout(this, -2, -1);

			var title = new UIViewPagerPageHeader(this, Resource.String.DriverCalcs_Title);

			title.SetPadding(0, UIConstants.PagerNativeTitleSizePX, 0, UIConstants.PagerNativeTitleSizePX);

			_txtNoItemsAndWait = new UITextView(this, Resource.String.Common_PleaseWait, false)
			{
				LayoutParameters = new LinearLayout.LayoutParams(-1, -2),
				Visibility = ViewStates.Gone,
				Gravity = GravityFlags.Center
			};

			_menuPeriod = new UIPopupMenu(this, Resource.String.Common_Period, new List<IUIPopupMenuItem>
			{
				new MenuItem(Resource.Drawable.Desktop_IcButton, Resource.String.Common_LastDay, new UIPopupMenuAction(() =>
				{
					SelectedPeriod = DateTime.Now.AddHours(-24);
				})),
				new MenuItem(Resource.Drawable.Desktop_IcButton, Resource.String.Common_LastWeek, new UIPopupMenuAction(() =>
				{
					SelectedPeriod = DateTime.Now.AddDays(-7);
				})),
				new MenuItem(Resource.Drawable.Desktop_IcButton, Resource.String.Common_LastMonth, new UIPopupMenuAction(() =>
				{
					SelectedPeriod = DateTime.Now.AddMonths(-1);
				})),
				new MenuItem(Resource.Drawable.Desktop_IcInfoClose, Resource.String.Common_Close, new UIPopupMenuAction(Finish))
			})
			{
				// Finishing on dismiss means that leaving the menu without picking a period closes
				// the screen; the SelectedPeriod setter later clears this action.
				DismissAction = new UIPopupMenuAction(Finish)
			};

			_view.AddView(title);
			_view.AddView(_txtNoItemsAndWait);
			_view.AddView(_lstCalcs);

			// Kept in a field so that OnDestroy can unsubscribe the same delegate.
			_clickEventHandler = (s, a) =>
			{
				_menuPeriod.Run(_view);
			};

			_view.Click += _clickEventHandler;

			SetupView(_view, false);
		}

		private void ShowNoItems()
		{
			_txtNoItemsAndWait.ResourceId = Resource.String.Common_NoItems;
			// Switches the text to the no-items message and shows it only when the array is null
			// or empty.
			_txtNoItemsAndWait.Visibility = (null != _operations && _operations.Length > 0) ? ViewStates.Gone : ViewStates.Visible;
		}

		private void UpdateList()
		{
			// A fresh list view replaces the old one instead of clearing it. It stays empty, with
			// the wait text shown, until Operations assigns new items.
			_view.RemoveView(_lstCalcs);

			_lstCalcs = new UIListView(this, -1)
			{
				ItemView = new DriverCalcsListItems(this)
			};

			_view.AddView(_lstCalcs);

			_txtNoItemsAndWait.ResourceId = Resource.String.Common_PleaseWait;
			_txtNoItemsAndWait.Visibility = ViewStates.Visible;

			// The range ends one day after now. For "last week" picked at noon, From is seven days
			// back and To is noon tomorrow.
			var day = DateTime.Now.AddDays(1);

			var msg = new DataDriverCalcsAcquisition
			{
				Lang = NorviVik.Platform.Language,
				From = SelectedPeriod,
				To = day
			};

			Global.I?.ClientSendMessage(msg, MessageClasses.DescriptionNotRequired);
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// Back first closes an open details window and returns false without passing the key
			// on, so the activity stays open.
			if ((Keycode.Back == keyCode) && DriverCalcsDetailsWindow.IsActive)
			{
				DriverCalcsDetailsWindow.Close();
				return false;
			}

			return base.OnKeyDown(keyCode, e);
		}

		private EventHandler _clickEventHandler;

		/// <summary>
		/// Set on the first running resume, so the automatic menu opens once per activity instance.
		/// </summary>
		private bool _firstTimeMenuShown;

		private UIListView _lstCalcs;
		private UIPopupMenu _menuPeriod;

		private DataDriverCalc[] _operations;
		private DateTime _selectedPeriod;
		private UITextView _txtNoItemsAndWait;
		private UILinearLayout _view;
	}
}
