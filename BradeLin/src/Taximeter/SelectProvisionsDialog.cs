/*
 * Shows a full-screen popup that lets the driver tick which order-type provisions of the current
 * taximeter tariff to apply. The constructor builds the list by matching the tariff's switchable
 * provisions against the registered order types allowed for the current order's car class. It
 * pre-checks the rows whose key is in the caller's current set. Confirming passes the CD of every
 * checked row to the callback and then dismisses. `Show` wraps that callback so an
 * `ActivityCommandsTaximeter` host is finished first. Tapping the mask, Cancel or Set all close
 * the popup through `Dismiss`, which unhooks the mask click handler and raises a session
 * data-changed notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.Common.Registers;
using BradeLin.Taximeter.Calculations;
using BradeLin.UI;
using WelviRex.App;
using WelviRex.App.Enums;

namespace BradeLin.Taximeter
{
    sealed internal class SelectProvisionsDialog : BradeLin.UI.UIPopupWindow
    {
        /// <summary>
        /// Full-screen mask layout; a click on it that no inner view handles dismisses the popup.
        /// </summary>
        private readonly UILinearLayout _contentView;
        /// <summary>
        /// Kept in a field so `Dismiss` can unsubscribe the same delegate instance.
        /// </summary>
        private readonly System.EventHandler _contentViewClick;

        public SelectProvisionsDialog(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        private SelectProvisionsDialog(UIActivity context, ICollection<OrderTypes> currentProvisions, ProvisionsSelectedDelegate onSelected = null) :
            base(context)
        {
            Width = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.MatchParent;

            SetBackgroundDrawable(UIStyle.WindowMask);

            List < ProvisionListItem > lstItems = new List<ProvisionListItem>();

            int hpadding = UIConstants.BaseLayoutHorizontalIndentPX;

            _contentView = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            _contentView.SetGravity(GravityFlags.Center);
            _contentViewClick = (s, a) => { Dismiss(); };
            _contentView.Click += _contentViewClick;

            // `Measure(0, 0)` uses an unspecified measure spec, so `MeasuredHeight` is the title's
            // natural height, which the scroll-height cap below relies on.
            UITextView titleTxt = new UITextView(context, Resource.String.trip_change_tariff, false)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Gravity = GravityFlags.Center
            };
            titleTxt.SetPadding(hpadding, hpadding, hpadding, hpadding);
            titleTxt.Measure(0, 0);

            UIScrollView scroll = new UIScrollView(context, ViewGroup.LayoutParams.MatchParent);
            UILinearLayout providers = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            providers.SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);

            var currentTariff = TaximeterCalculate.CurrentTariff;
            var provisions = (currentTariff as OrderCalculations.OrderTaximeterTariff)?.Parameters?.Provisions;
            if (provisions != null && RegistersData.OrderTypes != null)
            {
                var order = SessionData.I?.CurrentOrder;
                // Order types with a non-empty `CarClasses` array are kept only if one entry
                // equals the current order's car class; with no current order that comparison is
                // against null. Types with a null or empty array are always kept.
                var orderTypes = RegistersData.OrderTypes.Where(x => { if ((x.CarClasses?.Length ?? 0) > 0) return x.CarClasses?.Any(y => y == order?.CarClass) == true; return true; }).ToList();

                // Cross-joins every provision with every allowed order type and keeps pairs where
                // the driver may switch the provision and the order type's CD equals the provision
                // key, so each matching order type gives one row. A row starts checked only if
                // `currentProvisions` contains the key; a null collection leaves every row
                // unchecked.
                foreach (var provisionListItem in provisions
                    .SelectMany(provision => orderTypes, (provision, orderType) => new { provision, orderType })
                    .Where(a => a.provision.Value.DriverCanSwitch && a.orderType.CD == a.provision.Key)
                    .Select(a => new { a, selected = currentProvisions?.Contains(a.provision.Key) == true })
                    .Select(a => new ProvisionListItem(a.a.orderType, a.selected, context)))
                {
                    // A 1-pixel delimiter goes above each row, and `lstItems` keeps the rows so
                    // the Set button can read their check state later.
                    providers.AddView(new UIHorizontalDelimiter(context, 1));
                    providers.AddView(provisionListItem);
                    lstItems.Add(provisionListItem);
                }
            }
            scroll.AddView(providers);
            // Natural height of the whole list, compared with the available height further down.
            scroll.Measure(0, 0);

            // Sends the CDs of the checked rows in list order, possibly an empty list, and
            // dismisses even when no callback was supplied.
            var btnSetProvision = new UIButton(context, Resource.String.set, (s, a) => {
                onSelected?.Invoke(lstItems.Where(provisionListItem => provisionListItem.Checked).Select(provisionListItem => provisionListItem._provision.CD).ToList());
                Dismiss();
            }, false, false, ButtonType.Standard);

            var btnCancel = new UIButton(context, Resource.String.cancel, (s, a) => { Dismiss(); }, false, false, ButtonType.Standard);

            // Each button is half the work width minus one horizontal indent, pinned to opposite
            // edges. For example, a width of 720 and an indent of 16 give two buttons of 344 px.
            var btnHalfLength = (UIActivity.WorkWidthPX / 2);

            RelativeLayout.LayoutParams btnSetProvisionLP = new RelativeLayout.LayoutParams(btnHalfLength - UIConstants.BaseLayoutHorizontalIndentPX, ViewGroup.LayoutParams.WrapContent);
            btnSetProvisionLP.AddRule(LayoutRules.AlignParentLeft);

            RelativeLayout.LayoutParams btnCancelLP = new RelativeLayout.LayoutParams(btnHalfLength - UIConstants.BaseLayoutHorizontalIndentPX, ViewGroup.LayoutParams.WrapContent);
            btnCancelLP.AddRule(LayoutRules.AlignParentRight);

            UIRelativeLayout buttonLayout = new UIRelativeLayout(context, ViewGroup.LayoutParams.MatchParent);
            buttonLayout.SetPadding(buttonLayout.PaddingLeft, UIConstants.GroupDelimiterSizePX, buttonLayout.PaddingRight, buttonLayout.PaddingBottom);
            buttonLayout.AddView(btnSetProvision, btnSetProvisionLP);
            buttonLayout.AddView(btnCancel, btnCancelLP);
            buttonLayout.Measure(0, 0);

            UILinearLayout menulayout = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            {
                Background = new UIRoundedCorners(UIRoundedCorners.Corners.all)
            };
            menulayout.SetPadding(hpadding, hpadding, hpadding, hpadding);
            menulayout.SetGravity(GravityFlags.Center);

            // Caps the list so the title, the buttons and four padding units still fit. For
            // example, a work height of 1200, a title of 100, buttons of 150 and padding of 20
            // give 870, so a 1000 px list is limited to 870 while a 600 px list keeps its natural
            // height.
            int scrollHeight = (UIActivity.WorkHeightPX - (titleTxt.MeasuredHeight + buttonLayout.MeasuredHeight + (hpadding * 4)));
            if (scrollHeight < scroll.MeasuredHeight)
            {
                scroll.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, scrollHeight);
            }

            menulayout.AddView(titleTxt);
            menulayout.AddView(scroll);
            menulayout.AddView(buttonLayout); 
            _contentView.AddView(menulayout);
            ContentView = _contentView;
            Focusable = true;
        }
        /// <summary>
        /// One row with a check box, a type icon and the type name; tapping the icon or the name
        /// toggles the check box.
        /// </summary>
        sealed internal class ProvisionListItem : UILinearLayout
        {
            private readonly UICheckBox _cbCheck;
            private readonly UIImageView _provisionIco;
            private readonly System.EventHandler _provisionIcoClick;
            private readonly UITextView _provisionTitle;
            private readonly System.EventHandler _provisionTitleClick;
            private bool _attached;
            /// <summary>
            /// The order type this row stands for; its CD is what the Set button reports.
            /// </summary>
            public ManageDictionaries.OrderType _provision;

            public bool Checked => _cbCheck.Checked;

            public ProvisionListItem(ManageDictionaries.OrderType provision, bool selected, Context context)
                : base(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            {
                this._provision = provision;
                this.Orientation = Orientation.Horizontal;
                this.SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);

                _provisionTitle = new UITextView(context, provision.NM, false);
                // The lambdas read `_cbCheck` only when clicked, which is after the constructor
                // has assigned it below.
                _provisionTitleClick = (s, a) => { _cbCheck.Checked = !_cbCheck.Checked; };

                _provisionIco = new UIImageView(base.Context, -1, BradeLin.Common.GlobalResources.OrderTypeIcon(provision.CD), true, false);
                _provisionIcoClick = (s, a) => { _cbCheck.Checked = !_cbCheck.Checked; };

                int vpad = UIConstants.ProvisionIconSizePX * 2;
                // The icon is twice as wide as it is tall, both sides derived from
                // `ProvisionIconSizePX`.
                _provisionIco.LayoutParameters = new ViewGroup.LayoutParams(vpad, UIConstants.ProvisionIconSizePX);

                _cbCheck = new UICheckBox(context, selected);

                AddView(_cbCheck);
                AddView(_provisionIco);
                AddView(_provisionTitle);
            }

            protected override void OnAttachedToWindow()
            {
                // `_attached` prevents subscribing the click handlers twice if the row is attached
                // again before being detached.
                if (!_attached)
                {
                    _attached = true;
                    _provisionTitle.Click += _provisionTitleClick;
                    _provisionIco.Click += _provisionIcoClick;
                }
                base.OnAttachedToWindow();
            }

            protected override void OnDetachedFromWindow()
            {
                // Unsubscribes on every detach and clears the flag so the next attach subscribes
                // again.
                base.OnDetachedFromWindow();
                if (_provisionTitle != null)
                    _provisionTitle.Click -= _provisionTitleClick;

                if(_provisionIco != null)
                    _provisionIco.Click -= _provisionIcoClick;
                
                _attached = false;
            }
        }
        /// <summary>
        /// Unhooks the mask click before closing, then tells the session its data changed.
        /// </summary>
        public override void Dismiss()
        {
            if (_contentView != null)
            {
                _contentView.Click -= _contentViewClick;
            }

            base.Dismiss();
            SessionData.I?.RaiseOnDataChanged(false);
        }

        public static void Show(UIActivity context, List<OrderTypes> currentProvisions, ProvisionsSelectedDelegate onSelected = null)
        {
            // Without a context or its container there is nothing to anchor the popup to, so
            // nothing is shown.
            if (context?.Container == null)
                return;
            // The wrapper runs only when Set is pressed, not on Cancel or a mask tap. It finishes
            // the host activity when that is an `ActivityCommandsTaximeter` and then forwards the
            // selection.
            SelectProvisionsDialog dialog = new SelectProvisionsDialog(context, currentProvisions, (provisions) =>
            {
                if (context is ActivityCommandsTaximeter activity)
                {
                    activity.Finish();
                }
                onSelected?.Invoke(provisions);
            });
            dialog.ShowAtLocation(context.Container);
        }

        public delegate void ProvisionsSelectedDelegate(List<OrderTypes> provisions);
    }
}
