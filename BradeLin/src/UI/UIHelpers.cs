/*
 * Extension helpers for Android views. One scales a view's current padding, one hides the soft
 * keyboard through the shared input method manager, and one is an editor-action handler that hides
 * the keyboard when the user presses Next or Done.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using BradeLin.Common;

namespace BradeLin.UI
{
    // ReSharper disable InconsistentNaming
    public static class UIHelpers
    {
        public static void ScalePadding(this View view, float scale)
        {
            // Each side is multiplied and then truncated toward zero. For example, padding 10 at
            // scale 1.5 becomes 15, and padding 3 at scale 0.5 becomes 1.
            var l = (int)(view.PaddingLeft * scale);
            var t = (int)(view.PaddingTop * scale);
            var r = (int)(view.PaddingRight * scale);
            var b = (int)(view.PaddingBottom * scale);
            view.SetPadding (l, t, r, b);
        }

        public static void SoftKeyboardHide(this View view)
        {
            // Nothing happens when the input method manager is null. Flags value 0 asks for the
            // keyboard to be hidden with no extra conditions.
            SystemServices.InputMethodManager?.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        public static void TextViewActionHideKeyboard(object sender, TextView.EditorActionEventArgs eventArgs)
        {
            if ((eventArgs.ActionId == Android.Views.InputMethods.ImeAction.Next || eventArgs.ActionId == Android.Views.InputMethods.ImeAction.Done) && sender is TextView t)
            {
                t.SoftKeyboardHide();
            }
            else
            {
                // Any other action, or a sender that is not a TextView, is marked unhandled so the
                // default editor action still runs. On Next or Done the Handled value is left as
                // it arrived.
                eventArgs.Handled = false;
            }
        }
    }

    // ReSharper restore InconsistentNaming
}
