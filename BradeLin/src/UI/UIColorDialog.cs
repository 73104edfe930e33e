using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelneRia;
using static BradeLin.UI.UIColorPicker;

namespace BradeLin.UI
{
    /// <summary>
    /// Full-screen popup holding a UIColorPicker. Tapping outside the picker area dismisses it. A
    /// picked colour goes to the callback before the popup dismisses itself.
    /// </summary>
    public sealed class UIColorDialog : UIPopupWindow
    {
        private readonly UILinearLayout _contentView;
        private readonly EventHandler _contentViewClick;

        /// <summary>
        /// Used by the Android runtime to wrap an existing Java object. No fields are set, which is
        /// why Dismiss checks _contentView for null.
        /// </summary>
        public UIColorDialog(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        private UIColorDialog(UIActivity context, Color _color, OnColorChangedDelegate callback) :
            base(context)
        {
            Width = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.MatchParent;

            SetBackgroundDrawable(UIStyle.WindowMask);

            _contentView = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.MatchParent)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent)
            };

            // Kept in a field so that Dismiss can unsubscribe the same delegate instance.
            _contentViewClick = (s, a) => { Dismiss(); };
            _contentView.Click += _contentViewClick;

            _contentView.SetGravity(GravityFlags.Center);

            var v = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.MatchParent)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    (int) (UIActivity.WorkHeightPX * 0.7f))
            };
            v.AddView(new UIColorPicker(context, color =>
            {
                callback?.Invoke(color);
                Dismiss();
            }, _color));
            _contentView.AddView(v);

            ContentView = _contentView;
            Focusable = true;
        }

        public override void Dismiss()
        {
            if (_contentView != null)
            {
                _contentView.Click -= _contentViewClick;
            }

            base.Dismiss();
        }
        
        /// <summary>
        /// Does nothing when there is no parent view or no current activity.
        /// </summary>
        public static void Show(View parent, Color _color, OnColorChangedDelegate callback)
        {
            if (parent == null)
                return;

            var activity = Global.I?.CurrentActivity;
            if (activity == null)
                return;

            var w = new UIColorDialog(activity, _color, callback);
            w.ShowAtLocation(parent);
        }
    }
}
