/*
 * Adds a fixed amount of empty vertical space to a layout, with a width that wraps its content.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    public class UIBlankSpace : View
    {
        public UIBlankSpace(Context context, int height) : base(context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, height);
        }

        //----------------------------------------------------------------------
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Touching the gap hides the soft keyboard, and the base view still handles the touch.
            UIHelpers.SoftKeyboardHide(this);
            return base.OnTouchEvent(e);
        }
    }
}
