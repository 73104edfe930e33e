/*
 * Builds the taximeter header: a fixed-height title row with the centered screen title, a chat
 * client status square on the left and a GPS status view on the right. Below that row sit a left
 * area for views added by callers and an SOS button taking the right quarter of the width. The SOS
 * button needs two presses while the client is online: the first shows a confirmation, and a
 * second press within about three seconds sends the SOS. A long press on the GPS view calls the
 * location emulation switch; that handler is subscribed on attach and removed on detach.
 */
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;

namespace BradeLin.Taximeter
{
    internal sealed class UITaximeterTitle : UIRelativeLayout
    {
        private readonly UIGPSStatusView _ivGPSStatus;
        private readonly UILinearLayout _leftLayout;
        private readonly System.EventHandler<View.LongClickEventArgs> _longClickGPSEventHandler;
        private bool _attached = false;
        private bool _sosPressedDelay;

        internal UITaximeterTitle(UIActivity context) : base(context)
        {
            this.SetGravity(GravityFlags.Right | GravityFlags.CenterVertical);

            UIRelativeLayout layout_title = new UIRelativeLayout(context, UIConstants.PagerTitleSizePX);
            RelativeLayout.LayoutParams paramsld = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            paramsld.AddRule(LayoutRules.CenterInParent);
			var screenTitle = new UIGroupHeader(context, Resource.String.taximeter_title) { LayoutParameters = paramsld };
            screenTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);

            // A square the height of the title row, inset by a quarter of that height. For
            // example, a row of 80 gives an 80×80 view with a 20 px left margin.
            RelativeLayout.LayoutParams paramsLboCS = new RelativeLayout.LayoutParams(layout_title.LayoutParameters.Height, layout_title.LayoutParameters.Height);
            paramsLboCS.LeftMargin = layout_title.LayoutParameters.Height / 4;
            paramsLboCS.AddRule(LayoutRules.CenterVertical);
            paramsLboCS.AddRule(LayoutRules.AlignParentLeft);

            //Chat client status.
            var ivXchgcs = new UIXchgClientStatus(context) { LayoutParameters = paramsLboCS };
            ivXchgcs.SetPadding(4, 0, 4, 0);

            // As wide as the row is high and two-fifths as tall, for example 80×32 for an 80 px
            // row.
            var paramsIvGPS = new RelativeLayout.LayoutParams(layout_title.LayoutParameters.Height, (layout_title.LayoutParameters.Height * 2) / 5);
            paramsIvGPS.RightMargin = 0;
            paramsIvGPS.AddRule(LayoutRules.CenterVertical);
            paramsIvGPS.AddRule(LayoutRules.AlignParentRight);
			_ivGPSStatus = new UIGPSStatusView(context, paramsIvGPS);
            _longClickGPSEventHandler = (s, a) => { Global.I?.Location?.EmulationSwitch(); };

			_ivGPSStatus.Measure(0, 0);

			layout_title.AddView(screenTitle);
			layout_title.AddView(ivXchgcs);
            layout_title.AddView(_ivGPSStatus);

            UIButton btnSos = new UIButton(context, Resource.String.sos, null, false, false, ButtonType.RedBackground);
            // While the client is offline, a press only reports the lost connection and does not
            // touch the confirmation state.
            btnSos.ClickEventHandler = (s, a) =>
            {
                if (!(Global.I?.ClientOnline ?? false))
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.chat_connection_lost, false);
                    return;
                }

                // First press: arm the flag, ask for confirmation, and clear the flag again after
                // 3 s on a pool thread. A press before that clears the flag and sends the SOS.
                if (!_sosPressedDelay)
                {
                    _sosPressedDelay = true;
                    Global.I?.ShowMessage(Resource.String.sos_confirm, false);
                    System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                    {
                        Global.RunOnUiThread(() => { btnSos.Background = UIStyle.ButtonRedBackground; });
                        Java.Lang.Thread.Sleep(3000);
                        _sosPressedDelay = false;
                    });
                }
                else
                {
                    _sosPressedDelay = false;
                    ManageChats.I?.SOS();
                }

                // Queued for both confirm and send presses; restores the red background on the UI
                // thread after 1 s.
                System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                {
                    Java.Lang.Thread.Sleep(1000);
                    Global.RunOnUiThread(() => { btnSos.Background = UIStyle.ButtonRedBackground; });
                });
            };
            btnSos.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
            btnSos.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            btnSos.Measure(0, 0);

            // The SOS button takes a quarter of the work width and the left area gets the rest,
            // for example 180 and 540 px of 720. Both use a top margin equal to the title row
            // height so they sit under it.
            var leftLayoutWidth = UIActivity.WorkWidthPX;

            //Left layout
            RelativeLayout.LayoutParams prms = new RelativeLayout.LayoutParams((UIActivity.WorkWidthPX / 4), ViewGroup.LayoutParams.WrapContent);
            prms.TopMargin = layout_title.LayoutParameters.Height;
            prms.AddRule(LayoutRules.AlignParentRight);

            leftLayoutWidth -= prms.Width;

            RelativeLayout.LayoutParams prmsLeft = new RelativeLayout.LayoutParams(leftLayoutWidth, ViewGroup.LayoutParams.WrapContent);
            prmsLeft.TopMargin = layout_title.LayoutParameters.Height;
            prmsLeft.AddRule(LayoutRules.AlignParentLeft);
            _leftLayout = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) { LayoutParameters = prmsLeft };
            _leftLayout.SetPadding(0, 0, UIConstants.BaseLayoutHorizontalIndentPX, 0);
            this.AddView(layout_title);
            this.AddView(_leftLayout);

            this.AddView(btnSos, prms);
        }

        /// <summary>
        /// The width computed in the constructor, for callers sizing views they add to the left
        /// area.
        /// </summary>
        internal int LeftViewWidth => _leftLayout.LayoutParameters.Width;

        internal void AddLeftView(View view) => _leftLayout.AddView(view);

        protected override void OnAttachedToWindow()
        {
            // The flag prevents subscribing the long-click handler twice before a detach.
            if (!_attached)
            {
                _attached = true;
                _ivGPSStatus.LongClick += _longClickGPSEventHandler;
            }

            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            // Unsubscribes on detach and clears the flag so a later attach subscribes again.
            base.OnDetachedFromWindow();

            if (_ivGPSStatus != null)
                _ivGPSStatus.LongClick -= _longClickGPSEventHandler;
            _attached = false;
        }
    }
}
