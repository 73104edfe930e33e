// Stands in for the Android framework (Android.Widget: adapter views, lists, spinner, adapters): own code written from the app's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Views;

namespace Android.Widget
{
    public interface IListAdapter : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public interface ISpinnerAdapter : Android.Runtime.IJavaObject, IDisposable
    {
    }

    /// <summary>An adapter: views get told of data changes through NotifyDataSetChanged.</summary>
    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter()
        {
        }

        internal event Action StandInChanged;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            StandInChanged?.Invoke();
        }

        /// <summary>The text of an item as a simple row shows it (null when the adapter builds its own rows).</summary>
        internal virtual string StandInItemText(int position)
        {
            return null;
        }
    }

    /// <summary>Items shown as their ToString() text.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly IList _objects;

        /// <summary>
        /// The textViewResourceId layout is ignored, and every row is a plain TextView, unlike
        /// Android, which inflates that layout for each row.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            _context = context;
            _objects = objects;
        }

        public override int Count
        {
            get { return _objects?.Count ?? 0; }
        }

        /// <summary>
        /// This does nothing here, so drop-down rows look like ordinary rows; Android uses this
        /// layout for the rows of the open drop-down list.
        /// </summary>
        public void SetDropDownViewResource(int resource)
        {
        }

        public override Java.Lang.Object GetItem(int position)
        {
            var item = _objects[position];
            return item as Java.Lang.Object ?? (item == null ? null : new Java.Lang.String(item.ToString()));
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(_context);
            view.Text = StandInItemText(position);
            return view;
        }

        internal override string StandInItemText(int position)
        {
            // A null item shows as empty text here, unlike Android's ArrayAdapter, which calls
            // toString on it and fails.
            return _objects[position]?.ToString() ?? "";
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public abstract int Count { get; }

        /// <summary>
        /// With FirstVisiblePosition fixed at 0 and LastVisiblePosition at Count - 1, every row
        /// counts as visible here, unlike Android, which reports only the rows on screen.
        /// </summary>
        public virtual int FirstVisiblePosition
        {
            get { return 0; }
        }

        public virtual int LastVisiblePosition
        {
            get { return Count - 1; }
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public abstract void SetSelection(int position);

        internal void StandInItemSelected(View view, int position, long id)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
        }

        internal bool StandInItemLongClick(View view, int position, long id)
        {
            var handler = ItemLongClick;
            if (handler == null) return false;
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            handler(this, args);
            return args.Handled;
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public abstract T Adapter { get; set; }
    }

    /// <summary>A list: its rows are built through the adapter's GetView after each data change (all rows, in order), each
    /// given the row shown at its position as convertView, as Android recycles them.</summary>
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private IListAdapter _adapter;
        private int _count;
        private bool _rebuildPending;
        private bool _adapterChanged;

        protected AbsListView(Context context) : base(context)
        {
        }

        public override IListAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter is BaseAdapter old) old.StandInChanged -= StandInDataChanged;
                // A new adapter builds its own rows: none of the old ones is handed to it.
                _adapterChanged = true;
                _adapter = value;
                if (_adapter is BaseAdapter adapter) adapter.StandInChanged += StandInDataChanged;
                StandInDataChanged();
            }
        }

        public override int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// StackFromBottom is only stored, and rows are always added from the top, unlike Android,
        /// which fills the list from its bottom edge when this is set.
        /// </summary>
        public bool StackFromBottom { get; set; }

        /// <summary>
        /// Both SetSelectionFromTop and SetSelection do nothing here, while Android scrolls the
        /// list to bring that position into view.
        /// </summary>
        public void SetSelectionFromTop(int position, int y)
        {
        }

        public override void SetSelection(int position)
        {
        }

        /// <summary>The count follows at once; the rows are rebuilt on the UI loop, as a layout pass would.</summary>
        private void StandInDataChanged()
        {
            _count = (_adapter as BaseAdapter)?.Count ?? 0;
            lock (this)
            {
                if (_rebuildPending) return;
                _rebuildPending = true;
            }
            AndroidHost.Post(StandInRebuild);
        }

        private void StandInRebuild()
        {
            lock (this) _rebuildPending = false;
            // The rows shown stay attached while the adapter may reuse them; those it does not put back leave the window.
            var shown = StandInTakeAllViews();
            var recycled = _adapterChanged ? Array.Empty<View>() : shown;
            _adapterChanged = false;
            var adapter = _adapter as BaseAdapter;
            var count = adapter?.Count ?? 0;
            _count = count;
            for (var i = 0; i < count; i++)
            {
                var row = adapter.GetView(i, i < recycled.Length ? recycled[i] : null, this);
                // A row view given for two positions shows once.
                if (row == null || row.StandInParent != null) continue;
                row.StandInRowPosition = i;
                StandInAddView(row, -1, null);
            }
            foreach (var row in shown)
                if (row.StandInParent == null) row.StandInDetach();
            AndroidHost.NotifyChanged();
        }

        internal bool StandInRowLongClick(View row)
        {
            var adapter = _adapter as BaseAdapter;
            var position = row.StandInRowPosition;
            return adapter != null && StandInItemLongClick(row, position, adapter.GetItemId(position));
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }

        internal int StandInNumColumns { get; private set; } = 1;

        public void SetNumColumns(int numColumns)
        {
            StandInNumColumns = numColumns;
        }

        /// <summary>
        /// The horizontal and vertical spacing are ignored here, while Android spaces the grid's
        /// columns and rows by them.
        /// </summary>
        public void SetHorizontalSpacing(int horizontalSpacing)
        {
        }

        public void SetVerticalSpacing(int verticalSpacing)
        {
        }
    }

    /// <summary>A drop-down list: the selection (set by code or chosen by a user) is reported through ItemSelected on the UI loop while attached.</summary>
    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        private ISpinnerAdapter _adapter;
        private int _selected = -1;
        private int _reported = -1;
        private bool _reportPending;

        public Spinner(Context context) : base(context)
        {
            Clickable = true;
            Focusable = true;
        }

        public override ISpinnerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                _adapter = value;
                _selected = Count > 0 ? 0 : -1;
                _reported = -1;
                StandInReportSelection();
                AndroidHost.NotifyChanged();
            }
        }

        public override int Count
        {
            get { return (_adapter as BaseAdapter)?.Count ?? 0; }
        }

        internal int StandInPromptId { get; private set; }

        internal int StandInSelected
        {
            get { return _selected; }
        }

        public virtual void SetPromptId(int promptId)
        {
            StandInPromptId = promptId;
        }

        public override void SetSelection(int position)
        {
            if (position < 0 || position >= Count) return;
            _selected = position;
            StandInReportSelection();
            AndroidHost.NotifyChanged();
        }

        internal string StandInItemText(int position)
        {
            return (_adapter as BaseAdapter)?.StandInItemText(position) ?? position.ToString();
        }

        internal override void StandInAttached()
        {
            StandInReportSelection();
        }

        private void StandInReportSelection()
        {
            if (!IsAttachedToWindow || _reportPending) return;
            _reportPending = true;
            AndroidHost.Post(() =>
            {
                _reportPending = false;
                if (!IsAttachedToWindow || _selected == _reported) return;
                _reported = _selected;
                if (_selected < 0) return;
                // The view argument is always null here, unlike Android, which passes the view
                // shown for the selected item.
                StandInItemSelected(null, _selected, (_adapter as BaseAdapter)?.GetItemId(_selected) ?? _selected);
            });
        }

        internal override string StandInDescribe()
        {
            return _selected >= 0 && _selected < Count ? StandInItemText(_selected) : "";
        }
    }
}
