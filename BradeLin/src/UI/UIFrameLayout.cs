/*
 * A full-width FrameLayout with both sides indented by the shared horizontal layout indent.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    public class UIFrameLayout : FrameLayout
    {
        public UIFrameLayout(Context context, int height = -1) : base(context)
        {
            // A negative height, the default, means wrap content; otherwise it is a height in
            // pixels.
            LayoutParameters = new LayoutParams(LayoutParams.MatchParent, height < 0 ? LayoutParams.WrapContent : height);
            SetPadding(UIConstants.LayoutHorizontalIndentPX, 0, UIConstants.LayoutHorizontalIndentPX, 0);
        }
    }
}
