/*
 * Builds background drawables with a fill color or a top-to-bottom gradient, a border stroke, and
 * rounded corners on all sides, on one side, or on none. Each constructor sets the fill and stroke
 * from UIStyle/UIConstants defaults or from its arguments, then calls SetRound. SetRound maps a
 * Corners value to either one uniform radius or a per-corner radius array.
 */
using Android.Graphics;
using Android.Graphics.Drawables;

namespace BradeLin.UI
{
    public  sealed class UIRoundedCorners : GradientDrawable
    {
        /// <summary>
        /// Selects which corners are rounded. A side value rounds both corners on that side.
        /// </summary>
        public enum Corners
        {
            none,
            top,
            bottom,
            right,
            left,
            all
        }


        public UIRoundedCorners(Corners corners = Corners.all)
        {
            SetColor(UIStyle.ActivityBackgroundColor);
            SetStroke(UIConstants.BorderSizePX, UIStyle.BorderColor);
            SetRound(UIConstants.BorderRadiusPX, corners);
        }

        public UIRoundedCorners(Color backColor, Corners corners = Corners.all)
        {
            SetColor(backColor);
            SetStroke(UIConstants.BorderSizePX, UIStyle.BorderColor);
            SetRound(UIConstants.BorderRadiusPX, corners);
        }

        public UIRoundedCorners(int borderWidth, Color backColor)
        {
            SetColor(backColor);
            SetStroke(borderWidth, UIStyle.BorderColor);
            SetRound(UIConstants.BorderRadiusPX, Corners.all);
        }

        public UIRoundedCorners(int borderWidth)
        {
            SetColor(UIStyle.ActivityBackgroundColor);
            SetStroke(borderWidth, UIStyle.BorderColor);
            SetRound(UIConstants.BorderRadiusPX, Corners.all);
        }

        /// <summary>
        /// Note that radius defaults to 1 here and in the gradient constructor, not to
        /// UIConstants.BorderRadiusPX.
        /// </summary>
        public UIRoundedCorners(Color backColor, Color borderColor, int borderWidth = 1, Corners corners = Corners.all, int radius = 1)
        {
            SetColor(backColor);
            SetStroke(borderWidth, borderColor);
            SetRound(radius, corners);
        }

        /// <summary>
        /// No fill color is set here. The gradient colors fill the shape from top to bottom.
        /// </summary>
        public UIRoundedCorners(int[] gradient, int borderWidth = 1, int radius = 1, Corners corners = Corners.all)
            : base(Orientation.TopBottom, gradient)
        {
            SetStroke(borderWidth, UIStyle.BorderColor);
            SetRound(radius, corners);
        }


        //----------------------------------------------------------------------
        private void SetRound(float radius, Corners corners)
        {
            // A zero radius or Corners.none returns early and leaves square corners.
            if (radius == 0 || corners == Corners.none)
            {
                return;
            }

            switch (corners)
            {
                case Corners.all:
                    SetCornerRadius(radius);
                    break;
                case Corners.top:
                    // The array holds x/y radius pairs for the top-left, top-right, bottom-right
                    // and bottom-left corners. Top therefore sets the first two pairs.
                    SetCornerRadii(new float[] { radius, radius, radius, radius, 0, 0, 0, 0 });
                    break;
                case Corners.right:
                    // Right rounds the top-right and bottom-right corners, which are the second
                    // and third pairs.
                    SetCornerRadii(new float[] { 0, 0, radius, radius, radius, radius, 0, 0 });
                    break;
                case Corners.left:
                    // Left rounds the top-left and bottom-left corners, which are the first and
                    // fourth pairs.
                    SetCornerRadii(new float[] { radius, radius, 0, 0, 0, 0, radius, radius });
                    break;
                case Corners.bottom:
                    // Bottom rounds the bottom-right and bottom-left corners, which are the last
                    // two pairs.
                    SetCornerRadii(new float[] { 0, 0, 0, 0, radius, radius, radius, radius });
                    break;
            }
        }
    }
}
