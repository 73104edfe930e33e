/*
 * Builds a paged screen: a header row with previous and next arrows, an exchange-client status
 * dot, a GPS status view and a page title, above an AndroidX ViewPager fed by UIPagerAdapter. In
 * circular mode the adapter adds a blank item at each end. When scrolling settles on one of these
 * blanks, the pager jumps without animation to the real page it stands for, and
 * CurrentItemToPosition maps raw pager items back to page indexes. Event handlers are created once
 * in the constructor, subscribed in OnAttachedToWindow and removed in OnDetachedFromWindow.
 * Selecting a page notifies the pages, refreshes the title and updates the arrows, while clicking
 * the view toggles a marquee title that appends the current address. UIXchgClientStatus redraws
 * its dot when the exchange client reports a new status, and UIScrollView lets children be listed
 * in a collection initialiser.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.Platform;
using SolvoTia;
using AndroidX.ViewPager.Widget;
using Color = Android.Graphics.Color;

namespace BradeLin.UI
{
	/// <summary>
	/// The header is the first child and the pager the second. At least one page must be added
	/// before the view attaches, because OnAttachedToWindow calls SetupSelectedPage, which indexes
	/// Pages.
	/// </summary>
	public class UIViewPager : UILinearLayout
	{
		#region Construction

		readonly UIPagerAdapter _adapter;
		readonly bool _circular;
		readonly EventHandler _clickEventHandler;
		readonly EventHandler<global::Android.Views.View.LongClickEventArgs> _longClickNextEventHandler;
		readonly EventHandler _clickNextEventHandler;
		readonly UIImageView _ivNext;
		readonly UIImageView _ivPrevious;
		readonly EventHandler _clickPreviousEventHandler;
		readonly ViewPager _pager;
		readonly EventHandler<ViewPager.PageScrollStateChangedEventArgs> _pageScrollStateChangedEventHandler;
		readonly EventHandler<ViewPager.PageSelectedEventArgs> _pageSelectedEventHandler;
		readonly UIViewPagerPageHeader _title;

		/// <summary>
		/// height is passed to the base layout and also sets the pager height. Below -2 the pager
		/// wraps its content, and -1 or -2 gives -1 (MatchParent). A non-negative value leaves
		/// height minus HeaderHeight, so 800 with a 64-pixel header gives 736.
		/// </summary>
		public UIViewPager (UIActivity context, bool circular = false, int height = -2)
			: base (context, height, -1)
		{
			_circular = circular;
			_adapter = new UIPagerAdapter (context, circular);

			_pager = new ViewPager (context);
			_pageSelectedEventHandler = (s, a) =>
			{
				// The raw item, blanks included, is kept for the scroll-state handler; blank items
				// skip page setup, which runs again once the jump lands on the real page.
				_currentPage = a.Position;
				if (_circular)
				{
					if (a.Position == 0 || a.Position == _adapter.Count - 1)
						return;
				}
				SetupSelectedPage (a.Position);
			};
			_pageScrollStateChangedEventHandler = (s, a) =>
			{
				// Once scrolling stops on a blank end item, this jumps without animation to the
				// real page it stands for. With 3 pages Count is 5, so item 0 goes to item 3 (the
				// last page) and item 4 goes to item 1 (the first page).
				if (_circular && a.State == ViewPager.ScrollStateIdle)
				{
					if (_currentPage == 0)
						SetCurrentItem (_adapter.Count - 2, false);
					else if (_currentPage == _adapter.Count - 1)
						SetCurrentItem (1, false);
				}
			};
			_pager.Adapter = _adapter;
			// A circular pager starts on item 1, the first real page, rather than the leading
			// blank.
			if (_circular)
				_pager.SetCurrentItem (1, false);

			// w sums the widths of everything beside the title, so the title gets the rest of the
			// work width.
			var w = 0;
			var header = new UIRelativeLayout (context, UIConstants.PagerTitleSizePX);
			var previousParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, header.LayoutParameters.Height);
			previousParams.AddRule (LayoutRules.CenterVertical);
			previousParams.AddRule (LayoutRules.AlignParentLeft);
			_ivPrevious = new UIImageView (context, -1, Resource.Drawable.ic_arrow_left_black_24dp, true, false, previousParams);
			{
				_clickPreviousEventHandler = (s, a) =>
				{
					// From the first page this wraps to the last real page: Count - 2 in circular
					// mode, skipping the trailing blank, or Count - 1 otherwise.
					if (IsFirstPage)
						SetCurrentItem (_adapter.Count - (_circular ? 2 : 1), false);
					else
						SetCurrentItem (_pager.CurrentItem - 1, false);
				};
				// Measure(0, 0) passes unspecified specs, so MeasuredWidth is the icon's natural
				// width before any layout pass.
				_ivPrevious.Measure (0, 0);
				w += _ivPrevious.MeasuredWidth;
			}
			var nextParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, header.LayoutParameters.Height);
			nextParams.AddRule (LayoutRules.CenterVertical);
			nextParams.AddRule (LayoutRules.AlignParentRight);
			_ivNext = new UIImageView (context, -1, Resource.Drawable.ic_arrow_right_black_24dp, true, false, nextParams);
			{
				_clickNextEventHandler = (s, a) =>
				{
					// From the last page this wraps to the first real page: item 1 in circular
					// mode, or 0 otherwise.
					if (IsLastPage)
						SetCurrentItem (_circular ? 1 : 0, false);
					else
						SetCurrentItem (_pager.CurrentItem + 1, false);
				};
				_longClickNextEventHandler = (s, a) =>
				{
					Global.I?.Location?.EmulationSwitch ();
				};
				_ivNext.Measure (0, 0);
				w += _ivNext.MeasuredWidth;
			}
			// The status dot area is square, header height on each side, and is offset right of
			// the previous arrow by that arrow's measured width.
			var clientStatusParams = new RelativeLayout.LayoutParams (header.LayoutParameters.Height, header.LayoutParameters.Height) { LeftMargin = _ivPrevious.MeasuredWidth };
			clientStatusParams.AddRule (LayoutRules.CenterVertical);
			clientStatusParams.AddRule (LayoutRules.AlignParentLeft);
			var clientStatus = new UIXchgClientStatus (context)
			{
				LayoutParameters = clientStatusParams,
			};
			clientStatus.SetPadding (4, 0, 4, 0);
			// The GPS view is three quarters of the next arrow's height and sits just left of that
			// arrow.
			var gpsStatusParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, _ivNext.MeasuredHeight * 3 / 4) { RightMargin = _ivNext.MeasuredWidth };
			gpsStatusParams.AddRule (LayoutRules.CenterVertical);
			gpsStatusParams.AddRule (LayoutRules.AlignParentRight);
			var gpsStatus = new UIGPSStatusView (context, gpsStatusParams);
			gpsStatus.Measure (0, 0);
			w += gpsStatus.MeasuredWidth;
			// An allowance of 8 pixels plus a quarter of the header height is added. For example,
			// arrows of 60 each, a GPS view of 100 and a 64-pixel header give w = 60 + 60 + 100 +
			// 8 + 16 = 244, so the title is WorkWidthPX - 244 wide.
			w += 8 + header.LayoutParameters.Height / 4;
			var title = new UIRelativeLayout.LayoutParams (UIActivity.WorkWidthPX - w, ViewGroup.LayoutParams.MatchParent);
			title.AddRule (LayoutRules.CenterInParent);
			// The title starts with Start ellipsizing. Title_Click switches it to Marquee and
			// back, and the Marquee value is what marks address mode in the other methods.
			_title = new UIViewPagerPageHeader (context, ViewGroup.LayoutParams.MatchParent)
			{
				LayoutParameters = title,
				Focusable = true,
				FocusableInTouchMode = true,
				Ellipsize = TextUtils.TruncateAt.Start,
			};
			// Title_Click is attached to this whole view's Click, not only to the title text.
			_clickEventHandler = Title_Click;
			header.AddView (_ivPrevious);
			header.AddView (_ivNext);
			header.AddView (clientStatus);
			header.AddView (gpsStatus);
			header.AddView (_title);
			header.Measure (0, 0);
			// HeaderHeight is the header's measured height, which is subtracted from an explicit
			// height to give the pager's height.
			HeaderHeight = header.MeasuredHeight;
			_pager.LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, height < -2 ? ViewGroup.LayoutParams.WrapContent :
					height < 0 ? -1 : height - HeaderHeight);
			AddView (header);
			AddView (_pager);
		}

		#endregion

		public int HeaderHeight { get; }

		public List<IUIPagerInnerView> Pages => _adapter.Pages;

		public IUIPagerInnerView CurrentPage
		{
			get
			{
				// The raw item is mapped first, so in circular mode the blank end items report the
				// first or last page.
				var position = _adapter.CurrentItemToPosition (_pager.CurrentItem);
				return _adapter.Pages [position];
			}
		}

		/// <summary>
		/// One-based number of the current page: the mapped position plus one (item 0 gives 1
		/// without circular mode).
		/// </summary>
		public int CurrentPageNumber => _adapter.CurrentItemToPosition (_pager.CurrentItem) + 1;

		public UIBlankSpace TitleSpan => new UIBlankSpace (Context, UIConstants.PagerTitleSizePX);

		/// <summary>
		/// In circular mode item 0 is a blank, so item 1 or lower counts as first. Item Count - 2
		/// (that is, Pages.Count) or higher counts as last.
		/// </summary>
		bool IsFirstPage { get { return _circular ? _pager.CurrentItem <= 1 : _pager.CurrentItem == 0; } }

		bool IsLastPage { get { return _circular ? _pager.CurrentItem >= _adapter.Count - 2 : _pager.CurrentItem >= _adapter.Count - 1; } }

		/// <summary>
		/// Keeps handlers from being added twice when OnAttachedToWindow runs again before a
		/// detach.
		/// </summary>
		bool _attached;
		/// <summary>
		/// Raw pager item from the last PageSelected event, blank items included.
		/// </summary>
		int _currentPage;
		/// <summary>
		/// Page title without any address suffix; SetupTitle builds the displayed text from it.
		/// </summary>
		string _originalTitle;

		/// <summary>
		/// Add page
		/// </summary>
		/// <param name="v">IUIPagerInnerView instance</param>
		public void AddPage (IUIPagerInnerView v)
		{
			_adapter.AddPage (v);
		}

		/// <summary>
		/// Add page
		/// </summary>
		/// <param name="t">Type must be inherited from IUIPagerInnerView</param>
		public void AddPage (Type t)
		{
			// The type needs a public constructor taking a single Context, or Activator throws; a
			// type that does not implement IUIPagerInnerView fails the cast.
			var v = (IUIPagerInnerView)Activator.CreateInstance (t, new object [] { Context });
			_adapter.AddPage (v);
		}

		public void SetCurrentItem (int item, bool smoothScroll = false)
		{
			// item is a raw pager index, so in circular mode page 0 is item 1.
			_pager.SetCurrentItem (item, smoothScroll);
		}

		/// <summary>
		/// Set title
		/// </summary>
		/// <param name="title">Title to set (if null CurrentPage.Title is used</param>
		public void UpdateTitle (string title = null)
		{
			var t = title ?? CurrentPage.Title;
			// The lock keeps _originalTitle consistent with SetupTitle, which reads it under the
			// same lock on the UI thread.
			lock (_title)
			{
				_originalTitle = t;
				SetupTitle ();
			}
		}

		protected override void OnAttachedToWindow ()
		{
			// Handlers are added once per attach cycle. Location events are re-added only while
			// the title is still in Marquee mode. SetupSelectedPage runs on every attach to bring
			// pages, title and arrows in line with the current item.
			if (!_attached)
			{
				_attached = true;
				Click += _clickEventHandler;
				_ivNext.Click += _clickNextEventHandler;
				_ivNext.LongClick += _longClickNextEventHandler;
				_ivPrevious.Click += _clickPreviousEventHandler;
				_pager.PageScrollStateChanged += _pageScrollStateChangedEventHandler;
				_pager.PageSelected += _pageSelectedEventHandler;
				var location = Global.I?.Location;
				if (location != null && _title.Ellipsize == TextUtils.TruncateAt.Marquee)
				{
					location.GPSStatusChangeEvent += GPSStatusChanged;
					location.CurrentAddressChangeEvent += CurrentAddressChanged;
				}
			}
			base.OnAttachedToWindow ();
			SetupSelectedPage (_pager.CurrentItem);
		}

		protected override void OnDetachedFromWindow ()
		{
			// Every page is told it is no longer selected before the handlers are removed.
			// Clearing _attached lets the next attach subscribe again.
			_adapter?.Pages?.ForEach (x => { x.OtherPageSelected (); });
			base.OnDetachedFromWindow ();
			Click -= _clickEventHandler;
			if (_ivNext != null)
			{
				_ivNext.Click -= _clickNextEventHandler;
				_ivNext.LongClick -= _longClickNextEventHandler;
			}
			if (_ivPrevious != null)
				_ivPrevious.Click -= _clickPreviousEventHandler;
			if (_pager != null)
			{
				_pager.PageScrollStateChanged -= _pageScrollStateChangedEventHandler;
				_pager.PageSelected -= _pageSelectedEventHandler;
			}
			var detachLocation = Global.I?.Location;
			if (detachLocation != null)
			{
				detachLocation.GPSStatusChangeEvent -= GPSStatusChanged;
				detachLocation.CurrentAddressChangeEvent -= CurrentAddressChanged;
			}
			_attached = false;
		}

		void SetupSelectedPage (int position)
		{
			UIHelpers.SoftKeyboardHide (this);
			// The raw item becomes a page index. Every other page gets OtherPageSelected before
			// the chosen page gets PageSelected, and then the title and arrows follow.
			position = _adapter.CurrentItemToPosition (position);
			for (int i = 0; i < _adapter.PagesCount; ++i)
			{
				if (i != position)
					_adapter.Pages [i].OtherPageSelected ();
			}
			_adapter.Pages [position].PageSelected ();
			UpdateTitle (_adapter.Pages [position].Title);
			// The previous Enabled states are kept so the arrow tint is changed only when a state
			// actually flips.
			var needAdjustNext = _ivNext.Enabled;
			var needAdjustPrevious = _ivPrevious.Enabled;
			if (!_circular)
			{
				_ivNext.Enabled = !IsLastPage;
				_ivPrevious.Enabled = !IsFirstPage;
			}
			else
			{
				// A circular pager always wraps, so its arrows are disabled only when there is a
				// single page.
				if (_adapter.PagesCount > 1)
				{
					_ivNext.Enabled = true;
					_ivPrevious.Enabled = true;
				}
				else
				{
					_ivNext.Enabled = false;
					_ivPrevious.Enabled = false;
				}
			}
			if (needAdjustNext != _ivNext.Enabled)
				AdjustPagingImage (_ivNext);
			if (needAdjustPrevious != _ivPrevious.Enabled)
				AdjustPagingImage (_ivPrevious);
		}

		static void AdjustPagingImage (UIImageView view)
		{
			// Disabled arrows are tinted gray, and enabled ones have the filter cleared.
			if (view.Enabled)
				view.SetColorFilter (null);
			else
				view.SetColorFilter (Color.Gray);
		}

		void CurrentAddressChanged (string address)
		{
			SetupTitle ();
		}

		void GPSStatusChanged (GPSStatus status)
		{
			SetupTitle ();
		}

		void SetupTitle ()
		{
			// This runs on the UI thread under the _title lock. In plain mode only _originalTitle
			// is shown. In Marquee mode the current address, or ??? when it is blank, is appended
			// while all four conditions hold. Once any condition fails, the title falls back to
			// Start ellipsizing and the location handlers are removed, so later events stop
			// reaching it.
			Global.RunOnUiThread (() =>
			{
				lock (_title)
				{
					if (_title.Ellipsize != TextUtils.TruncateAt.Marquee)
					{
						_title.Text = _originalTitle;
						return;
					}

					if (ServiceSettings.I?.DriverCanSeeCurrentPositionAddress == true && SessionData.I?.IsOnShift == true
						&& Global.I?.UserData?.UseGeoDistanceService == true && Global.I?.Location?.GPSIsOn == true)
					{
						_title.Text = $"{_originalTitle}, {(string.IsNullOrWhiteSpace (Global.I?.Location?.CurrentAddress) ? "???" : Global.I?.Location?.CurrentAddress)}";
						return;
					}
					_title.Text = _originalTitle;
					_title.Ellipsize = TextUtils.TruncateAt.Start;
					var location = Global.I?.Location;
					if (location != null)
					{
						location.GPSStatusChangeEvent -= GPSStatusChanged;
						location.CurrentAddressChangeEvent -= CurrentAddressChanged;
					}
				}
			});
		}

		/// <summary>
		/// Toggles address mode. Entering Marquee needs the address setting, an active shift, the
		/// geo distance service and GPS turned on. If the setting is off the method returns
		/// silently; each other failed check shows a message and returns with nothing changed.
		/// Leaving Marquee restores Start ellipsizing and unsubscribes. Both successful paths end
		/// in SetupTitle.
		/// </summary>
		void Title_Click (object sender, EventArgs e)
		{
			lock (_title)
			{
				var location = Global.I?.Location;
				if (_title.Ellipsize != TextUtils.TruncateAt.Marquee)
				{
					if (ServiceSettings.I?.DriverCanSeeCurrentPositionAddress == true)
					{
						if (SessionData.I?.IsOnShift == true)
						{
							if (Global.I?.UserData?.UseGeoDistanceService == true)
							{
								if (Global.I?.Location?.GPSIsOn == true)
								{
									_title.Ellipsize = TextUtils.TruncateAt.Marquee;
									// A repeat limit of -1 makes the marquee scroll indefinitely.
									_title.SetMarqueeRepeatLimit (-1);
									if (location != null)
									{
										location.GPSStatusChangeEvent += GPSStatusChanged;
										location.CurrentAddressChangeEvent += CurrentAddressChanged;
									}
								}
								else
								{
									Global.I?.SetStatusAndShowMessage (Resource.String.FmtError_gpsSwitchedOff, false);
									return;
								}
							}
							else
							{
								Global.I?.SetStatusAndShowMessage (Resource.String.U_Error_gpsIsBroken, false);
								return;
							}
						}
						else
						{
							Global.I?.SetStatusAndShowMessage (Resource.String.RsapError_orderAlreadyOnDriver, false);
							return;
						}
					}
					else
						return;
				}
				else
				{
					_title.Ellipsize = TextUtils.TruncateAt.Start;
					if (location != null)
					{
						location.GPSStatusChangeEvent -= GPSStatusChanged;
						location.CurrentAddressChangeEvent -= CurrentAddressChanged;
					}
				}
				SetupTitle ();
			}
		}
	}

	/// <summary>
	/// In circular mode Count adds two blank items, one at item 0 and one after the last page, so 3
	/// pages give a Count of 5.
	/// </summary>
	class UIPagerAdapter : PagerAdapter
	{
		public List<IUIPagerInnerView> Pages { get; } = new List<IUIPagerInnerView> ();

		readonly bool _circular;
		readonly Context _context;

		public UIPagerAdapter (Context context, bool circular = false)
		{
			_context = context;
			_circular = circular;
		}

		public int PagesCount => Pages.Count;

		public override int Count => Pages.Count + (_circular ? 2 : 0);

		public override bool IsViewFromObject (View view, Java.Lang.Object obj)
		{
			// Each item object is the page view itself, so a view matches its object by equality.
			return view.Equals (obj);
		}

		public override Java.Lang.Object InstantiateItem (ViewGroup container, int position)
		{
			if (_circular)
			{
				// With 3 pages the items are 0 to 4. Items 0 and 4 each get a new blank view, and
				// items 1 to 3 get the page views.
				if (position == 0 || position > Pages.Count)
				{
					var v = new View (_context);
					container.AddView (v);
					return v;
				}
			}
			position = CurrentItemToPosition (position);
			container.AddView (Pages [position].View);
			return Pages [position].View;
		}

		public override void DestroyItem (ViewGroup container, int position, Java.Lang.Object view)
		{
			container.RemoveView ((View)view);
		}

		public override Java.Lang.ICharSequence GetPageTitleFormatted (int position)
		{
			// The mapped index is used, so in circular mode the blank items repeat the first or
			// last page's title.
			position = CurrentItemToPosition (position);
			var title = Pages [position].Title;
			return new Java.Lang.String (title);
		}

		public void AddPage (IUIPagerInnerView v)
		{
			Pages.Add (v);
			// NotifyDataSetChanged makes the ViewPager read Count again after each added page.
			NotifyDataSetChanged ();
		}

		/// <summary>
		/// In circular mode the ends are clamped: with 3 pages, items 0 and 1 give 0, item 2 gives
		/// 1, and items 3 and 4 give 2. Without circular mode the item is returned unchanged.
		/// </summary>
		public int CurrentItemToPosition (int position)
		{
			if (_circular)
			{
				if (position <= 1)
					return 0;
				else if (position >= Pages.Count + 1)
					return Pages.Count - 1;
				else return position - 1;
			}
			else return position;
		}
	}

	/// <summary>
	/// Round widget colored by the exchange client status:
	/// Gray - client stopped
	/// Orange - client started
	/// Green - connected
	/// Blue violet - sending data
	/// Cadet blue - receiving data
	/// Red - connection error
	/// </summary>
	class UIXchgClientStatus : View
	{
		readonly XchgClientStatusChangedEventHandler _xchgClientStatusChangedEventHandler;
		bool _attached;
		/// <summary>
		/// The status is volatile because it is written in the status handler, which posts its
		/// redraw through RunOnUiThread, and read in OnDraw.
		/// </summary>
		volatile XchgClientStatus _xchgClientStatus;

		public UIXchgClientStatus (UIActivity context)
			: base (context)
		{
			InitClientStatus ();
			_xchgClientStatusChangedEventHandler = (object sender, XchgClientStatus status) =>
			{
				// Repeated statuses are ignored; a new status is stored and a redraw is posted to
				// the UI thread.
				if (status == _xchgClientStatus)
					return;
				_xchgClientStatus = status;
				Global.RunOnUiThread (Invalidate);
			};
		}

		void InitClientStatus()
		{
			// Sets the colour shown before any event: stopped unless the client is started, and
			// when started either a connection error if Error is set or connected otherwise.
			if (Global.I?.Client?.Started == true)
				_xchgClientStatus = Global.I?.Client?.Error == true ? XchgClientStatus.ConnectionError : XchgClientStatus.ConnectionEstablished;
			else
				_xchgClientStatus = XchgClientStatus.ClientStopped;
		}

		protected override void OnAttachedToWindow ()
		{
			// The client subscription is added once per attach and removed on detach.
			if (!_attached)
			{
				_attached = true;
				if (Global.I?.Client != null)
					Global.I.Client.XchgClientStatusChangedEvent += _xchgClientStatusChangedEventHandler;
			}
			base.OnAttachedToWindow ();
		}

		protected override void OnDetachedFromWindow ()
		{
			base.OnDetachedFromWindow ();
			if (Global.I?.Client != null)
				Global.I.Client.XchgClientStatusChangedEvent -= _xchgClientStatusChangedEventHandler;
			_attached = false;
		}

		protected override void OnDraw (Canvas canvas)
		{
			base.OnDraw (canvas);

			using (var paint = new Paint (PaintFlags.AntiAlias))
			{
				// A status with no case leaves the paint's default colour.
				switch (_xchgClientStatus)
				{
					case XchgClientStatus.ClientStopped:
						paint.Color = Color.Gray;
						break;
					case XchgClientStatus.ClientStarted:
						paint.Color = Color.Orange;
						break;
					case XchgClientStatus.ConnectionEstablished:
						paint.Color = new Color (unchecked((int)0xff15b000));
						break;
					case XchgClientStatus.SendingData:
						paint.Color = Color.BlueViolet;
						break;
					case XchgClientStatus.ReceivingData:
						paint.Color = Color.CadetBlue;
						break;
					case XchgClientStatus.ConnectionError:
						paint.Color = Color.Red;
						break;
				}   // switch (...)
				// The dot sits at the left edge and is sized from LayoutParameters.Height: a
				// height of 64 gives centre (8, 32) and radius 8.
				var size = (float)LayoutParameters.Height;
				canvas.DrawCircle (size / 8f, size / 2f, size / 8f, paint);
			}
		}
	}

	public class UIScrollView : ScrollView, System.Collections.IEnumerable
	{
		/// <summary>
		/// A negative height makes the scroll view wrap its content; the width always fills the
		/// parent.
		/// </summary>
		public UIScrollView (Context context, int height = -1)
			: base (context)
		{
			LayoutParameters = new FrameLayout.LayoutParams (global::Android.Views.ViewGroup.LayoutParams.MatchParent,
				height < 0 ? global::Android.Views.ViewGroup.LayoutParams.WrapContent : height);
			VerticalScrollBarEnabled = true;
			HorizontalScrollBarEnabled = false;
		}

		/// <summary>
		/// Adds the view as the child and returns this view, for collection initialisers.
		/// </summary>
		public UIScrollView Add (View view)
		{
			AddView (view);
			return this;
		}

		/// <summary>
		/// Children are yielded in index order, and ChildCount is read again on each step.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator ()
		{
			for (var i = 0; i < ChildCount; i++)
				yield return GetChildAt (i);
		}
	}
}
