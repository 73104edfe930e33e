/*
 * ListView and GridView wrappers that each own a UIListAdapter. The adapter holds a plain object
 * sequence and an item-view factory, and setting Items refreshes the view. The other widgets — a
 * bold value label, a vertical delimiter and a vertical line layout — take their color from
 * UIStyle.TextColor while attached. They subscribe to OnStyleChanged on attach, remove the handler
 * on detach, and hide the soft keyboard when touched.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    // ReSharper disable InconsistentNaming
    public class UIListView : ListView
    {
        /// <summary>
        /// One adapter per view, created with it and installed as its Adapter in the constructor.
        /// </summary>
        private readonly UIListAdapter _adapter = new UIListAdapter();

        public UIListView(Context context, int height = -1)
            : base(context)
        {
            // A negative height fills the parent. Width always fills the parent.
            LayoutParameters = new AbsListView.LayoutParams(AbsListView.LayoutParams.MatchParent, height < 0 ? AbsListView.LayoutParams.MatchParent : height);
            VerticalScrollBarEnabled = true;
            HorizontalScrollBarEnabled = false;
            // Rows are drawn with no divider between them.
            DividerHeight = 0;
            Adapter = _adapter;
        }

        public IEnumerable<object> Items
        {
            get { return _adapter.Items; }
            set { _adapter.Items = value; }
        }

        /// <summary>
        /// Write-only. Rows render only after it is set, because the adapter's GetView returns null
        /// without an item view.
        /// </summary>
        public IUIListItemView ItemView
        {
            set { _adapter.ItemView = value; }
        }

        public void ToTop()
        {
            SetSelectionFromTop(0, 0);
        }

        public void ToBottom()
        {
            SetSelectionFromTop(_adapter.Count - 1, 0);
        }
    }

    public class UIGridView : GridView
    {
        private readonly UIListAdapter _adapter = new UIListAdapter();

        public UIGridView(Context context, int countColumns, int height = -1)
            : base(context)
        {
            // Unlike UIListView, a negative height wraps content here.
            LayoutParameters = new AbsListView.LayoutParams(AbsListView.LayoutParams.MatchParent, height < 0 ? AbsListView.LayoutParams.WrapContent : height);
            VerticalScrollBarEnabled = true;
            HorizontalScrollBarEnabled = false;
            // Items fill rows of countColumns cells, left to right.
            SetNumColumns(countColumns);
            Adapter = _adapter;
        }

        public IEnumerable<object> Items
        {
            get { return _adapter.Items; }
            set { _adapter.Items = value; }
        }

        public IUIListItemView ItemView
        {
            set { _adapter.ItemView = value; }
        }
    }

    internal class UIListAdapter : BaseAdapter
    {
        /// <summary>
        /// The sequence is not copied. Count and GetItem enumerate it again on every call, so a
        /// lazy query is re-evaluated each time.
        /// </summary>
        private IEnumerable<object> _items = null;
        private IUIListItemView _itemView = null;

        public IEnumerable<object> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                // Makes the hosting list or grid query Count and its rows again.
                NotifyDataSetChanged();
            }
        }

        public IUIListItemView ItemView
        {
            set { _itemView = value; }
        }

        /// <summary>
        /// A null sequence counts as 0 items.
        /// </summary>
        public override int Count => Items?.Count () ?? 0;

        public override Java.Lang.Object GetItem(int position)
        {
            // A position at or beyond Count gives null, and so does a null sequence, since the
            // comparison with null is false and ElementAt is skipped. Elements are cast to
            // Java.Lang.Object, which throws InvalidCastException for other types.
            return position >= Items?.Count() ? null : (Java.Lang.Object) Items?.ElementAt (position);
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the id, so ids follow position rather than item identity
            // when Items changes.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Row creation is delegated to the item view, which receives the whole sequence along
            // with the position and any recycled view.
            return _itemView?.GetView(Items, position, convertView, parent);
        }
    }

    public class UILabelValue : TextView, UIStyle.IStylized
    {
        /// <summary>
        /// When true, ApplyStyle leaves the text color to the creator.
        /// </summary>
        private readonly bool _externStyle;
        /// <summary>
        /// True between attach and detach. It guards ApplyStyle and keeps the handler from being
        /// subscribed twice.
        /// </summary>
        private bool _attached = false;

        public UILabelValue(Context context, string value = null, bool multiline = false, int width = -1, TextUtils.TruncateAt ellipsize = null, bool externStyle = false)
            : base(context)
        {
            _externStyle = externStyle;
            // A negative width wraps content; otherwise the width is in pixels.
            LayoutParameters = new ViewGroup.LayoutParams(width >= 0 ? width : ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            SetTypeface(null, TypefaceStyle.Bold);
            // Single-line values are truncated with an ellipsis, at the end unless another
            // position is given.
            if (!multiline)
            {
                SetMaxLines (1);
                SetSingleLine (true);
                Ellipsize = ellipsize ?? TextUtils.TruncateAt.End;
            }
            // Values are right aligned, while UITextView labels are left aligned.
            Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
            if (UIFonts.TypefaceMain != null)
            {
                Typeface = UIFonts.TypefaceMain;
            }
            PaintFlags |= PaintFlags.SubpixelText | PaintFlags.FakeBoldText | PaintFlags.AntiAlias;
            Text = value;
        }

        public void ApplyStyle ()
        {
            // Does nothing while detached. The color is applied on the next attach instead.
            if (!_attached)
            {
                return;
            }
            if (!_externStyle)
            {
                SetTextColor (UIStyle.TextColor);
            }
        }

        protected override void OnAttachedToWindow ()
        {
            // The flag is set before ApplyStyle runs below, so the first attach is not skipped by
            // the guard.
            if (!_attached)
            {
                _attached = true;
                UIStyle.OnStyleChanged += ApplyStyle;
            }
            ApplyStyle ();
            base.OnAttachedToWindow ();
        }

        protected override void OnDetachedFromWindow ()
        {
            base.OnDetachedFromWindow ();
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            this.SoftKeyboardHide();
            return base.OnTouchEvent(e);
        }
    }

    public class UIVerticalDelimiter : View, UIStyle.IStylized
    {
        private bool _attached = false;

        /// <summary>
        /// Width defaults to 1 pixel. Height -1 equals ViewGroup.LayoutParams.MatchParent, so by
        /// default it fills the parent's height.
        /// </summary>
        public UIVerticalDelimiter (Context context, int width = 1, int height = -1) : base (context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(width, height);
        }

        public void ApplyStyle()
        {
            if (!_attached)
            {
                return;
            }
            // The delimiter is painted with the text color, so it switches with the scheme.
            SetBackgroundColor (UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                UIStyle.OnStyleChanged += ApplyStyle;
            }
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            this.SoftKeyboardHide();
            return base.OnTouchEvent(e);
        }
    }

    public class UIVerticalLine : LinearLayout, UIStyle.IStylized
    {
        /// <summary>
        /// Default line thickness in pixels.
        /// </summary>
        private const int cLineWidth = 1;
        /// <summary>
        /// Default padding in pixels on each side of the line.
        /// </summary>
        private const int cPadding = 5;

        private readonly View _line;
        private bool _attached = false;

        public UIVerticalLine(Context context, int width = cLineWidth, int height = -1, int padding = cPadding)
            : base(context)
        {
            // The outer width is the line plus padding on both sides; with the defaults that is 1
            // + 5 * 2 = 11 pixels. TableRow.LayoutParams is used for the outer layout.
            LayoutParameters = new TableRow.LayoutParams { Width = width + padding * 2, Height = height };
            Orientation = Orientation.Horizontal;
            // The inner view is the visible line. LayoutParams here resolves to
            // LinearLayout.LayoutParams, with the same width and height as given.
            _line = new View(context) { LayoutParameters = new LayoutParams(width, height) };
            AddView(_line);
            // Equal left and right padding center the line within the outer width.
            SetPadding(padding, 0, padding, 0);
        }

        public void ApplyStyle ()
        {
            if (!_attached)
            {
                return;
            }
            // Only the inner line is colored; the padding area keeps the layout's background.
            _line?.SetBackgroundColor (UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                UIStyle.OnStyleChanged += ApplyStyle;
            }
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            this.SoftKeyboardHide();
            return base.OnTouchEvent(e);
        }
        // ReSharper restore InconsistentNaming
    }
}
