/*
 * Order detail row for the driver's own orders that opens the contacting menu for its order on
 * both tap and long press. The click handlers and the style-change subscription are added when the
 * view enters a window and removed when it leaves.
 */
using Android.Views;
using System;
using WelviRex.Xchg;
using BradeLin.Common;
using BradeLin.UI;

namespace BradeLin.Desktop
{
    /// <summary>
    /// Класс для отображения деталей своего заказа в списке.
    /// </summary>
    sealed class UIOwnOrderDetailView : UIOrderDetailView
    {
        public UIOwnOrderDetailView(DataOrder order, UIActivity context)
            : base(order, context, false, true, false, false, false, null)
        {
            // Both handlers open the menu for the order given to this constructor; the long-press
            // handler just calls the click handler.
            _clickEventHandler = (s, a) => { new OwnOrderContactingMenu(context, order).Run(this); };
            _longClickEventHandler = (s, a) => { _clickEventHandler(s, a); };
        }

        bool _attached;
        readonly EventHandler _clickEventHandler;
        readonly EventHandler<View.LongClickEventArgs> _longClickEventHandler;

        #region Overrides

        /// <summary>
        /// Добавляем обработчики клика по элементу и смены стиля.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            // The flag keeps repeated attach calls from subscribing twice; detaching clears it so
            // the next attach subscribes again.
            if (!_attached)
            {
                _attached = true;

                Click += _clickEventHandler;
                LongClick += _longClickEventHandler;

                UIStyle.OnStyleChanged += ApplyStyle;
            }

            base.OnAttachedToWindow();
        }

        /// <summary>
        /// Удаляем обработчики клика по элементу и смены стиля.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            Click -= _clickEventHandler;
            LongClick -= _longClickEventHandler;

            UIStyle.OnStyleChanged -= ApplyStyle;

            _attached = false;
        }
        #endregion
    }
}
