/*
 * A full-width view that draws a dashed horizontal line through its vertical middle in the theme
 * text colour. The paint is created on each attach and disposed on detach. Style changes are
 * followed only while the view is attached.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace BradeLin.UI
{
    public class UIHorizontalDashedDelimiter : Android.Views.View, UIStyle.IStylized
    {
        private readonly int _height;

        private bool _attached;
        private Paint _paint;

        public UIHorizontalDashedDelimiter(Context context, int height = 1) : base(context)
        {
            _height = height;

            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, height);
        }

        #region public methods

        public void ApplyStyle()
        {
            // Before the first attach _paint does not exist, and after a detach it is disposed, so
            // this guard keeps a style event from touching it.
            if (!_attached)
            {
                return;
            }

            _paint.Color = UIStyle.TextColor;
        }

        #endregion public methods

        #region overriden methods

        protected override void OnAttachedToWindow()
        {
            _paint = new Paint(PaintFlags.Dither) { StrokeWidth = _height };
            _paint.SetStyle(Paint.Style.Stroke);
            // Dashes and gaps are 5 pixels each, with no phase offset.
            _paint.SetPathEffect(new DashPathEffect(new float[] { 5, 5 }, 0));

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

            _paint.Dispose();
            UIStyle.OnStyleChanged -= ApplyStyle;

            _attached = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            UIHelpers.SoftKeyboardHide(this);
            return base.OnTouchEvent(e);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // The line runs across the full width at half the height. For example, a 1-pixel-high
            // view is drawn at y = 0.5.
            canvas.DrawLine(0, Height / 2f, Width, Height / 2f, _paint);
        }

        #endregion overriden methods
    }
}
