/*
 * Offers a simpler pager: UIViewPagerNative is itself a ViewPager using a non-circular
 * UIPagerAdapter, with a PagerTitleStrip child that draws the page titles at the top instead of a
 * custom header. Its page-selected handler is subscribed on attach and removed on detach; it hides
 * the soft keyboard and tells each page whether it was chosen. UIPagerNativeAdapter maps items to
 * pages one to one.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.ViewPager.Widget;
using Android.Views;

namespace BradeLin.UI
{
	public class UIViewPagerNative : ViewPager
	{
		readonly UIPagerAdapter _adapter;
		readonly EventHandler<PageSelectedEventArgs> _pageSelectedEventHandler;

		bool _attached;

		/// <summary>
		/// A negative height makes the pager wrap its content; any other value is a fixed height.
		/// </summary>
		public UIViewPagerNative (Context context, int height = -1)
			: base (context)
		{
			_adapter = new UIPagerAdapter (context, false);
			LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent,
				height < 0 ? ViewGroup.LayoutParams.WrapContent : height);
			// The adapter is not circular, so a.Position is already a page index.
			_pageSelectedEventHandler = (s, a) =>
			{
				UIHelpers.SoftKeyboardHide (this);
				for (int i = 0; i < _adapter.Pages.Count; ++i)
				{
					if (i != a.Position)
						_adapter.Pages [i].OtherPageSelected ();
				}
				_adapter.Pages [a.Position].PageSelected ();
			};
			Adapter = _adapter;
			// The title strip is added as a child, where it shows the adapter's page titles as
			// 14sp white text at the top.
			var header = new PagerTitleStrip (context) { LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
			header.SetTextSize ((int)Android.Util.ComplexUnitType.Sp, 14f);
			header.SetTextColor (Android.Graphics.Color.White);
			header.SetGravity ((int)Android.Views.GravityFlags.Top);
			AddView (header);
		}

		public List<IUIPagerInnerView> Pages => _adapter.Pages;

		/// <summary>
		/// Without circular mode CurrentItem indexes Pages directly; with no pages, the index
		/// throws.
		/// </summary>
		public IUIPagerInnerView CurrentPage => _adapter?.Pages?[CurrentItem];

		public UIBlankSpace TitleSpan =>
			new UIBlankSpace (Context, UIConstants.PagerNativeTitleSizePX);

		protected override void OnAttachedToWindow ()
		{
			if (!_attached)
			{
				_attached = true;
				PageSelected += _pageSelectedEventHandler;
			}
			base.OnAttachedToWindow ();
		}

		protected override void OnDetachedFromWindow ()
		{
			// Every page is told it is no longer selected before the handler is removed, and
			// _attached is reset so the next attach subscribes again.
			_adapter?.Pages?.ForEach (x => { x.OtherPageSelected (); });
			base.OnDetachedFromWindow ();
			PageSelected -= _pageSelectedEventHandler;
			_attached = false;
		}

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
			var v = (IUIPagerInnerView)Activator.CreateInstance (t, new object[] { Context });
			_adapter.AddPage (v);
		}

		public static void InnerViewSetPadding (View v)
		{
			// The top padding is raised to at least PagerNativeTitleSizePX and the other sides are
			// kept. A top of 0 becomes the constant, while a larger top stays as it is.
			var tp = v.PaddingTop >= UIConstants.PagerNativeTitleSizePX ? v.PaddingTop : UIConstants.PagerNativeTitleSizePX;
			v.SetPadding (v.PaddingLeft, tp, v.PaddingRight, v.PaddingBottom);
		}
	}

	/// <summary>
	/// Items and page indexes are the same here, with no blank items, so Count equals Pages.Count.
	/// </summary>
	class UIPagerNativeAdapter : PagerAdapter
	{
		public List<IUIPagerInnerView> Pages { get; } = new List<IUIPagerInnerView> ();

		public override int Count => Pages.Count;

		public override bool IsViewFromObject (View view, Java.Lang.Object obj)
		{
			return view.Equals (obj);
		}

		public override Java.Lang.Object InstantiateItem (ViewGroup container, int position)
		{
			container.AddView (Pages [position].View);
			return Pages [position].View;
		}

		public override void DestroyItem (ViewGroup container, int position, Java.Lang.Object view)
		{
			container.RemoveView ((View)view);
		}

		public override Java.Lang.ICharSequence GetPageTitleFormatted (int position)
		{
			var title = Pages [position].Title;
			return new Java.Lang.String (title);
		}

		public void AddPage (IUIPagerInnerView v)
		{
			Pages.Add (v);
			NotifyDataSetChanged ();
		}
	}
}
