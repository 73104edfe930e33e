/*
 * A full-width rule filled with a solid background colour. The colour is the theme text colour, or
 * a colour resource once ResourceId is set to a non-negative id. It subscribes to style changes
 * once on attach, re-applies its colour on each change, and unsubscribes on detach.
 */
using Android.Content;
using Android.Views;

namespace BradeLin.UI
{
    public class UIHorizontalDelimiter : Android.Views.View, UIStyle.IStylized
    {
        private bool _attached;
        private int _resourceId = -1;

        public UIHorizontalDelimiter(Context context, int height = 1) : base(context)
        {
            LayoutParameters = new Android.Views.ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, height);
        }

        #region public methods

        /// <summary>
        /// Colour resource used instead of the theme text colour; negative means none.
        /// </summary>
        public int ResourceId
        {
            set { _resourceId = value; ApplyStyle(); }
        }

        public void ApplyStyle()
        {
            // While the view is detached, neither setting ResourceId nor a style event changes the
            // colour; the next attach applies it.
            if (!_attached)
            {
                return;
            }

            if (_resourceId >= 0)
            {
                SetBackgroundColor(Resources.GetColor(_resourceId));
                return;
            }

            SetBackgroundColor(UIStyle.TextColor);
        }

        #endregion public methods

        #region overriden methods

        protected override void OnAttachedToWindow()
        {
            // This flag stops a repeated attach without a detach from subscribing twice.
            if (!_attached)
            {
                _attached = true;

                UIStyle.OnStyleChanged += ApplyStyle;
            }

            ApplyStyle();

            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            UIStyle.OnStyleChanged -= ApplyStyle;

            _attached = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            UIHelpers.SoftKeyboardHide(this);
            return base.OnTouchEvent(e);
        }

        #endregion overriden methods
    }
}
