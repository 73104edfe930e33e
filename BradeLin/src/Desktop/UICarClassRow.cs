/*
 * Shows the order's car class name in a single text view, prefixed with " / " so it can follow
 * other text on the same line. The name is looked up once, in the constructor, from the car class
 * register. The row stays hidden when the class is NotDefined or Desktop, when the register is not
 * loaded, or when the lookup finds nothing. ApplyStyle adds the shared text size on top of the
 * base styling.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

using BradeLin.Common;
using BradeLin.Common.Registers;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;

using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    /// <summary>
    ///     Строка "Класс авто" для UIMainLine.
    /// </summary>
    [Register(nameof(UICarClassRow))]
    internal sealed class UICarClassRow : UITextView
    {
        #region Constructor and fields

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="context"></param>
        public UICarClassRow(DataOrder order, Context context)
            : base(context, ViewGroup.LayoutParams.MatchParent, false)
        {
            SetText(order);
            ApplyStyle();
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Установка информации в представление из данных.
        /// </summary>
        /// <param name="order"></param>
        void SetText(DataOrder order)
        {
            // The checks short-circuit, so Find is never called for the two excluded classes or
            // when the register is null.
            var cc = order.CarClass != CarClasses.NotDefined && order.CarClass != CarClasses.Desktop &&
                     RegistersData.CarClasses != null
                         ? RegistersData.Find(RegistersData.CarClasses, order.CarClass)
                         : null;

            if (cc != null)
            {
                Text = " / " + cc.NM;
                Visibility = ViewStates.Visible;
            }
            else
            {
                Text = null;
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
            // Base styling runs first, so the size set on the next line is the one that remains.
            base.ApplyStyle();
            SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
        }

        #endregion
    }
}
