/*
 * Provides a centred section-title text view whose 14 sp bold main-font text takes its colour from
 * the app style while attached. A page-header variant enlarges the text to 18 sp and keeps it on
 * one ellipsized line.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using BradeLin.Common;

using WelviRex;


namespace BradeLin.UI
{
    public class UIGroupHeader : TextView, UIStyle.IStylized
    {
        private bool _attached;

        public UIGroupHeader(Context context, int textId = -1)
          : base(context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            SetTypeface(null, TypefaceStyle.Normal);
            Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical;
            if (UIFonts.TypefaceMain != null)
                Typeface = UIFonts.TypefaceMain;
            PaintFlags |= PaintFlags.AntiAlias | PaintFlags.FakeBoldText | PaintFlags.SubpixelText;

            // A negative id leaves the header without text.
            if (textId >= 0)
                SetText(textId);
        }

        public void ApplyStyle()
        {
            // Does nothing before attach; OnAttachedToWindow applies the colour once the view is
            // attached.
            if (!_attached)
                return;
            SetTextColor(UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                // The guard stops a second style subscription when attach runs again.
                _attached = true;
                UIStyle.OnStyleChanged += ApplyStyle;
            }
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Unsubscribing means the static style event no longer reaches this view after it
            // leaves the window.
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }
    }

    public class UIViewPagerPageHeader : UIGroupHeader
    {
        public UIViewPagerPageHeader(Context context, int textId = -1)
          : base(context, textId)
        {
            // Runs after the base constructor, so it replaces the 14 sp size set there.
            SetTextSize(Android.Util.ComplexUnitType.Sp, 18);

            SetMaxLines(1);
            SetSingleLine();
            // Long titles are cut with an ellipsis at the end instead of wrapping.
            Ellipsize = Android.Text.TextUtils.TruncateAt.End;
        }
    }
}
