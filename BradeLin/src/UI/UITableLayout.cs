/*
 * Provides vertical table and linear layouts with the app's horizontal padding and a Visible flag
 * that maps to Visible or Gone. Each layout disposes child views as it removes them. The
 * BaseListView variants carry AbsListView layout params so they can serve as rows of a list view.
 * UILinearLayout also supports chained Add calls and enumeration of its children.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    public class UITableLayout : TableLayout
    {
        public UITableLayout(Context context, int height = -1)
          : base(context)
        {
            Orientation = Orientation.Vertical;
            // A negative height means wrap content; a height of zero or more is used as the pixel
            // height.
            LayoutParameters = new TableLayout.LayoutParams(LayoutParams.MatchParent, height < 0 ? LayoutParams.WrapContent : height);
            SetPadding(UIConstants.LayoutHorizontalIndentPX, 0, UIConstants.LayoutHorizontalIndentPX, 0);
        }

        public bool Visible
        {
            get { return Visibility == ViewStates.Visible; }
            // Hiding uses Gone rather than Invisible, so the hidden layout takes no space.
            set { Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }

        public override void RemoveAllViews()
        {
            // Children are gathered first because base.RemoveAllViews empties the child list. Only
            // children that are ViewGroups get disposed, and only after removal.
            var x = new List<ViewGroup>(ChildCount);
            for (var i = 0; i < ChildCount; i++)
            {
                var v = GetChildAt(i) as ViewGroup;
                if (v != null)
                    x.Add(v);
            }
            base.RemoveAllViews();
            x.ForEach(x_ => x_?.Dispose());
        }

        public override void RemoveView(View view)
        {
            base.RemoveView(view);
            // Disposes the removed view, so callers must not use it after removing it.
            view?.Dispose();
        }
    }

    public class BaseListViewTableLayout : TableLayout
    {
        public BaseListViewTableLayout(Context context, int height = -1)
          : base(context)
        {
            Orientation = Orientation.Vertical;
            // AbsListView params are the kind that a list view expects on its rows.
            LayoutParameters = new AbsListView.LayoutParams(LayoutParams.MatchParent, height < 0 ? LayoutParams.WrapContent : height);
            SetPadding(UIConstants.LayoutHorizontalIndentPX, 0, UIConstants.LayoutHorizontalIndentPX, 0);
        }

        public bool Visible
        {
            get { return Visibility == ViewStates.Visible; }
            set { Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }

        public override void RemoveAllViews()
        {
            // Same rule as above: only ViewGroup children are collected and disposed after
            // removal.
            var x = new List<ViewGroup>(ChildCount);
            for (var i = 0; i < ChildCount; i++)
            {
                var v = GetChildAt(i) as ViewGroup;
                if (v != null)
                    x.Add(v);
            }
            base.RemoveAllViews();
            x.ForEach(x_ => x_?.Dispose());
        }

        public override void RemoveView(View view)
        {
            base.RemoveView(view);
            view?.Dispose();
        }
    }

    public class UILinearLayout : LinearLayout, System.Collections.IEnumerable
    {
        public UILinearLayout(Context context, int height = -2, int width = -1)
          : base(context)
        {
            Orientation = Orientation.Vertical;
            // The defaults -1 and -2 are Android's match-parent and wrap-content values. Any
            // height below -1 becomes wrap content; -1 and above pass through unchanged.
            LayoutParameters = new LinearLayout.LayoutParams(width, height < -1 ? LayoutParams.WrapContent : height);
            SetPadding(UIConstants.LayoutHorizontalIndentPX, 0, UIConstants.LayoutHorizontalIndentPX, 0);
        }

        public bool Visible
        {
            get { return Visibility == ViewStates.Visible; }
            set { Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }

        public override void RemoveAllViews()
        {
            var x = new List<ViewGroup>(ChildCount);
            for (var i = 0; i < ChildCount; i++)
            {
                var v = GetChildAt(i) as ViewGroup;
                if (v != null)
                    x.Add(v);
            }
            base.RemoveAllViews();
            x.ForEach(x_ => x_?.Dispose());
        }

        public override void RemoveView(View view)
        {
            base.RemoveView(view);
            view?.Dispose();
        }

        /// <summary>
        /// Adds the view as the last child and returns this layout, so calls can be chained and
        /// collection initialisers can list the children.
        /// </summary>
        public UILinearLayout Add(View view)
        {
            AddView(view);
            return this;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Reads ChildCount on each step, so adding or removing children during enumeration
            // changes what is yielded.
            for (var i = 0; i < ChildCount; i++)
                yield return GetChildAt(i);
        }
    }

    public class BaseListViewLinearLayout : LinearLayout
    {
        public BaseListViewLinearLayout(Context context, int height = -1)
          : base(context)
        {
            Orientation = Orientation.Vertical;
            // Uses list-row params, like the table variant above.
            LayoutParameters = new AbsListView.LayoutParams(LayoutParams.MatchParent, height < 0 ? LayoutParams.WrapContent : height);
            SetPadding(UIConstants.LayoutHorizontalIndentPX, 0, UIConstants.LayoutHorizontalIndentPX, 0);
        }

        public bool Visible
        {
            get { return Visibility == ViewStates.Visible; }
            set { Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }

        public override void RemoveAllViews()
        {
            var x = new List<ViewGroup>(ChildCount);
            for (var i = 0; i < ChildCount; i++)
            {
                var v = GetChildAt(i) as ViewGroup;
                if (v != null)
                    x.Add(v);
            }
            // Children that are not ViewGroups are removed but not disposed here.
            base.RemoveAllViews();
            x.ForEach(x_ => x_?.Dispose());
        }

        public override void RemoveView(View view)
        {
            base.RemoveView(view);
            // As in the other layouts, a removed view is disposed and must not be reused.
            view?.Dispose();
        }
    }
}
