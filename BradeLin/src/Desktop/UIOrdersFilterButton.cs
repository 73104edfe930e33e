/*
 * Shows a horizontal strip above the orders list: a filter icon, then five cells giving filter and
 * auto-capture values for heading, radius, distance, minimum price and auto-capture time. Tapping
 * the icon toggles the stored auto-capture flag when auto-capture could be active, then saves and
 * raises a data change. Tapping the strip opens the filter settings activity when the service
 * allows filtering or auto-capture. Handlers and the style subscription are added on window attach
 * and removed on detach. Setup rebuilds every cell's text from user data and service settings and
 * can be called again after they change.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using GarvoNo;

namespace BradeLin.Desktop
{
    public sealed class UIOrdersFilterButton : BaseListViewLinearLayout
    {
        #region Names

        private readonly EventHandler _clickEventHandler;
        private readonly UIImageView _filterIco;
        private readonly EventHandler _filterIcoEventHandler;

        /// <summary>
        /// Set true from the first attach until detach. It guards handler subscription and makes
        /// ApplyStyle a no-op while the strip is detached.
        /// </summary>
        private bool _attached;

        /// <summary>
        /// These are the cells in the order they are added after the icon. Setup fills each one.
        /// </summary>
        private UIOrdersFilteredItem _filterAutoCapture;
        private UIOrdersFilteredItem _filterDistance;
        private UIOrdersFilteredItem _filterHead;
        private UIOrdersFilteredItem _filterMinPrice;
        private UIOrdersFilteredItem _filterRadius;

        #endregion

        #region Construction and destruction

        public UIOrdersFilterButton(UIActivity context) : base(context)
        {
            LayoutParameters = new AbsListView.LayoutParams(-1, -2);
            Orientation      = Orientation.Horizontal;
            SetGravity(GravityFlags.Left);
            SetPadding(UIConstants.ImageViewHorizontalIndentPX, UIConstants.ImageViewVerticalIndentPX, UIConstants.ImageViewHorizontalIndentPX, UIConstants.ImageViewVerticalIndentPX);

            _filterIco = new UIImageView(context, -1, Resource.Drawable.Filter_ico, false, false,
                new AbsListView.LayoutParams(UIConstants.OrdersFilterHeightPX - UIConstants.ImageViewHorizontalIndentPX * 2, -1));
            // First tests whether auto-capture could be on at all: it temporarily sets
            // AutoCaptureEnabled to true, reads IsAutoCaptureEnabled and the service flag, then
            // restores the saved value. Only if that test passes is the flag flipped, saved and
            // announced. Example: stored false with everything else allowing it gives cn true, so
            // the flag becomes true.
            _filterIcoEventHandler = delegate
                                     {
                                         StoredUserData userData = Global.I?.UserData;
                                         if (userData == null) return;

                                         bool us = userData.AutoCaptureEnabled;
                                         userData.AutoCaptureEnabled = true;
                                         bool cn = userData.IsAutoCaptureEnabled &&
                                                   (ServiceSettings.I?.DriverCanAutoCaptureOrders ?? false);
                                         userData.AutoCaptureEnabled = us;
                                         if (cn)
                                         {
                                             userData.AutoCaptureEnabled = !userData.AutoCaptureEnabled;
                                             Global.I?.UserDataSave();
                                             SessionData.I?.RaiseOnDataChanged();
                                         }
                                     };
            // Skips the call while the settings activity is already running, so a second tap opens
            // no duplicate. Request code 0 is used.
            _clickEventHandler = delegate
                                 {
                                     if (ActivityFilterSettings.Running) return;
                                     context.StartActivityForResult(typeof(ActivityFilterSettings), 0);
                                 };

            AddView(_filterIco);

            CreateFiltrateItems(context);
        }

        #endregion

        #region Privates

        /// <summary>
        /// Creates the cells empty and adds them in display order. Setup runs last because its
        /// null-conditional calls would skip any cell not yet created.
        /// </summary>
        private void CreateFiltrateItems(UIActivity context)
        {
            _filterHead      = new UIOrdersFilteredItem(context);
            _filterRadius    = new UIOrdersFilteredItem(context);
            _filterDistance  = new UIOrdersFilteredItem(context);
            _filterMinPrice  = new UIOrdersFilteredItem(context);
            _filterAutoCapture = new UIOrdersFilteredItem(context);

            AddView(_filterHead);
            AddView(_filterRadius);
            AddView(_filterDistance);
            AddView(_filterMinPrice);
            AddView(_filterAutoCapture);

            Setup();
        }

        #endregion

        #region Publics

        /// <summary>
        /// This is also the OnStyleChanged handler. It does nothing while detached.
        /// </summary>
        public void ApplyStyle()
        {
            if (!_attached) return;
            SetBackgroundColor(UIStyle.AlternativeActivityBackgroundColor);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                _filterIco.Click += _filterIcoEventHandler;
                // Whether the strip itself is clickable is decided at attach time from the service
                // settings, so a later settings change only takes effect after a detach and
                // reattach.
                if ((ServiceSettings.I?.DriverCanFiltrateOrders ?? false) ||
                    (ServiceSettings.I?.DriverCanAutoCaptureOrders ?? false)) Click += _clickEventHandler;
                UIStyle.OnStyleChanged += ApplyStyle;
            }

            // Runs on every attach, after the flag is set, so the background matches the current
            // style.
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (_filterIco != null) _filterIco.Click -= _filterIcoEventHandler;
            // Removing a handler that was never added leaves a C# event unchanged, so this is
            // harmless when the strip click was not wired.
            Click -= _clickEventHandler;
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }

        #region Настраивает элемент в состояние соответствующее настройкам фильтра.

        /// <summary>
        /// Each cell gets a filter text and a capture text. Capture texts appear only when the
        /// service allows auto-capture, and values of 0 or less give null. Invariant culture keeps
        /// '.' as the decimal point. Example: FilterRadius 5 gives "5.0 " plus the kilometers
        /// string.
        /// </summary>
        public void Setup()
        {
            StoredUserData userData = Global.I?.UserData;
            bool aut = ServiceSettings.I?.DriverCanAutoCaptureOrders ?? false;
            bool gd = userData?.UseGeoDistanceService ?? false;

            // filter1

            string str = Global.ResourceGetString(Resource.String.sFilter);
            // The heading cell shows the filter caption and, only when auto-capture is allowed,
            // the capture caption.
            string capture = aut ? Global.ResourceGetString(Resource.String.sCapture) : null;
            _filterHead?.Setup(str, capture);

            // filter2

            string radiusFilt = (userData != null) && (userData.FilterRadius > 0f)
                ? userData.FilterRadius.ToString("0.0", CultureInfo.InvariantCulture) + " " +
                  GlobalResources.I?.StringKilometers
                : null;
            string radiusCapt = aut && (userData != null) && (userData.AutoCaptureRadius > 0f)
                ? userData.AutoCaptureRadius.ToString("0.0", CultureInfo.InvariantCulture) + " " +
                  GlobalResources.I?.StringKilometers
                : null;
            _filterRadius?.Setup(radiusFilt, radiusCapt);

            // filter3

            if (gd)
            {
                // Distance texts are rebuilt only when the geo distance service is in use.
                // Otherwise the cell keeps its old texts but is hidden below.
                string distanceFilt = (userData != null) && (userData.FilterDistance > 0f)
                    ? userData.FilterDistance.ToString("0.0", CultureInfo.InvariantCulture) + " " +
                      GlobalResources.I?.StringKilometers
                    : null;
                string distanceCapt = aut && (userData != null) && (userData.AutoCaptureDistance > 0f)
                    ? userData.AutoCaptureDistance.ToString("0.0", CultureInfo.InvariantCulture) + " " +
                      GlobalResources.I?.StringKilometers
                    : null;
                _filterDistance?.Setup(distanceFilt, distanceCapt);
            }

            // Gone removes the distance cell from layout completely, so the strip leaves no gap
            // for it.
            if (_filterDistance != null) _filterDistance.Visibility = gd ? ViewStates.Visible : ViewStates.Gone;

            // filter4

            string priceFilt = (userData != null) && (userData.FilterMinPrice > 0)
                ? userData.FilterMinPrice.ToString("0", CultureInfo.InvariantCulture) + " " +
                  ServiceSettings.I?.CurrencyCode
                : null;
            // Prices use the "0" format, a whole number followed by the currency code. Example:
            // 150 gives "150 " plus the code.
            string priceCapt = aut && (userData != null) && (userData.AutoCaptureMinPrice > 0)
                ? userData.AutoCaptureMinPrice.ToString("0", CultureInfo.InvariantCulture) + " " +
                  ServiceSettings.I?.CurrencyCode
                : null;
            _filterMinPrice?.Setup(priceFilt, priceCapt);

            // filter5

            string cap = (aut && (userData != null) && (userData.AutoCaptureTime > 0))
                ? userData.AutoCaptureTime.ToString("0", CultureInfo.InvariantCulture) + " " +
                  GlobalResources.I?.StringMinutes
                : "- " + GlobalResources.I?.StringMinutes;
            // The time cell has no filter text. Its capture text shows the minutes, or "- " plus
            // the minutes string when the time is unset or auto-capture is not allowed.
            _filterAutoCapture?.Setup(null, cap);
        }

        #endregion

        #endregion
    }
}
