/*
 * A round color picker view draws a ring shaded by a sweep gradient around a filled center disc.
 * Dragging outside the disc picks a color from the touch angle and fills the disc with it.
 * Pressing the disc and then releasing inside it passes the disc color to the callback. Size comes
 * from UIActivity.WorkWidthPX at construction, while the paints are built on attach and disposed
 * on detach.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace BradeLin.UI
{
    public class UIColorPicker : View
    {
        public delegate void OnColorChangedDelegate(int color);

        /// <summary>
        /// Gradient stops around the ring, also used for touch lookup; the first and last stops are
        /// the same, so the sweep has no seam where it starts and ends.
        /// </summary>
        private static readonly int[] mColors =
        {
            unchecked((int) 0xFFFF0000),
            unchecked((int) 0xFFFF00FF),
            unchecked((int) 0xFF0000FF),
            unchecked((int) 0xFF00FFFF),
            unchecked((int) 0xFF00FF00),
            unchecked((int) 0xFFFFFF00),
            unchecked((int) 0xFFFF0000),
            unchecked((int) 0x00000000),
            unchecked((int) 0xFFFFFFFF)
        };

        private readonly Color _color;

        private readonly int CENTER_RADIUS;

        private readonly int CENTER_X;

        private readonly int CENTER_Y;

        private Paint _centerPaint;
        private bool _highlightCenter;
        public OnColorChangedDelegate _listener;

        private Paint _paint;
        private bool _trackingCenter;

        public UIColorPicker(Context context, OnColorChangedDelegate callback, Color color) : base(context)
        {
            // The view is a square whose side is WorkWidthPX, with the center disc radius one
            // fifth of that side.
            CENTER_X = CENTER_Y = UIActivity.WorkWidthPX / 2;
            CENTER_RADIUS = UIActivity.WorkWidthPX / 5;
            _color = color;
            _listener = callback;
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            // The ring's stroke is centered on its path, so pulling the radius in by half the
            // stroke width keeps the outer edge inside the view.
            var r = CENTER_X - _paint.StrokeWidth * 0.5f;

            canvas.Translate(CENTER_X, CENTER_X);

            canvas.DrawOval(new RectF(-r, -r, r, r), _paint);

            canvas.DrawCircle(0, 0, CENTER_RADIUS, _centerPaint);

            // While a press that began on the disc is active, an outline is drawn around the disc:
            // fully opaque while the finger is inside it and faint once it leaves.
            if (_trackingCenter)
            {
                var c = _centerPaint.Color;
                _centerPaint.SetStyle(Paint.Style.Stroke);

                _centerPaint.Alpha = _highlightCenter ? 255 : 80;
                canvas.DrawCircle(0, 0, CENTER_RADIUS + _centerPaint.StrokeWidth, _centerPaint);

                _centerPaint.SetStyle(Paint.Style.Fill);
                // Setting Alpha changes the paint's color, so the saved color is restored before
                // the next fill.
                _centerPaint.Color = c;
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            SetMeasuredDimension(CENTER_X * 2, CENTER_Y * 2);
        }

        protected override void OnAttachedToWindow()
        {
            Shader s = new SweepGradient(0, 0, mColors, null);

            _paint = new Paint(PaintFlags.AntiAlias);
            _paint.SetShader(s);
            _paint.SetStyle(Paint.Style.Stroke);
            // The ring is as thick as the center disc's radius.
            _paint.StrokeWidth = CENTER_RADIUS;

            _centerPaint = new Paint(PaintFlags.AntiAlias);
            _centerPaint.Color = _color;
            _centerPaint.StrokeWidth = 5;

            // Draw uses both paints, so they must exist before the first draw.
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            _paint.Dispose();
            _centerPaint.Dispose();
        }

        /// <summary>
        /// Linear blend of one channel, e.g. s=0, d=255, p=0.4 gives 0 + round(102) = 102.
        /// </summary>
        private int ave(int s, int d, float p)
        {
            return Convert.ToInt32(s + Math.Round(p * (d - s), 0));
        }

        private Color interpolColor(int[] colors, float unit)
        {
            if (unit <= 0)
                return new Color(colors.First());
            if (unit >= 1)
                return new Color(colors.Last());

            // With nine stops, unit 0.3 gives p=2.4, so stops 2 and 3 are blended 40% of the way
            // toward stop 3.
            var p = unit * (colors.Length - 1);
            var i = (int) p;
            p -= i;

            var c0 = new Color(colors[i]);
            var c1 = new Color(colors[i + 1]);

            var a = ave(c0.A, c1.A, p);
            var r = ave(c0.R, c1.R, p);
            var g = ave(c0.G, c1.G, p);
            var b = ave(c0.B, c1.B, p);

            return new Color(r, g, b, a);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            base.OnTouchEvent(e);

            // Offsets relative to the view center, used both for the disc hit test and for the
            // angle.
            var x = e.GetX() - CENTER_X;
            var y = e.GetY() - CENTER_Y;
            var inCenter = Math.Sqrt(x * x + y * y) <= CENTER_RADIUS;

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _trackingCenter = inCenter;
                    if (inCenter)
                    {
                        _highlightCenter = true;
                        Invalidate();
                    }

                    break;

                case MotionEventActions.Move:
                    if (_trackingCenter)
                    {
                        if (_highlightCenter != inCenter)
                        {
                            _highlightCenter = inCenter;
                            Invalidate();
                        }
                    }
                    else
                    {
                        var r = Math.Atan2(y, x);
                        // Atan2 gives -π to π, so the result is -0.5 to 0.5, and negatives wrap
                        // into 0 to 1; for example, straight up (x=0, y<0) gives -0.25, which
                        // becomes 0.75.
                        var a = (float) (r / (Math.PI * 2));
                        if (a < 0)
                            a++;

                        _centerPaint.Color = interpolColor(mColors, a);

                        Invalidate();
                    }

                    break;

                // The color is reported only when the press both started and ended inside the
                // disc, and the outline is cleared either way.
                case MotionEventActions.Up:
                    if (_trackingCenter)
                    {
                        if (inCenter)
                            _listener?.Invoke(_centerPaint.Color);
                        _trackingCenter = false;
                        Invalidate();
                    }

                    break;
            }

            return true;
        }
    }
}
