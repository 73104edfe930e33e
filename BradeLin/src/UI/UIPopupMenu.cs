/*
 * A full-screen popup menu: a mask with a centred, scrollable, rounded panel that holds an
 * optional header and one row per item. Run shows it only when it is not already running, hooks
 * the dismissal and dialog-close events, and enables each row by its Available check. Dismiss
 * unhooks the click handlers and closes the window. Clicking an available row marks the menu as
 * selected, dismisses it and later runs the item's action on the UI thread. The dismiss handler
 * then fires SelectedAction or DismissAction.
 */
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BradeLin.UI
{
    public class UIPopupMenu : UIPopupWindow
    {
        #region private fields

        /// <summary>
        /// Holds the spacers, lines and rows built by SetupItems; it is rebuilt each time Items is
        /// set.
        /// </summary>
        private readonly UILinearLayout _itemsContainer;
        /// <summary>
        /// The full-screen content view; clicking it dismisses the menu.
        /// </summary>
        private readonly UILinearLayout _screenView;
        private readonly EventHandler _screenViewClickEventHandler;
        /// <summary>
        /// Attached to DismissEvent by Run and removed by itself when it fires, so it runs once per
        /// showing.
        /// </summary>
        private EventHandler _dismissEvent;
        private ICollection<IUIPopupMenuItem> _items;
        private List<MenuViewItem> _menuViewItems;
        /// <summary>
        /// True only when every item has an icon resource; an empty item list also gives true.
        /// </summary>
        private bool _needIcons;
        /// <summary>
        /// Set under the lock in Run and cleared under the lock in Dismiss, so the menu is shown at
        /// most once at a time.
        /// </summary>
        private volatile bool _running;
        /// <summary>
        /// Set by a row click. It decides whether SelectedAction or DismissAction runs on dismissal
        /// and blocks further row clicks.
        /// </summary>
        private bool _selected;

        #endregion fields

        #region public fields

        /// <summary>
        /// Called from the dismiss handler: SelectedAction after a row was clicked, DismissAction
        /// otherwise.
        /// </summary>
        public UIPopupMenuAction DismissAction;
        public UIPopupMenuAction SelectedAction;

        #endregion public fields

        #region protected constructors

        /// <summary>
        /// The runtime uses this constructor when it wraps an existing Java object; it builds no
        /// views, so the readonly view fields stay null.
        /// </summary>
        public UIPopupMenu(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        #endregion protected constructors

        #region public constructors

        public UIPopupMenu(UIActivity context, int headerId = -1, ICollection<IUIPopupMenuItem> items = null) : base(context)
        {
            _context = context;

            // A null collection becomes an empty list so SetupItems can enumerate it.
            _items = items ?? new List<IUIPopupMenuItem>();

            Width = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.MatchParent;

            // The window fills the screen, so the mask drawable covers everything behind the
            // panel.
            SetBackgroundDrawable(UIStyle.WindowMask);

            _screenView = new UILinearLayout(context, height: ViewGroup.LayoutParams.MatchParent)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            _screenView.SetGravity(GravityFlags.CenterVertical | GravityFlags.CenterHorizontal);
            _screenViewClickEventHandler = (object s, EventArgs a) => Dismiss();

            var menuContainer = new UILinearLayout(context, height: ViewGroup.LayoutParams.MatchParent);

            _itemsContainer = new UILinearLayout(context, height: ViewGroup.LayoutParams.MatchParent);

            // A negative header id means the menu has no header.
            if (headerId >= 0)
            {
                var headerLabel = new UIGroupHeader(context, headerId);
                headerLabel.SetTextSize(ComplexUnitType.Sp, 18);
                menuContainer.AddView(headerLabel);
            }

            menuContainer.AddView(_itemsContainer);

            // This call must come after _itemsContainer is created, because SetupItems adds views
            // to it.
            SetupItems();

            var menuView = new UIScrollView(context, ViewGroup.LayoutParams.MatchParent) { Background = new UIRoundedCorners(UIConstants.ButtonBorderSizePX, UIStyle.AlternativeActivityBackgroundColor) };

            menuView.AddView(menuContainer);
            _screenView.AddView(menuView);
            _screenView.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX);

            ContentView = _screenView;

            Focusable = true;
        }

        #endregion public constructors

        #region public properties

        public ICollection<IUIPopupMenuItem> Items
        {
            get
            {
                return _items;
            }

            set
            {
                // Replacing the items rebuilds the rows at once. New rows get their click handlers
                // and enabled state only in the next Run.
                _items = value ?? new List<IUIPopupMenuItem>();
                SetupItems();
            }
        }

        public bool IsRunning
        {
            get
            {
                return _running;
            }
        }

        #endregion public properties

        #region private methods

        private void SetupItems()
        {
            if (_itemsContainer.ChildCount > 0)
            {
                _itemsContainer.RemoveAllViews();
            }

            // If any item lacks an icon, no row shows one. For example, two items with icons and
            // one with -1 give text-only rows.
            _needIcons = _items.All(x => x.IconResource >= 0);
            _menuViewItems = new List<MenuViewItem>(_items.Count);
            _menuViewItems.AddRange(_items.Select(x => new MenuViewItem(this, x, _needIcons)));
            // Each row is preceded by a spacer, a border-coloured line and another spacer, so the
            // first row also has a line above it.
            _menuViewItems.ForEach(x =>
            {
                _itemsContainer.AddView(new UIBlankSpace(_context, UIConstants.GroupDelimiterSizePX));
                var d = new UIHorizontalDelimiter(_context, UIConstants.BorderSizePX);
                d.SetBackgroundColor(UIStyle.BorderColor);
                _itemsContainer.AddView(d);
                _itemsContainer.AddView(new UIBlankSpace(_context, UIConstants.GroupDelimiterSizePX));
                _itemsContainer.AddView(x.View, new ViewGroup.LayoutParams(UIActivity.WorkWidthPX, ViewGroup.LayoutParams.WrapContent));
            });
        }

        #endregion private methods

        #region public methods

        /// <summary>
        /// Does nothing when there is no parent, when the activity is stopped, finishing or
        /// destroyed, or when the menu is already running.
        /// </summary>
        public virtual void Run(View parent)
        {
            if (parent == null)
            {
                return;
            }

            _context = _context ?? parent.Context as UIActivity;

            if (_context == null || !_context.IsRunning || _context.IsFinishing || _context.IsDestroyed)
            {
                return;
            }

            // The lock makes the check and set of _running atomic, so two concurrent Run calls
            // show at most one menu.
            lock (this)
            {
                if (_running)
                {
                    return;
                }

                _running = true;
            }

            _selected = false;

            // The handler is stored in a field so it can remove itself. It also leaves the
            // dialog-close event, so neither subscription outlives one showing.
            _dismissEvent = (object s, EventArgs a) =>
            {
                lock (this)
                {
                    if (Global.I != null)
                    {
                        Global.I.DialogCloseEvent -= OnDialogClose;
                    }

                    DismissEvent -= _dismissEvent;
                }

                // A row click sets _selected before it calls Dismiss, so the flag is already true
                // here when a row was chosen.
                if (_selected)
                {
                    SelectedAction?.Invoke();
                }
                else
                {
                    DismissAction?.Invoke();
                }
            };

            DismissEvent += _dismissEvent;

            if (Global.I != null)
            {
                Global.I.DialogCloseEvent += OnDialogClose;
            }

            // The handlers attached here are removed in Dismiss, which pairs each Run with one
            // Dismiss.
            _screenView.Click += _screenViewClickEventHandler;

            // Each item's Available check is re-evaluated, so enablement reflects the state when
            // the menu is shown.
            _menuViewItems?.ForEach(x => x.Setup());

            ShowAtLocation(parent);
        }

        public override void Dismiss()
        {
            // Unlocked fast path; the flag is checked again under the lock in case another thread
            // dismissed first.
            if (!_running)
            {
                return;
            }

            lock (this)
            {
                if (!_running)
                {
                    return;
                }

                _running = false;

                if (_screenView != null)
                {
                    _screenView.Click -= _screenViewClickEventHandler;
                }

                _menuViewItems?.ForEach(x => x.Shutdown());

                // UIPopupWindow.Dismiss removes its own event subscriptions and then either
                // dismisses or disposes the window.
                base.Dismiss();
            }
        }

        private void OnDialogClose(UIActivity contextActivity)
        {
            // A null activity closes every menu; otherwise only menus bound to that activity
            // close.
            if (contextActivity != null && contextActivity != _context)
            {
                return;
            }

            Dismiss();
        }

        internal sealed class MenuViewItem
        {
            private readonly UIImageView _icon;
            private readonly IUIPopupMenuItem _item;
            private readonly UITextView _text;
            private readonly Android.Widget.LinearLayout _view;
            private readonly EventHandler _viewClickEventHandler;

            public MenuViewItem(UIPopupMenu container, IUIPopupMenuItem item, bool needIcons)
            {
                _item = item;
                _view = new Android.Widget.LinearLayout(container._context)
                {
                    Orientation = Android.Widget.Orientation.Horizontal
                };
                _view.SetPadding(UIConstants.MenuHorizontalIndentPX, 0, UIConstants.MenuHorizontalIndentPX, 0);
                _view.SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);
                _viewClickEventHandler = (object s, EventArgs a) =>
                {
                    // Clicks are ignored after a row has been chosen, for items without an action,
                    // and when Available returns false.
                    if (!container._selected && item.Action != null)
                    {
                        if (item.Available == null || item.Available())
                        {
                            container._selected = true;

                            container.Dismiss();

                            // On a pool thread, the action waits 100 ms, then keeps waiting in 100
                            // ms steps while the current activity is not running, for up to 30
                            // steps or until Global.I is null. This is about 3.1 s at most. It
                            // then posts the action to the UI thread.
                            ThreadPool.QueueUserWorkItem(delegate
                            {
                                Java.Lang.Thread.Sleep(100);

                                int i = 0;

                                while (Global.I != null && !(Global.I?.CurrentActivity?.IsRunning ?? false) && i < 30)
                                {
                                    Java.Lang.Thread.Sleep(100);
                                    i++;
                                }

                                Global.RunOnUiThread(() => item.Action());
                            });
                        }
                    }
                };

                // The text comes from the resource when its id is non-negative. item.Text is
                // appended after a space, or used alone when the resource text is blank; for
                // example, "Open" and "file" give "Open file".
                _text = item.TextResource >= 0 ? new UITextView(container._context, item.TextResource) : new UITextView(container._context);

                if (!String.IsNullOrWhiteSpace(item.Text))
                {
                    if (!String.IsNullOrWhiteSpace(_text.Text))
                    {
                        _text.Text = _text.Text + " " + item.Text;
                    }
                    else
                    {
                        _text.Text = item.Text;
                    }
                }

                _text.SetTextSize(ComplexUnitType.Sp, 18);
                _text.SetPadding(UIConstants.MenuHorizontalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuHorizontalIndentPX, UIConstants.MenuVerticalIndentPX);

                if (needIcons)
                {
                    // The icon box is the icon size plus the vertical menu indent on both sides.
                    var iconSize = UIConstants.PopupMenuIconSizePX + UIConstants.MenuVerticalIndentPX * 2;
                    _icon = new UIImageView(container._context, imageResource: item.IconResource >= 0 ? item.IconResource : Resource.Drawable.popup_menu_item_icon, layoutParams: new ViewGroup.LayoutParams(iconSize, iconSize));
                    _view.AddView(_icon);
                }

                _view.AddView(_text);
            }

            public View View
            {
                get
                {
                    return _view;
                }
            }

            public void Setup()
            {
                // A null Available check counts as available.
                bool available = _item.Available == null || _item.Available();

                _view.Clickable = available;
                _text.Enabled = available;
                _text.SetTextColor(available ? UIStyle.TextColor : UIStyle.TextColorDisabled);

                if (_icon != null)
                {
                    _icon.Enabled = available;
                    // Unavailable icons are drawn at about 39% opacity.
                    _icon.Alpha = available ? 1f : 0.392f;
                }

                // Subscribed on each Run and removed in Shutdown, so a row holds only one handler
                // as long as every Run is followed by a Dismiss.
                _view.Click += _viewClickEventHandler;
            }

            public void Shutdown()
            {
                if (_view != null)
                {
                    _view.Click -= _viewClickEventHandler;
                }
            }
        }

        #endregion public methods
    }
}
