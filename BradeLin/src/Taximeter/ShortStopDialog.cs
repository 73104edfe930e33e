/*
 * Shows a small popup with a short-stop message and three stacked buttons separated by blank
 * spaces. The first button resets the given taximeter, the second stops it with `Stop(false)`, and
 * the third only closes the popup. Each button dismisses the popup after its action, so the
 * taximeter is touched at most once per showing.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BradeLin.Taximeter.Calculations;
using BradeLin.UI;

namespace BradeLin.Taximeter
{
    internal sealed class ShortStopDialog : UIPopupWindow
    {
        public ShortStopDialog(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        internal ShortStopDialog(UIActivity context, TaximeterCalculate taximeter) : base(context)
        {
            // Spans the screen width, but its height wraps the message and buttons.
            Width = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.WrapContent;

            SetBackgroundDrawable(UIStyle.WindowMask);

            var layout = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            {
                Background = new UIRoundedCorners(UIConstants.BorderSizePX)
            };
            layout.SetPadding(UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX);

            var msgTxt = new UITextView(context, Resource.String.taximeter_short_stop_msg, false)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Gravity = GravityFlags.Center
            };

            // Calls `Reset` on the taximeter passed in rather than stopping it, then closes.
            var BtnEedit = new UIButton(context, Resource.String.not_rounded, (s, a) =>
            {
                taximeter.Reset();
                Dismiss();
            }, true, false, ButtonType.Standard);

            // Calls `Stop` with `false`, then closes.
            var BtnStop = new UIButton(context, Resource.String.stop_rounded, (s, a) =>
            {
                taximeter.Stop(false);
                Dismiss();
            }, true, false, ButtonType.Standard);

            var BtnClose = new UIButton(context, Resource.String.close, (s, a) =>
            {
                Dismiss();
            }, true, false, ButtonType.Standard);

            layout.AddView(msgTxt);
            layout.AddView(new UIBlankSpace(context, UIConstants.GroupDelimiterSizePX * 3));
            layout.AddView(BtnEedit);
            layout.AddView(new UIBlankSpace(context, UIConstants.GroupDelimiterSizePX * 3));
            layout.AddView(BtnStop);
            layout.AddView(new UIBlankSpace(context, UIConstants.GroupDelimiterSizePX * 3));
            layout.AddView(BtnClose);

            ContentView = layout;
            Focusable = true;
        }
    }
}
