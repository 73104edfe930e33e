/*
 * A TextView with the app's font and paint flags that takes its text color from UIStyle while
 * attached to a window. A subclass also hides itself whenever its text is empty. Style updates
 * arrive through UIStyle.OnStyleChanged, which is subscribed on attach and removed on detach.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    // ReSharper disable InconsistentNaming
    public class UITextView : TextView, UIStyle.IStylized
    {
        /// <summary>
        /// When true, ApplyStyle leaves the text color to the code that created the view.
        /// </summary>
        private readonly bool _externStyle;
        /// <summary>
        /// Keeps the handler from being added twice if attach is reported again without a detach.
        /// </summary>
        private bool _attached = false;

        public UITextView(Context context, string text, bool externStyle = false)
            : base(context)
        {
            _externStyle = externStyle;
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // The size is fixed at 18sp here; UIStyle.TextSize is not applied.
            SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            SetTypeface(null, TypefaceStyle.Normal);
            Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            if (UIFonts.TypefaceMain != null)
            {
                Typeface = UIFonts.TypefaceMain;
            }
            // FakeBoldText makes the text look bold even though the typeface style above is
            // Normal.
            PaintFlags |= PaintFlags.SubpixelText | PaintFlags.FakeBoldText | PaintFlags.AntiAlias;
            Text = text;
        }

        /// <summary>
        /// A negative textId gives null text instead of a resource lookup.
        /// </summary>
        public UITextView(Context context, int textId = -1, bool externStyle = false)
            : this(context, textId >= 0 ? context.Resources.GetString(textId) : null, externStyle)
        {
        }

        public int ResourceId
        {
            // Write-only. A negative id clears the text; any other value is resolved through
            // Global.ResourceGetString.
            set { Text = value >= 0 ? Global.ResourceGetString(value) : null; }
        }

        public virtual void ApplyStyle ()
        {
            if (_externStyle)
            {
                return;
            }
            SetTextColor (UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            // Color is applied on every attach, before the subscription check. ApplyStyle has no
            // attached guard, so it can also be called while detached.
            ApplyStyle();
            if (!_attached)
            {
                _attached = true;
                UIStyle.OnStyleChanged += ApplyStyle;
            }
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Removing a handler that is not subscribed has no effect, so repeated detaches leave
            // the event unchanged.
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }
    }

    /// <summary>
    /// Sealed variant that starts with no text and collapses whenever its text is null or
    /// whitespace.
    /// </summary>
    internal sealed class UITextViewHidebound : UITextView
    {
        public UITextViewHidebound (Context context, bool externStyle = false)
            : base (context, -1, externStyle)
        {
        }

        public void SetResource (int resourceText)
        {
            // Looks the string up through Global.ResourceGetString, then applies the same
            // visibility rule as SetText.
            SetText (Global.ResourceGetString (resourceText));
        }

        public void SetText (string text)
        {
            if (string.IsNullOrWhiteSpace (text))
            {
                Text = null;
                // Gone rather than Invisible, so the empty view takes no layout space.
                Visibility = ViewStates.Gone;
                return;
            }
            Text = text;
            Visibility = ViewStates.Visible;
        }
    }

    // ReSharper restore InconsistentNaming
}
