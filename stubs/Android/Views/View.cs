// Stands in for the Android framework (Android.Views: View, ViewGroup, layout params): own code written from the app's callers.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;
using Android.Views.InputMethods;

namespace Android.Views
{
    /// <summary>A view: plain state, click events, and attachment to a shown window (no drawing, no layout).</summary>
    public class View : Java.Lang.Object
    {
        private readonly Context _context;
        private ViewStates _visibility = ViewStates.Visible;
        private bool _enabled = true;
        private EventHandler _click;
        private Handler _handler;
        private IBinder _windowToken;

        public View(Context context)
        {
            _context = context;
        }

        public Context Context
        {
            get { return _context; }
        }

        public Resources Resources
        {
            get { return _context?.Resources ?? AndroidHost.Resources; }
        }

        internal ViewGroup StandInParent { get; set; }

        /// <summary>The adapter position of a list row (-1 for other views).</summary>
        internal int StandInRowPosition { get; set; } = -1;

        public ViewStates Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility == value) return;
                _visibility = value;
                AndroidHost.NotifyChanged();
            }
        }

        public virtual bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                AndroidHost.NotifyChanged();
            }
        }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public float Alpha { get; set; } = 1f;
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Clickable { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        /// <summary>
        /// Width and Height echo the measured size because there is no layout pass; on Android they
        /// come from the last layout and stay 0 until one has run.
        /// </summary>
        public int Width => MeasuredWidth;
        public int Height => MeasuredHeight;

        public bool IsAttachedToWindow { get; private set; }

        /// <summary>A handler on the UI loop while attached, as on Android.</summary>
        public Handler Handler
        {
            get { return IsAttachedToWindow ? _handler ??= new Handler(Looper.MainLooper) : null; }
        }

        public IBinder WindowToken
        {
            get { return IsAttachedToWindow ? _windowToken ??= new Binder() : null; }
        }

        /// <summary>Subscribing makes the view clickable, as SetOnClickListener does.</summary>
        public event EventHandler Click
        {
            add { _click += value; Clickable = true; }
            remove { _click -= value; }
        }

        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>No layout pass: a view measures to its fixed layout size, else 0.</summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The measure specs are ignored, so MatchParent or WrapContent measures as 0, whereas
            // Android's default OnMeasure takes the size the specs allow, or the suggested minimum
            // when unspecified.
            SetMeasuredDimension(Math.Max(0, LayoutParameters?.Width ?? 0), Math.Max(0, LayoutParameters?.Height ?? 0));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        /// <summary>
        /// Empty here, so nothing is redrawn, whereas Android schedules a new draw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        public bool RequestFocus()
        {
            // No focus moves and OnFocusChanged is never called here, whereas Android's
            // RequestFocus gives the view focus and calls it.
            return Focusable && Visibility == ViewStates.Visible;
        }

        public virtual void Draw(Canvas canvas)
        {
            // Only OnDraw runs, so no background, children or scroll bars are drawn, as Android's
            // Draw would draw them.
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
        }

        public virtual bool OnCheckIsTextEditor()
        {
            return false;
        }

        public virtual IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            return null;
        }

        /// <summary>Runs the click handlers; true when there were any.</summary>
        public virtual bool PerformClick()
        {
            var click = _click;
            if (click == null) return false;
            click(this, EventArgs.Empty);
            return true;
        }

        public bool CallOnClick()
        {
            var click = _click;
            if (click == null) return false;
            click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>The touch a user's tap makes: an enabled clickable view clicks on the lifting finger.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Clickable) return false;
            if (Enabled && e.Action == MotionEventActions.Up) PerformClick();
            return true;
        }

        internal bool StandInLongClick()
        {
            var longClick = LongClick;
            if (longClick == null || !Enabled) return false;
            var args = new LongClickEventArgs(true);
            longClick(this, args);
            return args.Handled;
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        /// <summary>Attaches this view and its subtree to the shown window.</summary>
        internal void StandInAttach()
        {
            if (IsAttachedToWindow) return;
            IsAttachedToWindow = true;
            OnAttachedToWindow();
            StandInAttachChildren();
            StandInAttached();
        }

        /// <summary>Detaches the subtree (children first) from the window.</summary>
        internal void StandInDetach()
        {
            if (!IsAttachedToWindow) return;
            StandInDetachChildren();
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        internal virtual void StandInAttachChildren()
        {
        }

        internal virtual void StandInDetachChildren()
        {
        }

        /// <summary>Called after the subtree is attached (a spinner reports its selection then).</summary>
        internal virtual void StandInAttached()
        {
        }

        /// <summary>The text the host screen shows for the view.</summary>
        internal virtual string StandInDescribe()
        {
            return null;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    /// <summary>A container with a real child list and parent links; attached children follow the container.</summary>
    public abstract class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        internal IReadOnlyList<View> StandInChildren
        {
            get { return _children; }
        }

        public virtual void AddView(View child)
        {
            StandInAddView(child, -1, null);
        }

        public virtual void AddView(View child, int index)
        {
            StandInAddView(child, index, null);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            StandInAddView(child, -1, @params);
        }

        public virtual void RemoveView(View view)
        {
            StandInRemoveView(view);
        }

        public virtual void RemoveAllViews()
        {
            StandInRemoveAllViews();
        }

        internal void StandInAddView(View child, int index, LayoutParams @params)
        {
            if (child == null) throw new ArgumentException("Cannot add a null child view to a ViewGroup");
            if (child.StandInParent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (@params != null) child.LayoutParameters = @params;
            // An index past the end appends here, whereas Android throws
            // IndexOutOfBoundsException; -1 appends in both.
            if (index < 0 || index > _children.Count) _children.Add(child);
            else _children.Insert(index, child);
            child.StandInParent = this;
            if (IsAttachedToWindow) child.StandInAttach();
            AndroidHost.NotifyChanged();
        }

        internal void StandInRemoveView(View view)
        {
            if (view == null || !_children.Remove(view)) return;
            view.StandInParent = null;
            view.StandInDetach();
            AndroidHost.NotifyChanged();
        }

        internal void StandInRemoveAllViews()
        {
            if (_children.Count == 0) return;
            var removed = _children.ToArray();
            _children.Clear();
            foreach (var view in removed)
            {
                view.StandInParent = null;
                view.StandInDetach();
            }
            AndroidHost.NotifyChanged();
        }

        /// <summary>Takes the children out still attached to the window (a list keeps its rows for reuse); the caller detaches those it does not put back.</summary>
        internal View[] StandInTakeAllViews()
        {
            var taken = _children.ToArray();
            _children.Clear();
            foreach (var view in taken)
                view.StandInParent = null;
            return taken;
        }

        internal override void StandInAttachChildren()
        {
            // A child that an attach handler has removed meanwhile stays detached.
            foreach (var child in _children.ToArray())
                if (child.StandInParent == this) child.StandInAttach();
        }

        internal override void StandInDetachChildren()
        {
            foreach (var child in _children.ToArray())
                if (child.StandInParent == this) child.StandInDetach();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        internal WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }
    }
}
