/*
 * Builds a horizontal row with a radio button and a tariff name. The caller's handler is attached
 * to the row's Click only while the row is in a window. Tapping the radio button forwards to the
 * row's own click, so the button and the row reach the same handler.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using BradeLin.UI;

namespace BradeLin.Taximeter
{
    internal sealed class TariffListItem : UILinearLayout
    {
        private readonly EventHandler _eventHandler;

        public TariffListItem(String name, bool selected, Context context, EventHandler eventHandler)
            : base(context, -1)
        {
            _eventHandler = eventHandler;
            Orientation = Orientation.Horizontal;
            SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);

            // The radio button is a square one seventh of the work width; for example, 700 px
            // gives 100 × 100.
            var wd2 = UIActivity.WorkWidthPX / 7;

            AddView(
                new UIRadioButton(this.Context, -1, (s, a) => { this.CallOnClick(); }) { LayoutParameters = new ViewGroup.LayoutParams(wd2, wd2), Checked = selected }
                );

            AddView(
                new UITextView(this.Context, name)
                );
        }

        protected override void OnAttachedToWindow()
        {
            this.Click += _eventHandler;
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Removes the same stored delegate that was added on attach.
            this.Click -= _eventHandler;
        }
    }
}
