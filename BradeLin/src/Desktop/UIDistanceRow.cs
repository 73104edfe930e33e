/*
 * Shows the order's precalculated distance in kilometres as a " + N.N" suffix in a single text
 * view. SetDistance rounds the metre value to one decimal and hides the row when the result is not
 * positive. Italic text marks a distance whose calculation is not yet complete. SetDistance is
 * public, so callers can refresh an existing row from a new order.
 */
using System.Globalization;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

using BradeLin.Common;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;

using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    /// <summary>
    ///     Строка "Предварительное расстояние" для UIMainLine.
    /// </summary>
    [Register(nameof(UIDistanceRow))]
    internal sealed class UIDistanceRow : UITextView
    {
        #region Constructor and fields

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="context"></param>
        public UIDistanceRow(DataOrder order, Context context)
            : base(context, ViewGroup.LayoutParams.MatchParent, false)
        {
            SetDistance(order);
            ApplyStyle();
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Установка информации в представление из данных.
        /// </summary>
        /// <param name="order"></param>
        public void SetDistance(DataOrder order)
        {
            // A null order counts as 0. Rounding happens before the check, so 40 m becomes 0.0 and
            // hides the row, while 60 m rounds to 0.1 and shows it.
            var distance = order != null ? System.Math.Round(order.CalculatedDistance / 1000d, 1) : 0;
            if (distance > 0)
            {
                SetTypeface(null,
                            order != null && order.DistanceCalculationComplete
                                ? TypefaceStyle.Normal
                                : TypefaceStyle.Italic);
                // InvariantCulture keeps the decimal point regardless of device locale; for
                // example, 12340 m gives " + 12.3 " followed by the kilometre string.
                Text = " + " + distance.ToString("0.0", CultureInfo.InvariantCulture) + " " +
                       GlobalResources.I?.StringKilometers;
                Visibility = ViewStates.Visible;
            }
            else
            {
                Text = null;
                // Gone removes the row from layout instead of leaving a blank gap.
                Visibility = ViewStates.Gone;
            }
        }

        #endregion

        #region System overrides

        /// <summary>
        ///     Применение стиля представления.
        /// </summary>
        public override void ApplyStyle()
        {
            base.ApplyStyle();
            SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
        }

        #endregion
    }
}
