/*
 * Two RelativeLayout variants with the same behaviour: full width, a wrap-content or fixed pixel
 * height, and both sides indented. Each has a Visible flag that maps to visible or gone, and
 * removal methods that dispose removed views. UIRelativeLayout uses plain layout parameters, while
 * BaseListViewRelativeLayout uses AbsListView parameters for list rows.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace BradeLin.UI
{
    public class UIRelativeLayout : RelativeLayout
    {
        public UIRelativeLayout(Context context, int height = -1) : base(context)
        {
            LayoutParameters = new LayoutParams(LayoutParams.MatchParent, height < 0 ? LayoutParams.WrapContent : height);
            SetPadding(UIConstants.LayoutHorizontalIndentPX, 0, UIConstants.LayoutHorizontalIndentPX, 0);
        }

        #region public properties

        public bool Visible
        {
            get
            {
                return Visibility == ViewStates.Visible;
            }

            set
            {
                // False maps to Gone rather than Invisible, so a hidden layout takes no space.
                Visibility = value ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        #endregion public properties

        #region overriden methods

        public override void RemoveAllViews()
        {
            // Child groups are collected before the base removal empties the child list and
            // disposed after it; plain child views are removed but not disposed.
            var l = new List<ViewGroup>(ChildCount);

            for (int i = 0; i < ChildCount; i++)
            {
                var v = GetChildAt(i);

                if (v is ViewGroup c)
                {
                    l.Add(c);
                }
            }

            base.RemoveAllViews();

            l.ForEach(x => x?.Dispose());
        }

        public override void RemoveView(View view)
        {
            base.RemoveView(view);

            // The removed view is disposed, so callers must not reuse it after removal.
            view?.Dispose();
        }

        #endregion overridden methods
    }

    /// <summary>
    /// Behaves like UIRelativeLayout but carries AbsListView layout parameters, as a list row
    /// needs.
    /// </summary>
    public class BaseListViewRelativeLayout : RelativeLayout
    {
        public BaseListViewRelativeLayout(Context context, int height = -1) : base(context)
        {
            LayoutParameters = new AbsListView.LayoutParams(AbsListView.LayoutParams.MatchParent, height < 0 ? AbsListView.LayoutParams.WrapContent : height);
            SetPadding(UIConstants.LayoutHorizontalIndentPX, 0, UIConstants.LayoutHorizontalIndentPX, 0);
        }

        #region public properties

        public bool Visible
        {
            get
            {
                return Visibility == ViewStates.Visible;
            }

            set
            {
                Visibility = value ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        #endregion public properties

        #region overriden methods

        /// <summary>
        /// Only ViewGroup children are disposed here, unlike RemoveView, which disposes any view.
        /// </summary>
        public override void RemoveAllViews()
        {
            var l = new List<ViewGroup>(ChildCount);

            for (int i = 0; i < ChildCount; i++)
            {
                var v = GetChildAt(i);

                if (v is ViewGroup c)
                {
                    l.Add(c);
                }
            }

            base.RemoveAllViews();

            l.ForEach(x => x?.Dispose());
        }

        public override void RemoveView(View view)
        {
            base.RemoveView(view);

            view?.Dispose();
        }

        #endregion overridden methods
    }
}
