// Stands in for AndroidX (AndroidX.ViewPager.Widget: ViewPager, PagerAdapter, PagerTitleStrip): own code written from the app's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    /// <summary>Makes the pages of a ViewPager.</summary>
    public abstract class PagerAdapter : Java.Lang.Object
    {
        protected PagerAdapter()
        {
        }

        internal event Action StandInChanged;

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new NotSupportedException("Required method instantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            throw new NotSupportedException("Required method destroyItem was not overridden");
        }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        /// <summary>
        /// This stub only refits the page window to the new count; AndroidX also asks the adapter's
        /// GetItemPosition for each live page and destroys those reported gone.
        /// </summary>
        public void NotifyDataSetChanged()
        {
            StandInChanged?.Invoke();
        }
    }

    /// <summary>
    /// A pager: once laid out (attached), it keeps the current item and its neighbours made through the adapter
    /// and destroys those leaving that window; a change of the current item raises PageSelected, then PageScrollStateChanged(idle).
    /// </summary>
    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;

        private readonly SortedDictionary<int, Java.Lang.Object> _items = new SortedDictionary<int, Java.Lang.Object>();
        private PagerAdapter _adapter;
        private int _current;

        public ViewPager(Context context) : base(context)
        {
        }

        public PagerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter != null)
                {
                    _adapter.StandInChanged -= StandInPopulate;
                    foreach (var item in _items.ToArray()) _adapter.DestroyItem(this, item.Key, item.Value);
                    _items.Clear();
                }
                _adapter = value;
                _current = 0;
                if (_adapter != null) _adapter.StandInChanged += StandInPopulate;
                StandInPopulate();
            }
        }

        public int CurrentItem
        {
            get { return _current; }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        /// <summary>
        /// The smoothScroll flag is ignored in this stub and the page changes at once; AndroidX
        /// animates a smooth change, passing through the settling scroll state.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            var count = _adapter?.Count ?? 0;
            if (count <= 0) return;
            item = Math.Max(0, Math.Min(count - 1, item));
            if (item == _current) return;
            _current = item;
            StandInPopulate();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(ScrollStateIdle));
            AndroidHost.NotifyChanged();
        }

        internal override void StandInAttached()
        {
            StandInPopulate();
        }

        /// <summary>The page view of the current item (for the host screen).</summary>
        internal bool StandInIsCurrentPage(View child)
        {
            if (_adapter == null || !_items.TryGetValue(_current, out var current)) return false;
            return _adapter.IsViewFromObject(child, current);
        }

        internal bool StandInIsPage(View child)
        {
            return _adapter != null && _items.Values.Any(o => _adapter.IsViewFromObject(child, o));
        }

        private void StandInPopulate()
        {
            if (_adapter == null || !IsAttachedToWindow) return;
            var count = _adapter.Count;
            if (_current >= count) _current = Math.Max(0, count - 1);
            int from = Math.Max(0, _current - 1), to = Math.Min(count - 1, _current + 1);
            foreach (var item in _items.ToArray())
            {
                if (item.Key >= from && item.Key <= to) continue;
                _items.Remove(item.Key);
                _adapter.DestroyItem(this, item.Key, item.Value);
            }
            for (var position = from; position <= to; position++)
                if (!_items.ContainsKey(position)) _items[position] = _adapter.InstantiateItem(this, position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state)
            {
                State = state;
            }

            public int State { get; }
        }
    }

    /// <summary>The title of the pager's current page (shown by the host screen).</summary>
    public class PagerTitleStrip : ViewGroup
    {
        public PagerTitleStrip(Context context) : base(context)
        {
        }

        /// <summary>
        /// The gravity, colour and text-size setters do nothing in this stub; AndroidX applies them
        /// to the strip's text views.
        /// </summary>
        public void SetGravity(int gravity)
        {
        }

        public void SetTextColor(int color)
        {
        }

        public void SetTextSize(int unit, float size)
        {
        }

        internal override string StandInDescribe()
        {
            return StandInParent is ViewPager pager && pager.Adapter != null && pager.CurrentItem < pager.Adapter.Count
                ? pager.Adapter.GetPageTitleFormatted(pager.CurrentItem)?.ToString()
                : null;
        }
    }
}
