/*
 * Builds a command tile: an icon above a caption, sized from the activity's work area. A tap on
 * the icon works only while the tile is active. It then clears the active state and may return to
 * the desktop status page or close the command screen. The click callback runs later, on the UI
 * thread, after a pool thread waits briefly for the current activity to be running. The click
 * handler is attached when the view enters a window and removed when it leaves, and AddRows groups
 * finished tiles into horizontal rows.
 */
using System;
using System.Threading;

using Android.App;
using Android.Widget;

using Java.Lang;

using BradeLin.Common;
using BradeLin.UI;

namespace BradeLin.Desktop
{
    internal sealed class CommandButton : UILinearLayout
    {
        private bool _attached;
        private UIActivity _context;
        private bool _isActive;
        private readonly EventHandler _clickEventHandler;
        private readonly UIImageView _icon;
        private readonly bool _inited;

        internal bool AlwaysActive { get; set; }

        internal bool ActiveWhenLinkIsDown { get; set; }

        internal CanActivateDelegate CanActivate { get; set; }

        /// <summary>
        /// The setter does not always store the requested value. AlwaysActive forces true. While
        /// the link is down and ActiveWhenLinkIsDown is false, the result is false. Otherwise
        /// CanActivate, when set, decides and the requested value is ignored. Appearance is
        /// refreshed on the first assignment during construction, or when the state changes.
        /// </summary>
        internal bool IsActive
        {
            get { return _isActive; }
            set
            {
                bool wasActive = _isActive;
                if (AlwaysActive)
                {
                    _isActive = true;
                }
                else if (ActiveWhenLinkIsDown || (Global.I?.ClientOnline ?? false))
                {
                    _isActive = CanActivate?.Invoke(this) ?? value;
                }
                else
                {
                    _isActive = false;
                }
                if (!_inited || _isActive != wasActive)
                {
                    SetButtonAppearance();
                }
            }
        }

        internal CommandButton(UIActivity context, int textId, int iconResource, ClickDelegate onClick, bool backOnClick = true) : base(context, -2, -1)
        {
            _context = context;
            // In landscape each tile takes a third of the work height and a quarter of the width;
            // portrait swaps these. With WorkHeightPX 900 in landscape: 900 / 3 = 300, then 300 *
            // 0.8 = 240.
            int height = _context.CurrentOrientation == Android.Content.Res.Orientation.Landscape ? UIActivity.WorkHeightPX / 3 : UIActivity.WorkHeightPX / 4;
            int width = _context.CurrentOrientation == Android.Content.Res.Orientation.Landscape ? UIActivity.WorkWidthPX / 4 : UIActivity.WorkWidthPX / 3;
            height = (int)(height * 0.8);
            LayoutParameters = new LinearLayout.LayoutParams(width, height);
            var header = new UIGroupHeader(context, textId);
            // The icon gets the tile height minus two caption text heights, so with height 240 and
            // TextSize 30 the icon is 180 pixels.
            _icon = new UIImageView(context, height - (int)header.TextSize * 2, iconResource, true, false, null);
            AddView(_icon);
            AddView(header);
            _clickEventHandler = new EventHandler((s, a) =>
            {
                if (IsActive && onClick != null)
                {
                    // Deactivating before the callback makes further taps do nothing until
                    // something makes the tile active again, unless AlwaysActive keeps it true.
                    IsActive = false;
                    if (backOnClick)
                    {
                        if (context is ActivityDesktop context1)
                        {
                            context1.SetPage(ActivityDesktop.PageNumbers.Status);
                        }
                        else if (backOnClick && (context is ActivityCommandsStatus || context is ActivityCommandsOrder || context is Taximeter.ActivityCommandsTaximeter))
                        {
                            context.SetResult(Result.Canceled);
                            context.Finish();
                        }
                    }
                    // The pool thread sleeps 100 ms, then polls up to 30 more times at 100 ms
                    // until the current activity reports running or Global.I is null. The callback
                    // therefore starts no later than about 3.1 seconds after the tap.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        Java.Lang.Thread.Sleep(100);
                        for (int i = 0; Global.I != null && !(Global.I?.CurrentActivity?.IsRunning ?? false) && i < 30; ++i)
                        {
                            Java.Lang.Thread.Sleep(100);
                        }
                        Global.RunOnUiThread(() =>
                        {
                            onClick(this);
                        });
                    });
                }
            });
            // A tile without a callback starts inactive. Because _inited is still false, this
            // assignment always applies the initial appearance.
            IsActive = onClick != null;
            _inited = true;
        }

        protected override void OnAttachedToWindow()
        {
            // Keeps the context from construction, or takes the current activity after a detach
            // has cleared it.
            _context = _context ?? Global.I?.CurrentActivity;
            // The flag stops the handler from being subscribed twice if the view is attached again
            // without a detach in between.
            if (!_attached)
            {
                _attached = true;
                _icon.Click += _clickEventHandler;
            }
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (_icon != null)
            {
                _icon.Click -= _clickEventHandler;
            }
            _attached = false;
            _context = null;
        }

        private void SetButtonAppearance()
        {
            // Posted to the UI thread because IsActive may be set from other threads. An inactive
            // icon is disabled and drawn semi-transparent.
            Global.RunOnUiThread(() =>
            {
                _icon.Enabled = _isActive;
                _icon.Alpha = _isActive ? 1f : 0.392f;
            });
        }

        internal delegate bool CanActivateDelegate(CommandButton sender);

        internal delegate void ClickDelegate(CommandButton sender);

		/// <summary>Lays the tiles out in rows on a command screen: four per row in landscape, three in portrait.</summary>
		internal static void AddRows(UIActivity activity, UILinearLayout view, System.Collections.Generic.List<CommandButton> buttons, bool landscape)
		{
			int perRow = landscape ? 4 : 3;
			for (var i = 0; i < buttons.Count; i += perRow)
			{
				var page = new UILinearLayout(activity, -2, -1)
				{
					Orientation = Android.Widget.Orientation.Horizontal
				};
				// The inner loop stops at the list end, so seven tiles in portrait give rows of 3,
				// 3 and 1. Padding is cleared so tiles in a row sit edge to edge.
				for (var j = i; j < buttons.Count && j < i + perRow; j++)
				{
					buttons[j].SetPadding(0, 0, 0, 0);
					page.AddView(buttons[j]);
				}
				view.AddView(page);
			}
		}
    }
}
