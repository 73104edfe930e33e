/*
 * A list-row FrameLayout that spans the full row width and is indented on both sides by the shared
 * layout indent.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    public class BaseListViewFrameLayout : FrameLayout
    {
        public BaseListViewFrameLayout(Context context, int height = -1) : base(context)
        {
            // Any negative height, including the default -1, means wrap content; any other value
            // is a height in pixels.
            LayoutParameters = new AbsListView.LayoutParams(AbsListView.LayoutParams.MatchParent, height < 0 ? AbsListView.LayoutParams.WrapContent : height);
            SetPadding(UIConstants.LayoutHorizontalIndentPX, 0, UIConstants.LayoutHorizontalIndentPX, 0);
        }
    }
}
