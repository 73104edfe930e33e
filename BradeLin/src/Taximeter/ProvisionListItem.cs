/*
 * Builds a horizontal row for one order type, showing a checkbox, an icon chosen by the type's
 * code and the type's name. Tapping the icon or the title toggles the checkbox. Both handlers are
 * created once in the constructor and are subscribed only while the view is attached to a window.
 * The owner reads the selection back through Checked.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using BradeLin.Common;
using BradeLin.UI;

namespace BradeLin.Taximeter
{
    internal sealed class ProvisionListItem : UILinearLayout
    {
        public ManageDictionaries.OrderType _provision;
        
        readonly UICheckBox _cbCheck;
        /// <summary>
        /// Reads the live checkbox state, so it reflects taps on the icon and the title as well as
        /// on the box itself.
        /// </summary>
        public bool Checked { get { return _cbCheck.Checked; } }
        
        readonly UIImageView _provisionIco;
        readonly EventHandler _provisionIcoClick;
        readonly UITextView _provisionTitle;
        readonly EventHandler _provisionTitleClick;

        public ProvisionListItem(ManageDictionaries.OrderType provision, bool selected, Context context)
            : base(context, -1)
        {
            _provision = provision;
            Orientation = Orientation.Horizontal;
            SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);

            // --- Наименование --------------------------------------------
            _provisionTitle = new UITextView(context, provision.NM);
            // The lambda uses _cbCheck, which is only assigned further down. It still works
            // because the lambda runs on a click, after the constructor has finished.
            _provisionTitleClick = (s, a) => { _cbCheck.Checked = !_cbCheck.Checked; };
            // -------------------------------------------------------------

            // --- Иконка --------------------------------------------------
            _provisionIco = new UIImageView(
                context: context,
                width: -1,
                imageResourceId: GlobalResources.OrderTypeIcon(provision.CD),
                clickable: true);
            _provisionIcoClick = (s, a) => { _cbCheck.Checked = !_cbCheck.Checked; };

            // The icon slot is twice as wide as it is tall; for example, a size of 40 px gives 80
            // × 40.
            var wd2 = UIConstants.ProvisionIconSizePX * 2;
            _provisionIco.LayoutParameters = new ViewGroup.LayoutParams(wd2, UIConstants.ProvisionIconSizePX);
            // -------------------------------------------------------------

            _cbCheck = new UICheckBox(context, selected);

            // Children are added in display order: checkbox, icon, title.
            AddView(_cbCheck);
            AddView(_provisionIco);
            AddView(_provisionTitle);
        }

        protected override void OnAttachedToWindow()
        {
            _provisionTitle.Click += _provisionTitleClick;
            _provisionIco.Click += _provisionIcoClick;
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Removing the same stored delegate instances takes off exactly the handlers added on
            // attach. Repeated attach and detach cycles therefore do not stack handlers.
            _provisionTitle.Click -= _provisionTitleClick;
            _provisionIco.Click -= _provisionIcoClick;
        }
    }
}
